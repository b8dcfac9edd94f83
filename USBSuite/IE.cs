/*
 * The Internet Explorer panel has one large button that opens the export and import panel inside
 * the same MDI parent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USB_Suite
{
	/// <summary>
	/// The Internet Explorer panel: it opens the export and import of the browser's settings.
	/// </summary>
	public class IE : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;

		public IE()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.White;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button1.Location = new System.Drawing.Point(1, 0);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(624, 171);
			this.button1.TabIndex = 0;
			this.button1.Text = "Export / Import Internet Explorer Favorites, History and Settings";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// IE
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "IE";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "USB Suite - Internet Explorer";
			this.ResumeLayout(false);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Each click makes a new IEexportChoice and replaces the one held in
			// MDIParent.iexport.
			MDIParent.iexport = new IEexportChoice();
			MDIParent.iexport.MdiParent = this.MdiParent;
			MDIParent.iexport.Show();
			if (!MDIParent.panelHash.Contains(MDIParent.iexport))
			{
				MDIParent.panelHash.Add(MDIParent.iexport, 1);
			}
			// Called after Show, with the new panel as its argument.
			MDIParent.hideAllPanels(MDIParent.iexport);
			// Set after showing, so the panel sits at the top-left of the parent's client area.
			MDIParent.iexport.Location = new Point(0, 0);
		}
	}
}
