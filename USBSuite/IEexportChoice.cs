/*
 * Copies the checked Internet Explorer data to the drive's USBSuite folder, or restores it from
 * there, by calling MDIParent.ie. Each button runs its steps in order inside one try block. An
 * exception stops the remaining steps, leaves the earlier ones done, and puts its message in
 * lblStatus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USB_Suite
{
	/// <summary>
	/// Exports the chosen Internet Explorer favorites, history and settings to the drive's USBSuite
	/// folder, or imports them back from there.
	/// </summary>
	public class IEexportChoice : System.Windows.Forms.Form
	{
		private System.Windows.Forms.CheckBox chkFavorites;
		private System.Windows.Forms.CheckBox chkHistory;
		private System.Windows.Forms.CheckBox chkSettings;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Label lblStatus;

		public IEexportChoice()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.chkFavorites = new System.Windows.Forms.CheckBox();
			this.chkHistory = new System.Windows.Forms.CheckBox();
			this.chkSettings = new System.Windows.Forms.CheckBox();
			this.btnExport = new System.Windows.Forms.Button();
			this.btnImport = new System.Windows.Forms.Button();
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// chkFavorites
			// 
			this.chkFavorites.Checked = true;
			this.chkFavorites.Location = new System.Drawing.Point(200, 60);
			this.chkFavorites.Name = "chkFavorites";
			this.chkFavorites.Size = new System.Drawing.Size(224, 24);
			this.chkFavorites.Text = "Favorites";
			// 
			// chkHistory
			// 
			this.chkHistory.Checked = true;
			this.chkHistory.Location = new System.Drawing.Point(200, 88);
			this.chkHistory.Name = "chkHistory";
			this.chkHistory.Size = new System.Drawing.Size(224, 24);
			this.chkHistory.Text = "History";
			// 
			// chkSettings
			// 
			this.chkSettings.Checked = true;
			this.chkSettings.Location = new System.Drawing.Point(200, 116);
			this.chkSettings.Name = "chkSettings";
			this.chkSettings.Size = new System.Drawing.Size(224, 24);
			this.chkSettings.Text = "Settings";
			// 
			// btnExport
			// 
			this.btnExport.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnExport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnExport.Location = new System.Drawing.Point(200, 156);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(104, 24);
			this.btnExport.Text = "Export to USB";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// btnImport
			// 
			this.btnImport.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnImport.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnImport.Location = new System.Drawing.Point(320, 156);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(104, 24);
			this.btnImport.Text = "Import to PC";
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(100, 200);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(424, 60);
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// IEexportChoice
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.chkFavorites);
			this.Controls.Add(this.chkHistory);
			this.Controls.Add(this.chkSettings);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.lblStatus);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "IEexportChoice";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "USB Suite - Internet Explorer Export";
			this.ResumeLayout(false);
		}

		private void btnExport_Click(object sender, System.EventArgs e)
		{
			// Plain concatenation, so the drive string has to end in a backslash: "E:\" gives
			// "E:\USBSuite".
			string folder = MDIParent.USBDrive + "USBSuite";
			try
			{
				if (chkFavorites.Checked)
					MDIParent.ie.ZipFavorites(folder);
				if (chkHistory.Checked)
					MDIParent.ie.ZipHistory(folder);
				// The status text shows what exportSettings returns when settings are chosen;
				// otherwise it shows a plain "Exported.".
				if (chkSettings.Checked)
					lblStatus.Text = "Settings exported, last stage: " + MDIParent.ie.exportSettings(folder + "\\IESettings.xml");
				else
					lblStatus.Text = "Exported.";
			}
			catch (Exception ex)
			{
				lblStatus.Text = "Export failed: " + ex.Message;
			}
		}

		/// <summary>
		/// Import reads only Favs.zip and IESettings.xml from the folder; the History checkbox is
		/// not consulted here.
		/// </summary>
		private void btnImport_Click(object sender, System.EventArgs e)
		{
			string folder = MDIParent.USBDrive + "USBSuite";
			try
			{
				if (chkFavorites.Checked)
					MDIParent.ie.UnZipFiles(folder + "\\Favs.zip");
				if (chkSettings.Checked)
					MDIParent.ie.importSettings(folder + "\\IESettings.xml");
				lblStatus.Text = "Imported.";
			}
			catch (Exception ex)
			{
				lblStatus.Text = "Import failed: " + ex.Message;
			}
		}
	}
}
