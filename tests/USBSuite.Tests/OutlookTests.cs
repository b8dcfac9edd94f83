/*
 * These tests drive the Outlook panels against a mailbox XML file written for each test, with
 * Outlook registered in HKCR. The mailbox's Inbox holds a mail from two days ago and one from
 * sixty days ago, plus a Projects subfolder. An Archive/2025 chain, a Calendar and Contacts sit
 * beside it. Panels are opened through their click handlers, and the backup .pst on the drive is
 * read back as XML to see what was copied. Dispose removes the Host, so each test ends with its PC
 * folder gone.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using USB_Suite;
using Xunit;

namespace USBSuite.Tests
{
	/// <summary>
	/// The Outlook module, with the Outlook stand-in registered and given a mailbox of its own.
	/// </summary>
	public class OutlookTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own Host, PC folder and
		/// mailbox.
		/// </summary>
		private readonly Host host = new Host();
		private readonly string mailbox;

		public OutlookTests()
		{
			// The first test shows that this key's presence decides whether the program treats
			// Outlook as installed.
			Registry.ClassesRoot.CreateSubKey("Outlook.Application").SetValue("", "Outlook stand-in");
			mailbox = host.At("mailbox.xml");
			// The dates are relative to now, so only "recent" falls within a 30-day window and
			// "old" always falls outside it.
			string recent = XmlConvert.ToString(DateTime.Now.AddDays(-2), XmlDateTimeSerializationMode.Local);
			string old = XmlConvert.ToString(DateTime.Now.AddDays(-60), XmlDateTimeSerializationMode.Local);
			File.WriteAllText(mailbox, "<store name=\"Personal Folders\">"
				+ "<folder name=\"Inbox\" kind=\"Inbox\"><item kind=\"Mail\" subject=\"recent\" received=\"" + recent + "\"/>"
				+ "<item kind=\"Mail\" subject=\"old\" received=\"" + old + "\"/>"
				+ "<folder name=\"Projects\"><item kind=\"Mail\" subject=\"project\" received=\"" + old + "\"/></folder></folder>"
				+ "<folder name=\"Archive\"><folder name=\"2025\"><item kind=\"Mail\" subject=\"archived\" received=\"" + old + "\"/></folder></folder>"
				+ "<folder name=\"Calendar\" kind=\"Calendar\"><item kind=\"Appointment\" subject=\"meeting\"/></folder>"
				+ "<folder name=\"Contacts\" kind=\"Contacts\"><item kind=\"Contact\" subject=\"Ann\"/></folder></store>");
		}

		public void Dispose()
		{
			host.Dispose();
		}

		private string Pst
		{
			get { return host.At("E:/USBSuite/Outlook/OutlookUSB.pst"); }
		}

		private frmOutlookMain OpenOutlook(MDIParent parent)
		{
			Ui.Click(parent, "pictureBox3_Click");
			return MDIParent.objOutlookMain;
		}

		private frmOutlookPort OpenPort()
		{
			// Reuses the Outlook panel if one is open, and otherwise starts the main window and
			// opens it.
			frmOutlookMain main = MDIParent.objOutlookMain ?? OpenOutlook(host.Start());
			Ui.Click(main, "pbPortOutlook_Click");
			return MDIParent.objOutlookPort;
		}

		/// <summary>The subjects of the items at that folder path of the backup .pst.</summary>
		private string[] InPst(string folderPath)
		{
			XmlDocument pst = new XmlDocument();
			pst.Load(Pst);
			// The XPath takes only the direct items of the folder. For example,
			// "folder[@name='Inbox']" skips Projects' mail. Subjects are sorted so the asserts do
			// not depend on copy order.
			return pst.SelectNodes("/store/" + folderPath + "/item").Cast<XmlElement>().Select(e => e.GetAttribute("subject")).OrderBy(s => s).ToArray();
		}

		[Fact]
		public void TheOutlookButtonWarnsWhenOutlookIsNotInstalled()
		{
			// With the key gone, exactly one dialog is expected, answered with OK, and no Outlook
			// panel is created.
			Registry.ClassesRoot.DeleteSubKeyTree("Outlook.Application");
			MDIParent parent = host.Start();
			var seen = Ui.Answer(() => OpenOutlook(parent), Ui.Buttons("OK"));
			Assert.StartsWith("MS Outlook 2003 is not installed.", seen.Single());
			Assert.Null(MDIParent.objOutlookMain);
			parent.Close();

			// The key is recreated with no value, so its presence alone is enough for the panel to
			// open.
			Registry.ClassesRoot.CreateSubKey("Outlook.Application");
			Assert.True(OpenOutlook(host.Start()).Visible);
		}

		[Fact]
		public void ThePortPanelShowsTheMailboxFoldersAndKeepsItsSettings()
		{
			frmOutlookPort port = OpenPort();
			TreeView tree = Ui.Field<TreeView>(port, "tvOutlookFolders");
			Assert.Equal("Personal Folders", tree.TopNode.Text);
			// Tree order follows the mailbox file's folder order, and nested folders become child
			// nodes, as Projects under Inbox shows.
			Assert.Equal(new[] { "Inbox", "Archive", "Calendar", "Contacts" }, tree.TopNode.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Equal("Projects", tree.TopNode.Nodes[0].Nodes[0].Text);

			// A folder appended to the file shows up only after Update Folders, as the fifth
			// top-level node.
			File.WriteAllText(mailbox, File.ReadAllText(mailbox).Replace("</store>", "<folder name=\"Later\"/></store>"));
			Ui.Click(port, "btnUpdateFolders_Click");
			Assert.Equal("Later", tree.TopNode.Nodes[4].Text);

			Ui.Field<CheckBox>(port, "chkContacts").Checked = true;
			Ui.Field<NumericUpDown>(port, "NoOfDays").Value = 7;
			Ui.Click(port, "btnSaveSettings_Click");
			Assert.True(File.Exists(host.At("E:/USBSuite/Outlook/OutlookUSBPortSettings.xml")));
			// Reopening the panel must load the ticks and day count back from the settings file
			// saved on the drive.
			port = OpenPort();
			Assert.True(Ui.Field<CheckBox>(port, "chkContacts").Checked);
			Assert.Equal(7, Ui.Field<NumericUpDown>(port, "NoOfDays").Value);
		}

		[Fact]
		public void BackupNowCopiesWhatWasChosenIntoANewBackupOnTheDrive()
		{
			frmOutlookPort port = OpenPort();
			// Nodes 0 and 1 are Inbox and Archive. The asserts show the 30-day limit drops "old"
			// from Inbox's own mail. Subfolders of the ticked folders come over whole, including
			// their sixty-day-old mail.
			Ui.Field<NumericUpDown>(port, "NoOfDays").Value = 30;
			Ui.Field<CheckBox>(port, "chkCalendar").Checked = true;
			Ui.Field<CheckBox>(port, "chkContacts").Checked = true;
			Ui.Field<CheckBox>(port, "chkPersonalFolders").Checked = true;
			TreeView tree = Ui.Field<TreeView>(port, "tvOutlookFolders");
			tree.TopNode.Nodes[0].Checked = true;
			tree.TopNode.Nodes[1].Checked = true;
			Ui.Answer(() => Ui.Click(port, "btnBackupNow_Click"), Ui.Buttons("Yes"));
			Assert.Equal(new[] { "recent" }, InPst("folder[@name='Inbox']"));
			Assert.Equal(new[] { "project" }, InPst("folder[@name='Inbox']/folder[@name='Projects']"));
			Assert.Equal(new[] { "archived" }, InPst("folder[@name='Archive']/folder[@name='2025']"));
			Assert.Equal(new[] { "meeting" }, InPst("folder[@name='Calendar']"));
			Assert.Equal(new[] { "Ann" }, InPst("folder[@name='Contacts']"));
			Assert.True(port.IsDisposed);

			port = OpenPort();
			// A second backup asks before deleting the first one. Answering No must leave the .pst
			// byte-for-byte unchanged and the panel open.
			string backup = File.ReadAllText(Pst);
			var seen = Ui.Answer(() => Ui.Click(port, "btnBackupNow_Click"), Ui.Buttons("No"));
			Assert.StartsWith("This will delete your old USB Mail Backup.", seen.Single());
			Assert.Equal(backup, File.ReadAllText(Pst));
			Assert.False(port.IsDisposed);

			// With rBtnAll chosen, both Inbox mails are copied and the new backup replaces the old
			// one. Calendar is now unticked and left empty.
			Ui.Field<RadioButton>(port, "rBtnAll").Checked = true;
			Ui.Field<CheckBox>(port, "chkCalendar").Checked = false;
			Ui.Field<CheckBox>(port, "chkContacts").Checked = false;
			Ui.Answer(() => Ui.Click(port, "btnBackupNow_Click"), Ui.Buttons("Yes"));
			Assert.Equal(new[] { "old", "recent" }, InPst("folder[@name='Inbox']"));
			Assert.Empty(InPst("folder[@name='Calendar']"));
			// Matching "folder" collects the direct items of every top-level folder, so only
			// Inbox's two mails remain at that level.
			Assert.Equal(new[] { "old", "recent" }, InPst("folder"));
		}

		[Fact]
		public void BackupNowReportsAFailedCalendarTransferAndClosesItsProgress()
		{
			// Without kind="Calendar", GetDefaultFolder finds no Calendar folder and throws
			// InvalidOperationException. The first dialog is answered Yes and the error box OK.
			File.WriteAllText(mailbox, File.ReadAllText(mailbox).Replace(" kind=\"Calendar\"", ""));
			frmOutlookPort port = OpenPort();
			Ui.Field<CheckBox>(port, "chkCalendar").Checked = true;
			var seen = Ui.Answer(() => Ui.Click(port, "btnBackupNow_Click"), Ui.Buttons("Yes", "OK"));
			Assert.Equal("Unknown Error Occured.", seen[1]);
			// The wait form must be closed even though the transfer failed.
			Assert.Empty(Application.OpenForms.OfType<lastForm>());
			Assert.True(port.IsDisposed);
		}

		[Fact]
		public void LaunchOpensTheBackupAndSyncOpensItsPanel()
		{
			frmOutlookMain main = OpenOutlook(host.Start());
			Ui.Click(main, "pbLaunchOutlook_Click");
			// The log must hold exactly one Display line, for the backup store's root, which
			// AddStore names "Personal Folders" when it creates the file.
			Assert.Equal("Display " + Path.GetFullPath("E:\\USBSuite\\Outlook\\OutlookUSB.pst") + " Personal Folders\n", File.ReadAllText(mailbox + ".log"));
			Ui.Click(main, "pbSyncOutlook_Click");
			// The Sync button swaps panels, showing the sync panel and hiding the Outlook main
			// panel.
			Assert.True(MDIParent.objOutlookSync.Visible);
			Assert.False(main.Visible);
		}
	}
}
