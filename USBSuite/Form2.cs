/*
 * A modal question with four answers: each button stores one of SYNC's option constants in the
 * SYNC instance given to the constructor, then closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USB_Suite
{
	/// <summary>
	/// Asks SYNC whether a newer target file may be overwritten; the answer goes to its selectedOption.
	/// </summary>
	public class Form2 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Public and given no text here, so code outside sets the question it shows.
		/// </summary>
		public System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private SYNC sync;

		public Form2(SYNC sync)
		{
			this.sync = sync;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(376, 56);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(12, 76);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(88, 24);
			this.button1.Text = "Yes";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(108, 76);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(88, 24);
			this.button2.Text = "Yes to all";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(204, 76);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(88, 24);
			this.button3.Text = "No";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button4
			// 
			this.button4.Location = new System.Drawing.Point(300, 76);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(88, 24);
			this.button4.Text = "No to all";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// Form2
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(400, 124);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button4);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Form2";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "USB Suite - Overwrite";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The option is written before Close, so it is already in place on the SYNC instance once
		/// the dialog has closed.
		/// </summary>
		private void Answer(int option)
		{
			sync.selectedOption = option;
			this.Close();
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			Answer(SYNC.YES);
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			Answer(SYNC.YESTOALL);
		}

		private void button3_Click(object sender, System.EventArgs e)
		{
			Answer(SYNC.NO);
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
			Answer(SYNC.NOTOALL);
		}
	}
}
