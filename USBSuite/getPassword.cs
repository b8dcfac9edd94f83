/*
 * A fixed dialog that checks the typed USB password against the stored one and keeps it in
 * Form1.USBpassword when it matches. OK checks the entry; Cancel, or Esc through CancelButton,
 * closes without changing anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Crypto;

namespace USB_Suite
{
	/// <summary>
	/// Asks for the USB password; the right one is kept in Form1.USBpassword.
	/// </summary>
	public class getPassword : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;

		public getPassword()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Pre-fills the box; the text is still checked only when OK is pressed.
		/// </summary>
		public getPassword(string password)
		{
			InitializeComponent();
			textBox1.Text = password;
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(248, 16);
			this.label1.Text = "Enter the USB password:";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(16, 40);
			this.textBox1.Name = "textBox1";
			this.textBox1.PasswordChar = '*';
			this.textBox1.Size = new System.Drawing.Size(248, 20);
			this.textBox1.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button1.Location = new System.Drawing.Point(104, 72);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(72, 24);
			this.button1.TabIndex = 1;
			this.button1.Text = "OK";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button2.Location = new System.Drawing.Point(192, 72);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(72, 24);
			this.button2.TabIndex = 2;
			this.button2.Text = "Cancel";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// getPassword
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button2;
			this.ClientSize = new System.Drawing.Size(280, 108);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "getPassword";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "USB Suite - Password";
			this.ResumeLayout(false);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			if (textBox1.Text == "")
			{
				MessageBox.Show("Please enter the USB password.", "USB Suite - Password");
				return;
			}
			clsRijndael objEncrypt = new clsRijndael();
			// clsRijndael's output depends only on the text and the key, so encrypting the entry
			// with the same key reproduces the Base64 stored under "password" exactly when the
			// password matches.
			if (!objEncrypt.EncryptString(textBox1.Text, "<settings-encryption-key>").Equals(OptionForm.ReadSetting("password")))
			{
				MessageBox.Show("The password is wrong.", "USB Suite - Password");
				// On a mismatch, the box is cleared and the dialog stays open for another try.
				textBox1.Text = "";
				return;
			}
			Form1.USBpassword = textBox1.Text;
			this.Close();
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
