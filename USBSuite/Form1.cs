/*
 * The main window's home panel shows a welcome text naming the modules. It also carries the
 * session's shared static state: USBpassword, which getPassword fills after a correct entry and
 * resetAllSettings empties.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USB_Suite
{
	/// <summary>
	/// The home panel of the main window; it also holds the session's USB password.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Empty until getPassword accepts a password.
		/// </summary>
		public static string USBpassword = "";
		public static IntPtr notificationHandle;
		private System.Windows.Forms.Label label1;

		public Form1()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Forgets what the session was given: the USB password.
		/// </summary>
		public static void resetAllSettings()
		{
			USBpassword = "";
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Name = "label1";
			this.label1.Text = "Welcome to USB Suite.\n\nVault  -  SYNC  -  Outlook  -  Internet Explorer  -  Password Manager\n\nChoose a module above.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(626, 310);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MinimumSize = new System.Drawing.Size(626, 310);
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "USB Suite";
			this.ResumeLayout(false);
		}
	}
}
