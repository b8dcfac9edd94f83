/*
 * Copies files between folders on the PC and folders on the USB drive, using folder pairs read for
 * the current machine from usbxml.xml at the drive root. readUSBXML fills syncMap (source folder
 * to target folder, with the direction set by syncType) and folderKeyMap. PopulateTreeView and
 * PopulateFolders draw the mapped folders as a checkable tree, and the checks collect in
 * checkedNodes. Sync walks each checked pair through getAllDirList, which copies recursively and
 * rewrites the shared targetFolder field as it descends. Un Sync removes pairs from the XML files
 * and their marker files, and autoSync copies every pair without the tree.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml ;
using System.IO;
using System.Xml.XPath;

namespace USB_Suite
{
	/// <summary>
	/// Summary description for SYNC.
	/// </summary>
	
	public class SYNC : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Rebuilt by each readUSBXML call. With driveEnum 1 the key is the HDD folder and the
		/// value the USB folder; any other value swaps them, so keys are always the folders copied
		/// from.
		/// </summary>
		public Hashtable syncMap;
		private System.Windows.Forms.TreeView m_tvFolderView;
		private System.Windows.Forms.ImageList m_imageListTreeView;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeNode m_tnRootNode;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView m_lvFileView;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ImageList imageList2;
		private System.Windows.Forms.Button button5;
		/// <summary>
		/// Shown modally by getAllDirList when a target copy is newer; selectedOption is read right
		/// after ShowDialog returns.
		/// </summary>
		public Form2 overWriteOption;

		/// <summary>
		/// Keys are drive-rooted folder paths such as C:\Data and values are node texts; Sync and
		/// Un Sync only act on keys that also appear in syncMap.
		/// </summary>
		public Hashtable checkedNodes = new Hashtable();
		/// <summary>
		/// 1 copies PC to USB (tree of all logical drives, HDD-keyed map), 2 copies USB to PC (tree
		/// of the USB drive only, USB-keyed map).
		/// </summary>
		public int syncType = 1;
		public string sourceFolder = "";
		/// <summary>
		/// Holds the destination of the folder being copied; getAllDirList overwrites it with
		/// parent target plus subfolder name before each recursive call.
		/// </summary>
		public string targetFolder = "";
		/// <summary>
		/// Set to false when the form closes itself for lack of jobs, which is the only sign of
		/// this left on the object after construction.
		/// </summary>
		public bool active = true;
		/// <summary>
		/// Maps each HDD folder to the text of the third element of its entry. It is never cleared,
		/// and duplicate Adds are swallowed, so a repeat read keeps the first value.
		/// </summary>
		public Hashtable folderKeyMap = new Hashtable() ;
		
		/// <summary>
		/// Overwrite answers compared against selectedOption while copying.
		/// </summary>
		public const int YES = 1;
		public const int YESTOALL = 2;
		public const int NO = 3;
		public const int NOTOALL = 4;

		/// <summary>
		/// Nothing in this class resets it, so once it is YESTOALL or NOTOALL that answer holds for
		/// every later file this form copies.
		/// </summary>
		public int selectedOption = YES;

		
		/// <summary>
		/// Checks for jobs before building the overwrite dialog; if there are none, initializeSync
		/// has already closed and disposed this form.
		/// </summary>
		public SYNC()
		{
			
			InitializeComponent();

			initializeSync(1);
			
			overWriteOption = new Form2(this);
			overWriteOption.Hide();
			
		}

		/// <summary>
		/// Any i other than 1 skips the no-jobs checks in initializeSync, so the form opens even
		/// with no usbxml.xml or no pairs.
		/// </summary>
		public SYNC(int i)
		{
				
			InitializeComponent();

			initializeSync(i);
			
			overWriteOption = new Form2(this);
			overWriteOption.Hide();
			
		}

		/// <summary>
		/// When i is 1, two conditions stop the form: no usbxml.xml on the drive, or no pairs for
		/// this machine after reading it. Each shows the same message, closes and disposes the
		/// form, clears MDIParent.sync and sets active to false.
		/// </summary>
		public void initializeSync(int i)
		{
			FileInfo usbXmlFile = new FileInfo(OptionForm.USBDrive+"usbxml.xml");

			if(!usbXmlFile.Exists && i==1)
			{
				MessageBox.Show("There are no SYNC jobs created on this USB drive. Please create a SYNC job first.");
				this.Close();
				this.Dispose();

				MDIParent.sync=null;
				this.active = false;
				return;
			}
			
			// Reads HDD-keyed pairs, so syncMap.Count below counts this machine's pairs only.
			readUSBXML(1);
			
			if(syncMap.Count == 0 && i==1)
			{
				MessageBox.Show("There are no SYNC jobs created on this USB drive. Please create a SYNC job first.");
				this.Close();
				this.Dispose();

				MDIParent.sync=null;
				this.active = false;

			}
		}

		/// <summary>
		/// Leaves syncMap empty when the file is missing, because the new Hashtable is created
		/// before the existence check.
		/// </summary>
		public void readUSBXML(int driveEnum)
		{
			syncMap = new Hashtable() ;

			XmlDocument xd = new XmlDocument() ;
			// With no resolver, Load does not fetch external DTDs or entities named in the file.
			xd.XmlResolver = null;
			
			
			if(!System.IO.File.Exists(MDIParent.USBDrive+"usbxml.xml"))
			{
				return;
			}

			xd.Load(MDIParent.USBDrive+"usbxml.xml");
			
			XPathNavigator xn = xd.CreateNavigator();
			XPathNodeIterator xi ;
			
			
			// The machine name is spliced into the XPath literal, so only machine elements whose
			// name attribute equals it exactly are read.
			xi = xn.Select("/xsync/machine[@name='"+Environment.MachineName+"']");
			
			
			
			while(xi.MoveNext())
			{
				
				// Element descendants are read in groups of three: HDD folder, USB folder, then
				// the value stored in folderKeyMap. The outer MoveNext steps to the first element
				// of the next group.
				XPathNodeIterator nodeList = xi.Current.SelectDescendants(XPathNodeType.Element,false);
				
				while(nodeList.MoveNext()) 
				{
					string hddFolder = nodeList.Current.Value ;
					// These MoveNext results are ignored; a group with fewer than three elements
					// makes Current stay on the last element, so its value is reused.
					nodeList.MoveNext();
					string usbFolder = nodeList.Current.Value ;
					nodeList.MoveNext();
					 									
					
					// Hashtable.Add throws on a duplicate key, so a repeated source folder keeps
					// its first target and the catch skips the rest of that group.
					try
					{
						if(driveEnum ==1)
						{
							syncMap.Add(hddFolder,usbFolder);
						}
						else
						{
							syncMap.Add(usbFolder,hddFolder);
						}
						
						folderKeyMap.Add(hddFolder,nodeList.Current.Value) ;
					
					}
					catch(Exception){}
					
				}
			}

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
		/// 



		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SYNC));
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.m_tvFolderView = new System.Windows.Forms.TreeView();
			this.m_imageListTreeView = new System.Windows.Forms.ImageList(this.components);
			this.button3 = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.button4 = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_lvFileView = new System.Windows.Forms.ListView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.button5 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// button1
			// 
			this.button1.BackColor = System.Drawing.Color.White;
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button1.Image = ((System.Drawing.Image)(resources.GetObject("button1.Image")));
			this.button1.Location = new System.Drawing.Point(1, 0);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(624, 171);
			this.button1.TabIndex = 0;
			this.button1.Text = "SYNC from USB drive to PC";
			this.button1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			this.button1.MouseEnter += new System.EventHandler(this.button1_MouseEnter);
			// 
			// button2
			// 
			this.button2.BackColor = System.Drawing.Color.White;
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button2.Image = ((System.Drawing.Image)(resources.GetObject("button2.Image")));
			this.button2.Location = new System.Drawing.Point(1, 171);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(624, 171);
			this.button2.TabIndex = 1;
			this.button2.Text = "SYNC from PC to USB drive";
			this.button2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			this.button2.MouseEnter += new System.EventHandler(this.button2_MouseEnter);
			// 
			// m_tvFolderView
			// 
			this.m_tvFolderView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_tvFolderView.CheckBoxes = true;
			this.m_tvFolderView.HideSelection = false;
			this.m_tvFolderView.ImageList = this.m_imageListTreeView;
			this.m_tvFolderView.Location = new System.Drawing.Point(12, 8);
			this.m_tvFolderView.Name = "m_tvFolderView";
			this.m_tvFolderView.Size = new System.Drawing.Size(252, 208);
			this.m_tvFolderView.Sorted = true;
			this.m_tvFolderView.TabIndex = 11;
			this.m_tvFolderView.Visible = false;
			this.m_tvFolderView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.m_tvFolderView_AfterCheck);
			this.m_tvFolderView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectFolderView);
			this.m_tvFolderView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_tvFolderView_BeforeCollapse);
			this.m_tvFolderView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_tvFolderView_BeforeExpand);
			// 
			// m_imageListTreeView
			// 
			this.m_imageListTreeView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.m_imageListTreeView.ImageSize = new System.Drawing.Size(16, 16);
			this.m_imageListTreeView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageListTreeView.ImageStream")));
			this.m_imageListTreeView.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// button3
			// 
			this.button3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button3.Location = new System.Drawing.Point(214, 224);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(56, 24);
			this.button3.TabIndex = 12;
			this.button3.Text = "Sync";
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressBar1.Location = new System.Drawing.Point(3, 66);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(620, 16);
			this.progressBar1.Step = 5;
			this.progressBar1.TabIndex = 13;
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.label1.Location = new System.Drawing.Point(3, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(620, 48);
			this.label1.TabIndex = 14;
			this.label1.Text = "Select a folder.";
			// 
			// button4
			// 
			this.button4.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button4.Location = new System.Drawing.Point(286, 224);
			this.button4.Name = "button4";
			this.button4.Size = new System.Drawing.Size(56, 24);
			this.button4.TabIndex = 15;
			this.button4.Text = "Un Sync";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.progressBar1);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupBox1.Location = new System.Drawing.Point(0, 419);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(626, 85);
			this.groupBox1.TabIndex = 16;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Status";
			// 
			// m_lvFileView
			// 
			this.m_lvFileView.AllowColumnReorder = true;
			this.m_lvFileView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_lvFileView.FullRowSelect = true;
			this.m_lvFileView.HideSelection = false;
			this.m_lvFileView.Location = new System.Drawing.Point(272, 8);
			this.m_lvFileView.Name = "m_lvFileView";
			this.m_lvFileView.Size = new System.Drawing.Size(344, 208);
			this.m_lvFileView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.m_lvFileView.TabIndex = 17;
			this.m_lvFileView.View = System.Windows.Forms.View.Details;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(171, 57);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageList2
			// 
			this.imageList2.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList2.ImageSize = new System.Drawing.Size(255, 85);
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// button5
			// 
			this.button5.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button5.Location = new System.Drawing.Point(358, 224);
			this.button5.Name = "button5";
			this.button5.Size = new System.Drawing.Size(56, 24);
			this.button5.TabIndex = 18;
			this.button5.Text = "Cancel";
			this.button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// SYNC
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button5);
			this.Controls.Add(this.m_lvFileView);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.button4);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.m_tvFolderView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "SYNC";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "SYNC";
			this.Resize += new System.EventHandler(this.SYNC_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SYNC_Closing);
			this.SizeChanged += new System.EventHandler(this.SYNC_SizeChanged);
			this.Load += new System.EventHandler(this.SYNC_Load);
			this.VisibleChanged += new System.EventHandler(this.SYNC_VisibleChanged);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// PC to USB: hides the two large direction buttons, reloads the map keyed by HDD folders
		/// and builds the tree over every logical drive.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{

			this.MaximumSize = new Size(0,0);
			this.WindowState = FormWindowState.Normal;
			
			syncType = 1 ;
			button1.Hide();
			button2.Hide();
			
			readUSBXML(syncType);
			
                        // Lets the hidden buttons repaint before the slow tree build runs on this
                        // thread.
                        Application.DoEvents();
			
			m_tvFolderView.Show();
			PopulateTreeView();
			
			progressBar1.Value=0;
			
			label1.Text = "Folders are synched.";
		}

		/// <summary>
		/// Rebuilds the whole tree under a single root labelled by direction, with one child per
		/// drive and the mapped folders under each drive. Returns 1 in every case.
		/// </summary>
		protected int PopulateTreeView()
		{
			label1.Text = "Reading file system.";

			this.Cursor = Cursors.WaitCursor;
			m_tvFolderView.Nodes.Clear();
			if(syncType ==1)
			{
				m_tnRootNode = new TreeNode("My Computer", 0 ,0);
			}
			else
			{
				m_tnRootNode = new TreeNode("My USB", 0 ,0);
			}

			m_tvFolderView.Nodes.Add(m_tnRootNode);
			TreeNodeCollection tcCol = m_tnRootNode.Nodes;

			// For direction 2 only slot 0 is filled, and the null in slot 1 ends the loop below
			// after the USB drive.
			String[] strArrLogicalDrives = new string[10];
			String strDrive = "";
			if(syncType == 1)
			{
				strArrLogicalDrives = Directory.GetLogicalDrives();
			}
			else
			{
				strArrLogicalDrives[0] = OptionForm.USBDrive;
			}

			foreach(object objDrive in strArrLogicalDrives)
			{
				if(objDrive == null)break;
				strDrive = objDrive.ToString();
				int imageIndex = 0;
				int selectedImageIndex = 0;

				// A:\ gets its own icon and is left empty here; OnSelectFolderView fills it when
				// it is selected.
				if(strDrive.Equals("A:\\"))
				{
					imageIndex = 1;
					selectedImageIndex = 1;
				}
				else
				{
					imageIndex = 2;
					selectedImageIndex = 3;
				}

				TreeNode rootNode = new TreeNode(strDrive, imageIndex, selectedImageIndex);
				tcCol.Add(rootNode);			
				//Populate the drive node, if it is not "A:\\"

				if(!strDrive.Equals("A:\\"))
				{
					// Passing level 2 means PopulateFolders increments it to 3, so it places
					// mapped paths but does not recurse into subfolders.
					TreeNodeCollection tcColNew = rootNode.Nodes;
					PopulateFolders(strDrive, tcColNew, 2);	
					m_tvFolderView.ExpandAll() ;
				}


			}
			this.Cursor = Cursors.Arrow;
			return 1;
		}

		/// <summary>
		/// Adds under l_tcCollection a node chain for every syncMap key on drive l_strCurrDir that
		/// exists on disk. Nodes already present are reused, the final folder of each key is
		/// checked and recorded in checkedNodes, and the progress bar advances per new node.
		/// Returns 0 when the directory is missing or an exception escapes, otherwise 1.
		/// </summary>
		protected int PopulateFolders(string l_strCurrDir, TreeNodeCollection l_tcCollection, int iLevel)
		{
			Application.DoEvents();
			Hashtable pathNodeMap = new Hashtable() ;			
			
			TreeNode existingNode;
			TreeNode tnNode = null;

			TreeNodeCollection tcMapping = l_tcCollection; 
			
			// Seeds the lookup with the children already present so existing nodes are reused
			// rather than duplicated.
			foreach(TreeNode tnNodeEnum in l_tcCollection)
			{
				pathNodeMap.Add(tnNodeEnum.FullPath, tnNodeEnum);
			}

			
			
			// The increment happens before any return, so the recursion test below sees the
			// caller's level plus one.
			iLevel++;
			
			if(!Directory.Exists(l_strCurrDir))return 0;
			
			try
			{
				

				string strFullPath="",strDirName="";
				int imageIndex=0;
				int selectedImageIndex=0;

				
				IDictionaryEnumerator myEnumerator = syncMap.GetEnumerator();
			
				
				while(myEnumerator.MoveNext())
				{
					
					Application.DoEvents();
					// Each key restarts its walk at the collection passed in, not where the
					// previous key ended.
					l_tcCollection = tcMapping;
					strFullPath = myEnumerator.Key.ToString();
					
					// l_strCurrDir must be a three-character drive root; for example the key
					// C:\Data\Work matches C:\ and is skipped for E:\.
					if(!(strFullPath.Substring(0,3).Equals(l_strCurrDir)))
					{
						continue;
					}
					

					if(!Directory.Exists(strFullPath))
					{	
						continue;
					}
					
					String[] strArrFolders = strFullPath.Split('\\');
					int iFolderCnt = 1;
					string strSubFPath = ""; //Sub path to process
					
					strSubFPath = strArrFolders[0]+"\\";						
					// Integer step per path component: C:\Data\Work splits into 3 parts, giving a
					// step of 33.
					progressBar1.Step = 100/strArrFolders.Length;
					for(iFolderCnt = 1; iFolderCnt < strArrFolders.Length; iFolderCnt++)
					{					
                                                Application.DoEvents();
						strSubFPath = strSubFPath + strArrFolders[iFolderCnt];
						strDirName = strArrFolders[iFolderCnt];
					
						
						string upperName = strDirName.ToUpper() ;
						// Recycle-bin folders get icon 4 and are never treated as the checked
						// leaf.
						if(upperName.Equals("RECYCLED") || upperName.Equals("RECYCLER"))
						{
							imageIndex=4;
							selectedImageIndex=4;
						}
						else
						{
							imageIndex=2;
							selectedImageIndex=3;
							// The last component of a key is the mapped folder itself and gets
							// icons 6 and 5, which marks it as checked further down.
							if(iFolderCnt == (strArrFolders.Length -1) )
							{
								imageIndex =6;
								selectedImageIndex=5;
							}

						}
						
						try
						{
						// The Hashtable indexer returns null for a missing key, so Text throws
						// NullReferenceException and the catch creates the node; an empty Text
						// takes the same path through the explicit throw.
						existingNode = (TreeNode) pathNodeMap[strSubFPath];
						if(existingNode.Text!="")
						{
							tnNode = existingNode;
							l_tcCollection = tnNode.Nodes;
						}
						else
						{
							throw new Exception("Some Error");
						}
						}
						catch(Exception)
						{
						
						tnNode = new TreeNode(strDirName, imageIndex, selectedImageIndex);
						
						// The step is added only while the value stays within Maximum, so the bar
						// saturates instead of throwing.
						if( (progressBar1.Value+progressBar1.Step) <=progressBar1.Maximum)
						{
							progressBar1.Value += progressBar1.Step;
						}

						


						// Only leaf nodes are pre-checked; a duplicate full path in checkedNodes
						// is ignored by the empty catch.
						if(imageIndex == 6)
						{
							tnNode.Checked = true;
							try
							{
								checkedNodes.Add(strFullPath,strDirName);
							}
							catch(Exception){}
						}
						
						l_tcCollection.Add(tnNode);
						foreach(TreeNode tn in l_tcCollection)
						{
							try
							{
								pathNodeMap.Add(strSubFPath, tnNode);
							}
							catch{}
						}
						l_tcCollection = tnNode.Nodes;
						}
						
						// Recursion happens only when the caller passed level 1, as the A:\
						// selection does, and only into keys that have subdirectories.
						if(iLevel <= 2)
						{
							try
							{
								string[] str_dirListCheck = Directory.GetDirectories(strFullPath);
								if(str_dirListCheck.Length >0)
								{
									string strNewPath = strFullPath + "\\" ;
									Application.DoEvents();
									PopulateFolders(strNewPath ,tnNode.Nodes, iLevel);
								}
							}
							catch(Exception)
							{}
						}
					}
				}
			}
			catch(Exception)
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Ignores the root labels. A:\ is cleared and rescanned at level 1 on every selection, and
		/// any other node has its files listed in the right-hand view.
		/// </summary>
		private void OnSelectFolderView(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeView tv = (TreeView) sender;

			if(tv.SelectedNode.Text.Equals("My Computer") || tv.SelectedNode.Text.Equals("My USB") )
			{
				return;
			}
			TreeNode tnCurrNode = e.Node;
			
			
			
			if( m_tnRootNode == tnCurrNode )
			{

				InitListControl();
				return;
			}
			if( tnCurrNode.Text == @"A:\")
			{
				//Need to read ONLY if A:\ 
				this.Cursor = Cursors.WaitCursor;
				e.Node.Nodes.Clear();
				InitListControl();
				TreeNodeCollection tcNodeCol = e.Node.Nodes;
				int iRetVal = PopulateFolders(@"A:\", tcNodeCol,1);
				m_tvFolderView.ExpandAll() ;
				this.Cursor = Cursors.Arrow;
				// A failed floppy scan leaves the list empty instead of listing files.
				if(iRetVal == 0) return;
			}
			this.Cursor = Cursors.WaitCursor;
			PopulateListView(tnCurrNode);
			this.Cursor = Cursors.Arrow;
		}
		/// <summary>
		/// Gives an expanding node icon 5 when its path is a mapped source folder.
		/// </summary>
		private void m_tvFolderView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			String fullPath = "" ;
			if(e.Node.FullPath.IndexOf(":") > -1)
			{
				// FullPath includes the root label and the drive text's own backslash: My
				// Computer\C:\\Data is cut from one character before the colon to C:\\Data, and
				// the Replace below turns it into C:\Data.
				fullPath = e.Node.FullPath.Substring(e.Node.FullPath.IndexOf(":")-1,e.Node.FullPath.Length - e.Node.FullPath.IndexOf(":")+1);
			
			}
			
			fullPath = fullPath.Replace("\\\\","\\" );
			if(e.Node.FullPath.IndexOf("\\")>-1 && syncMap.ContainsKey(fullPath) )
			{	
				e.Node.ImageIndex = 5;
			}
			
		}

		/// <summary>
		/// Returns the text after the last backslash, or the whole string if there is none:
		/// C:\Data\a.txt gives a.txt. The first loop collects characters backwards and the second
		/// loop restores their order.
		/// </summary>
		private string GetNameFromPath(string l_strPath)
		{
			string reversed = "";
			string name = "";

			int i = l_strPath.Length;
			i--;
						
			for(;i>=0;i--)
			{
				if(l_strPath[i] == '\\')break;
				reversed = reversed + l_strPath[i];
			}
			i= reversed.Length;
			i--;
			for(;i>=0;i--)
			{
				name = name + reversed[i];			
			}
			return name;
		}

		private void m_tvFolderView_BeforeExpand_1(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			//Populate rest of the Directory on Expand
			if(e.Node.FullPath.IndexOf("\\")>-1)
			{
				e.Node.ImageIndex = 5;
				TreeNodeCollection tcNodeCol = e.Node.Nodes;
				PopulateFolders(e.Node.FullPath.Substring(e.Node.FullPath.IndexOf("\\")+1), tcNodeCol,1);
			}
		}

		/// <summary>
		/// Keeps checkedNodes in step with the tree using drive-rooted paths.
		/// </summary>
		private void m_tvFolderView_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			String fullPath = e.Node.FullPath ;
			
			if(fullPath == "My USB" || fullPath == "My Computer")return;
			// Strips the root label with its separator, 7 characters for My USB\ and 12 for My
			// Computer\, so My Computer\C:\\Data becomes C:\\Data and then C:\Data.
			if(fullPath.IndexOf("My USB") > -1)
			{
				fullPath = fullPath.Substring(7,fullPath.Length -7);
			}
			else
			{
				fullPath = fullPath.Substring(12,fullPath.Length -12);
			}
			
			fullPath = fullPath.Replace("\\\\","\\" );
			
			if(e.Node.Checked)
			{
				try
				{
					// A three-character path is a drive root such as C:\. Unchecking it raises
					// this event again, and that second call takes the Remove branch.
					if(fullPath.Length ==3)
					{
						MessageBox.Show("You cannot SYNC an entire Hard disk!");
						e.Node.Checked=false;
						return;
					}
					checkedNodes.Add(fullPath, e.Node.Text);
				}
				catch(Exception)
				{
					checkedNodes.Add(fullPath, e.Node.Text);
				}
			}
			else
			{
				// Hashtable.Remove does nothing for a missing key, so unchecking an unrecorded
				// node is harmless.
				checkedNodes.Remove(fullPath);
			}

		}

		private void getFileSummary(string hdDirectory, string usbDirectory, Hashtable htSummary)
		{
		}

		/// <summary>
		/// Compares target time minus source time. More than 5 s returns YES (target newer), below
		/// zero returns COPY (source newer), and 0 to 5 s returns NO. A target 10 s newer gives
		/// YES, and one 3 s newer gives NO.
		/// </summary>
		private string isTargetFileNew(DateTime tgtTime, DateTime srcTime)
		{
			TimeSpan t = tgtTime.Subtract(srcTime);
			
			if(t.TotalSeconds > 5)
			{
				return "YES";
			}
			
			if(t.TotalSeconds < 0)
			{
				return "COPY";
			}
			return "NO";
			
		}
		
		/// <summary>
		/// ListView.Clear drops both the items and the columns, so the four columns are added again
		/// on every call.
		/// </summary>
		protected void InitListControl()
		{
		
			m_lvFileView.Clear();
			m_lvFileView.Columns.Add("Name", 90, HorizontalAlignment.Left);
	    		m_lvFileView.Columns.Add("Size", 70, HorizontalAlignment.Right);
	    		m_lvFileView.Columns.Add("Created", 90, HorizontalAlignment.Left);
	    		m_lvFileView.Columns.Add("Modified", 90, HorizontalAlignment.Left);

				
		}

		/// <summary>
		/// Lists the files of the node's folder with name, size and both times. A missing path
		/// shows an error and returns, while IO and other exceptions are reported in a message box.
		/// </summary>
		protected void PopulateListView(TreeNode l_tnCurrNode)
		{

			this.Cursor = Cursors.WaitCursor ;

			InitListControl();
			
			String l_strCurrDir = l_tnCurrNode.FullPath.Replace("\\\\","\\");
		
			// Drops the root label: My Computer\C:\\Data becomes My Computer\C:\Data and then
			// C:\Data, and a drive node gives C:\.
			int indexOfText=  l_strCurrDir.IndexOf("\\") +1 ;
			
			l_strCurrDir = l_strCurrDir.Substring(indexOfText,l_strCurrDir.Length - indexOfText)  ;
			
			try
			{
				if(!Directory.Exists(l_strCurrDir))
				{
					this.Cursor = Cursors.Arrow;
					string strMsg;
					strMsg = @"Directory or Path " + l_strCurrDir + " doesn't exist";
					// An empty path after stripping is reported as a disconnected USB drive rather
					// than as a missing directory.
					if(l_strCurrDir == "")
					{
						MessageBox.Show(@"USB Drive not connected.", @"Windows Explorer - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					{
						MessageBox.Show(strMsg, @"Windows Explorer - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					m_tvFolderView.Parent.Focus();
					return;
				}
				
				//Populate the listview control with all the files in the directory
				string[] strArrFiles = Directory.GetFiles(l_strCurrDir);
				
				int iFileCnt=0;
				string strName="";
				String[] strArrSubItems = new string[4];
				long lFileSize = 0 ;

				foreach(string strTemp in strArrFiles)
				{
					strName = strTemp;
					// pagefile.sys shows unknown in every column, including the name, and its
					// times and length are not read.
					if(GetNameFromPath(strName).ToUpper().Equals("PAGEFILE.SYS")==true)
					{
						strArrSubItems[0]= "unknown";
						strArrSubItems[1]= "unknown";
						strArrSubItems[2]= "unknown";
						strArrSubItems[3]= "unknown";										
					}
					else
					{	
						DateTime dtCreationTime = File.GetCreationTime(strTemp);
						DateTime dtLastWrite = File.GetLastWriteTime(strTemp);
		                FileInfo tempFI = new FileInfo(strTemp);
		                lFileSize = tempFI.Length;
						strName = GetNameFromPath(strName);
						strArrSubItems[0] = strName ;
						strArrSubItems[1] = ConvertFileLenToKB(lFileSize);
						// Date parts are not zero-padded and are ordered day/month/year, so minute
						// 7 shows as 7, not 07.
						strArrSubItems[2] = dtCreationTime.Day.ToString() + "/" + dtCreationTime.Month.ToString() + "/" + dtCreationTime.Year.ToString() + 
							" " + dtCreationTime.Hour.ToString() + ":" + dtCreationTime.Minute.ToString() + ":" + dtCreationTime.Second.ToString() ;
						strArrSubItems[3] = dtLastWrite.Day.ToString() + "/" + dtLastWrite.Month.ToString() + "/" + dtLastWrite.Year.ToString() +
							" " + dtLastWrite.Hour.ToString() + ":" + dtLastWrite.Minute.ToString() + ":" + dtLastWrite.Second.ToString() ;

					}
					ListViewItem lvItem = new ListViewItem(strArrSubItems, 0);
	                m_lvFileView.Items.Add(lvItem);
	                iFileCnt++;
				}
				this.Cursor = Cursors.Arrow;
			}
			catch(System.IO.IOException ioEx)
			{
				this.Cursor = Cursors.Arrow;
				string strMsg;
				strMsg = @"Error Occured while accessing directory " + l_strCurrDir;
				strMsg =strMsg + "\nError Message :" + ioEx;
				MessageBox.Show(strMsg, @"Windows Explorer - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				m_tvFolderView.Parent.Focus();
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message, @"Windows Explorer - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}	
      	}

		
		/// <summary>
		/// Counts whole 1024-byte blocks while more than 1024 remain. For 3000 bytes, 3000 to 1976
		/// to 952 gives 2 KB. For 1024 bytes or fewer, the raw byte count is returned with no unit,
		/// for example 1,024.
		/// </summary>
		protected string ConvertFileLenToKB(long ll_FileSize)
		{
			string s = "";
			
			int KB1 = 1024;
			int KB_Cnt=0;
			
			// The loop runs once per 1024 bytes, so a large file takes proportionally long to
			// count.
			while(ll_FileSize > KB1)
			{
				ll_FileSize = ll_FileSize - KB1;
				KB_Cnt++;
			}
			if(KB_Cnt>0)
			{
			s = KB_Cnt.ToString();
			}
			else
			{
				s = ll_FileSize.ToString();
			}
			

			s = FormatString(s);
			if(KB_Cnt>0)
			{
				s += " KB";
			}
				
			return s;
		}
		
		/// <summary>
		/// Inserts a comma every three characters from the right by building a reversed copy and
		/// reversing it back: 1234567 becomes 765,432,1 and then 1,234,567.
		/// </summary>
		protected string FormatString(string l_strInput)
		{
			int i=0;
			int index=0;
			int digCount=1;
			
			string reversed="";

			i=l_strInput.Length;
			i--;

			while(i>=0)
			{
				reversed = reversed + l_strInput[i];
				// The i>0 test stops a leading comma when the length is a multiple of three, so
				// 123 stays 123.
				if(((digCount % 3)==0)&&(i>0))
				{
					index++;
					reversed = reversed + ',';
				}

				i--;
				index++;
				digCount++;
			}

			
			string formatted = "";

			i = reversed.Length;
			i--;
			index = i;

			for(;index>=0;index--)
			{
				formatted = formatted + reversed[index];
			}
			
			return formatted;

		}
			
		


		

		/// <summary>
		/// Copies every file of dirX into the current target folder, then recurses into subfolders
		/// after creating each matching target folder. A top-level folder takes its target from
		/// syncMap. A subfolder uses the targetFolder field the parent set just before recursing,
		/// for example C:\Docs\A under pair C:\Docs to E:\Docs copies into E:\Docs\A.
		/// </summary>
		private void getAllDirList(DirectoryInfo dirX )
		{
			DirectoryInfo[] dirList = dirX.GetDirectories();
			string targetFolder = "";
			if(MDIParent.lForm == null)
			{
				MDIParent.lForm = new lastForm()   ;
			}
			
			try
			{
				FileInfo[] fileList = dirX.GetFiles();
				
				if(syncMap.ContainsKey(dirX.FullName ))
				{
					// Writing the field here is what passes this target on to the subfolder calls
					// below.
					targetFolder = syncMap[dirX.FullName ].ToString();
					this.targetFolder = targetFolder;
				}
				else
				{
					targetFolder = this.targetFolder;
				}

				// 100 divided by the file count rounds down, so the sum of steps never passes 100.
				// For example, 3 files give steps of 33 and a total of 99.
				if(fileList.Length >0) //if array fileList does not have any files in it, creates division by zero exception
				{
					progressBar1.Step = 100/fileList.Length;
				}
				progressBar1.Value = 0 ;
		
                label1.Text = @"Updating files to :  " + targetFolder;

				foreach(FileInfo fileX in fileList)
				{
					
					progressBar1.Value += progressBar1.Step ;
					Application.DoEvents();
					
					// The job file on the USB root is never copied.
					if(fileX.Name.Equals("usbxml.xml"))continue;
					FileInfo fileX_dest = new FileInfo(targetFolder + @"\" + fileX.Name);
					FileInfo fileX_source = new FileInfo(fileX.FullName);
					

					// The match is on the full path and is case-sensitive, so any path containing
					// Desktop.ini is skipped.
					if(!(fileX.FullName.IndexOf("Desktop.ini")>-1))
					{
						label1.Text = "Copying "+ fileX.Name;
						Application.DoEvents();
						if(fileX_dest.Exists)
						{
							// No to all skips only the files whose copy on the target is newer.
							if(this.selectedOption != NOTOALL || isTargetFileNew(fileX_dest.LastWriteTime, fileX_source.LastWriteTime) == "COPY")
							{
								string isNew = isTargetFileNew(fileX_dest.LastWriteTime, fileX_source.LastWriteTime);
								// The target is more than 5 s newer. Unless YESTOALL was chosen
								// earlier, the dialog asks first, and its wording is picked by the
								// tree's root label.
								if(isNew == "YES")
								{
									if(this.selectedOption != YESTOALL)
									{
										if(m_tnRootNode.Text =="My Computer") //SYNC Job is USB to HD
										{
											this.overWriteOption.label1.Text = fileX.Name + " on USB Drive is newer than the Hard disk copy. Do you want to overwrite the new file on USB Drive?";
											this.overWriteOption.Hide();
											this.overWriteOption.ShowDialog(this);
										}
										else
										{
											this.overWriteOption.label1.Text = fileX.Name + " on Hard disk is newer than the USB drive copy. Do you want to overwrite the new file on Hard disk?";
											this.overWriteOption.Hide();
											this.overWriteOption.ShowDialog(this);
										}
                                    
									}
									// The copy only happens if the answer left in selectedOption
									// is YES or YESTOALL.
									if((this.selectedOption == YES) || (this.selectedOption == YESTOALL))
									{
										File.Copy(fileX.FullName, targetFolder + @"\" + fileX.Name, true);
									}
								}

								// The source is newer, so it overwrites without asking; NO,
								// meaning within 5 s, leaves the target alone.
								if(isNew == "COPY")
								{
									File.Copy(fileX.FullName, targetFolder + @"\" + fileX.Name, true);
								
								}
							}
						}
						else
						{
							// Files missing from the target are always copied.
							File.Copy(fileX.FullName, targetFolder + @"\" + fileX.Name, true);
						}
					}
			
				}
			
				foreach(DirectoryInfo  dirY in dirList)
				{
					// The local targetFolder keeps the parent's value, so each sibling's target is
					// built from the parent and not from the previous sibling.
					this.targetFolder = (targetFolder + @"\" + dirY.Name);
					if (!Directory.Exists(this.targetFolder))
					{
						Directory.CreateDirectory(this.targetFolder);
					}
				
					getAllDirList(dirY);
				}
			}
			catch(Exception ex2)
			{
				// An exception abandons the rest of this folder and its subfolders, but the caller
				// carries on with its remaining siblings.
				MessageBox.Show(ex2.Message);
			}
		}
	
		/// <summary>
		/// Syncs each checked folder that is a key in syncMap and reports the count. It then
		/// removes this panel from MDIParent.panelHash, shows the option panel again (the
		/// registered one, or a newly created and registered one), refreshes the free-space display
		/// and closes.
		/// </summary>
		private void button3_Click(object sender, System.EventArgs e)
		{
			int count = 0 ;

			IDictionaryEnumerator Enumerator = checkedNodes.GetEnumerator();
			
			XmlDocument srcXMLFile = new XmlDocument();
			srcXMLFile.XmlResolver = null;

			FileInfo usbXmlFile = new FileInfo(OptionForm.USBDrive + "usbxml.xml" );

			if(usbXmlFile.Exists)
			{
				srcXMLFile.Load(OptionForm.USBDrive + "usbxml.xml");
			}
			else
			{
				srcXMLFile.LoadXml("<xsync></xsync>");
			}

			while(Enumerator.MoveNext())
			{
				
				// Checked paths that are not sources of a pair are only reported; in direction 2
				// these must be USB paths.
				if(syncMap.ContainsKey(Enumerator.Key.ToString()))
				{
					sourceFolder = Enumerator.Key.ToString();
					this.targetFolder = (string)syncMap[Enumerator.Key.ToString()];
					count ++;
					
				}
				else
				{
					MessageBox.Show( "Skipping " + Enumerator.Key.ToString() + " because it is not marked for SYNC. Please create a job for this folder if you wish to SYNC.");
					continue;
				}
				
				string targetFolder = this.targetFolder;

				// The pair's top-level target is created first because getAllDirList only creates
				// subfolders.
				if(!Directory.Exists(targetFolder))
				{
					Directory.CreateDirectory(targetFolder);
				}

				DirectoryInfo di = new DirectoryInfo((string)Enumerator.Key);

				getAllDirList(di);
				
			}
                       
			progressBar1.Value = 0;
			label1.Text = "Folders have been synched";
			MessageBox.Show(count + " Folder(s) have been synched.");

			// Same hand-back sequence as Cancel; it must run before Close while MdiParent is still
			// set.
			MDIParent.panelHash.Remove(MDIParent.sync);

			if(MDIParent.panelHash.ContainsKey(MDIParent.frm))
			{
				MDIParent.hideAllPanels(MDIParent.frm);
			}
			else
			{
				MDIParent.frm = new OptionForm();
				MDIParent.frm.MdiParent = this.MdiParent ;
				MDIParent.panelHash.Add(MDIParent.frm, 1);
				MDIParent.frm.Show() ;
			}
			MDIParent mdiParent = (MDIParent)this.MdiParent ;
			mdiParent.refreshFreeSpaceIndicator();

			this.Close();	
		}

		private void writeToUSBXML(string hddPath, string USBPath, XmlDocument xd)
		{


			XmlElement machineNode = xd.CreateElement("machine") ;
			machineNode.SetAttribute("name",System.Environment.MachineName ) ;

			XmlElement HDDfolder = xd.CreateElement("HDDfolder");
			HDDfolder.InnerText = hddPath ;
			machineNode.AppendChild(HDDfolder);
			 
			XmlElement USBfolder = xd.CreateElement("USBfolder");
			USBfolder.InnerText = USBPath ;
			machineNode.AppendChild(USBfolder);
			xd.DocumentElement.AppendChild(machineNode);
		}

		/// <summary>
		/// USB to PC: syncType 2 keys the map by USB folders, and the tree shows only the USB
		/// drive.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{

			this.MaximumSize = new Size(0,0);
			this.WindowState = FormWindowState.Normal;
			
			
			syncType = 2 ;
			button1.Hide();
			button2.Hide();
	
			readUSBXML(syncType);
			


			m_tvFolderView.Show();
			PopulateTreeView();
			
			progressBar1.Value=0;

			label1.Text = "Check a folder to sync";
		}

		/// <summary>
		/// The counterpart of BeforeExpand: a collapsing mapped folder gets icon 6 back, using the
		/// same path extraction.
		/// </summary>
		private void m_tvFolderView_BeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			String fullPath = "" ;

			if(e.Node.FullPath.IndexOf(":") > -1)
			{
				fullPath = e.Node.FullPath.Substring(e.Node.FullPath.IndexOf(":")-1,e.Node.FullPath.Length - e.Node.FullPath.IndexOf(":")+1);
			}
			
			fullPath = fullPath.Replace("\\\\","\\" );

			if(e.Node.FullPath.IndexOf("\\")>-1 && syncMap.ContainsKey(fullPath) )
			{	
				e.Node.ImageIndex = 6;
			}
		
		}

		/// <summary>
		/// Removes the pair for each checked folder that is a syncMap key. Per-folder marker files
		/// are cleaned up when their XML has no entries left, the entry is dropped from the
		/// drive-level usbxml.xml, and the USB-side folder or its Desktop.ini is deleted on
		/// request. The tree is then rebuilt and the form closes.
		/// </summary>
		private void button4_Click(object sender, System.EventArgs e)
		{
			
			
			
			IDictionaryEnumerator Enumerator = checkedNodes.GetEnumerator();
			
			XmlDocument srcXMLFile = new XmlDocument();
			srcXMLFile.XmlResolver = null;
			
			

			// Loaded once before the loop; each pass edits this same document and writes it back
			// in full.
			srcXMLFile.Load(OptionForm.USBDrive + "usbxml.xml");
			
			progressBar1.Value = 0 ;
			// Guards the division; 3 checked folders give a step of 33.
			if(checkedNodes.Count >0)
			progressBar1.Step = 100/checkedNodes.Count;

			while(Enumerator.MoveNext())
			{
				label1.Text = "UnSyncing " + Enumerator.Key.ToString() ;

				FileInfo markerFile = null;
				FileInfo iniFile = null;
				string actualFolder = "";
				if(syncMap.ContainsKey(Enumerator.Key.ToString()))
				{
					// Whichever side of the pair holds a usbxml.xml is treated as the marker
					// folder (actualFolder), and the Desktop.ini on the opposite side is deleted
					// at once.
					if(!File.Exists( Enumerator.Key.ToString() + @"\usbxml.xml"))
					{
						markerFile = new FileInfo(syncMap[Enumerator.Key.ToString()].ToString() + @"\usbxml.xml"); 
						iniFile = new FileInfo(syncMap[Enumerator.Key.ToString()].ToString() + @"\Desktop.ini") ;
						File.Delete(Enumerator.Key.ToString()+@"\Desktop.ini") ;
						actualFolder = syncMap[Enumerator.Key.ToString()].ToString();
					}
					else
					{
						markerFile = new FileInfo(Enumerator.Key.ToString() + @"\usbxml.xml"); 
						iniFile = new FileInfo(Enumerator.Key.ToString() + @"\Desktop.ini")  ;
						File.Delete(syncMap[Enumerator.Key.ToString()].ToString()+@"\Desktop.ini") ;
						actualFolder = Enumerator.Key.ToString();
					}

					this.sourceFolder = Enumerator.Key.ToString();
					this.targetFolder = (string)syncMap[Enumerator.Key.ToString()];
					
					
					// The marker and its Desktop.ini are removed only when deleteFromXmlAndSave
					// reports that the marker's XML has no entries left.
					if(this.deleteFromXmlAndSave(actualFolder,(string) folderKeyMap[actualFolder],markerFile.FullName)==true)
					{
						try
						{
							this.sourceFolder = Enumerator.Key.ToString();
							this.targetFolder = (string)syncMap[Enumerator.Key.ToString()];
							
							if(iniFile.Exists)
							{
								// Hidden, System and ReadOnly are cleared before deleting, because
								// FileInfo.Delete fails on read-only files.
								iniFile.Attributes &= ~System.IO.FileAttributes.Hidden;
								iniFile.Attributes &= ~System.IO.FileAttributes.System ;
								iniFile.Delete();
							}
							
							markerFile.Attributes &= ~System.IO.FileAttributes.ReadOnly;
							markerFile.Attributes &= ~System.IO.FileAttributes.Hidden;
							markerFile.Attributes &= ~System.IO.FileAttributes.System;
						
							
							markerFile.Delete();
						}
						catch(Exception){}
					}			
				}
				else
				{
					MessageBox.Show( "Skipping " + Enumerator.Key.ToString() + " because it is not marked for SYNC. Please create a job for this folder if you wish to SYNC.");

					continue;
				}
				try
				{
					

					XmlNodeList nodeList = srcXMLFile.GetElementsByTagName("machine");
				
					foreach(XmlNode xnNode in nodeList)
					{	
						if(xnNode.Attributes["name"].Value== System.Environment.MachineName)
						{
							XmlNode hddPath ;
							hddPath =  xnNode.FirstChild;

							// With the Computer root the keys are HDD folders, so the entry's
							// first child is compared with sourceFolder; in the other direction
							// the HDD side is the target.
							if(m_tnRootNode.Text.IndexOf("Computer") > -1)
							{
								if(hddPath.InnerText == this.sourceFolder)
								{
									srcXMLFile.DocumentElement.RemoveChild(xnNode);
									if(MessageBox.Show("Do you wish to delete the corresponding " + this.targetFolder + " folder from the USB drive?","UnSync", MessageBoxButtons.YesNo) == DialogResult.Yes)
									{
										try
										{
											Directory.Delete(this.targetFolder,true);
											// Each path leaves the foreach right after
											// RemoveChild, so the live list from
											// GetElementsByTagName is not enumerated after it
											// changes.
											break;
										}
										catch(Exception)
										{
											break;
										}
									}
									try
									{
										File.Delete(this.targetFolder + "\\Desktop.ini");
										break;
									}
									catch(Exception){}
									break;
								}
							}
							else
							{
								if(hddPath.InnerText == this.targetFolder)
								{
									srcXMLFile.DocumentElement.RemoveChild(xnNode);
									if(MessageBox.Show("Do you wish to delete  "+this.sourceFolder + "  folder from the USB drive?(Recommended.)","UnSync", MessageBoxButtons.YesNo) == DialogResult.Yes)
									{
										try
										{
											Directory.Delete(this.sourceFolder,true);
											break;
										}
										catch(Exception)
										{
											break;
										}
									}

									try
									{
										File.Delete(this.sourceFolder + "\\Desktop.ini");
										break;
									}
									catch(Exception){}
									break;
								}
							}
						}
						
					}
					
					FileInfo usbXmlInfo = new FileInfo(OptionForm.USBDrive + "usbxml.xml" );
					
					// The attributes are cleared before writing because creating a file over a
					// hidden or read-only one fails, and they are restored afterwards.
					usbXmlInfo.Attributes &= ~FileAttributes.ReadOnly;
					usbXmlInfo.Attributes &= ~FileAttributes.Hidden;
					usbXmlInfo.Attributes &= ~FileAttributes.System;

					XmlTextWriter writer = new XmlTextWriter(OptionForm.USBDrive + "usbxml.xml",null);
					writer.Formatting = Formatting.Indented;
					srcXMLFile.WriteContentTo(writer);
					writer.Close();
					
					usbXmlInfo.Attributes |=  FileAttributes.ReadOnly;
					usbXmlInfo.Attributes |=  FileAttributes.Hidden;
					usbXmlInfo.Attributes |=  FileAttributes.System;
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message);
				}		
				// Advances only while the total stays below 100.
				if(progressBar1.Value + progressBar1.Step < 100)
				{
					progressBar1.Value += progressBar1.Step;
				}
                    
				Application.DoEvents(); 

			}
			
			// Reloading and rebuilding makes the removed pairs disappear from the tree before the
			// form closes.
			readUSBXML(syncType);
			
                       Application.DoEvents();
			
			PopulateTreeView();
			
			m_tvFolderView.Show();
			
			progressBar1.Value=0;
			
			label1.Text = "Folders are Unsynched.";
			MessageBox.Show("Folders are unSynchronized.");

			MDIParent.panelHash.Remove(MDIParent.sync);

			if(MDIParent.panelHash.ContainsKey(MDIParent.frm))
			{
				MDIParent.hideAllPanels(MDIParent.frm);
			}
			else
			{
				MDIParent.frm = new OptionForm();
				MDIParent.frm.MdiParent = this.MdiParent ;
				MDIParent.panelHash.Add(MDIParent.frm, 1);
				MDIParent.frm.Show() ;
			}
			MDIParent mdiParent = (MDIParent)this.MdiParent ;
			mdiParent.refreshFreeSpaceIndicator();
			Application.DoEvents();	
			this.Close();
		}

		/// <summary>
		/// Removes the first entry for this machine whose first child equals hddFolder and whose
		/// last child equals folderKey, then rewrites the file with its attributes cleared and
		/// restored. Load and write failures are swallowed. Returns true only when InnerXml is
		/// exactly an empty xsync root.
		/// </summary>
		public bool deleteFromXmlAndSave(string hddFolder, string folderKey, string xmlPath)
		{
			XmlDocument xd = new XmlDocument() ;	
			xd.XmlResolver = null;

			try
			{
				xd.Load(xmlPath);
				

				XmlNodeList nodeList = xd.GetElementsByTagName("machine");
				
				foreach(XmlNode xnNode in nodeList)
				{	
					if(xnNode.Attributes["name"].Value== System.Environment.MachineName)
					{
						XmlNode hddPath ;
						hddPath =  xnNode.FirstChild;
						

						// Both texts must match, so an entry with the same folder but a different
						// key is kept.
						if(hddPath.InnerText == hddFolder && xnNode.LastChild.InnerText == folderKey)
						{
							xd.DocumentElement.RemoveChild(xnNode);
							break;
						}
					}
					
				}



				FileInfo xmlInfo = new FileInfo(xmlPath );
					
				xmlInfo.Attributes &= ~FileAttributes.ReadOnly;
				xmlInfo.Attributes &= ~FileAttributes.Hidden;
				xmlInfo.Attributes &= ~FileAttributes.System;
				
				XmlTextWriter writer = new XmlTextWriter(xmlPath,null);
				writer.Formatting = Formatting.Indented;
				xd.WriteContentTo(writer);
				writer.Close();
					
				xmlInfo.Attributes |=  FileAttributes.ReadOnly;
				xmlInfo.Attributes |=  FileAttributes.Hidden;
				xmlInfo.Attributes |=  FileAttributes.System;
			}
			catch(Exception)
			{
				
			}	
			return xd.InnerXml.Equals("<xsync></xsync>") ;
			
		}


		private void SYNC_SizeChanged(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// Sizes the form from the MDI parent; the catch covers a form with no MdiParent.
		/// </summary>
		private void SYNC_Load(object sender, System.EventArgs e)
		{
		    try
			{
		    	this.Height = this.MdiParent.Height - 187 ;
		    	this.Width = this.MdiParent.Width - 15 ;
			}
			catch(Exception){}
		}




		/// <summary>
		/// The hovered button gets its large image from imageList2 and the other gets its small
		/// image from imageList1; button2_MouseEnter mirrors this.
		/// </summary>
		private void button1_MouseEnter(object sender, System.EventArgs e)
		{
			button1.Image = null ;
			button1.Image = imageList2.Images[0];
			button2.Image = imageList1.Images[1];
		}

		private void button2_MouseEnter(object sender, System.EventArgs e)
		{
			button2.Image = null ;
			button2.Image = imageList2.Images[1];
			button1.Image = imageList1.Images[0] ;

		}

		private void SYNC_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			
		}

		private void SYNC_VisibleChanged(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// CanFocus is true only while button1 is visible and enabled, which tells the
		/// direction-choice layout apart from the tree layout.
		/// </summary>
		private void SYNC_Resize(object sender, System.EventArgs e)
		{
			if(button1.CanFocus)
			{
				// Each direction button spans the width and half the height, with button2 starting
				// at the midpoint.
				button1.Width = this.Width ;
				button2.Width = this.Width ;
				
				button1.Height = this.Height/2;
				
				button2.Height = this.Height/2;
				button2.Location = new Point(1,this.Height/2);
			}
			else
			{
				// The tree takes a fixed fraction of the width. The list starts 8 px to its right
				// and ends 10 px short of the edge, and the three buttons sit 8 px below it with
				// 16 px gaps.
				m_tvFolderView.Width = (int)(this.Width * 0.4038);
				m_tvFolderView.Height = this.Height - 134  ;

				m_lvFileView.Location = new Point(m_tvFolderView.Left + m_tvFolderView.Width + 8, m_tvFolderView.Location.Y);
				m_lvFileView.Width = this.Width - 10 - m_lvFileView.Location.X;
				m_lvFileView.Height = m_tvFolderView.Height;

				button3.Location = new Point(this.Width / 2 - 100, m_lvFileView.Top + m_lvFileView.Height + 8);
				button4.Location = new Point(button3.Location.X + button3.Width + 16, button3.Location.Y);
				button5.Location = new Point(button4.Location.X + button4.Width + 16, button3.Location.Y);
			}
		}

		/// <summary>
		/// Returns to the option panel without syncing, registering a new OptionForm if none is in
		/// panelHash.
		/// </summary>
		private void button5_Click(object sender, System.EventArgs e)
		{
			MDIParent.panelHash.Remove(MDIParent.sync);

			if(MDIParent.panelHash.ContainsKey(MDIParent.frm))
			{
				MDIParent.hideAllPanels(MDIParent.frm);
			}
			else
			{
				MDIParent.frm = new OptionForm();
				MDIParent.frm.MdiParent = this.MdiParent ;
				MDIParent.panelHash.Add(MDIParent.frm, 1);
				MDIParent.frm.Show() ;
			}
			this.Close();
		}

		/// <summary>
		/// Copies every pair in syncMap, not only checked ones, in the direction named by the
		/// AutoSyncDirection setting. A wait form stays up during the copy, and the count is
		/// reported before closing.
		/// </summary>
		public void autoSync()
		{
			if(MDIParent.lForm == null)
			{
				MDIParent.lForm = new lastForm();
			}
			

			MDIParent.lForm.StartPosition = FormStartPosition.CenterScreen ;
			MDIParent.lForm.label1.Text = "Please wait while the folders are auto synced." ;
			
			MDIParent.lForm.Show();
			Application.DoEvents();

			if(OptionForm.ReadSetting("AutoSyncDirection").Equals("USB2HDD"))
			{
				// The root node is never added to the tree; getAllDirList reads only its text, and
				// USB selects the second prompt wording.
				m_tnRootNode = new TreeNode("USB", 0 ,0);
				syncType =2;
			}
			else
			{
				m_tnRootNode = new TreeNode("My Computer", 0 ,0);
				syncType =1;
			}

			MDIParent mdiParent = null;
			readUSBXML(syncType);
			
			int count = 0 ;

			// Any setting other than USB2HDD counts as PC to USB, so syncMap is keyed by HDD
			// folders.
			IDictionaryEnumerator Enumerator = syncMap.GetEnumerator();
			
			XmlDocument srcXMLFile = new XmlDocument();
			srcXMLFile.XmlResolver = null;

			FileInfo usbXmlFile = new FileInfo(MDIParent.USBDrive + "usbxml.xml" );

			if(usbXmlFile.Exists)
			{
				srcXMLFile.Load(MDIParent.USBDrive + "usbxml.xml");
			}
			else
			{
				srcXMLFile.LoadXml("<xsync></xsync>");
			}

			while(Enumerator.MoveNext())
			{
				
			
				sourceFolder = Enumerator.Key.ToString();
				this.targetFolder = (string)syncMap[Enumerator.Key.ToString()];
				count ++;
			
				
				string targetFolder = this.targetFolder;

				if(!Directory.Exists(targetFolder))
				{
					Directory.CreateDirectory(targetFolder);
				}

				DirectoryInfo di = new DirectoryInfo((string)Enumerator.Key);

				getAllDirList(di);
				
			}
			// Needs a MdiParent to refresh the free-space display before the wait form is closed.
			mdiParent = (MDIParent) this.MdiParent ;
			progressBar1.Value = 0;
			label1.Text = "Folders have been synched";
			mdiParent.refreshFreeSpaceIndicator();
			MDIParent.lForm.Close() ; 
			MessageBox.Show(count + " Folder(s) have been synched.");
			this.Close();
		}

	}

}
