/*
 * Lets the user tick folders on the local drives and turns each one into a sync job. The folder
 * tree is copied into a new folder on the USB drive, and a record pairing the HDD path, the USB
 * path and a tick-count key is written both to a usbxml.xml in the HDD folder and to the
 * usbxml.xml at the USB drive root. readUSBXML loads this machine's USB records into syncMap and
 * createKeyMap. PopulateFolders uses them to mark folders already synced, and button1_Click uses
 * them, with valueExistsInXml, to skip those folders. Tree ticks fill checkedNodes, which
 * button1_Click walks: getAllDirList does the recursive copy, and writeToUSBXML builds the USB
 * record in memory, which is saved once after the loop.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using System.ComponentModel;

namespace USB_Suite 
{
	/// <summary>
	/// Borderless MDI child form: CreateJob_Load takes its initial size from the MDI parent, and
	/// CreateJob_SizeChanged recomputes its layout from its own size.
	/// </summary>
	public class CreateJob : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView m_tvFolderView;

		/// <summary>
		/// Root My Computer node; its text plus one separator is the 12-character prefix that
		/// m_tvFolderView_AfterCheck and PopulateListView strip from FullPath.
		/// </summary>
		private System.Windows.Forms.TreeNode m_tnRootNode;

		private System.Windows.Forms.ImageList m_imageListTreeView;

		private System.Windows.Forms.Button button1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListView m_lvFileView;
		private System.Windows.Forms.Timer timer1;
		//hashtable to hold the checked nodes
		public Hashtable checkedNodes=new Hashtable();
		private String currentDirToSync="";
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button button2;
		/// <summary>
		/// Newline-separated HDD paths turned into jobs, shown in the closing message of
		/// button1_Click.
		/// </summary>
		public string syncedFolders="";

		//map of synced folders i.e key/value pairs of hdd/usb
		//this map should be initialised from the xml containing 
		//all the key/value pairs
		public Hashtable syncMap;
		/// <summary>
		/// Maps HDD path to FolderKey and is filled only when readUSBXML runs with driveEnum 1;
		/// button1_Click checks this key against the HDD folder's own usbxml.xml.
		/// </summary>
		public Hashtable createKeyMap;
		/// <summary>
		/// The maps must exist before readUSBXML fills them, and InitializeComponent must run first
		/// so PopulateTreeView has the tree and the status label to fill.
		/// </summary>
		public CreateJob()
		{
			//
			// Required for Windows Form Designer support
			//
			syncMap=new Hashtable();
			createKeyMap=new Hashtable();
			InitializeComponent();
			readUSBXML(1);
			PopulateTreeView();
		}

		/// <summary>
		/// Reads usbxml.xml at the USB drive root and keeps only machine elements whose name
		/// attribute is this computer's name. The element descendants of each are read in threes,
		/// in document order: HDDfolder, USBfolder, FolderKey, the order writeToUSBXML writes them.
		/// With driveEnum 1 it maps HDD path to USB path and HDD path to key; any other value maps
		/// USB path to HDD path. The maps are not cleared first, so repeated calls add only paths
		/// not yet present.
		/// </summary>
		public void readUSBXML(int driveEnum)
		{
			//if driveEnum==1 then the value is read from 
			//usb directory trying to find out hdd directory
			try
			{
				// A missing or malformed file lands in the outer catch and leaves the maps as they
				// were.
				XmlDocument xDoc=new XmlDocument();
				xDoc.Load(OptionForm.USBDrive+"usbxml.xml");
				XPathNavigator nav=xDoc.CreateNavigator();
				XPathNodeIterator machines=nav.Select("/xsync/machine[@name='"+System.Environment.MachineName+"']");
				while(machines.MoveNext())
				{
					XPathNodeIterator children=machines.Current.SelectDescendants(XPathNodeType.Element,false);
					while(children.MoveNext())
					{
						string HDDPath=children.Current.Value;
						children.MoveNext();
						string USBpath=children.Current.Value;
						children.MoveNext();
						string key=children.Current.Value;
						try
						{
							if(driveEnum==1)
							{
								// Hashtable.Add throws on a key already present; the catch below
								// drops that record, so the first record for a path wins.
								syncMap.Add(HDDPath,USBpath);
								createKeyMap.Add(HDDPath,key);
							}
							else
							{
								syncMap.Add(USBpath,HDDPath);
							}
						}
						catch(Exception e)
						{
						}
					}
				}
			}
			catch(Exception e)
			{
			}
		}

		/// <summary>
		/// Returns true if any record for this machine in xmlFile has a FolderKey equal to val.
		/// Each pass of the inner loop advances three elements, so only the third of every triple
		/// is compared; a missing or unreadable file gives false.
		/// </summary>
		public Boolean valueExistsInXml(String val,String xmlFile)
		{
			try
			{
				//read from HDD
				XmlDocument xDoc=new XmlDocument();
				xDoc.Load(xmlFile);
				XPathNavigator nav=xDoc.CreateNavigator();
				XPathNodeIterator machines=nav.Select("/xsync/machine[@name='"+System.Environment.MachineName+"']");
				while(machines.MoveNext())
				{
					XPathNodeIterator children=machines.Current.SelectDescendants(XPathNodeType.Element,false);
					while(children.MoveNext())
					{
						children.MoveNext();
						children.MoveNext();
						string key=children.Current.Value;
						try
						{
							if(key.Equals(val))
							{
								return true;
							}
						}
						catch(Exception e)
						{
						}
					}
				}
			}
			catch(Exception e)
			{
			}
			return false;
		}
		/// <summary>
		/// Rebuilds the tree from scratch: a My Computer root, then one node per logical drive.
		/// Image indexes are (normal, selected) pairs into m_imageListTreeView. Always returns 1.
		/// </summary>
		protected int PopulateTreeView()
		{
			this.Cursor = Cursors.WaitCursor;

			m_tvFolderView.Nodes.Clear();
			m_tnRootNode = new TreeNode("My Computer", 0, 0);
			m_tvFolderView.Nodes.Add(m_tnRootNode);
			TreeNodeCollection tncCollection = m_tnRootNode.Nodes;
			string[] strDrives = Environment.GetLogicalDrives();
			string l_strDrive = "";
			foreach(string o in strDrives)
			{
				l_strDrive = o;
				int i = 0;
				int j = 0;
				// The A: drive gets image pair 1/1; every other drive gets 2/3.
				if(l_strDrive.Equals("A:\\"))
				{
					i = 1;
					j = 1;
				}
				else
				{
					i = 2;
					j = 3;
				}

				TreeNode tnDrive = new TreeNode(l_strDrive, i, j);
				tncCollection.Add(tnDrive);
				// A: is not scanned here; OnSelectFolderView reads it when it is selected. For
				// other drives, passing level 2 makes PopulateFolders list only their immediate
				// subfolders.
				if(!l_strDrive.Equals("A:\\"))
				{
					label1.Text="Reading File System...";
					TreeNodeCollection tncFolders = tnDrive.Nodes;
					PopulateFolders(l_strDrive, tncFolders, 2);
				}
			}
			this.Cursor = Cursors.Arrow;
			label1.Text="Check the folders that you want to Sync.";
			return 1;
		}
		/// <summary>
		/// Adds a node for each subfolder of l_strCurrDir to l_tcCollection, reusing nodes already
		/// there with the same text, so calling it again on an expanded node does not duplicate
		/// children. iLevel is incremented on entry, and recursion happens only while it is at most
		/// 2: a call with 1 fills children and grandchildren, a call with 2 fills children only.
		/// Returns 0 if the directory is missing or cannot be listed, otherwise 1.
		/// </summary>
		protected int PopulateFolders(string l_strCurrDir, TreeNodeCollection l_tcCollection,int iLevel)
		{
			Hashtable directories = new Hashtable();
			foreach(TreeNode tn in l_tcCollection)
			{
				directories.Add(tn.Text,tn);
			}
			TreeNode tnCurrNode;
			TreeNode existingNode=null;
			iLevel++;
			if(Directory.Exists(l_strCurrDir)==false)
				return 0;
			try
			{
				string[] strSubdirs = Directory.GetDirectories(l_strCurrDir);
				string l_strTemp = "";
				string foldername ="";
				int nodeIndex = 0;
				int nodeSelectIndex = 0;
				foreach(string o in strSubdirs)
				{
					l_strTemp = o;
					foldername = GetNameFromPath(l_strTemp);
					string upperName = foldername.ToUpper();
					// Recycle bin folders get image 4 in both states, folders whose path is a
					// syncMap key get 5/6, and all others get 2/3.
					if(upperName.Equals("RECYCLED") || upperName.Equals("RECYCLER"))
					{
						nodeIndex = 4;
						nodeSelectIndex=4;
					}
					else if(syncMap.ContainsKey(o.Replace("\\\\","\\")))
					{
						// The lookup collapses doubled backslashes, which paths built from tree
						// FullPath values can contain, so they match the paths stored in the XML.
						nodeIndex =5;
						nodeSelectIndex = 6;
					}
					else
					{
						nodeIndex=2;
						nodeSelectIndex = 3;
					}

					//put a try/catch here may be get the folder if its already there
					try
					{
						//look into hashTable first	
						 existingNode=(TreeNode)directories[foldername];
						// If the name is not in the table, the lookup gives null and the
						// dereference throws; either way the catch creates and adds a fresh node.
						if(existingNode.Text!="")
						{
							tnCurrNode = existingNode;
						}
						else
							throw new Exception("Some Error");
					}
					catch(Exception e)
					{
						tnCurrNode = new TreeNode(foldername, nodeIndex, nodeSelectIndex);
						l_tcCollection.Add(tnCurrNode);
					}
					// Only folders that have subfolders are descended into, and the grandchild
					// nodes give a node its expand box before it is opened. Access errors on one
					// subfolder are ignored so the rest still load.
					if(iLevel<=2)
					{
						try
						{
							string[] strSubSubDirs=Directory.GetDirectories(l_strTemp);
							if(strSubSubDirs.Length>0)
							{
								PopulateFolders(l_strTemp + "\\", tnCurrNode.Nodes, iLevel);
							}
						}
						catch(Exception e)
						{
						}
					}
				}
				return 1;
			}
			catch(Exception e1)
			{
				return 0;
			}
		}

		/// <summary>
		/// Fills the file list for the selected folder. The A: drive is re-read on every selection,
		/// its children cleared first, and the list is left empty if the drive cannot be read.
		/// </summary>
		private void OnSelectFolderView(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeView tree=(TreeView)sender;
			if(tree.SelectedNode.Text.Equals("My Computer") || tree.SelectedNode.Text.Equals("My USB"))
				return;
			TreeNode l_tnCurrNode = e.Node;
			if(m_tnRootNode == l_tnCurrNode)
			{
				InitListControl();
				return;
			}
			if(l_tnCurrNode.Text == "A:\\")
			{
				this.Cursor = Cursors.WaitCursor;
				e.Node.Nodes.Clear();
				InitListControl();
				TreeNodeCollection tncFolders = e.Node.Nodes;
				int result = PopulateFolders("A:\\", tncFolders, 1);
				this.Cursor = Cursors.Arrow;
				if(result == 0)
					return;
			}
			this.Cursor = Cursors.WaitCursor;
			PopulateListView(l_tnCurrNode);
			this.Cursor = Cursors.Arrow;

		}

		/// <summary>
		/// Drops FullPath up to the first separator (the My Computer part) and loads two levels
		/// below the expanding node; a path still holding a doubled backslash is passed as it is.
		/// </summary>
		private void m_tvFolderView_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			if(e.Node.FullPath.IndexOf("\\")>-1)
			{
				TreeNodeCollection tncFolders = e.Node.Nodes;
				PopulateFolders(e.Node.FullPath.Substring(e.Node.FullPath.IndexOf("\\")+1),tncFolders,1);	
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
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CreateJob));
			this.m_tvFolderView = new System.Windows.Forms.TreeView();
			this.m_imageListTreeView = new System.Windows.Forms.ImageList(this.components);
			this.button1 = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_lvFileView = new System.Windows.Forms.ListView();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.button2 = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_tvFolderView
			// 
			this.m_tvFolderView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_tvFolderView.CheckBoxes = true;
			this.m_tvFolderView.Dock = System.Windows.Forms.DockStyle.Left;
			this.m_tvFolderView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.m_tvFolderView.HideSelection = false;
			this.m_tvFolderView.ImageList = this.m_imageListTreeView;
			this.m_tvFolderView.Location = new System.Drawing.Point(3, 16);
			this.m_tvFolderView.Name = "m_tvFolderView";
			this.m_tvFolderView.Size = new System.Drawing.Size(224, 226);
			this.m_tvFolderView.Sorted = true;
			this.m_tvFolderView.TabIndex = 10;
			this.m_tvFolderView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.m_tvFolderView_AfterCheck);
			this.m_tvFolderView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnSelectFolderView);
			this.m_tvFolderView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.m_tvFolderView_BeforeExpand_1);
			// 
			// m_imageListTreeView
			// 
			this.m_imageListTreeView.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.m_imageListTreeView.ImageSize = new System.Drawing.Size(16, 16);
			this.m_imageListTreeView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageListTreeView.ImageStream")));
			this.m_imageListTreeView.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// button1
			// 
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button1.Location = new System.Drawing.Point(230, 253);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(80, 24);
			this.button1.TabIndex = 11;
			this.button1.Text = "Create Job";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(3, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(620, 25);
			this.label1.TabIndex = 12;
			this.label1.Text = "label1c";
			// 
			// progressBar1
			// 
			this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.progressBar1.Location = new System.Drawing.Point(3, 45);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(620, 16);
			this.progressBar1.TabIndex = 13;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.progressBar1);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupBox1.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox1.Location = new System.Drawing.Point(0, 278);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(626, 64);
			this.groupBox1.TabIndex = 14;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Status";
			// 
			// m_lvFileView
			// 
			this.m_lvFileView.AllowColumnReorder = true;
			this.m_lvFileView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_lvFileView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.m_lvFileView.FullRowSelect = true;
			this.m_lvFileView.HideSelection = false;
			this.m_lvFileView.Location = new System.Drawing.Point(232, 16);
			this.m_lvFileView.Name = "m_lvFileView";
			this.m_lvFileView.Size = new System.Drawing.Size(368, 226);
			this.m_lvFileView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.m_lvFileView.TabIndex = 15;
			this.m_lvFileView.View = System.Windows.Forms.View.Details;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.m_tvFolderView);
			this.groupBox2.Controls.Add(this.m_lvFileView);
			this.groupBox2.Font = new System.Drawing.Font("Arial", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.groupBox2.Location = new System.Drawing.Point(8, 3);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(608, 245);
			this.groupBox2.TabIndex = 16;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Folders";
			// 
			// button2
			// 
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.button2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.button2.Location = new System.Drawing.Point(317, 253);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(80, 24);
			this.button2.TabIndex = 17;
			this.button2.Text = "Cancel";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// CreateJob
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.groupBox2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CreateJob";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Create SYNC Job";
			this.SizeChanged += new System.EventHandler(this.CreateJob_SizeChanged);
			this.Load += new System.EventHandler(this.CreateJob_Load);
			this.VisibleChanged += new System.EventHandler(this.CreateJob_VisibleChanged);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Sizes the form from its MDI parent; when there is no parent, MdiParent is null, the
		/// exception is swallowed and the designer size stays.
		/// </summary>
		private void CreateJob_Load(object sender, System.EventArgs e)
		{
			try
			{
				this.Height=this.MdiParent.Height-187;
				this.Width=this.MdiParent.Width-15;
			}
			catch(Exception ex)
			{
			}
		}
		/// <summary>
		/// Returns the text after the last backslash by collecting characters from the end and
		/// reversing them: C:\Docs\Work gives Work, a path ending in a backslash gives an empty
		/// string, and a path with no backslash is returned whole.
		/// </summary>
		private string GetNameFromPath(string l_strPath)
		{
			string name = "";
			string l_strName = "";
			int i = l_strPath.Length;
			i--;
			for(;i>=0;i--)
			{
				if(l_strPath[i] == '\\')
				{
					break;
				}
				name = name+l_strPath[i];
			}

			i=name.Length;
			i--;
			for(;i>=0;i--)
			{
				l_strName = l_strName+name[i];
			}
			return l_strName;
		}

		/// <summary>
		/// This is the handler wired to BeforeExpand. For FullPath My Computer\C:\\Docs it passes
		/// C:\\Docs with level 1, so children and grandchildren are added just before the node
		/// opens; the root has no separator and is skipped.
		/// </summary>
		private void m_tvFolderView_BeforeExpand_1(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			if(e.Node.FullPath.IndexOf("\\")>-1)
			{
				TreeNodeCollection tncFolders = e.Node.Nodes;
				PopulateFolders(e.Node.FullPath.Substring(e.Node.FullPath.IndexOf("\\")+1),tncFolders,1);	
			}
		}

		/// <summary>
		/// Turns each checked folder into a job, writes the USB usbxml.xml once, then returns to
		/// the options form. The USB document is loaded before the loop so that each writeToUSBXML
		/// call adds to it in memory.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			int count=0;
			//all the Create a folder with dependable name
			//we are creating folders that are intended to be synced..
			
			//read checkees list and craete folders-fun!
			IDictionaryEnumerator  myEnumerator = checkedNodes.GetEnumerator();
			String machineName=System.Environment.MachineName;
			XmlDocument mainXmlDoc=new XmlDocument();

			String xmlData="<xsync><machine name=\""+machineName+"\">";

			if(File.Exists(OptionForm.USBDrive+"usbxml.xml"))
				mainXmlDoc.Load(OptionForm.USBDrive+"usbxml.xml");
			else
				mainXmlDoc.LoadXml("<xsync></xsync>");

			while ( myEnumerator.MoveNext() )
			{

				//Create a new folder for syncing..
				//Check if the folder in the hdd is not already synced..
				//if the usbxml file already exists on the HDD folder then folder is already synced..
				//
				FileInfo usbXMLFileHDD=new FileInfo(myEnumerator.Key.ToString()+"\\usbxml.xml");
				// A folder counts as already synced only when it has its own usbxml.xml,
				// readUSBXML found a key for it, and that key appears in the HDD file; if any one
				// of these is missing, a new job is made.
				if(usbXMLFileHDD.Exists && createKeyMap.ContainsKey(myEnumerator.Key.ToString()) && valueExistsInXml((string)createKeyMap[myEnumerator.Key.ToString()],myEnumerator.Key.ToString()+"\\usbxml.xml"))
				{
						MessageBox.Show(myEnumerator.Key.ToString()+" is already synced.");
				}
				else
				{
					count++;
					// The node text, the folder's own name, becomes the target folder name in the
					// USB drive root.
					String tgtFolder=OptionForm.USBDrive+checkedNodes[myEnumerator.Key.ToString()].ToString();
					//if the same folder name exists on the usb drive
					//we need to add timestamp so that folder does not conflict
					if(Directory.Exists(tgtFolder)==false)
					{
						Directory.CreateDirectory(tgtFolder);
					}
					else
					{
						// On a name clash, the long time string is appended with colons and spaces
						// removed: with 10:15:30 AM, the folder Work becomes Work101530AM. The
						// format follows the current culture.
						String timeToMinSec=System.DateTime.Now.ToLongTimeString();
						timeToMinSec=timeToMinSec.Replace(":","");
						timeToMinSec=timeToMinSec.Replace(" ","");
						tgtFolder=tgtFolder+timeToMinSec;
						Directory.CreateDirectory(tgtFolder);
					}
					//HDD can have long folder names..so need underlying name for future
					//which is retrieved right from the HDD by comparing paths
					String cpHDD=myEnumerator.Key.ToString();
					//synced folders string is used for notifying user at the end of process
					syncedFolders+=cpHDD+"\n";
					currentDirToSync = cpHDD.Substring(0,cpHDD.LastIndexOf("\\"));
					
					//Creating an ini file for HDD and USB Folders.
					DirectoryInfo dir = new DirectoryInfo(myEnumerator.Key.ToString());

					// Desktop.ini gives the USB copy an icon and an InfoTip holding the HDD path;
					// the shell applies it only to folders marked System or ReadOnly, hence the
					// folder attribute set below.
					StreamWriter usbIniFile=new StreamWriter(tgtFolder+"\\Desktop.ini",false);
					usbIniFile.Write("[.ShellClassInfo]\r\nIconFile=%SystemRoot%\\TemporaryFiles\\USBSuite\\sync_ico.ico \r\nIconIndex=0\r\nInfoTip=\""+myEnumerator.Key.ToString().Replace("\\\\","\\")+"\"");
					usbIniFile.Close();

					FileInfo f = new FileInfo(tgtFolder+"\\Desktop.ini");

					//Hidden +System
					f.Attributes |= FileAttributes.System;
					f.Attributes |= FileAttributes.Hidden;

					DirectoryInfo dirSetAtt=new DirectoryInfo(tgtFolder);
					dirSetAtt.Attributes |= FileAttributes.System;


					// Copies the folder tree into the target before any record is written.
					getAllDirList(dir,tgtFolder);

					//after everything is done create a xml and stick it on usb
					string cDateTime=System.DateTime.Now.Ticks.ToString();
					
					// The FolderKey is the current tick count. The same key goes into the HDD file
					// here and into the USB record through writeToUSBXML, and valueExistsInXml
					// later matches on it. Paths are escaped because this record is built as raw
					// text.
					xmlData="<machine name=\""+machineName+"\">";

					xmlData=xmlData+"<HDDfolder>"+System.Security.SecurityElement.Escape(myEnumerator.Key.ToString())+"</HDDfolder>";
					xmlData=xmlData+"<USBfolder>"+System.Security.SecurityElement.Escape(tgtFolder)+"</USBfolder>";
					xmlData=xmlData+"<FolderKey>"+cDateTime+"</FolderKey>";

					xmlData+="</machine>";
					//CHECK IF USBXML EXISTS ON HDD IN THE DIRECTORY.
					//IF YES THEN READ AND APPEND ELSE ADD NEW

					if(File.Exists(myEnumerator.Key.ToString()+"\\usbxml.xml"))
					{
						FileInfo fileChange=new FileInfo(myEnumerator.Key.ToString()+"\\usbxml.xml");
						// A ReadOnly file left by an earlier job would block rewriting, so the
						// attributes are cleared first and set again further down.
						fileChange.Attributes &= ~FileAttributes.ReadOnly;
						fileChange.Attributes &= ~FileAttributes.Hidden;
						fileChange.Attributes &= ~FileAttributes.System;

						//Single machine existing file append new Info
						XmlDocument hddXmlDoc=new XmlDocument();
						hddXmlDoc.Load(myEnumerator.Key.ToString()+"\\usbxml.xml");

						
						// The new machine element is appended under the existing root, so earlier
						// records in the file stay.
						XmlDocumentFragment fragment = hddXmlDoc.CreateDocumentFragment();
	
						fragment.InnerXml = xmlData;
						hddXmlDoc.DocumentElement.AppendChild(fragment);

						XmlTextWriter xmlFile=new XmlTextWriter(myEnumerator.Key.ToString()+"\\usbxml.xml",null); 
						xmlFile.Formatting=Formatting.Indented;
						hddXmlDoc.WriteContentTo(xmlFile); 
						xmlFile.Close(); 

					}
					else
					{
						// There is no file yet, so the record is wrapped in a new xsync root.
						StreamWriter xmlFile=new StreamWriter(myEnumerator.Key.ToString()+"\\usbxml.xml",false);
						xmlData="<xsync>"+xmlData+"</xsync>";
						xmlFile.Write(xmlData);
						xmlFile.Close();
					}

					//CHECK IF DESKTOP INI FILE EXISTS ON HDD IN THE DIRECTORY.IF NO THEN ADD NEW

					if(!File.Exists(myEnumerator.Key.ToString()+"\\Desktop.ini"))
					{
						// An existing Desktop.ini in the HDD folder is left untouched.
						StreamWriter iniFile=new StreamWriter(myEnumerator.Key.ToString()+"\\Desktop.ini",false);
						String iniText="[.ShellClassInfo]\r\nIconFile=%SystemRoot%\\TemporaryFiles\\USBSuite\\sync_ico.ico \r\nIconIndex=0\r\nInfoTip=\"Folder is marked for SYNC\"";
						iniFile.Write(iniText);
						iniFile.Close();

						//set attribute hidden & system
						FileInfo fileInfo=new FileInfo(myEnumerator.Key.ToString()+"\\Desktop.ini");
						fileInfo.Attributes |= FileAttributes.System;
						fileInfo.Attributes |= FileAttributes.Hidden;

						//Set attribute system
						DirectoryInfo dirInfoSetAtt=new DirectoryInfo(myEnumerator.Key.ToString());
						dirInfoSetAtt.Attributes |= FileAttributes.System;
					}

					// Whether the file is new or appended to, the HDD record file ends up hidden,
					// system and read-only.
					FileInfo usbXMLFile=new FileInfo(myEnumerator.Key.ToString()+"\\usbxml.xml");
					usbXMLFile.Attributes |= FileAttributes.System;
					usbXMLFile.Attributes |= FileAttributes.Hidden;
					usbXMLFile.Attributes |= FileAttributes.ReadOnly;

					//once the underlying directories have been sync'ed update the usb and hdd xml
					writeToUSBXML(cpHDD, tgtFolder,cDateTime,mainXmlDoc);
				}
			}

			// The USB file is rewritten only if at least one job was created; as with the HDD
			// file, its attributes are cleared before writing and set again after.
			if(count>0)
			{
				FileInfo mainXML=new FileInfo(OptionForm.USBDrive+"usbxml.xml");
				if(File.Exists(OptionForm.USBDrive+"usbxml.xml"))
				{
					mainXML.Attributes &= ~FileAttributes.ReadOnly;
					mainXML.Attributes &= ~FileAttributes.Hidden;
					mainXML.Attributes &= ~FileAttributes.System;
				}

				XmlTextWriter xmlWriter=new XmlTextWriter(OptionForm.USBDrive+"usbxml.xml",null); 
				try
				{
					xmlWriter.Formatting=Formatting.Indented;
					mainXmlDoc.WriteContentTo(xmlWriter); 
				}
				finally
				{
					xmlWriter.Close(); 
				}
							
				mainXML.Attributes |= FileAttributes.ReadOnly;
				mainXML.Attributes |= FileAttributes.Hidden;
				mainXML.Attributes |= FileAttributes.System;
				
			}
			progressBar1.Value=0;
			label1.Text=count.ToString()+" Synch job(s) created.";
			MessageBox.Show(syncedFolders+"\n"+count.ToString()+" Synch job(s) created.");
			// Drops this form from MDIParent.panelHash, then either calls hideAllPanels with the
			// existing options form or creates, registers and shows a new one.
			MDIParent.panelHash.Remove(MDIParent.objCreateJob);

			if(MDIParent.panelHash.ContainsKey(MDIParent.frm) == true)
			{
				MDIParent.hideAllPanels(MDIParent.frm);
			}
			else
			{
				MDIParent.frm = new OptionForm();
				MDIParent.frm.MdiParent=this.MdiParent;
				MDIParent.panelHash.Add(MDIParent.frm,1);
				MDIParent.frm.Show();
			}
			MDIParent mdiParent=(MDIParent)this.MdiParent;
			// Runs after the copies, so the free-space indicator includes the data just written.
			mdiParent.refreshFreeSpaceIndicator();
			this.Close();

		}
		/// <summary>
		/// Appends to the root of xd a machine element for this computer, with HDDfolder, USBfolder
		/// and FolderKey children in the order readUSBXML expects. Only the in-memory document
		/// changes; button1_Click saves it, and InnerText escapes the values.
		/// </summary>
		private void writeToUSBXML(String hddPath, String USBPath,String fKey,XmlDocument xd)
		{
			XmlElement machineNode=xd.CreateElement("machine");
			machineNode.SetAttribute("name",System.Environment.MachineName);	
			XmlElement HDDfolder=xd.CreateElement("HDDfolder");
			HDDfolder.InnerText=hddPath;
			machineNode.AppendChild(HDDfolder);
			XmlElement USBfolder=xd.CreateElement("USBfolder");
			USBfolder.InnerText=USBPath;
			machineNode.AppendChild(USBfolder);
			XmlElement FolderKey=xd.CreateElement("FolderKey");
			FolderKey.InnerText=fKey;
			machineNode.AppendChild(FolderKey);
			xd.DocumentElement.AppendChild(machineNode);
		}

		/// <summary>
		/// Recursively copies dirX into tgtFolder, overwriting files of the same name. It skips
		/// usbxml.xml and Desktop.ini so the sync metadata is not copied, and creates each
		/// subfolder before descending into it.
		/// </summary>
		private void getAllDirList(DirectoryInfo dirX, String tgtFolder)
		{
			//1.Get list of dirs in current folder
			DirectoryInfo[] subDirsInCurrFolder=dirX.GetDirectories();
			string tempPath="";
			// The subfolder list is read before the try, so a failure there reaches the caller.
			// Errors inside the try are shown in a message box and end this folder's copy,
			// including its remaining subfolders.
			try
			{
				//2. Get list of files in current folder
				FileInfo[] fileListInCurrFolder=dirX.GetFiles();
				tempPath=tgtFolder;
				//3. Copy each file in the source folder
				label1.Text="Copying files to \n "+ tempPath;
				//creating a progress bar
				if(fileListInCurrFolder.Length>0)
					progressBar1.Step=(100/(fileListInCurrFolder.Length));
				// The step is 100 divided by the file count: with 3 files it is 33 and the bar
				// ends at 99; above 100 files it is 0 and the bar stays empty.
				progressBar1.Value=0;
				foreach(FileInfo finfo in fileListInCurrFolder)
				{
					if(!finfo.Name.Equals("usbxml.xml") && !finfo.Name.Equals("Desktop.ini"))
					{
						label1.Text="Copying "+finfo.Name;
						// DoEvents lets the label and bar repaint, since the copy runs on the UI
						// thread.
						System.Windows.Forms.Application.DoEvents();
						File.Copy(finfo.FullName,tempPath+"\\"+finfo.Name,true);
					}
					progressBar1.Value+=progressBar1.Step;
					System.Windows.Forms.Application.DoEvents();
				}

				//4.create corressponding directories if
				//does not exist and make
				foreach(DirectoryInfo dirO in subDirsInCurrFolder)
				{
					// Gives the subfolder's relative name: for C:\Docs\Work under C:\Docs it is
					// Work, so the target becomes tgtFolder\Work.
					string sPath=dirO.FullName.Substring(dirX.FullName.Length+1,dirO.FullName.Length-dirX.FullName.Length-1);
					tempPath=tgtFolder+"\\"+sPath;
					Directory.CreateDirectory(tempPath);
					this.getAllDirList(dirO,tempPath);
				}
			}
			catch(Exception oExp)
			{
				MessageBox.Show(oExp.Message);
			}
		}
		/// <summary>
		/// Clear removes columns as well as items, so the four columns are added back each time.
		/// </summary>
		protected void InitListControl()
		{
			//Clean up all columns and contents
			m_lvFileView.Clear();
			//Create columns for Name, Size and Last Modification Time columns
			m_lvFileView.Columns.Add("Name", 90, HorizontalAlignment.Left);
			m_lvFileView.Columns.Add("Size", 70, HorizontalAlignment.Right);
			m_lvFileView.Columns.Add("Created", 90, HorizontalAlignment.Left);
			m_lvFileView.Columns.Add("Modified", 90, HorizontalAlignment.Left);
		}
		/// <summary>
		/// Lists the files of the node's folder. The path is FullPath with doubled backslashes
		/// collapsed and everything up to the first separator dropped, so My Computer\C:\\Docs
		/// becomes C:\Docs. An empty path is reported as an unconnected USB drive.
		/// </summary>
		protected void PopulateListView(TreeNode l_tnCurrNode)
		{
			this.Cursor = Cursors.WaitCursor;
			InitListControl();
			string l_strPath = l_tnCurrNode.FullPath;
			l_strPath=l_strPath.Replace("\\\\","\\");
			int index = l_strPath.IndexOf("\\")+1;
			l_strPath = l_strPath.Substring(index,l_strPath.Length-index);
			try
			{
				if(Directory.Exists(l_strPath)==false)
				{
					this.Cursor = Cursors.Arrow;
					String s="Directory or Path "+ l_strPath+" doesn't exist";
					if(l_strPath=="")
					{
						MessageBox.Show("USB Drive not connected.","Windows Explorer - Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					}
					else
					{
						MessageBox.Show(s ,"Windows Explorer - Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
					}
					m_tvFolderView.Parent.Focus();
					return;
				}
				string[] strFilesInside = Directory.GetFiles(l_strPath);
				int l_nCount = 0;
				string itemName = "";
				string[] strSubItems = new string[4];
				long l_llFileLen = 0;
				foreach(string f in strFilesInside)
				{
					itemName = f;
					// pagefile.sys gets an all-unknown row, and its size and dates are never read.
					if(!GetNameFromPath(itemName).ToUpper().Equals("PAGEFILE.SYS"))
					{
						DateTime oDateCreated = File.GetCreationTime(f);
						DateTime oDateModified = File.GetLastWriteTime(f);
						FileInfo tempFile=new FileInfo(f);
						l_llFileLen = tempFile.Length;
						itemName = GetNameFromPath(itemName);
						strSubItems[0] = itemName;
						strSubItems[1] = ConvertFileLenToKB(l_llFileLen);
						// Dates are shown as day/month/year hour:minute:second with no zero
						// padding.
						strSubItems[2] = oDateCreated.Day.ToString()+"/"+oDateCreated.Month.ToString()+"/"+oDateCreated.Year.ToString()+" "+oDateCreated.Hour.ToString()+":"+oDateCreated.Minute.ToString()+":"+oDateCreated.Second.ToString();
						strSubItems[3] = oDateModified.Day.ToString()+"/"+oDateModified.Month.ToString()+"/"+oDateModified.Year.ToString()+" "+oDateModified.Hour.ToString()+":"+oDateModified.Minute.ToString()+":"+oDateModified.Second.ToString();
					}
					else
					{
						strSubItems[0] = "unknown";
						strSubItems[1] = "unknown";
						strSubItems[2] = "unknown";
						strSubItems[3] = "unknown";
					}

					// The constructor builds sub-items from the array's strings, so reusing the
					// array on the next pass leaves earlier rows as they are.
					ListViewItem item = new ListViewItem(strSubItems, 0);
					m_lvFileView.Items.Add(item);
					l_nCount++;
				}
				this.Cursor = Cursors.Arrow;
			}
			catch(IOException ex)
			{
				this.Cursor = Cursors.Arrow;
				String s = "Error Occured while accessing directory " + l_strPath;
				s = s + "\nError Message :" + ex;
				MessageBox.Show(s ,"Windows Explorer - Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
				m_tvFolderView.Parent.Focus();
				return;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message,"Windows Explorer - Error",MessageBoxButtons.OK,MessageBoxIcon.Stop);
			}
		}
		/// <summary>
		/// Counts whole kilobytes by subtracting 1024 while the size exceeds 1024: 5000 bytes gives
		/// 4 KB, and 2,000,000 gives 1,953 KB. A size of 1024 or less is shown as bytes with no
		/// unit, so 1024 shows 1,024.
		/// </summary>
		protected string ConvertFileLenToKB(long ll_FileSize)
		{
			string s = "";
			int MAX = 1024;
			int n = 0;
			while(ll_FileSize > MAX)
			{
				ll_FileSize = ll_FileSize - MAX;
				n++;
			}
			if(n>0)
				s = n.ToString();
			else
				s = ll_FileSize.ToString();
			s = FormatString(s);
			if(n>0)
				s = s + " KB";
			return s;
		}

		/// <summary>
		/// Builds the string reversed, adding a comma after every third digit that has more digits
		/// before it, then reverses it back, e.g. "1234" gives "1,234" and "123456" gives "123,456".
		/// </summary>
		protected string FormatString(string l_strInput)
		{
			int i = 0;
			int index = 0;
			int digCount = 1;
			string reversed = "";

			i = l_strInput.Length;
			i--;
			while(i >= 0)
			{
				reversed = reversed + l_strInput[i];
				if(digCount % 3 == 0 && i > 0)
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
			for(; index >= 0; index--)
				formatted = formatted + reversed[index];
			return formatted;
		}

		/// <summary>
		/// Keeps checkedNodes in step with the tick boxes. Substring(12) drops the My Computer
		/// prefix and its separator, then doubled backslashes are collapsed, so My
		/// Computer\C:\\Docs becomes C:\Docs. A three-character path is a drive root such as C:\,
		/// which is unticked again; that fires this handler once more, and the removal of the
		/// absent key is ignored by Hashtable.
		/// </summary>
		private void m_tvFolderView_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			string tempPath=e.Node.FullPath;
			if(tempPath == "My Computer")return;
			tempPath=tempPath.Substring(12,tempPath.Length-12);
			tempPath=tempPath.Replace("\\\\","\\");
			if(e.Node.Checked == true)
			{
				try
				{
					if(tempPath.Length==3)
					{
						MessageBox.Show("You cannot SYNC an entire Hard disk!");
						e.Node.Checked = false;
						return;
					}
					// Add throws if the path is already present; the catch then overwrites the
					// value instead.
					checkedNodes.Add(tempPath,e.Node.Text);
				}
				catch(Exception ex)
				{
					checkedNodes[tempPath]=e.Node.Text;
				}
			}
			else
			{
				checkedNodes.Remove(tempPath);
			}
		}

		/// <summary>
		/// Lays out the controls from the form size: both buttons sit 89 pixels above the bottom
		/// edge on either side of the centre, the status box sits 124 pixels up, and the folder box
		/// reaches to 8 pixels above the buttons.
		/// </summary>
		private void CreateJob_SizeChanged(object sender, System.EventArgs e)
		{
			groupBox2.Width=this.Width-20;
			button1.Location=new Point(this.Width/2-84,this.Height-89);
			button2.Location=new Point(this.Width/2+3,this.Height-89);
			groupBox1.Top=this.Height-124;
			groupBox1.Width=this.Width-74;
			groupBox2.Height=button1.Top-8;
			m_lvFileView.Height=m_tvFolderView.Height;
			m_lvFileView.Width=groupBox2.Width-245;
		}

		/// <summary>
		/// Stops the timer on its first tick, so each start yields one tick.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			timer1.Stop();
			timer1.Enabled=false;
		}

		private void CreateJob_VisibleChanged(object sender, System.EventArgs e)
		{
			// Each time the form becomes focusable again the maps are read and the tree rebuilt so
			// synced folders show their icon; the rebuilt tree has nothing ticked, so neither has
			// the table.
			Form form = (Form)sender;
			if(form.CanFocus)
			{
				checkedNodes.Clear();
				readUSBXML(1);
				PopulateTreeView();
			}
		}

		/// <summary>
		/// Leaves without creating jobs and restores the options form the same way button1_Click
		/// does.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			MDIParent.panelHash.Remove(MDIParent.objCreateJob);
			
			if(MDIParent.panelHash.ContainsKey(MDIParent.frm) == true)
			{
				MDIParent.hideAllPanels(MDIParent.frm);
			}
			else
			{
				MDIParent.frm = new OptionForm();
				MDIParent.frm.MdiParent=this.MdiParent;
				MDIParent.panelHash.Add(MDIParent.frm,1);
				MDIParent.frm.Show();
			}
			this.Close();
		}
	}
}
