/*
 * A borderless options form shows six picture boxes in a grid that is re-centred on every resize.
 * Three of them (1, 2 and 5) act as buttons, swapping images from imageList1 on hover. Clicking
 * box 1 or box 5 replaces the profileCreator or PasswordManager held in MDIParent's static fields
 * with a new MDI child, registers it in panelHash and passes it to hideAllPanels. Clicking box 2
 * starts a browser process. Closing or hiding the form clears MDIParent.blPMOption.
 */
namespace USB_Suite
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    public class PM_options : Form
    {
        /// <summary>
        /// The image list is created with this container, so disposing components in Dispose also
        /// releases the list.
        /// </summary>
        private IContainer components;
        private ImageList imageList1;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private PictureBox pictureBox3;
        private PictureBox pictureBox4;
        private PictureBox pictureBox5;
        private PictureBox pictureBox6;

        public PM_options()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The container is released only on an explicit dispose, when disposing is true; the base
        /// call runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Each image is looked up by the key "&lt;control name&gt;.Image" in this form's
        /// resources. The locations set here are replaced by PM_options_Resize. MinimumSize matches
        /// the 626x342 client size, so the grid is never laid out in a smaller window.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager aResourceManager = new System.Resources.ResourceManager(typeof(PM_options));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.pictureBox6 = new System.Windows.Forms.PictureBox();
            base.SuspendLayout();
            this.pictureBox1.Image = (System.Drawing.Image) aResourceManager.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new System.Drawing.Point(0xa9, 0x49);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(0xa8, 0x30);
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new System.EventHandler(this.pictureBox1_Click);
            this.pictureBox1.MouseEnter += new System.EventHandler(this.pictureBox1_MouseEnter);
            this.pictureBox1.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(0xa7, 0x41);
            this.imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer) aResourceManager.GetObject("imageList1.ImageStream");
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.pictureBox2.Image = (System.Drawing.Image) aResourceManager.GetObject("pictureBox2.Image");
            this.pictureBox2.Location = new System.Drawing.Point(0xa9, 0x91);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(0xa8, 0x30);
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new System.EventHandler(this.pictureBox2_Click);
            this.pictureBox2.MouseEnter += new System.EventHandler(this.pictureBox2_MouseEnter);
            this.pictureBox2.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.pictureBox3.Image = (System.Drawing.Image) aResourceManager.GetObject("pictureBox3.Image");
            this.pictureBox3.Location = new System.Drawing.Point(0x153, 0x49);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(120, 0x38);
            this.pictureBox3.TabIndex = 4;
            this.pictureBox3.TabStop = false;
            this.pictureBox4.Image = (System.Drawing.Image) aResourceManager.GetObject("pictureBox4.Image");
            this.pictureBox4.Location = new System.Drawing.Point(0x153, 0x91);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(120, 0x38);
            this.pictureBox4.TabIndex = 5;
            this.pictureBox4.TabStop = false;
            this.pictureBox5.Image = (System.Drawing.Image) aResourceManager.GetObject("pictureBox5.Image");
            this.pictureBox5.Location = new System.Drawing.Point(170, 0xd0);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(0xa8, 0x30);
            this.pictureBox5.TabIndex = 8;
            this.pictureBox5.TabStop = false;
            this.pictureBox5.Click += new System.EventHandler(this.pictureBox5_Click);
            this.pictureBox5.MouseEnter += new System.EventHandler(this.pictureBox5_MouseEnter);
            this.pictureBox5.MouseLeave += new System.EventHandler(this.pictureBox1_MouseLeave);
            this.pictureBox6.Image = (System.Drawing.Image) aResourceManager.GetObject("pictureBox6.Image");
            this.pictureBox6.Location = new System.Drawing.Point(340, 0xd0);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new System.Drawing.Size(120, 0x38);
            this.pictureBox6.TabIndex = 9;
            this.pictureBox6.TabStop = false;
            base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.FromArgb(0xec, 0xe9, 0xd8);
            base.ClientSize = new System.Drawing.Size(0x272, 0x156);
            base.Controls.Add(this.pictureBox6);
            base.Controls.Add(this.pictureBox5);
            base.Controls.Add(this.pictureBox4);
            base.Controls.Add(this.pictureBox3);
            base.Controls.Add(this.pictureBox2);
            base.Controls.Add(this.pictureBox1);
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            base.MinimumSize = new System.Drawing.Size(0x272, 0x156);
            base.Name = "PM_options";
            this.Text = "PM_options";
            base.Resize += new System.EventHandler(this.PM_options_Resize);
            base.Closing += new System.ComponentModel.CancelEventHandler(this.PM_options_Closing);
            base.Load += new System.EventHandler(this.PM_options_Load);
            base.VisibleChanged += new System.EventHandler(this.PM_options_VisibleChanged);
            base.ResumeLayout(false);
        }
        private void pictureBox5_Click(object sender, EventArgs e)
        {
            // The previous manager is closed and disposed so that only one instance stays
            // referenced.
            if (MDIParent.pm != null)
            {
                MDIParent.pm.Close();
                MDIParent.pm.Dispose();
            }
            // The new instance goes into MDIParent's static field, which is where the null check
            // above finds it on the next click.
            MDIParent.pm = new PasswordManager();
            MDIParent.pm.MdiParent = this.MdiParent;
            MDIParent.pm.Show();
            // The key check keeps a reopened form from being added to panelHash twice.
            if (!MDIParent.panelHash.ContainsKey(MDIParent.pm))
            {
                MDIParent.panelHash.Add(MDIParent.pm, 1);
            }
            // Called after Show so the new form is already a visible MDI child when the other
            // panels are hidden.
            MDIParent.hideAllPanels(MDIParent.pm);
            // The location is set after Show, so it replaces whatever position the form received
            // when it was shown.
            MDIParent.pm.Location = new System.Drawing.Point(0, 0);
        }

        /// <summary>
        /// Unlike pictureBox5_Click, this removes the old panel from panelHash before closing it
        /// and makes no Dispose call.
        /// </summary>
        private void pictureBox1_Click(object sender, EventArgs e)
        {
            // The previous profiles panel is closed and leaves panelHash, so that only one stays.
            if (MDIParent.pc != null)
            {
                MDIParent.panelHash.Remove(MDIParent.pc);
                MDIParent.pc.Close();
            }
            MDIParent.pc = new profileCreator();
            MDIParent.pc.MdiParent = this.MdiParent;
            MDIParent.pc.Show();
            if (!MDIParent.panelHash.ContainsKey(MDIParent.pc))
            {
                MDIParent.panelHash.Add(MDIParent.pc, 1);
            }
            MDIParent.hideAllPanels(MDIParent.pc);
            MDIParent.pc.Location = new System.Drawing.Point(0, 0);
        }
        /// <summary>
        /// The form is pinned to the top-left corner when it loads, and again on every resize.
        /// </summary>
        private void PM_options_Load(object sender, EventArgs e)
        {
            this.Location = new System.Drawing.Point(0, 0);
        }

        private void PM_options_Resize(object sender, EventArgs e)
        {
            this.Location = new System.Drawing.Point(0, 0);
            // Every box is placed relative to pictureBox1, so pictureBox1 must be positioned
            // first. At the 626x342 minimum size it lands at (313-145, 171-87) = (168, 84).
            this.pictureBox1.Location = new System.Drawing.Point(this.Width / 2 - 145, this.Height / 2 - 87);
            // Rows sit 24 pixels apart here and 21 below, and the right column starts 2 pixels
            // past pictureBox1.
            this.pictureBox2.Location = new System.Drawing.Point(this.pictureBox1.Location.X, this.pictureBox1.Location.Y + this.pictureBox1.Height + 0x18);
            this.pictureBox3.Location = new System.Drawing.Point(this.pictureBox1.Location.X + this.pictureBox1.Width + 2, this.pictureBox1.Location.Y);
            this.pictureBox4.Location = new System.Drawing.Point(this.pictureBox3.Location.X, this.pictureBox2.Location.Y);
            this.pictureBox5.Location = new System.Drawing.Point(this.pictureBox2.Location.X, this.pictureBox2.Location.Y + this.pictureBox2.Height + 0x15);
            this.pictureBox6.Location = new System.Drawing.Point(this.pictureBox4.Location.X, this.pictureBox5.Location.Y);
        }
        /// <summary>
        /// Only the three clickable boxes are reset; boxes 3, 4 and 6 keep the images they were
        /// given at start-up.
        /// </summary>
        public void clearAllPictures()
        {
            // The image list holds pairs, even index normal and odd index highlighted, so it needs
            // at least six images.
            this.pictureBox1.Image = this.imageList1.Images[0];
            this.pictureBox2.Image = this.imageList1.Images[2];
            this.pictureBox5.Image = this.imageList1.Images[4];
        }
        /// <summary>
        /// Resetting all boxes first clears any highlight that was left behind when a leave event
        /// never arrived.
        /// </summary>
        private void pictureBox1_MouseEnter(object sender, EventArgs e)
        {
            this.clearAllPictures();
            this.pictureBox1.Image = this.imageList1.Images[1];
        }
        /// <summary>
        /// Boxes 1, 2 and 5 all use this handler for MouseLeave, so leaving any of them restores
        /// all three normal images.
        /// </summary>
        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            this.clearAllPictures();
        }

        private void pictureBox2_MouseEnter(object sender, EventArgs e)
        {
            this.clearAllPictures();
            this.pictureBox2.Image = this.imageList1.Images[3];
        }

        private void pictureBox2_Click(object sender, EventArgs e)
        {
            // The executable path is the ProgramFiles environment variable followed by a fixed
            // subpath. Process.Start throws when the file cannot be started, and this handler
            // catches nothing.
            string iexplorePath = Environment.GetEnvironmentVariable("ProgramFiles");
            iexplorePath = iexplorePath + @"\Internet Explorer\iexplore.exe";
            ProcessStartInfo info = new ProcessStartInfo(iexplorePath);
            Process.Start(info);
        }

        private void pictureBox5_MouseEnter(object sender, EventArgs e)
        {
            this.clearAllPictures();
            this.pictureBox5.Image = this.imageList1.Images[5];
        }

        private void PM_options_Closing(object sender, CancelEventArgs e)
        {
            // Closing always clears the flag, whether or not the close is later cancelled.
            MDIParent.blPMOption = false;
        }

        private void PM_options_VisibleChanged(object sender, EventArgs e)
        {
            // Hiding the form resets the flag as closing does, so the options screen can be opened
            // again.
            if (!base.Visible)
            {
                MDIParent.blPMOption = false;
            }
        }
    }
}
