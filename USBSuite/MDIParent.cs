/*
 * Hosts the USB Suite MDI shell and, in Main, also handles a command-line password-writing mode
 * and a password-prompt mode. At startup the form registers helper assemblies and a toolbar, reads
 * the USB drive root from path.txt, decrypts stored .cpt files and shows Form1 as the first child.
 * The five picture buttons open feature forms, and every form that hideAllPanels switches between
 * is recorded as a key in the static panelHash. The shared static fields let other forms reach
 * these children. On closing, XML files on the drive are encrypted again, and removal of the drive
 * closes the application.
 */
using System;
using Microsoft.Win32;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using Crypto;       //for Encryption


namespace USB_Suite
{
	public class MDIParent : System.Windows.Forms.Form
	{
		/// <summary>
		/// Standard Windows values: the device-change window message, its "removal complete" event
		/// code, the device-interface filter type, and the flag that tells
		/// RegisterDeviceNotification the recipient is a window handle.
		/// </summary>
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
		private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;

		public static IntPtr notificationHandle;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.PictureBox pictureBox4;
		private System.Windows.Forms.Panel panel2;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        public static Form1 f1;
		public static Decrypt objDecrypt;
        public static frmVaultOptions objVaultOptions;
        public static ChangePassword cp;
        public static CreateJob objCreateJob;
        public static OptionForm frm;
		public static SYNC sync;
		public static frmOutlookMain objOutlookMain;
		public static frmOutlookPort objOutlookPort;
		public static frmOutlookSync objOutlookSync;
        private global::System.Windows.Forms.PictureBox pictureBox5;
		/// <summary>
		/// Drive root such as "E:\", taken from the first three characters of path.txt in
		/// MDIParent_Load; the free-space bar, help path and removal check all build on it.
		/// </summary>
		public static string USBDrive="";
		/// <summary>
		/// Bit flags; pictureBox2_Click tests and sets bit 4 to know whether OptionForm already
		/// exists. With the start value 8, the test (8&amp;4)==0 passes on the first click.
		/// </summary>
		public static int formTab = 8;
        public static bool blVaultOption = false, blPMOption = false;
        /// <summary>
        /// Keys are the MDI child forms that hideAllPanels switches between; the values are not
        /// read in this file.
        /// </summary>
        public static Hashtable panelHash = new Hashtable();
		public static lastForm lForm;
		public static IE usbExplorer;
		public static IEexportChoice iexport;
		public static profileCreator pc;
        public static PasswordManager pm;
		public static string CONST_PST_FILE_PATH = "";
		public static string CONST_PST_FILE_NAME = "OutlookUSB";
        public static PM_options pmo;
        public static bool blOutlookMain = false;
        public static IESettings ie=new IESettings();
		private string pathToUSB="";
		public static bool IsOutlookInstalled=false;




		public MDIParent()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Only when the policy value already exists is it reset to 0; a missing key or value
			// is left alone and any registry error is ignored.
			try // to set the can customize in registry to true.
			{
				RegistryKey rkey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer");
				if(rkey != null && rkey.GetValue("NoBandCustomize") != null)
					Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer").SetValue("NoBandCustomize",0);
			}
			catch(Exception)
			{
			}

			// Splash form shown until MDIParent_Load has finished starting the helper processes;
			// Load closes it and sets it to null.
			lForm=new lastForm();
			lForm.StartPosition = FormStartPosition.CenterScreen;
			lForm.label1.TextAlign=ContentAlignment.MiddleCenter;
			lForm.label1.Text="Initializing the application... Please wait.";
			lForm.Show();
            // Reading this.Handle inside RegisterHidNotification creates the window handle, so
            // device-change messages can reach WndProc before the form is shown.
            RegisterHidNotification();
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
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MDIParent));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(120, 80);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.pictureBox5);
            this.panel1.Controls.Add(this.pictureBox4);
            this.panel1.Controls.Add(this.pictureBox3);
            this.panel1.Controls.Add(this.pictureBox2);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(630, 81);
            this.panel1.TabIndex = 1;
            // 
            // pictureBox5
            // 
            this.pictureBox5.Location = new System.Drawing.Point(505, -1);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(120, 80);
            this.pictureBox5.TabIndex = 4;
            this.pictureBox5.TabStop = false;
            this.pictureBox5.Click += new System.EventHandler(this.pictureBox5_Click);
            this.pictureBox5.MouseEnter += new System.EventHandler(this.pictureBox5_MouseEnter);
            this.pictureBox5.MouseLeave += new System.EventHandler(this.pictureBox5_MouseLeave);
            // 
            // pictureBox4
            // 
            this.pictureBox4.Location = new System.Drawing.Point(377, 0);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(120, 80);
            this.pictureBox4.TabIndex = 3;
            this.pictureBox4.TabStop = false;
            this.pictureBox4.Click += new System.EventHandler(this.pictureBox4_Click);
            this.pictureBox4.MouseEnter += new System.EventHandler(this.pictureBox4_MouseEnter);
            this.pictureBox4.MouseLeave += new System.EventHandler(this.pictureBox4_MouseLeave);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Location = new System.Drawing.Point(249, 0);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(120, 80);
            this.pictureBox3.TabIndex = 2;
            this.pictureBox3.TabStop = false;
            this.pictureBox3.Click += new System.EventHandler(this.pictureBox3_Click);
            this.pictureBox3.MouseEnter += new System.EventHandler(this.pictureBox3_MouseEnter);
            this.pictureBox3.MouseLeave += new System.EventHandler(this.pictureBox3_MouseLeave);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(121, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(120, 80);
            this.pictureBox2.TabIndex = 1;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            this.pictureBox2.MouseEnter += new System.EventHandler(this.pictureBox2_MouseEnter);
            this.pictureBox2.MouseLeave += new System.EventHandler(this.pictureBox2_MouseLeave);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(120, 80);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox1.MouseEnter += new System.EventHandler(this.pictureBox1_MouseEnter);
            this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel2.Location = new System.Drawing.Point(0, 434);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(630, 66);
            this.panel2.TabIndex = 2;
            this.panel2.Paint += new System.Windows.Forms.PaintEventHandler(this.panel2_Paint);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(39, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(552, 56);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "USB Drive";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(440, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(105, 33);
            this.label2.TabIndex = 5;
            this.label2.Text = "Capacity";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(120, 24);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(304, 16);
            this.progressBar1.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 33);
            this.label1.TabIndex = 3;
            this.label1.Text = "Used";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // MDIParent
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(630, 500);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IsMdiContainer = true;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(638, 534);
            this.Name = "MDIParent";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "USB Suite";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MDIParent_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MDIParent_Closing);
            this.SizeChanged += new System.EventHandler(this.MDIParent_SizeChanged);
            this.Load += new System.EventHandler(this.MDIParent_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MDIParent_HelpRequested);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Three modes: "password" writes a setting and exits, any other arguments go to the
            // password prompt, and no arguments starts the full suite.
            String sz_password = "";
            if (args.Length > 0)
            {
                if (args[0].Equals("password"))
                {
                    string encryptedString = "";
                    // Set before WriteSetting is called; its effect is defined in OptionForm.
                    OptionForm.USBDrive = "return";
                    clsRijndael objEncrypt = new clsRijndael();
                    // Expected arguments: args[1] is the plain password and args[2] is a drive
                    // root ending in a backslash, because "USBSuite\\" is appended to it directly.
                    // Fewer than three arguments throws IndexOutOfRangeException here.
                    USBDrive = args[2];
                    // The password is stored only in encrypted form, using a fixed key passed to
                    // clsRijndael.
                    encryptedString = objEncrypt.EncryptString(args[1], "<settings-encryption-key>");
                    OptionForm.WriteSetting("password", encryptedString);
                    try
                    {
                        // Copies the config file holding the new setting onto the drive and
                        // overwrites any copy there; a failed copy is ignored.
                        File.Copy(System.Windows.Forms.Application.StartupPath + "\\USBSuite.exe.config", args[2] + "USBSuite\\USBSuite.exe.config", true);
                    }
                    catch (Exception)
                    {
                    }
                    System.Windows.Forms.Application.Exit();
                    return;
                }
                else
                {

                    // Each argument is prefixed with one space, so {"a","b"} becomes " a b";
                    // arguments split by the shell are joined again before getPassword receives
                    // them.
                    foreach (string s in args)
                    {
                        sz_password = sz_password + " " + s;
                    }
                    try
                    {
                        getPassword f_password = new getPassword(sz_password);
                        System.Windows.Forms.Application.Run(f_password);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
            }
            else
            {
                Process[] ap_others;
                Process p_Current;
                ap_others = Process.GetProcesses();
                p_Current = Process.GetCurrentProcess();
                // Single-instance check: the process name is compared exactly, and the current
                // process is skipped by its Id.
                foreach (Process p_other in ap_others)
                {
                    if ((p_other.ProcessName ==
                        "USBSuite") && (p_other.Id != p_Current.Id))
                    {
                        MessageBox.Show(
                              "A copy of USBSuite is already running !!");
                        Application.Exit();
                        return;
                    }
                }
                try
                {
                    // Created before the message loop starts, so the static pc is already set when
                    // any child form opens.
                    pc = new profileCreator();
                    System.Windows.Forms.Application.Run(new MDIParent());
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                    MessageBox.Show("USB Suite is now closing because of the following fatal error :- \n\n " + msg);
                }
            }
        }
        /// <summary>
        /// Installs an assembly from the temporary folder into the GAC with gacutil /if.
        /// Process.Start returns without waiting, so the installs may still be running when later
        /// steps begin.
        /// </summary>
        void registerFile(string fileName)
        {
            ProcessStartInfo info;
            string pathToGacUtil = "";
            string argumentToGacUtil = "";
            pathToGacUtil = System.Environment.GetEnvironmentVariable("windir") + "\\Microsoft.NET\\Framework\\v1.1.4322\\gacutil.exe";
            argumentToGacUtil = "/if " + System.Environment.GetEnvironmentVariable("windir") + "\\Temporaryfiles\\USBSuite\\" + fileName;

            info = new ProcessStartInfo(pathToGacUtil, argumentToGacUtil);
            info.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(info);
        }

        private void MDIParent_Load(object sender, System.EventArgs e)
		{
			// The shell stays hidden while the About form is on screen and the registrations run,
			// and is shown again further down.
			this.Hide();
			About fAbout=new About();
			fAbout.Show();
			try
			{
				// Copies the interop DLL next to Internet Explorer and registers it silently with
				// regsvr32; if either step fails, the rest of the block is skipped and the error
				// is ignored.
				System.IO.File.Copy(Environment.GetEnvironmentVariable("windir")+"\\Temporaryfiles\\USBSuite\\Microsoft.mshtml.dll", Environment.GetEnvironmentVariable("programfiles")+"\\Internet Explorer\\Microsoft.mshtml.dll",true);
				string pathToRegsvr32 = System.Environment.GetEnvironmentVariable("windir") + "\\System32\\regsvr32.exe";
				string argumentToRegsvr32 = " /s " + System.Environment.GetEnvironmentVariable("windir") + "\\Temporaryfiles\\USBSuite\\Microsoft.mshtml.dll";
				ProcessStartInfo info = new ProcessStartInfo(pathToRegsvr32, argumentToRegsvr32);
				info.WindowStyle = ProcessWindowStyle.Hidden;
				Process.Start(info);
			}
			catch(Exception)
			{
			}


			try
			{
				registerFile("Interop.SHDocVw.dll");
				registerFile("BandObjectLib.dll");
				registerFile("SampleBars.dll");
				registerFile("Crypto.dll");
				// SampleBars.dll and Crypto.dll are also registered for COM with regasm after they
				// are placed in the GAC.
				string pathToRegAsm = System.Environment.GetEnvironmentVariable("windir") + "\\Microsoft.NET\\Framework\\v1.1.4322\\regasm.exe";
				string argumentToRegAsm = System.Environment.GetEnvironmentVariable("windir") + "\\Temporaryfiles\\USBSuite\\SampleBars.dll";
				ProcessStartInfo info = new ProcessStartInfo(pathToRegAsm , argumentToRegAsm);
				info.WindowStyle = ProcessWindowStyle.Hidden;
				Process.Start(info);
				argumentToRegAsm = System.Environment.GetEnvironmentVariable("windir") + "\\Temporaryfiles\\USBSuite\\Crypto.dll";
				info = new ProcessStartInfo(pathToRegAsm , argumentToRegAsm);
				info.WindowStyle = ProcessWindowStyle.Hidden;
				Process.Start(info);
				//all the dll are installed, start showbar

				ProcessStartInfo info1=new ProcessStartInfo(System.Environment.GetEnvironmentVariable("windir")+"\\Temporaryfiles\\USBSuite\\showbar.exe");
				info1.WindowStyle=ProcessWindowStyle.Hidden;
				Process.Start(info1);
				lForm.Close();
				lForm.Dispose();
				lForm=null;
			}
			catch(Exception ex)
			{
				// The splash form is closed on the error path too, so it never stays open after a
				// failed registration.
				lForm.Close();
				lForm.Dispose();
				lForm=null;
				MessageBox.Show(ex.Message);
			}
			groupBox1.Location=new Point(this.Width/2-groupBox1.Width/2,groupBox1.Location.Y);

			this.Show();
			// Even image indices are the normal button pictures and the next odd index is each
			// button's hover picture, as the MouseEnter and MouseLeave handlers show.
			pictureBox1.Image=imageList1.Images[0];
			pictureBox2.Image=imageList1.Images[2];
			pictureBox3.Image=imageList1.Images[4];
			pictureBox4.Image=imageList1.Images[6];
			pictureBox5.Image=imageList1.Images[8];
			Application.DoEvents();
			try
			{
				// path.txt is the only source for the drive location; without it the suite exits
				// at once.
				FileInfo objPath=new FileInfo(Application.StartupPath+"\\path.txt");
				if(!objPath.Exists)
				{
					System.Windows.Forms.MessageBox.Show("Please run zLaunch from the USB drive to realise the full potential of USB Suite. Closing USB Suite now.");
					Application.Exit();
					this.Dispose();
					return;
				}
				StreamReader sr=new StreamReader(Application.StartupPath+"\\path.txt");
				pathToUSB = sr.ReadLine();
				sr.Close();
				// Keeps only the drive root: a first line of "E:\USBSuite\x" gives "E:\". A first
				// line shorter than three characters throws, and the catch below skips the
				// remaining steps of this block.
				pathToUSB=pathToUSB.Substring(0,3);
				USBDrive=pathToUSB;
				OptionForm.USBDrive=pathToUSB;
				refreshFreeSpaceIndicator();
				Application.DoEvents();
				// If the drive's USBSuite folder is missing, GetFiles throws, the startup-path
				// files are not decrypted, and the exception is swallowed by the catch below.
				decryptXMLFiles(pathToUSB+"USBSuite");
				decryptXMLFiles(Application.StartupPath);
			}
			catch(Exception)
			{
			}
			f1=new Form1();
			f1.MdiParent=this;
			Application.DoEvents();
            
			f1.Show();
			f1.Height=310;
			// f1 is registered so that hideAllPanels can hide it when another feature is shown and
			// show it when it is requested again.
			MDIParent.panelHash.Add(f1,1);
			f1.Closing +=new System.ComponentModel.CancelEventHandler(f1_Closing);
			Application.DoEvents();
			MSOutlookHelper.MSOutlookHelper outlookInstalled = new MSOutlookHelper.MSOutlookHelper();
			IsOutlookInstalled = outlookInstalled.IsOutlookInstalled();

			ProcessStartInfo info2=new ProcessStartInfo(System.Environment.GetEnvironmentVariable("windir")+"\\Temporaryfiles\\USBSuite\\showbar.exe");
			info2.WindowStyle=ProcessWindowStyle.Normal;
			Process.Start(info2);
			try
			{
				// The SYNC form is created hidden only to run an automatic sync when the AutoSync
				// setting is exactly "True", and it is disposed right after.
				sync=new SYNC(0);
				sync.Hide();
				sync.MdiParent=this;
				fAbout.Close();
				fAbout.Dispose();
				if (OptionForm.ReadSetting("AutoSync").Equals("True"))
					sync.autoSync();
				sync.Dispose();
				sync=null;
               
            }
			catch(Exception ex)
			{
				MessageBox.Show("There was an error during auto sync. \n\n"+ex.Message);
			}
            

			this.Show();
		}
		/// <summary>
		/// Decrypts every *.cpt file in the folder (extension compared case-insensitively) and
		/// deletes the encrypted copy. Errors on one file are swallowed so the other files are
		/// still processed; a missing folder throws to the caller.
		/// </summary>
		private void decryptXMLFiles(string dir)
		{
			DirectoryInfo objDir=new DirectoryInfo(dir);
			FileInfo[] allFiles=objDir.GetFiles();
			clsRijndael objEncrypt=new clsRijndael();
			string decryptedPath="";
			foreach(FileInfo f in allFiles)
			{
				try
				{
					if(f.Extension.ToUpper().Equals(".CPT"))
					{
						// Removes the four-character ".cpt" suffix: "data.xml.cpt" becomes
						// "data.xml".
						decryptedPath=f.FullName.Remove(f.FullName.Length-4,4);
						objEncrypt.DecryptFile(f.FullName,decryptedPath, "<file-encryption-key>");                       
						File.Delete(f.FullName);
					}
				}
				catch{}
			}
		}
		/// <summary>
		/// Inverse of decryptXMLFiles: each *.xml file becomes "&lt;name&gt;.xml.cpt" and the plain
		/// file is deleted. Only MDIParent_Closing calls it, and only for the drive folder.
		/// </summary>
		private void encryptXMLFiles(string dir)
		{
			DirectoryInfo objDir=new DirectoryInfo(dir);
			FileInfo[] allFiles=objDir.GetFiles();
			clsRijndael objEncrypt=new clsRijndael();
			foreach(FileInfo f in allFiles)
			{
				try
				{
					if(f.Extension.ToUpper().Equals(".XML"))
					{
						objEncrypt.EncryptFile(f.FullName,f.FullName+".cpt", "<file-encryption-key>");                        
						File.Delete(f.FullName);
					}
				}
				catch{}
			}
		}
		/// <summary>
		/// Fills the Used and Capacity labels and the progress bar for the drive root in USBDrive.
		/// </summary>
		public void refreshFreeSpaceIndicator()
		{
			UInt64 i64FreeBytesToCaller;
			UInt64 i64TotalBytes;
			UInt64 i64FreeBytes;

			Application.DoEvents();
			
			double dUsedSpace;
			double dCapacity;
			
			string szPath=USBDrive; 
			Win32.GetDiskFreeSpaceEx(szPath,  
				out i64FreeBytesToCaller, 
				out i64TotalBytes, 
				out i64FreeBytes); 

			// The division is done on UInt64 values, so the result is whole decimal megabytes
			// before it becomes a double: 2,500,000,000 bytes total with 1,000,000,000 free gives
			// 1500 used and 2500 capacity, shown as "1,500.00 MB".
			dUsedSpace=(i64TotalBytes-i64FreeBytes)/1000000;							
			dCapacity=(i64TotalBytes)/1000000;							
			label1.Text="Used\n"+dUsedSpace.ToString("n2")+" MB";							
			label2.Text="Capacity\n"+dCapacity.ToString("n2")+" MB";
			// Going through ToString and ToInt32 works here only because the values are whole
			// numbers; the bar's maximum is set first so that Value never exceeds it.
			progressBar1.Maximum=Convert.ToInt32(dCapacity.ToString());
			progressBar1.Value=Convert.ToInt32(dUsedSpace.ToString());
		}
		private void pictureBox1_MouseEnter(object sender, System.EventArgs e)
		{
			pictureBox1.Image=imageList1.Images[1];
		}

		private void pictureBox1_MouseLeave(object sender, System.EventArgs e)
		{
			pictureBox1.Image=imageList1.Images[0];
		}

		private void pictureBox2_MouseEnter(object sender, System.EventArgs e)
		{
			pictureBox2.Image=imageList1.Images[3];
		}

		private void pictureBox2_MouseLeave(object sender, System.EventArgs e)
		{
			pictureBox2.Image=imageList1.Images[2];
		}

		private void pictureBox3_MouseEnter(object sender, System.EventArgs e)
		{
			pictureBox3.Image=imageList1.Images[5];
		}

		private void pictureBox3_MouseLeave(object sender, System.EventArgs e)
		{
			pictureBox3.Image=imageList1.Images[4];
		}

		private void pictureBox4_MouseEnter(object sender, System.EventArgs e)
		{
			pictureBox4.Image=imageList1.Images[7];
		}

		private void pictureBox4_MouseLeave(object sender, System.EventArgs e)
		{
			pictureBox4.Image=imageList1.Images[6];
		}

		private void pictureBox2_Click(object sender, System.EventArgs e)
		{
			// Bit 4 of formTab marks that OptionForm exists. Later clicks only switch to the
			// existing frm and do not create a second one.
			if((formTab&4)==0)
			{					
				frm=new OptionForm();				
				Application.DoEvents();
				frm.MdiParent=this;
				formTab=formTab|4;
				frm.Show();
				// Called so the new active child gets the size of the current window straight
				// away.
				MDIParent_SizeChanged(this,new System.EventArgs());						
				Application.DoEvents();
				MDIParent.panelHash.Add(frm,1);				
				hideAllPanels(frm);
				Application.DoEvents();
			}
			else
			{
				hideAllPanels(frm);
				Application.DoEvents();
			}
		}

		private void panel2_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}

		private void MDIParent_SizeChanged(object sender, System.EventArgs e)
		{
			// Returns early when minimized, so the small minimized size is never applied to the
			// children.
			if (this.WindowState==FormWindowState.Minimized) return;
			groupBox1.Location=new Point(this.Width/2-groupBox1.Width/2,groupBox1.Location.Y);

            // At exactly the minimum size, Form1 is placed at the top-left corner. Otherwise it is
            // centered in the area between the bars: with a width of 800 and f1.Width of 600, x is
            // 100.
            if (this.Height==this.MinimumSize.Height && this.Width==this.MinimumSize.Width)
            {
                f1.Location = new Point(0, 0);
            }
            else
            {
                f1.Location = new Point(this.Width/2-f1.Width/2,(this.Height-147)/2-f1.Height/2);
            }

			try
			{
				// Fills the client area below the button bar and above the status panel; with no
				// active child, ActiveMdiChild is null and the exception is ignored.
				this.ActiveMdiChild.Height=this.Height-187;
				this.ActiveMdiChild.Width=this.Width-15;
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Opens the vault on the first click; later clicks toggle between showing a fresh vault
		/// form and going back to Form1. Each opening needs a password: getPassword sets
		/// Form1.USBpassword, and an empty value is treated as cancelled.
		/// </summary>
		private void pictureBox1_Click(object sender, System.EventArgs e)
		{
            Form1.USBpassword = "";
			if(objVaultOptions==null)
			{
                getPassword f = new getPassword();
                f.Hide();
                f.ShowDialog();
                if (Form1.USBpassword == "") { f.Close(); return; }

                objVaultOptions = new frmVaultOptions();
				objVaultOptions.MdiParent=this;
				MDIParent.panelHash.Add(objVaultOptions,1);
				objVaultOptions.Show();
				blVaultOption=true;
				hideAllPanels(objVaultOptions);								
			}	
			else
			{
				// The flag is flipped before the prompt, so a cancelled prompt must flip it back
				// to keep the current state.
				blVaultOption=!blVaultOption;
				if(blVaultOption)
				{
                    getPassword f = new getPassword();
                    f.Hide();
                    f.ShowDialog();
                    if (Form1.USBpassword == "") { f.Close(); blVaultOption = !blVaultOption; return; }
					// The old vault form is removed from panelHash before it is disposed, so
					// hideAllPanels never works on a disposed form.
					MDIParent.panelHash.Remove(objVaultOptions);
					objVaultOptions.Close();
					objVaultOptions.Dispose();
					objVaultOptions=null;
					objVaultOptions=new frmVaultOptions();
					objVaultOptions.MdiParent=this;
					MDIParent.panelHash.Add(objVaultOptions,1);
					objVaultOptions.Show();
					blVaultOption=true;
					hideAllPanels(objVaultOptions);					
				}
				else
				{
					f1.Show();
					f1.Location=new Point(0,0);
					hideAllPanels(f1);
				}
			}							
		}

		private void MDIParent_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				try
				{
					ProcessStartInfo info;
					try
					{
						// Unregisters the toolbar assembly before the shell closes; the command
						// runs hidden and is not awaited.
						info=new ProcessStartInfo(Environment.GetEnvironmentVariable("windir")+"\\Microsoft.NET\\Framework\\v1.1.4322\\regasm.exe",Environment.GetEnvironmentVariable("windir")+"\\Temporaryfiles\\USBSuite\\SampleBars.dll /unregister /silent");
						info.WindowStyle=ProcessWindowStyle.Hidden;
						Process.Start(info);
					}
					catch(Exception){}
					try
					{
						// Encrypts the XML files again, but only those in the drive's USBSuite
						// folder; decrypted files in the startup path are left as they are.
						encryptXMLFiles(pathToUSB+"USBSuite");
					}
					catch{}
					DirectoryInfo objDir=new DirectoryInfo(Application.StartupPath);
					FileInfo[] allFiles=objDir.GetFiles();
					foreach(FileInfo f in allFiles)
					{
					}
					f1.Close();
					f1.Dispose();
				}
				catch(Exception f)
				{
					MessageBox.Show(f.Message);
				}
			}
			finally
			{
				// In the finally block, so the settings are reset even when closing Form1 or
				// encrypting throws.
				Form1.resetAllSettings();
			}
		}


		/// <summary>
		/// When Form1 closes, any open MDI child whose Name is "Decrypt" is closed with it.
		/// </summary>
		private void f1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			foreach(Form c in MdiChildren)
			{
                if (c.Name == "Decrypt")
                {
                    c.Close();
                }
			}
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			MessageBox.Show(this.MdiChildren.Length.ToString());
		}

		private void pictureBox4_Click(object sender, System.EventArgs e)
		{
			// A new IE form is created on every click; the Contains check only matters if the same
			// instance is already a key.
			usbExplorer=new IE();
            usbExplorer.MdiParent = this;
            usbExplorer.Show();
            if (!MDIParent.panelHash.Contains(usbExplorer))
			{
				MDIParent.panelHash.Add(usbExplorer,1);
			}
			hideAllPanels(usbExplorer);
			usbExplorer.Location=new Point(0,0);
		}

		/// <summary>
		/// Closes and disposes every registered form, then builds a fresh Form1 at its minimum size
		/// in the given parent and makes it the only key in panelHash. The vault flag is reset, so
		/// the next vault click takes the re-prompt path.
		/// </summary>
		public static void closeAllForms(MDIParent parentToSet)
		{
			
            IEnumerator keyEnumerator = MDIParent.panelHash.Keys.GetEnumerator();
				
			while (keyEnumerator.MoveNext())
			{
				Form currentForm=(Form) keyEnumerator.Current;
				currentForm.Close();
				currentForm.Dispose();
				currentForm=null;
				Application.DoEvents();
			}
			f1=null;
			f1=new Form1();
			f1.Size=f1.MinimumSize;
			f1.MdiParent=parentToSet;
			blVaultOption=false;
			f1.Show();
			f1.Location=new Point(0,0);
			panelHash.Clear();
			MDIParent.panelHash.Add(f1,1);
			lForm.Close();
		}
		/// <summary>
		/// Shows every registered form whose Name equals currentPanel.Name and hides the others,
		/// except that forms of the types listed below are closed, disposed and removed instead of
		/// hidden.
		/// </summary>
		public static void hideAllPanels(Form currentPanel)
		{			
			bool removeDecrypt=false;
			IEnumerator keyEnumerator = MDIParent.panelHash.Keys.GetEnumerator();
			// Removal waits until the loop ends, because changing a Hashtable while its keys are
			// enumerated throws InvalidOperationException. Slot 1 holds a closed SYNC form and
			// slot 0 holds whichever other closed form came last.
			Form[] formsToBeRemoved=new Form[2];
			while (keyEnumerator.MoveNext())
			{
				Form panel=(Form) keyEnumerator.Current;
				if(!panel.Name.Equals(currentPanel.Name))
				{
					if((panel.GetType()).ToString().Equals("USB_Suite.OptionForm"))
					{						
						panel.Close();
						panel.Dispose();
						formsToBeRemoved[0]=panel;						
						continue;
					}
					if((panel.GetType()).ToString().Equals("USB_Suite.SYNC"))
					{						
						panel.Close();
						panel.Dispose();
						formsToBeRemoved[1]=panel;						
						continue;
					}
					if((panel.GetType()).ToString().Equals("USB_Suite.Decrypt"))
					{
						formsToBeRemoved[0]=panel;
						panel.Close();
						panel.Dispose();
						removeDecrypt=true;
						continue;
					}
					if((panel.GetType()).ToString().Equals("USB_Suite.IE"))
					{						
						panel.Close();
						panel.Dispose();
						formsToBeRemoved[0]=panel;
						continue;
					}

                    if ((panel.GetType()).ToString().Equals("USB_Suite.profileCreator"))
					{						
						panel.Close();
						panel.Dispose();
						formsToBeRemoved[0]=panel;						
						continue;
					}
					if((panel.GetType()).ToString().Equals("USB_Suite.IEexportChoice"))
					{						
						panel.Close();
						panel.Dispose();
						formsToBeRemoved[0]=panel;
						continue;
					}
					panel.Hide();
				}
				else panel.Show();
				Application.DoEvents();
			}
			if(removeDecrypt)
			{
                // Clearing the shared reference means the next use builds a new Decrypt form
                // instead of reaching the disposed one.
                USB_Suite.MDIParent.objDecrypt = null;
			}

			if(formsToBeRemoved[0]!=null)
				MDIParent.panelHash.Remove(formsToBeRemoved[0]);
			if(formsToBeRemoved[1]!=null)
				MDIParent.panelHash.Remove(formsToBeRemoved[1]);

		}

		private void button1_Click_1(object sender, System.EventArgs e)
		{
			MessageBox.Show(this.ActiveMdiChild.Text);
		}

		private void pictureBox5_MouseEnter(object sender, System.EventArgs e)
		{
			pictureBox5.Image=imageList1.Images[9];
		}

		private void pictureBox5_MouseLeave(object sender, System.EventArgs e)
		{
			pictureBox5.Image=imageList1.Images[8];
		}

		private void pictureBox3_Click(object sender, System.EventArgs e)
		{
			// The value comes from the Outlook check run once in MDIParent_Load.
			if(!IsOutlookInstalled)
			{
				MessageBox.Show("MS Outlook 2003 is not installed. Please install Outlook 2003 and try again.","USB Suite - Outlook Module",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			if(objOutlookMain==null)
			{
				objOutlookMain=new frmOutlookMain();
				objOutlookMain.MdiParent=this;
				// Registered with the value 3 rather than 1; hideAllPanels ignores the value.
				MDIParent.panelHash.Add(objOutlookMain,3);
				objOutlookMain.Show();
				blOutlookMain=true;
				hideAllPanels(objOutlookMain);								
			}	
			else
			{
				// While blOutlookMain is set, each click discards the old Outlook form and shows a
				// freshly built one.
				if (blOutlookMain)
				{
					MDIParent.panelHash.Remove(objOutlookMain);
					objOutlookMain.Close();
					objOutlookMain.Dispose();
					objOutlookMain = null;
					objOutlookMain = new frmOutlookMain();
					objOutlookMain.MdiParent = this;
					MDIParent.panelHash.Add(objOutlookMain, 3);
					objOutlookMain.Show();
					blOutlookMain = true;
					hideAllPanels(objOutlookMain);
				}
				else
				{
					f1.Show();
					f1.Location=new Point(0,0);
					hideAllPanels(f1);
				}
			}	
		}

        /// <summary>
        /// Works like the vault button for the password manager form: the first click or a toggle
        /// to on asks for the password and builds a new form, and an empty Form1.USBpassword
        /// cancels it.
        /// </summary>
        private void pictureBox5_Click(object sender, EventArgs e)
        {
            Form1.USBpassword = "";

            if (pmo == null)
            {
                getPassword f = new getPassword();
                f.Hide();
                f.ShowDialog();
                if (Form1.USBpassword == "") { f.Close(); return; }
                pmo = new PM_options();                
                Application.DoEvents();
                pmo.MdiParent = this;
                pmo.Show();
                MDIParent_SizeChanged(this, new EventArgs());
                Application.DoEvents();
                MDIParent.panelHash.Add(pmo, 1);
                hideAllPanels(pmo);
                blPMOption = true;
                Application.DoEvents();
            }
            else
            {
                blPMOption = !blPMOption;
                if (blPMOption)
                {
                    getPassword f = new getPassword();
                    f.Hide();
                    f.ShowDialog();
                    if (Form1.USBpassword == "") { f.Close(); blPMOption = !blPMOption; return; }
                    pmo = new PM_options();
                    Application.DoEvents();
                    pmo.MdiParent = this;
                    pmo.Show();                    
                    MDIParent_SizeChanged(this, new EventArgs());
                    Application.DoEvents();
                    blPMOption = true;
                    MDIParent.panelHash.Add(pmo, 1);
                    hideAllPanels(pmo);
                    Application.DoEvents();
                }
                else
                {
                    // In the toggle-off branch the flag is set back to true and the existing form
                    // is shown again at the top-left corner.
                    blPMOption = true;
                    pmo.Show();
                    pmo.Location = new Point(0, 0);
                    hideAllPanels(pmo);
                }
            }            
        }

        protected override void WndProc(ref Message m)
        {
            int msg = m.Msg;

            // Device-change messages are handled first, and then passed on to base.WndProc so the
            // normal message handling still runs.
            if (msg == WM_DEVICECHANGE)
            {
                this.OnDeviceChange(ref m);
            }

            base.WndProc(ref m);
        }

        private void OnDeviceChange(ref Message msg)
        {
            int WParam;

            // retrieve what kind of notification is being sent.
            WParam = (int)msg.WParam;

            // check if this is a Device Removed notification.
            if (WParam == DBT_DEVICEREMOVECOMPLETE)
            {
                // The application shuts down only if the drive root no longer exists, so removing
                // any other device while the drive is still present is ignored.
                if (!System.IO.Directory.Exists(USBDrive))
                {
                    // Both notification handles are released before the form is closed, and each
                    // later shutdown step runs even if an earlier one throws.
                    Win32.UnregisterDeviceNotification(Form1.notificationHandle);
                    try
                    {
                        Win32.UnregisterDeviceNotification(notificationHandle);
                        this.Close();
                        this.Dispose();
                    }
                    catch (Exception)
                    { }
                    try
                    {
                        ApplicationContext context = new ApplicationContext(this);
                        context.ExitThread();
                    }
                    catch (Exception) { }
                    try
                    {
                        Application.Exit();
                    }
                    catch (Exception) { }
                }
            }

        }

        private void RegisterHidNotification()
        {
            //Register to receive notifications.

            Win32.DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new Win32.DEV_BROADCAST_DEVICEINTERFACE();

            // dbcc_size must equal the marshalled size of the structure, and
            // RegisterDeviceNotification reads the structure from unmanaged memory, so it is
            // copied to an HGlobal buffer first.
            int devBroadcastDeviceInterfaceSize = Marshal.SizeOf(devBroadcastDeviceInterface);

            devBroadcastDeviceInterface.dbcc_size = devBroadcastDeviceInterfaceSize;
            devBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            devBroadcastDeviceInterface.dbcc_reserved = 0;
            // Filters notifications to the HID device interface class given by
            // Win32.GUID_DEVINTERFACE_HID.
            devBroadcastDeviceInterface.dbcc_classguid = Win32.GUID_DEVINTERFACE_HID;
            devBroadcastDeviceInterface.dbcc_name = 0;

            IntPtr devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceInterfaceSize);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);

            // A zero handle means registration failed; the Win32 error code is then shown to the
            // user.
            Form1.notificationHandle = Win32.RegisterDeviceNotification(this.Handle, devBroadcastDeviceInterfaceBuffer, DEVICE_NOTIFY_WINDOW_HANDLE);
            if (Form1.notificationHandle == (IntPtr)0)
            {
                // Windows was unable to register for device notifications.

                // Get the last error generated.
                MessageBox.Show(Win32.GetLastError().ToString());
            }
        }

        private void MDIParent_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        private void MDIParent_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            // F1 help opens the help page from the drive in Internet Explorer, unless an event
            // handler has already handled the request.
            if (hlpevent.Handled)
            {
                return;
            }
            // see if the current instance of the browser is open.. //
            Process[] aProcesses = Process.GetProcesses();
            foreach (Process p in aProcesses)
            {
                // An Internet Explorer window whose title contains "USB SUITE" counts as help
                // already being open, so a second one is not started.
                if (p.ProcessName.ToUpper().IndexOf("IEXPLORE") >= 0 && p.MainWindowTitle.ToUpper().IndexOf("USB SUITE") >= 0)
                {
                    hlpevent.Handled = true;
                    return;
                }

            }

            ProcessStartInfo IexpSttInfo = new ProcessStartInfo(Environment.GetEnvironmentVariable("programfiles") + "\\Internet Explorer\\IExplore.exe", USBDrive + "USBSuite\\Help\\index.html");
            IexpSttInfo.WindowStyle = ProcessWindowStyle.Maximized;
            Process.Start(IexpSttInfo);
            hlpevent.Handled = true;
        }
    }
}
