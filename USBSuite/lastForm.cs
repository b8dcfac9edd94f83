/*
 * A fixed-border tool window kept off the taskbar, whose one label fills it and starts as "Please
 * wait."
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USB_Suite
{
	/// <summary>
	/// The wait form; its callers set the message in label1.
	/// </summary>
	public class lastForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label label1;

		public lastForm()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Name = "label1";
			this.label1.Text = "Please wait.";
			// 
			// lastForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 120);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "lastForm";
			this.ShowInTaskbar = false;
			this.Text = "USB Suite";
			this.ResumeLayout(false);
		}
	}
}
