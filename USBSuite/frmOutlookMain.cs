/*
 * A borderless form shows three picture buttons, each swapping between a normal and a hover image
 * from one image list, beside three static side images. The port and sync buttons each replace a
 * child form held in a static field on MDIParent, show it under this form's MDI parent, register
 * it in MDIParent.panelHash with a number, and pass it to MDIParent.hideAllPanels. The launch
 * button builds a helper from MDIParent.CONST_PST_FILE_PATH, which Load sets, so Load has to run
 * before a launch click. Resize recenters every control from the form's current size.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace USB_Suite
{
	public class frmOutlookMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pbPortOutlook;
		private System.Windows.Forms.PictureBox pbLaunchOutlook;
		private System.Windows.Forms.ImageList imgLstOutlookMain;
		/// <summary>
		/// pictureBox1 to pictureBox3 get no event handlers; they are only placed, here and in
		/// Resize.
		/// </summary>
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.PictureBox pictureBox3;
		private System.Windows.Forms.PictureBox pbSyncOutlook;
		/// <summary>
		/// Owns the image list, so disposing it in Dispose also disposes the image list.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Private Methods

		/// <summary>
		/// Image list layout: even indexes are the normal button images, and the odd index after
		/// each is its hover image.
		/// </summary>
		private void resetImages()
		{
			// These three indexes restore every button at once, whichever one was hovered.
			pbPortOutlook.Image = imgLstOutlookMain.Images[0];
			pbLaunchOutlook.Image = imgLstOutlookMain.Images[2];
			pbSyncOutlook.Image = imgLstOutlookMain.Images[4];
		}
		private void setImage(PictureBox pb, int imgIndex)
		{
			// Resetting first means at most one button shows its hover image.
			resetImages();
			// Handlers pass the hover indexes 1, 3 and 5, so the image list must hold at least six
			// images.
			pb.Image = imgLstOutlookMain.Images[imgIndex];
		}
		#endregion

		#region Methods For Class Support

		public frmOutlookMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmOutlookMain));
			this.pbPortOutlook = new System.Windows.Forms.PictureBox();
			this.pbLaunchOutlook = new System.Windows.Forms.PictureBox();
			this.imgLstOutlookMain = new System.Windows.Forms.ImageList(this.components);
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.pbSyncOutlook = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// pbPortOutlook
			// 
			this.pbPortOutlook.Image = ((System.Drawing.Image)(resources.GetObject("pbPortOutlook.Image")));
			this.pbPortOutlook.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pbPortOutlook.Location = new System.Drawing.Point(161, 67);
			this.pbPortOutlook.Name = "pbPortOutlook";
			this.pbPortOutlook.Size = new System.Drawing.Size(168, 65);
			this.pbPortOutlook.TabIndex = 20;
			this.pbPortOutlook.TabStop = false;
			this.pbPortOutlook.Click += new System.EventHandler(this.pbPortOutlook_Click);
			this.pbPortOutlook.MouseEnter += new System.EventHandler(this.pbPortOutlook_MouseEnter);
			this.pbPortOutlook.MouseLeave += new System.EventHandler(this.pbPortOutlook_MouseLeave);
			// 
			// pbLaunchOutlook
			// 
			this.pbLaunchOutlook.Image = ((System.Drawing.Image)(resources.GetObject("pbLaunchOutlook.Image")));
			this.pbLaunchOutlook.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pbLaunchOutlook.Location = new System.Drawing.Point(161, 131);
			this.pbLaunchOutlook.Name = "pbLaunchOutlook";
			this.pbLaunchOutlook.Size = new System.Drawing.Size(168, 65);
			this.pbLaunchOutlook.TabIndex = 19;
			this.pbLaunchOutlook.TabStop = false;
			this.pbLaunchOutlook.Click += new System.EventHandler(this.pbLaunchOutlook_Click);
			this.pbLaunchOutlook.MouseEnter += new System.EventHandler(this.pbLaunchOutlook_MouseEnter);
			this.pbLaunchOutlook.MouseLeave += new System.EventHandler(this.pbLaunchOutlook_MouseLeave);
			// 
			// imgLstOutlookMain
			// 
			this.imgLstOutlookMain.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imgLstOutlookMain.ImageSize = new System.Drawing.Size(155, 65);
			this.imgLstOutlookMain.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgLstOutlookMain.ImageStream")));
			this.imgLstOutlookMain.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox1.Location = new System.Drawing.Point(337, 67);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(128, 65);
			this.pictureBox1.TabIndex = 21;
			this.pictureBox1.TabStop = false;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox2.Location = new System.Drawing.Point(337, 139);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(128, 64);
			this.pictureBox2.TabIndex = 22;
			this.pictureBox2.TabStop = false;
			// 
			// pictureBox3
			// 
			this.pictureBox3.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox3.Image")));
			this.pictureBox3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pictureBox3.Location = new System.Drawing.Point(337, 203);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(128, 72);
			this.pictureBox3.TabIndex = 24;
			this.pictureBox3.TabStop = false;
			// 
			// pbSyncOutlook
			// 
			this.pbSyncOutlook.Image = ((System.Drawing.Image)(resources.GetObject("pbSyncOutlook.Image")));
			this.pbSyncOutlook.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.pbSyncOutlook.Location = new System.Drawing.Point(161, 203);
			this.pbSyncOutlook.Name = "pbSyncOutlook";
			this.pbSyncOutlook.Size = new System.Drawing.Size(168, 65);
			this.pbSyncOutlook.TabIndex = 23;
			this.pbSyncOutlook.TabStop = false;
			this.pbSyncOutlook.Click += new System.EventHandler(this.pbSyncOutlook_Click);
			this.pbSyncOutlook.MouseEnter += new System.EventHandler(this.pbSyncOutlook_MouseEnter);
			this.pbSyncOutlook.MouseLeave += new System.EventHandler(this.pbSyncOutlook_MouseLeave);
			// 
			// frmOutlookMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(236)), ((System.Byte)(233)), ((System.Byte)(216)));
			this.ClientSize = new System.Drawing.Size(626, 342);
			this.Controls.Add(this.pictureBox3);
			this.Controls.Add(this.pbSyncOutlook);
			this.Controls.Add(this.pbLaunchOutlook);
			this.Controls.Add(this.pbPortOutlook);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.pictureBox2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmOutlookMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "frmOutlookMain";
			this.Resize += new System.EventHandler(this.frmOutlookMain_Resize);
			this.Load += new System.EventHandler(this.frmOutlookMain_Load);
			this.ResumeLayout(false);

		}
		#endregion
		#region Event Handlers

		private void pbLaunchOutlook_Click(object sender, System.EventArgs e)
		{
			// The path is the one Load computed; the 0 is passed through as it stands.
			MSOutlookHelper.MSOutlookHelper objOutlook = new MSOutlookHelper.MSOutlookHelper(MDIParent.CONST_PST_FILE_PATH, 0);
			objOutlook.LaunchOutlook();
		}

		private void pbLaunchOutlook_MouseEnter(object sender, System.EventArgs e)
		{
			// The cast holds because this handler is only attached to PictureBox controls.
			setImage((PictureBox)sender, 3);
		}

		private void pbLaunchOutlook_MouseLeave(object sender, System.EventArgs e)
		{
			// Resets all three buttons, not just the sender, which also clears any hover image
			// left on another button.
			resetImages();
		}

		private void pbPortOutlook_Click(object sender, System.EventArgs e)
		{
			// Only one port form is kept. Any earlier one is closed and disposed before a new one
			// is made.
			if (MDIParent.objOutlookPort != null)
			{
				MDIParent.objOutlookPort.Close();
				MDIParent.objOutlookPort.Dispose();
				MDIParent.objOutlookPort = null;
			}

			// Shown under this form's MdiParent, so the new form is a sibling child window rather
			// than a child of this form.
			MDIParent.objOutlookPort = new frmOutlookPort();
			MDIParent.objOutlookPort.MdiParent = this.MdiParent;
			MDIParent.objOutlookPort.Show();
			// Each click adds a fresh form instance as the key.
			MDIParent.panelHash.Add(MDIParent.objOutlookPort, 31);
			MDIParent.hideAllPanels(MDIParent.objOutlookPort);
		}

		private void pbPortOutlook_MouseEnter(object sender, System.EventArgs e)
		{
			setImage((PictureBox)sender, 1);
		}

		private void pbPortOutlook_MouseLeave(object sender, System.EventArgs e)
		{
			resetImages();
		}

		private void pbSyncOutlook_Click(object sender, System.EventArgs e)
		{
			// Same replace, show and register order as the port button, but the form is registered
			// with 32 instead of 31.
			if (MDIParent.objOutlookSync != null)
			{
				MDIParent.objOutlookSync.Close();
				MDIParent.objOutlookSync.Dispose();
				MDIParent.objOutlookSync = null;
			}

			MDIParent.objOutlookSync = new frmOutlookSync();
			MDIParent.objOutlookSync.MdiParent = this.MdiParent;
			MDIParent.objOutlookSync.Show();
			MDIParent.panelHash.Add(MDIParent.objOutlookSync, 32);
			MDIParent.hideAllPanels(MDIParent.objOutlookSync);
		}

		private void pbSyncOutlook_MouseEnter(object sender, System.EventArgs e)
		{
			setImage((PictureBox)sender, 5);
		}

		private void pbSyncOutlook_MouseLeave(object sender, System.EventArgs e)
		{
			resetImages();
		}
		#endregion

		#region Form_Events

		private void frmOutlookMain_Load(object sender, System.EventArgs e)
		{
			// Replaces the designer images with the image list's normal images, so buttons match
			// what MouseLeave later restores.
			resetImages();
			// Load must run before the launch button is used, because the launch click reads this
			// path. USBDrive is joined with no separator, so it has to end in a backslash: "E:\"
			// gives "E:\USBSuite\Outlook\<name>.pst".
			MDIParent.CONST_PST_FILE_PATH = MDIParent.USBDrive + @"USBSuite\Outlook\" + MDIParent.CONST_PST_FILE_NAME + ".pst";
			
			// Creates the folder the mail store path points into when it is missing, so the client
			// has somewhere to write the file.
			if (!System.IO.Directory.Exists(MDIParent.USBDrive + @"USBSuite\Outlook"))
				System.IO.Directory.CreateDirectory(MDIParent.USBDrive + @"USBSuite\Outlook");
		}


		#endregion

		private void groupBox1_Enter(object sender, System.EventArgs e)
		{
		
		}

		private void frmOutlookMain_Resize(object sender, System.EventArgs e)
		{
			// With a 626x342 form this puts the port button at (161, 71). Launch follows at Y 135,
			// one pixel up into it, and sync at Y 207. The side images start at X 337 (161+168+8).
			pbPortOutlook.Location = new Point(Width / 2 - 152, Height / 2 - 100);
			pbLaunchOutlook.Location = new Point(pbPortOutlook.Location.X, pbPortOutlook.Location.Y + pbPortOutlook.Height - 1);
			pbSyncOutlook.Location = new Point(pbPortOutlook.Location.X, pbLaunchOutlook.Location.Y + pbLaunchOutlook.Height + 7);

			pictureBox1.Location = new Point(pbPortOutlook.Location.X + pbPortOutlook.Width + 8, pbPortOutlook.Location.Y);
			pictureBox2.Location = new Point(pictureBox1.Location.X, pictureBox1.Location.Y + pictureBox1.Height + 7);
			// Unlike pictureBox2, which sits 7 pixels below pictureBox1, this one has no gap: at
			// 626x342, pictureBox1 is at Y 71 with height 65, pictureBox2 is at 143 with height
			// 64, so pictureBox3 lands at 207, level with the sync button.
			pictureBox3.Location = new Point(pictureBox1.Location.X, pictureBox2.Location.Y + pictureBox2.Height);
		}
	}
}
