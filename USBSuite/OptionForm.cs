/*
 * The SYNC panel opens the Create Job and SYNC panels and edits the auto-sync options. Its static
 * members read and write the appSettings of USBSuite.exe.config in the program folder, reopening
 * the file on every call. Each write is then copied to the USB drive's USBSuite folder when
 * USBDrive names a drive. While the panel is open, bit 4 of MDIParent.formTab is set; closing the
 * panel clears it.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace USB_Suite
{
	/// <summary>
	/// The SYNC panel: opens Create Job and SYNC, and sets auto sync. Also keeps the program's
	/// settings, the appSettings of USBSuite.exe.config beside the program.
	/// </summary>
	public class OptionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The drive the settings travel with, such as "E:\"; "return" keeps them beside the program alone.
		/// </summary>
		public static string USBDrive = "";
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.RadioButton radioButton2;
		/// <summary>
		/// True while the constructor sets the controls from the file, so their CheckedChanged
		/// handlers don't write the same values back.
		/// </summary>
		private bool loading = true;

		public OptionForm()
		{
			InitializeComponent();
			// bool.ToString gives "True", which is the form checkBox1_CheckedChanged stores.
			checkBox1.Checked = ReadSetting("AutoSync").Equals("True");
			radioButton1.Checked = ReadSetting("AutoSyncDirection").Equals("USB2HDD");
			// Keeps exactly one button checked: a missing value, or anything other than "USB2HDD",
			// selects PC to USB.
			radioButton2.Checked = !radioButton1.Checked;
			loading = false;
			MDIParent.formTab = MDIParent.formTab | 4;
		}

		private static Configuration OpenConfiguration()
		{
			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			// The path is fixed to this file name in Application.StartupPath, whatever the
			// executable is called.
			map.ExeConfigFilename = Path.Combine(Application.StartupPath, "USBSuite.exe.config");
			return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
		}

		/// <summary>
		/// Returns "" for a missing key.
		/// </summary>
		public static string ReadSetting(string key)
		{
			KeyValueConfigurationElement setting = OpenConfiguration().AppSettings.Settings[key];
			if (setting == null)
				return "";
			return setting.Value;
		}

		/// <summary>
		/// Adds the key or updates it, then saves only the changed sections.
		/// </summary>
		public static void WriteSetting(string key, string value)
		{
			Configuration config = OpenConfiguration();
			if (config.AppSettings.Settings[key] == null)
				config.AppSettings.Settings.Add(key, value);
			else
				config.AppSettings.Settings[key].Value = value;
			config.Save(ConfigurationSaveMode.Modified);
			// "return" and "" both mean no drive, so the settings stay only beside the program.
			if (USBDrive.Equals("return") || USBDrive.Equals(""))
				return;
			try
			{
				// Overwrites the drive copy; if copying fails, the exception is swallowed and the
				// local save still stands.
				File.Copy(config.FilePath, USBDrive + "USBSuite\\USBSuite.exe.config", true);
			}
			catch (Exception)
			{
			}
		}

		private void InitializeComponent()
		{
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.White;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button1.Location = new System.Drawing.Point(1, 0);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(624, 120);
			this.button1.TabIndex = 0;
			this.button1.Text = "Create SYNC Job";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.BackColor = System.Drawing.Color.White;
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button2.Location = new System.Drawing.Point(1, 120);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(624, 120);
			this.button2.TabIndex = 1;
			this.button2.Text = "SYNC";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.checkBox1);
			this.groupBox1.Controls.Add(this.radioButton1);
			this.groupBox1.Controls.Add(this.radioButton2);
			this.groupBox1.Location = new System.Drawing.Point(8, 248);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(608, 88);
			this.groupBox1.TabIndex = 2;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Auto SYNC";
			// 
			// checkBox1
			// 
			this.checkBox1.Location = new System.Drawing.Point(16, 20);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(320, 20);
			this.checkBox1.Text = "SYNC the folders when USB Suite starts";
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// radioButton1
			// 
			this.radioButton1.Location = new System.Drawing.Point(32, 42);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(280, 20);
			this.radioButton1.Text = "from USB drive to PC";
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// radioButton2
			// 
			this.radioButton2.Location = new System.Drawing.Point(32, 62);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(280, 20);
			this.radioButton2.Text = "from PC to USB drive";
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
			// 
			// OptionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "OptionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "SYNC";
			this.Closed += new System.EventHandler(this.OptionForm_Closed);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			// Drops the earlier Create Job panel from panelHash and closes it, so only the new one
			// stays registered.
			if (MDIParent.objCreateJob != null)
			{
				MDIParent.panelHash.Remove(MDIParent.objCreateJob);
				MDIParent.objCreateJob.Close();
			}
			MDIParent.objCreateJob = new CreateJob();
			MDIParent.objCreateJob.MdiParent = this.MdiParent;
			MDIParent.panelHash.Add(MDIParent.objCreateJob, 1);
			MDIParent.objCreateJob.Show();
			MDIParent.hideAllPanels(MDIParent.objCreateJob);
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			SYNC sync = new SYNC();
			// SYNC() has closed itself when the drive holds no job.
			if (!sync.active)
				return;
			// Only an active SYNC replaces MDIParent.sync and gets registered.
			MDIParent.sync = sync;
			MDIParent.sync.MdiParent = this.MdiParent;
			MDIParent.panelHash.Add(MDIParent.sync, 1);
			MDIParent.sync.Show();
			MDIParent.hideAllPanels(MDIParent.sync);
		}

		private void checkBox1_CheckedChanged(object sender, System.EventArgs e)
		{
			if (!loading)
				WriteSetting("AutoSync", checkBox1.Checked.ToString());
		}

		private void radioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			// Both radio buttons share this handler, and a switch raises it twice; only the newly
			// checked one passes. Choosing radioButton2: radioButton1's unchecked event is
			// skipped, and radioButton2's event writes "HDD2USB".
			if (!loading && ((RadioButton)sender).Checked)
				WriteSetting("AutoSyncDirection", radioButton1.Checked ? "USB2HDD" : "HDD2USB");
		}

		private void OptionForm_Closed(object sender, System.EventArgs e)
		{
			MDIParent.formTab = MDIParent.formTab & ~4;
		}
	}
}
