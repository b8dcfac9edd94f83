/*
 * Moves chosen Outlook data through an MSOutlookHelper bound to MDIParent.CONST_PST_FILE_PATH,
 * with a form for choosing what to transfer and saving those choices. On load it opens Outlook
 * over MAPI and fills a checkbox tree from the first top-level store. It then restores the
 * checkbox and day-limit choices from an XML file under the USB drive. Backup Now removes the old
 * backup, then runs the inbox, personal folder, calendar and contact steps in that order, showing
 * progress in a separate form and refreshing the parent's free-space display. The tree's
 * BeforeCheck and AfterCheck handlers share two flags and a recorded node so that checking a
 * subfolder checks or clears its whole branch below the root.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Threading;
using Microsoft.Office.Interop.Outlook;
using MSOutlookHelper;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;

namespace USB_Suite
{
	/// <summary>
	/// Summary description for frmOutlookPort.
	/// </summary>
	public class frmOutlookPort : System.Windows.Forms.Form
	{

		/// <summary>
		/// Static, so all instances share it; each Load overwrites it with that form's MDI parent.
		/// </summary>
		public static MDIParent mdiParent;

		/// <summary>
		/// The folder tree and every backup step go through this one helper instance, created when
		/// the form is constructed.
		/// </summary>
		public MSOutlookHelper.MSOutlookHelper msOutlookHelper  =
			new MSOutlookHelper.MSOutlookHelper(MDIParent.CONST_PST_FILE_PATH,0);

		#region Outlook Specific Variables

		/// <summary>
		/// Replaced on every LoadOutlookFolders call, together with objOutlookNameSpace.
		/// </summary>
		public Microsoft.Office.Interop.Outlook.Application objOutlookAppClass = null;
		public FoldersClass objOutlookFoldersClass = null;
		public MailItemClass objOutlookMailItemClass = null;
		public NameSpace objOutlookNameSpace = null;
		public MAPIFolder objFolder = null;
		public MailItem objMailItem = null;
		public Search objSearch = null;
		public MAPIFolder folInbox = null;
		public MAPIFolder objSearchFolder = null;

		#endregion
		private GroupBox groupBox1;
		/// <summary>
		/// True while AfterCheck pushes a node's state down to its children; BeforeCheck reads it
		/// so cascaded changes record no parent.
		/// </summary>
		private bool cascadingFromParent = false;
		/// <summary>
		/// Set once a user click has pushed its state up to the recorded ancestor, so that
		/// ancestor's own AfterCheck does not push upward again; BeforeCheck clears it on the next
		/// user click.
		/// </summary>
		private bool cascadingFromChild = false;
		/// <summary>
		/// Ancestor just below the root, recorded by BeforeCheck and cleared by AfterCheck after it
		/// is updated.
		/// </summary>
		private System.Windows.Forms.TreeNode parentNode = null;
		private Panel panel1;
		private GroupBox gbDays;
		private RadioButton rBtnAll;
		private NumericUpDown NoOfDays;
		private RadioButton rbtnNoOfDays;
		private Label label2;
		private CheckBox chkPersonalFolders;
		private CheckBox chkCalendar;
		private CheckBox chkContacts;
		private CheckBox chkInbox;
		private Button btnSaveSettings;
		private Label label4;
		private Button btnBackupNow;
		private Panel panel2;
		private TreeView tvOutlookFolders;
		private Button btnUpdateFolders;
		private Label label3;
		/// <summary>
		/// Built once at construction from the current drive path.
		/// </summary>
		private String CONST_SETTINGS_FILE = MDIParent.USBDrive + "USBSuite\\Outlook\\"
			+ MDIParent.CONST_PST_FILE_NAME + "PortSettings.xml";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Field initializers run before this, so MDIParent's static drive and PST values must
		/// already be set when the form is created.
		/// </summary>
		public frmOutlookPort()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.gbDays = new System.Windows.Forms.GroupBox();
			this.rBtnAll = new System.Windows.Forms.RadioButton();
			this.NoOfDays = new System.Windows.Forms.NumericUpDown();
			this.rbtnNoOfDays = new System.Windows.Forms.RadioButton();
			this.label2 = new System.Windows.Forms.Label();
			this.chkPersonalFolders = new System.Windows.Forms.CheckBox();
			this.chkCalendar = new System.Windows.Forms.CheckBox();
			this.chkContacts = new System.Windows.Forms.CheckBox();
			this.chkInbox = new System.Windows.Forms.CheckBox();
			this.btnSaveSettings = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.btnBackupNow = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.tvOutlookFolders = new System.Windows.Forms.TreeView();
			this.btnUpdateFolders = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.gbDays.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NoOfDays)).BeginInit();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.panel1);
			this.groupBox1.Controls.Add(this.btnSaveSettings);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.btnBackupNow);
			this.groupBox1.Controls.Add(this.panel2);
			this.groupBox1.Location = new System.Drawing.Point(0, -8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(632, 352);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.gbDays);
			this.panel1.Controls.Add(this.chkPersonalFolders);
			this.panel1.Controls.Add(this.chkCalendar);
			this.panel1.Controls.Add(this.chkContacts);
			this.panel1.Controls.Add(this.chkInbox);
			this.panel1.Location = new System.Drawing.Point(16, 68);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(368, 152);
			this.panel1.TabIndex = 11;
			// 
			// gbDays
			// 
			this.gbDays.Controls.Add(this.rBtnAll);
			this.gbDays.Controls.Add(this.NoOfDays);
			this.gbDays.Controls.Add(this.rbtnNoOfDays);
			this.gbDays.Controls.Add(this.label2);
			this.gbDays.Location = new System.Drawing.Point(184, 8);
			this.gbDays.Name = "gbDays";
			this.gbDays.Size = new System.Drawing.Size(176, 48);
			this.gbDays.TabIndex = 8;
			this.gbDays.TabStop = false;
			// 
			// rBtnAll
			// 
			this.rBtnAll.Location = new System.Drawing.Point(8, 24);
			this.rBtnAll.Name = "rBtnAll";
			this.rBtnAll.Size = new System.Drawing.Size(40, 19);
			this.rBtnAll.TabIndex = 7;
			this.rBtnAll.Text = "All";
			this.rBtnAll.CheckedChanged += new System.EventHandler(this.rbtnNoOfDays_CheckedChanged);
			// 
			// NoOfDays
			// 
			this.NoOfDays.Location = new System.Drawing.Point(80, 8);
			this.NoOfDays.Maximum = new decimal(new int[] {
															  120,
															  0,
															  0,
															  0});
			this.NoOfDays.Minimum = new decimal(new int[] {
															  1,
															  0,
															  0,
															  0});
			this.NoOfDays.Name = "NoOfDays";
			this.NoOfDays.Size = new System.Drawing.Size(48, 20);
			this.NoOfDays.TabIndex = 2;
			this.NoOfDays.Value = new decimal(new int[] {
															30,
															0,
															0,
															0});
			// 
			// rbtnNoOfDays
			// 
			this.rbtnNoOfDays.Checked = true;
			this.rbtnNoOfDays.Location = new System.Drawing.Point(8, 8);
			this.rbtnNoOfDays.Name = "rbtnNoOfDays";
			this.rbtnNoOfDays.Size = new System.Drawing.Size(72, 16);
			this.rbtnNoOfDays.TabIndex = 7;
			this.rbtnNoOfDays.TabStop = true;
			this.rbtnNoOfDays.Text = "from last";
			this.rbtnNoOfDays.CheckedChanged += new System.EventHandler(this.rbtnNoOfDays_CheckedChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(128, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(40, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "day(s)";
			// 
			// chkPersonalFolders
			// 
			this.chkPersonalFolders.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.chkPersonalFolders.Location = new System.Drawing.Point(16, 112);
			this.chkPersonalFolders.Name = "chkPersonalFolders";
			this.chkPersonalFolders.Size = new System.Drawing.Size(248, 24);
			this.chkPersonalFolders.TabIndex = 6;
			this.chkPersonalFolders.Text = "Select Outlook Personal Folders to Transfer";
			this.chkPersonalFolders.CheckedChanged += new System.EventHandler(this.chkPersonalFolders_CheckedChanged);
			// 
			// chkCalendar
			// 
			this.chkCalendar.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.chkCalendar.Location = new System.Drawing.Point(16, 88);
			this.chkCalendar.Name = "chkCalendar";
			this.chkCalendar.Size = new System.Drawing.Size(224, 24);
			this.chkCalendar.TabIndex = 5;
			this.chkCalendar.Text = "Transfer All Outlook Calendar Items";
			// 
			// chkContacts
			// 
			this.chkContacts.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.chkContacts.Location = new System.Drawing.Point(16, 64);
			this.chkContacts.Name = "chkContacts";
			this.chkContacts.Size = new System.Drawing.Size(200, 24);
			this.chkContacts.TabIndex = 4;
			this.chkContacts.Text = "Transfer All Outlook Contacts";
			// 
			// chkInbox
			// 
			this.chkInbox.Checked = true;
			this.chkInbox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInbox.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.chkInbox.Location = new System.Drawing.Point(16, 8);
			this.chkInbox.Name = "chkInbox";
			this.chkInbox.Size = new System.Drawing.Size(168, 24);
			this.chkInbox.TabIndex = 3;
			this.chkInbox.Text = "Transfer Outlook Inbox items";
			this.chkInbox.CheckedChanged += new System.EventHandler(this.chkInbox_CheckedChanged);
			// 
			// btnSaveSettings
			// 
			this.btnSaveSettings.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnSaveSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnSaveSettings.Location = new System.Drawing.Point(248, 244);
			this.btnSaveSettings.Name = "btnSaveSettings";
			this.btnSaveSettings.Size = new System.Drawing.Size(96, 23);
			this.btnSaveSettings.TabIndex = 14;
			this.btnSaveSettings.Text = "Save Settings";
			this.btnSaveSettings.Click += new System.EventHandler(this.btnSaveSettings_Click);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label4.Location = new System.Drawing.Point(24, 28);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(216, 24);
			this.label4.TabIndex = 13;
			this.label4.Text = "Outlook Email Settings Transfer";
			// 
			// btnBackupNow
			// 
			this.btnBackupNow.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnBackupNow.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnBackupNow.Location = new System.Drawing.Point(248, 276);
			this.btnBackupNow.Name = "btnBackupNow";
			this.btnBackupNow.Size = new System.Drawing.Size(96, 23);
			this.btnBackupNow.TabIndex = 10;
			this.btnBackupNow.Text = "Backup Now";
			this.btnBackupNow.Click += new System.EventHandler(this.btnBackupNow_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.tvOutlookFolders);
			this.panel2.Controls.Add(this.btnUpdateFolders);
			this.panel2.Controls.Add(this.label3);
			this.panel2.Location = new System.Drawing.Point(400, 60);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(216, 256);
			this.panel2.TabIndex = 12;
			// 
			// tvOutlookFolders
			// 
			this.tvOutlookFolders.CheckBoxes = true;
			this.tvOutlookFolders.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tvOutlookFolders.Enabled = false;
			this.tvOutlookFolders.ImageIndex = -1;
			this.tvOutlookFolders.Location = new System.Drawing.Point(0, 32);
			this.tvOutlookFolders.Name = "tvOutlookFolders";
			this.tvOutlookFolders.SelectedImageIndex = -1;
			this.tvOutlookFolders.Size = new System.Drawing.Size(216, 224);
			this.tvOutlookFolders.TabIndex = 0;
			this.tvOutlookFolders.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvOutlookFolders_AfterCheck);
			this.tvOutlookFolders.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.tvOutlookFolders_BeforeCheck);
			// 
			// btnUpdateFolders
			// 
			this.btnUpdateFolders.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.btnUpdateFolders.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnUpdateFolders.Location = new System.Drawing.Point(120, 0);
			this.btnUpdateFolders.Name = "btnUpdateFolders";
			this.btnUpdateFolders.Size = new System.Drawing.Size(96, 24);
			this.btnUpdateFolders.TabIndex = 7;
			this.btnUpdateFolders.Text = "Update Folders";
			this.btnUpdateFolders.Click += new System.EventHandler(this.btnUpdateFolders_Click);
			// 
			// label3
			// 
			this.label3.Dock = System.Windows.Forms.DockStyle.Top;
			this.label3.Location = new System.Drawing.Point(0, 0);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(216, 32);
			this.label3.TabIndex = 6;
			this.label3.Text = "Outlook Folders";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// frmOutlookPort
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "frmOutlookPort";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "USB Suite - Outlook Port Module";
			this.Resize += new System.EventHandler(this.frmOutlookPort_Resize);
			this.Load += new System.EventHandler(this.frmOutlookPort_Load);
			this.groupBox1.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.gbDays.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.NoOfDays)).EndInit();
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		
		/// <summary>
		/// Runs the form without an MDI parent, so Load stores null in mdiParent.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new frmOutlookPort());
		}

		/// <summary>
		/// A form of 800 by 600 with the 632 by 352 group box puts the box at (84, 124); a form
		/// smaller than the box gives negative coordinates.
		/// </summary>
		private void frmOutlookPort_Resize(object sender, System.EventArgs e)
		{
			// Keeps the content centred as the form resizes.
			groupBox1.Location = new Point(this.Width/2 - groupBox1.Width/2,this.Height/2-groupBox1.Height/2);
		}

		private void frmOutlookPort_Load(object sender, System.EventArgs e)
		{
			// Null when the form has no MDI parent; a parent of another type makes the cast throw.
			mdiParent = (MDIParent)MdiParent;
			// Folders load first, so when the saved settings check chkPersonalFolders the tree is
			// already filled and becomes enabled.
			LoadOutlookFolders();
			LoadSettings();
		}

		/// <summary>
		/// The tree starts disabled in the designer and is usable only while this box is ticked.
		/// </summary>
		private void chkPersonalFolders_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkPersonalFolders.Checked)
			{
				tvOutlookFolders.Enabled = true;
			}
			else
			{
				tvOutlookFolders.Enabled = false;
			}
		}

		private void btnUpdateFolders_Click(object sender, System.EventArgs e)
		{
			LoadOutlookFolders();
		}

		private void LoadOutlookFolders()
		{
			// Each call creates a new Outlook application object and replaces the tree built from
			// the first top-level store.
			objOutlookAppClass = new ApplicationClass() ;
			objOutlookNameSpace =
				objOutlookAppClass.GetNamespace
				("MAPI");

			// The tree is built only from the first entry of the namespace's top-level folders.
			MAPIFolder folder = objOutlookNameSpace.Folders.GetFirst();

			tvOutlookFolders.Nodes.Clear();
			tvOutlookFolders.Nodes.Add(msOutlookHelper.GetFolders(folder));
			// Expands the single root node so its direct children show.
			tvOutlookFolders.TopNode.Expand();
		}

		/// <summary>
		/// The outer empty catch ends the handler without a message if anything outside the inner
		/// try blocks throws, such as RemoveTrace.
		/// </summary>
		private void btnBackupNow_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Set by the first failing step; later steps test it and the final status depends
				// on it.
				bool l_flgErrorFlag=false;
				if(MessageBox.Show("This will delete your old USB Mail Backup. "+
					"Are you sure you want to continue?","USB Suite - Outlook Port Module",
					MessageBoxButtons.YesNo)==DialogResult.Yes)
				{
					// Shown modeless, so this handler keeps running while it is on screen.
					lastForm l_lastForm = new lastForm();
					l_lastForm.StartPosition= FormStartPosition.CenterParent;
					l_lastForm.Show();
					
					l_lastForm.label1.Text = "\n Removing Traces of Old Backups...";
					// The backup runs on the UI thread, so DoEvents lets the progress form repaint
					// between blocking calls.
					Application.DoEvents();
					
					// Deletes the previous backup, which is why the user must confirm first.
					msOutlookHelper.RemoveTrace();
					l_lastForm.label1.Text += "\n Trace Removal Complete.";
					Application.DoEvents();

					// Each step runs only while no earlier step has failed, so the first error
					// skips the rest.
					if(chkInbox.Checked && l_flgErrorFlag==false)
					{
						try
						{
							// Always passed; GetInboxItemsEx uses it only when the day limit is
							// chosen.
							msOutlookHelper.NoOfDays=NoOfDays.Value;
							if(rbtnNoOfDays.Checked)
							{
								// With the default of 30 this reads "Transferring Inbox Items for
								// the last 30 Day(s)...".
								l_lastForm.label1.Text = "\n Transferring Inbox Items for the last "+
									NoOfDays.Value.ToString()+" Day(s)...";
							}
							else
							{
								l_lastForm.label1.Text = "\n Transferring All Inbox Items ...";
							}
							Application.DoEvents();
							
							msOutlookHelper.GetInboxItemsEx(rbtnNoOfDays.Checked);
							
							refreshProgBar();
							l_lastForm.label1.Text += "\n Inbox Transfer Complete.";
							Application.DoEvents();

						}
						catch (IOException)
						{
							// IOException is caught before Exception because catch clauses are
							// tried in order and the general one would otherwise take it.
							MessageBox.Show("Error Occured. Could not find the USB File. Please make "+
								"sure that the USB drive is attached and is not full.",
								"USBSuite - Port USB");
							l_flgErrorFlag=true;
						}
						catch(Exception)
						{
							MessageBox.Show("Unknown Error Occured.", "USBSuite - Port USB");
							l_flgErrorFlag=true;
						}

					}
					if(chkPersonalFolders.Checked && l_flgErrorFlag==false)
					{
						try
						{
							l_lastForm.label1.Text = "\n Transferring Selected Personal Folders...";
							Application.DoEvents();

							// The helper receives the tree and chkInbox controls themselves rather
							// than values read from them.
							msOutlookHelper.TransferPersonalFolders(tvOutlookFolders,chkInbox);
							
							refreshProgBar();
							l_lastForm.label1.Text += "\n Personal Folder Transfer Complete.";
							Application.DoEvents();

						}
						catch (IOException)
						{
							MessageBox.Show("Error Occured. Could not find the USB File. Please make "+
								"sure that the USB drive is attached and is not full.",
								"USBSuite - Port USB");
							l_flgErrorFlag=true;
						}
						catch(Exception)
						{
							MessageBox.Show("Unknown Error Occured.", "USBSuite - Port USB");
							l_flgErrorFlag=true;
						}

					}

					// Calendar and contacts share one try, so a calendar failure also skips
					// contacts, and neither step refreshes the free-space display until the end.
					try
					{
						if(chkCalendar.Checked && l_flgErrorFlag==false)
						{
							l_lastForm.label1.Text = "\n Transferring Calendar...";
							Application.DoEvents();

							msOutlookHelper.TransferCalendar();
							l_lastForm.label1.Text += "\n Calendar Transfer Complete.";
							Application.DoEvents();

						}
						if(chkContacts.Checked && l_flgErrorFlag==false)
						{
							l_lastForm.label1.Text = "\n Transferring Contacts...";
							Application.DoEvents();

							msOutlookHelper.TransferContacts();
							l_lastForm.label1.Text += "\n Contact Transfer Complete.";
							Application.DoEvents();

						}
					}
					catch (IOException)
					{
						MessageBox.Show("Error Occured. Could not find the USB File. Please make "+
							"sure that the USB drive is attached and is not full.",
							"USBSuite - Port USB");
						l_flgErrorFlag=true;
					}
					catch(Exception)
					{
						MessageBox.Show("Unknown Error Occured.", "USBSuite - Port USB");
						l_flgErrorFlag=true;
					}
					if(l_flgErrorFlag==false)
					{
						// Assigned rather than appended, so the final status replaces the step
						// log.
						l_lastForm.label1.Text = "\n Data was successfully ported to Outlook.";
					}
					else
					{
						l_lastForm.label1.Text = "\n Error Occurred While Porting Data.";
			
					}
					
					Application.DoEvents();
					// Keeps the final message visible for 1.5 seconds before the progress form
					// closes.
					Thread.Sleep(1500);
					l_lastForm.Close();
					refreshProgBar();
					// Clears the parent's references to this form before it closes.
					MDIParent.panelHash.Remove(MDIParent.objOutlookPort);
					MDIParent.objOutlookPort = null;
					this.Close();
					this.Dispose();

				}
					
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Called after the inbox and personal folder steps and once at the end of a backup.
		/// </summary>
		public void refreshProgBar()
		{
			try
			{
				// Catches the NullReferenceException from a null mdiParent when the form runs
				// alone through Main.
				mdiParent.refreshFreeSpaceIndicator();
				Application.DoEvents();
			}
			catch (Exception){;}
			
		}

		/// <summary>
		/// The day options apply only to the inbox step, so they are disabled with it.
		/// </summary>
		private void chkInbox_CheckedChanged(object sender, System.EventArgs e)
		{
			if(chkInbox.Checked)
			{
				gbDays.Enabled=true;
			}
			else
			{
				gbDays.Enabled=false;
			}
		}

		private void SaveSettings()
		{
			FileStream l_Stream;
            // Ensures the file exists; doc.Save below overwrites its content either way.
            if (!File.Exists(CONST_SETTINGS_FILE))
            {
                l_Stream = File.Create(CONST_SETTINGS_FILE);
                l_Stream.Close();
            }

			// bool and decimal values are written with ToString, so LoadSettings can parse them
			// back with Convert.
			String textToWrite = "<settings>";
			textToWrite = textToWrite+"<inbox>"+chkInbox.Checked+"</inbox>";
			textToWrite = textToWrite+"<contacts>"+chkContacts.Checked+"</contacts>";
			textToWrite = textToWrite+"<calendar>"+chkCalendar.Checked+"</calendar>";
			textToWrite = textToWrite+"<days>"+rbtnNoOfDays.Checked+"</days>";
			textToWrite = textToWrite+"<numdays>"+NoOfDays.Value+"</numdays>";
			textToWrite = textToWrite+"<all>"+rBtnAll.Checked+"</all>";
			textToWrite = textToWrite+"<personal>"+chkPersonalFolders.Checked+"</personal>";
			textToWrite = textToWrite+"</settings>";

			// With the designer defaults the text is
			// <settings><inbox>True</inbox><contacts>False</contacts><calendar>False</calendar><days>True</days><numdays>30</numdays><all>False</all><personal>False</personal></settings>.
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(textToWrite);
			doc.Save(CONST_SETTINGS_FILE);
		}

		private void LoadSettings()
		{
			try
			{
				// A missing file leaves the designer defaults: Inbox checked, the last 30 days.
				if(File.Exists(CONST_SETTINGS_FILE))
				{
					XmlDocument doc = new XmlDocument();
					// With no resolver, external references in the file are not fetched while
					// loading.
					doc.XmlResolver = null;
					doc.Load(CONST_SETTINGS_FILE);
		
					// Values are read back as the "True"/"False" and number text that SaveSettings
					// writes.
					String value = doc.InnerXml;
					chkInbox.Checked = Convert.ToBoolean(Utility.GetNodeValue(value,"inbox"));
					chkContacts.Checked = Convert.ToBoolean(Utility.GetNodeValue(value,"contacts"));
					chkCalendar.Checked = Convert.ToBoolean(Utility.GetNodeValue(value,"calendar"));
					// Raises rbtnNoOfDays_CheckedChanged, which sets rBtnAll to the opposite
					// before the file's own value for it is applied.
					rbtnNoOfDays.Checked = Convert.ToBoolean(Utility.GetNodeValue(value,"days"));
					// Throws outside 1 to 120. Any failure stops loading, so the remaining fields
					// keep their current values.
					NoOfDays.Value = Convert.ToDecimal(Utility.GetNodeValue(value,"numdays"));
					rBtnAll.Checked = Convert.ToBoolean(Utility.GetNodeValue(value,"all"));
					chkPersonalFolders.Checked = Convert.ToBoolean(Utility.GetNodeValue(value,"personal"));
			
				}
			}
			catch(Exception)
			{
			}
		}

		#region Beginning TreeView Methods

		/// <summary>
		/// Example with root "Personal Folders" &gt; A &gt; A1: a click on A1 records A, then sets
		/// A to A1's state; A's BeforeCheck records nothing because of the root's text, and A's
		/// AfterCheck pushes the state back down while cascadingFromChild stops a second upward
		/// pass.
		/// </summary>
		private void tvOutlookFolders_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode node = e.Node;
			if(node.Nodes.Count>0)
			{
				foreach(TreeNode child in node.Nodes)
				{
					// Set inside the loop, because each child's own AfterCheck clears it after its
					// cascade, and the next sibling must still count as parent-driven.
					cascadingFromParent = true;
					// Raises BeforeCheck and AfterCheck for the child, so the whole branch is
					// updated depth first.
					child.Checked = node.Checked;
				}
				cascadingFromParent = false;
			}
			if(parentNode!=null && cascadingFromChild==false)
			{
				// Set before assigning so the parent's own AfterCheck does not try to propagate
				// upward again.
				cascadingFromChild = true;
				// The parent then pushes this state down to all its children, so changing one
				// subfolder changes its whole top-level branch.
				parentNode.Checked = e.Node.Checked;
				parentNode = null;
			}
		}

		/// <summary>
		/// For R &gt; A &gt; B &gt; C, GetParent(C) moves to B and then to A, and returns A because
		/// A's parent has no parent.
		/// </summary>
		private System.Windows.Forms.TreeNode GetParent(System.Windows.Forms.TreeNode childNode)
		{
			// Walks up until the parent is the root. childNode must have a parent, which
			// BeforeCheck ensures.
			if(childNode.Parent.Parent==null)
				return childNode;
			else
				return GetParent(childNode.Parent);
		}

		/// <summary>
		/// Never cancels the check; it only records where the change should spread.
		/// </summary>
		private void tvOutlookFolders_BeforeCheck(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Only user clicks record a parent; changes cascaded from a parent skip this. Children
			// of "Personal Folders" record none either.
			if(e.Node.Parent!=null && e.Node.Parent.Text!="Personal Folders" && !cascadingFromParent)
			{
				cascadingFromChild = false;
				// The ancestor just below the root; AfterCheck gives it this node's new state.
				parentNode = GetParent(e.Node);
			}
		}

		#endregion

		/// <summary>
		/// Handles both radio buttons. Setting rBtnAll here raises this handler again, but
		/// rbtnNoOfDays is unchanged, so it settles after one more pass.
		/// </summary>
		private void rbtnNoOfDays_CheckedChanged(object sender, System.EventArgs e)
		{
			if(rbtnNoOfDays.Checked)
			{
				NoOfDays.Enabled=true;
				rBtnAll.Checked = false;
			}
			else
			{
				// Disabling the spinner keeps its value, which is still saved and still passed to
				// the helper.
				NoOfDays.Enabled = false;
				rBtnAll.Checked = true;
			}
		}

		private void chkPersonalFolders_CheckedChanged_1(object sender, System.EventArgs e)
		{
		
		}

        private void btnSaveSettings_Click(object sender, System.EventArgs e)
        {
			SaveSettings();
        }
	}
}
