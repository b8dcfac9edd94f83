/*
 * A borderless 626×342 MDI panel whose only content is a centred bold label. Subclasses pass their
 * title to the constructor, which puts it on both the label and the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USB_Suite
{
	/// <summary>
	/// A plain borderless MDI panel that shows its title; the panels that hold nothing more are made
	/// of it.
	/// </summary>
	public class TitledPanel : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;

		public TitledPanel(string title)
		{
			InitializeComponent();
			// Set after InitializeComponent, which creates label1 and leaves its text empty.
			this.label1.Text = title;
			this.Text = title;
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
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// TitledPanel
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "TitledPanel";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.ResumeLayout(false);
		}
	}
}
