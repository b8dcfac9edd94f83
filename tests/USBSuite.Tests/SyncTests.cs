/*
 * Drives the SYNC panel of a started program to test sync jobs: creating them from ticked PC
 * folders, nesting them in the SYNC tree, copying in both directions with the overwrite prompts,
 * unsyncing, auto sync at start and size formatting. Each instance starts its own Host in the
 * constructor and disposes it afterwards, so the drives begin with no jobs. Helpers open forms by
 * invoking their click handlers and read the new forms from MDIParent's static fields frm,
 * objCreateJob and sync. Dialog answers go to Ui.Answer as button lists, and the returned texts
 * let tests check the messages and their count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using USB_Suite;
using Xunit;

namespace USBSuite.Tests
{
	/// <summary>
	/// Sync jobs between the PC's drive C:\ and the USB drive, their folders ticked in the trees
	/// that the program builds. Mono joins a listed folder's name to its parent's path with "/",
	/// so the trees name the folder "docs" of C:\ "/docs", and its job path is "C:\/docs".
	/// </summary>
	public class SyncTests : IDisposable
	{
		/// <summary>
		/// xUnit builds one instance per test, so every test gets its own Host and drives.
		/// </summary>
		private readonly Host host = new Host();
		/// <summary>
		/// This is the main window from host.Start, where the panel clicks begin.
		/// </summary>
		private readonly MDIParent parent;
		/// <summary>
		/// This counts the folders made so far, so each PcFolder name is new within a test.
		/// </summary>
		private int made;

		public SyncTests()
		{
			parent = host.Start();
		}

		public void Dispose()
		{
			host.Dispose();
		}

		/// <summary>A folder on C:\ with a file and a subfolder holding another.</summary>
		private string PcFolder()
		{
			// Pre-increment makes the first name "folder1" and the second "folder2".
			string folder = "folder" + ++made;
			Directory.CreateDirectory(OnPc(folder, "sub"));
			File.WriteAllText(OnPc(folder, "a.txt"), "pc");
			File.WriteAllText(OnPc(folder, "sub/b.txt"), "pc sub");
			return folder;
		}

		/// <summary>The folder's job path, as the tree names it.</summary>
		private static string Key(string folder)
		{
			// Key("folder1") gives "C:\/folder1", the HDDfolder text the drive's usbxml.xml holds
			// for that job.
			return "C:\\/" + folder;
		}

		private string OnPc(string folder, string file)
		{
			// host.At maps the C: and E: paths into the test's own setting.
			return host.At("C:/" + folder + "/" + file);
		}

		private string OnDrive(string folder, string file)
		{
			return host.At("E:/" + folder + "/" + file);
		}

		/// <summary>The node of a folder on C:\ ("folder1", "folder1/sub", or "" for C:\\ itself) in a form's tree, expanded to it.</summary>
		private static TreeNode PcNode(Form form, string folder)
		{
			// The tree's first node holds the drives as children ("C:\" and "E:\"), so the search
			// starts below it.
			TreeNode node = Ui.Field<TreeView>(form, "m_tvFolderView").Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "C:\\");
			foreach (string name in folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				// Each level is expanded before its children are searched so that its subfolders
				// are listed.
				node.Expand();
				// For "folder1/sub" the walk goes from C:\ to "/folder1" to "/sub".
				node = node.Nodes.Cast<TreeNode>().First(n => n.Text == "/" + name);
			}
			return node;
		}

		/// <summary>Opens the SYNC panel from the main window's second button.</summary>
		private OptionForm SyncPanel()
		{
			// The panel is reused while open and is reopened only when it was never shown or has
			// been closed.
			if (MDIParent.frm == null || MDIParent.frm.IsDisposed)
				Ui.Click(parent, "pictureBox2_Click");
			return MDIParent.frm;
		}

		private CreateJob OpenCreateJob()
		{
			Ui.Click(SyncPanel(), "button1_Click");
			return MDIParent.objCreateJob;
		}

		private List<string> CreateJobs(params string[] pcFolders)
		{
			CreateJob job = OpenCreateJob();
			foreach (string folder in pcFolders)
				PcNode(job, folder).Checked = true;
			// Every folder's node is ticked before the create button is clicked, and the returned
			// list holds the summary answered with OK.
			return Ui.Answer(() => Ui.Click(job, "button1_Click"), Ui.Buttons("OK"));
		}

		/// <summary>Opens SYNC in a direction (button1 drive to PC, button2 PC to drive).</summary>
		private SYNC OpenSync(string direction)
		{
			Ui.Click(SyncPanel(), "button2_Click");
			// The SYNC form is read from MDIParent.sync once the panel click has opened it, and
			// only then is the direction chosen.
			SYNC sync = MDIParent.sync;
			Ui.Click(sync, direction);
			return sync;
		}

		private List<string> SyncPcToDrive(string folder, params string[] answers)
		{
			SYNC sync = OpenSync("button2_Click");
			// In PC-to-drive mode the job folders come up already ticked, which is checked before
			// the sync click.
			Assert.True(PcNode(sync, folder).Checked);
			return Ui.Answer(() => Ui.Click(sync, "button3_Click"), Ui.Buttons(answers));
		}

		[Fact]
		public void CreateJobCopiesTheTickedFoldersAndMarksBothSides()
		{
			string first = PcFolder(), second = PcFolder();
			var seen = CreateJobs(first, second);
			// The summary ends with the count of jobs made from this call's ticks.
			Assert.EndsWith("2 Synch job(s) created.", seen.Single());
			foreach (string folder in new[] { first, second })
			{
				Assert.Equal("pc", File.ReadAllText(OnDrive(folder, "a.txt")));
				Assert.Equal("pc sub", File.ReadAllText(OnDrive(folder, "sub/b.txt")));
				// Both sides get a Desktop.ini, and the PC folder gets a usbxml.xml whose
				// FolderKey appears in the drive's root usbxml.xml next to the folder's HDDfolder.
				Assert.True(File.Exists(OnPc(folder, "Desktop.ini")));
				Assert.True(File.Exists(OnDrive(folder, "Desktop.ini")));
				string key = System.Xml.Linq.XDocument.Load(OnPc(folder, "usbxml.xml")).Descendants("FolderKey").Single().Value;
				string drive = File.ReadAllText(host.At("E:/usbxml.xml"));
				Assert.Contains("<FolderKey>" + key + "</FolderKey>", drive);
				Assert.Contains("<HDDfolder>" + Key(folder) + "</HDDfolder>", drive);
			}
			Assert.True(MDIParent.frm.Visible);

			// A folder that already has a job is reported and not counted again.
			seen = CreateJobs(first);
			Assert.Equal(Key(first) + " is already synced.", seen[0]);
			Assert.EndsWith("0 Synch job(s) created.", seen[1]);
		}

		[Fact]
		public void CreateJobRefusesADriveRootAndCancelReturnsToTheSyncPanel()
		{
			CreateJob job = OpenCreateJob();
			TreeNode root = PcNode(job, "");
			// The root's siblings are the two drives, so both C:\ and E:\ are offered.
			Assert.Equal(new[] { "C:\\", "E:\\" }, root.Parent.Nodes.Cast<TreeNode>().Select(n => n.Text));
			// Ticking a whole drive is refused with a message, and the tick is undone.
			var seen = Ui.Answer(() => root.Checked = true, Ui.Buttons("OK"));
			Assert.Equal("You cannot SYNC an entire Hard disk!", seen.Single());
			Assert.False(root.Checked);
			Assert.Empty(job.checkedNodes);
			// Ticking the tree's top node adds no job either.
			root.Parent.Checked = true;
			Assert.Empty(job.checkedNodes);

			// Cancel closes the form, drops it from panelHash and shows the SYNC panel again.
			Ui.Click(job, "button2_Click");
			Assert.True(job.IsDisposed);
			Assert.True(MDIParent.frm.Visible);
			Assert.False(MDIParent.panelHash.ContainsKey(job));
		}

		[Fact]
		public void CreateJobShownAgainMakesJobsOnlyForTheFoldersTickedSince()
		{
			string first = PcFolder(), second = PcFolder();
			CreateJob job = OpenCreateJob();
			PcNode(job, first).Checked = true;
			// Hiding and showing the form clears earlier ticks, so only the second folder becomes
			// a job and the first gets no marker.
			job.Hide();
			job.Show();
			Assert.False(PcNode(job, first).Checked);
			PcNode(job, second).Checked = true;
			var seen = Ui.Answer(() => Ui.Click(job, "button1_Click"), Ui.Buttons("OK"));
			Assert.EndsWith("1 Synch job(s) created.", seen.Single());
			Assert.False(File.Exists(OnPc(first, "usbxml.xml")));
		}

		[Fact]
		public void SyncTreeNestsEachJobUnderItsOwnFolders()
		{
			// Jobs recorded with Windows paths, as Create Job records them on Windows.
			string jobs = "";
			// Six jobs, two under each of three parents, are written straight into the drive's
			// usbxml.xml with backslash paths.
			foreach (string job in new[] { "a\\one", "a\\two", "b\\one", "b\\two", "c\\one", "c\\two" })
			{
				Directory.CreateDirectory(host.At("C:/" + job.Replace('\\', '/')));
				jobs += "<machine name=\"" + Environment.MachineName + "\"><HDDfolder>C:\\" + job + "</HDDfolder><USBfolder>E:\\" + job + "</USBfolder><FolderKey>1</FolderKey></machine>";
			}
			File.WriteAllText(host.At("E:/usbxml.xml"), "<xsync>" + jobs + "</xsync>");
			TreeNode drive = PcNode(OpenSync("button2_Click"), "");
			// The tree groups the jobs under a, b and c, each with one and two below it, instead
			// of listing six flat entries.
			Assert.Equal(new[] { "a", "b", "c" }, drive.Nodes.Cast<TreeNode>().Select(n => n.Text));
			foreach (TreeNode folder in drive.Nodes)
				Assert.Equal(new[] { "one", "two" }, folder.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void SyncWithoutJobsSaysSoAndOpensNothing()
		{
			// With no jobs, the button shows a message and leaves MDIParent.sync null.
			var seen = Ui.Answer(() => Ui.Click(SyncPanel(), "button2_Click"), Ui.Buttons("OK"));
			Assert.StartsWith("There are no SYNC jobs created on this USB drive.", seen.Single());
			Assert.Null(MDIParent.sync);
			Assert.True(MDIParent.frm.Visible);
		}

		[Fact]
		public void SyncFromPcToDriveCopiesNewAndChangedFilesAndSkipsOtherFolders()
		{
			string folder = PcFolder();
			CreateJobs(folder);
			File.WriteAllText(OnPc(folder, "a.txt"), "changed");
			// The write time is moved a minute ahead so that a.txt counts as changed.
			File.SetLastWriteTime(OnPc(folder, "a.txt"), DateTime.Now.AddMinutes(1));
			File.WriteAllText(OnPc(folder, "sub/new.txt"), "new");
			var seen = SyncPcToDrive(folder, "OK");
			Assert.Equal("1 Folder(s) have been synched.", seen.Single());
			Assert.Equal("changed", File.ReadAllText(OnDrive(folder, "a.txt")));
			Assert.Equal("new", File.ReadAllText(OnDrive(folder, "sub/new.txt")));
			// The PC's markers are never copied over the drive's own.
			Assert.False(File.Exists(OnDrive(folder, "usbxml.xml")));
			Assert.DoesNotContain("Folder is marked for SYNC", File.ReadAllText(OnDrive(folder, "Desktop.ini")));

			// A folder above a job is listed too; ticked, it is skipped, as it is no job itself.
			string above = PcFolder();
			CreateJobs(above + "/sub");
			SYNC sync = OpenSync("button2_Click");
			PcNode(sync, above).Checked = true;
			seen = Ui.Answer(() => Ui.Click(sync, "button3_Click"), Ui.Buttons("OK"));
			Assert.StartsWith("Skipping " + Key(above) + " because it is not marked for SYNC.", seen[0]);
			Assert.Equal("2 Folder(s) have been synched.", seen[1]);
		}

		[Fact]
		public void ANewerTargetFileIsOverwrittenOnlyAsTheUserAnswers()
		{
			string folder = PcFolder();
			CreateJobs(folder);
			File.WriteAllText(OnPc(folder, "sub/b.txt"), "pc 2");
			Action newerOnDrive = delegate
			{
				foreach (string file in new[] { "a.txt", "sub/b.txt" })
				{
					File.WriteAllText(OnDrive(folder, file), "drive");
					// The drive copies are made an hour newer, so copying from the PC needs an
					// answer for each file.
					File.SetLastWriteTime(OnDrive(folder, file), DateTime.Now.AddHours(1));
				}
			};

			newerOnDrive();
			// Answering No for both files leaves the drive copies, and the third answer closes the
			// summary.
			var seen = SyncPcToDrive(folder, "No", "No", "OK");
			Assert.Equal(3, seen.Count);
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "a.txt")));
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "sub/b.txt")));

			seen = SyncPcToDrive(folder, "Yes", "No", "OK");
			Assert.Equal(3, seen.Count);
			// Yes to the first prompt and No to the second overwrites exactly one of the two
			// files, whichever is asked about first.
			Assert.Equal(1, new[] { "a.txt", "sub/b.txt" }.Count(f => File.ReadAllText(OnDrive(folder, f)) != "drive"));

			newerOnDrive();
			// No to all still lets a file newer on the PC through.
			File.WriteAllText(OnPc(folder, "sub/c.txt"), "pc");
			File.WriteAllText(OnDrive(folder, "sub/c.txt"), "old");
			// c.txt is an hour older on the drive, so it falls outside the newer-target prompt.
			File.SetLastWriteTime(OnDrive(folder, "sub/c.txt"), DateTime.Now.AddHours(-1));
			seen = SyncPcToDrive(folder, "No to all", "OK");
			// A single No to all answer stops further prompts, so only two texts appear.
			Assert.Equal(2, seen.Count);
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "a.txt")));
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "sub/b.txt")));
			Assert.Equal("pc", File.ReadAllText(OnDrive(folder, "sub/c.txt")));

			seen = SyncPcToDrive(folder, "Yes to all", "OK");
			Assert.Equal(2, seen.Count);
			// The first text seen is the prompt's title, and one Yes to all answer overwrites both
			// files.
			Assert.Equal("USB Suite - Overwrite", seen[0]);
			Assert.Equal("pc", File.ReadAllText(OnDrive(folder, "a.txt")));
			Assert.Equal("pc 2", File.ReadAllText(OnDrive(folder, "sub/b.txt")));
		}

		[Fact]
		public void SyncFromDriveToPcTicksTheJobsAndCopiesBack()
		{
			string folder = PcFolder();
			CreateJobs(folder);
			File.WriteAllText(OnDrive(folder, "sub/b.txt"), "from drive");
			// The drive copy is made newer so that the drive-to-PC sync copies it back.
			File.SetLastWriteTime(OnDrive(folder, "sub/b.txt"), DateTime.Now.AddMinutes(1));
			SYNC sync = OpenSync("button1_Click");
			// In drive-to-PC mode the job is ticked under its drive path, "E:\/" plus the folder
			// name.
			Assert.True(sync.checkedNodes.ContainsKey("E:\\/" + folder));
			var seen = Ui.Answer(() => Ui.Click(sync, "button3_Click"), Ui.Buttons("OK"));
			Assert.Equal("1 Folder(s) have been synched.", seen.Single());
			Assert.Equal("from drive", File.ReadAllText(OnPc(folder, "sub/b.txt")));
		}

		[Fact]
		public void UnsyncRemovesTheMarkersAndTheDriveCopyOnlyOnYes()
		{
			string kept = PcFolder(), deleted = PcFolder();
			CreateJobs(kept, deleted);
			foreach (string folder in new[] { kept, deleted })
			{
				SYNC sync = OpenSync("button2_Click");
				if (folder == kept)
					PcNode(sync, deleted).Checked = false;
				// The question about deleting the drive copy is answered No for the kept folder
				// and Yes for the other.
				var seen = Ui.Answer(() => Ui.Click(sync, "button4_Click"), Ui.Buttons(folder == kept ? "No" : "Yes", "OK"));
				Assert.StartsWith("Do you wish to delete the corresponding", seen[0]);
				Assert.Equal("Folders are unSynchronized.", seen[1]);
				Assert.False(File.Exists(OnPc(folder, "usbxml.xml")));
				Assert.False(File.Exists(OnPc(folder, "Desktop.ini")));
				Assert.DoesNotContain(Key(folder), File.ReadAllText(host.At("E:/usbxml.xml")));
			}
			// After No, the drive copy keeps its files but loses its Desktop.ini; after Yes, the
			// whole drive folder is gone.
			Assert.True(File.Exists(OnDrive(kept, "a.txt")));
			Assert.False(File.Exists(OnDrive(kept, "Desktop.ini")));
			Assert.False(Directory.Exists(OnDrive(deleted, "")));
		}

		[Fact]
		public void UnsyncOfAJobWithoutItsMarkerDropsItFromTheDrive()
		{
			string folder = PcFolder();
			CreateJobs(folder);
			// Resetting the attributes to Normal clears any read-only flag the marker carries
			// before it is deleted.
			File.SetAttributes(OnPc(folder, "usbxml.xml"), FileAttributes.Normal);
			File.Delete(OnPc(folder, "usbxml.xml"));
			SYNC sync = OpenSync("button2_Click");
			// Even without the PC marker, the job is still removed from the drive's list.
			var seen = Ui.Answer(() => Ui.Click(sync, "button4_Click"), Ui.Buttons("No", "OK"));
			Assert.Equal("Folders are unSynchronized.", seen[1]);
			Assert.DoesNotContain(Key(folder), File.ReadAllText(host.At("E:/usbxml.xml")));
		}

		[Fact]
		public void AutoSyncAtStartRunsTheJobsInTheDirectionSet()
		{
			string folder = PcFolder();
			CreateJobs(folder);
			OptionForm panel = SyncPanel();
			// Ticking the box and the radio button writes the settings at once, as the asserts
			// below read them back.
			Ui.Field<CheckBox>(panel, "checkBox1").Checked = true;
			Ui.Field<RadioButton>(panel, "radioButton1").Checked = true;
			Assert.Equal("True", OptionForm.ReadSetting("AutoSync"));
			Assert.Equal("USB2HDD", OptionForm.ReadSetting("AutoSyncDirection"));
			// The program is closed and the drive copy changed, so the next start has something to
			// sync.
			parent.Close();
			File.WriteAllText(OnDrive(folder, "a.txt"), "from drive");
			File.SetLastWriteTime(OnDrive(folder, "a.txt"), DateTime.Now.AddMinutes(1));

			// The restart shows one summary from the auto sync in USB2HDD direction and copies the
			// drive file to the PC.
			var seen = Ui.Answer(() => host.Start(), Ui.Buttons("OK"));
			Assert.Equal("1 Folder(s) have been synched.", seen.Single());
			Assert.Equal("from drive", File.ReadAllText(OnPc(folder, "a.txt")));
		}

		[Fact]
		public void FileSizesGetACommaBetweenEveryThreeDigits()
		{
			// A SYNC made directly with argument 0 and a shown CreateJob must give the same
			// formatting results.
			foreach (object form in new object[] { new SYNC(0), OpenCreateJob() })
			{
				// Digits are grouped in threes from the right, so "1234567" gives "1,234,567", and
				// three or fewer digits stay unchanged.
				Assert.Equal("123", Ui.Call(form, "FormatString", "123"));
				Assert.Equal("1,234", Ui.Call(form, "FormatString", "1234"));
				Assert.Equal("123,456", Ui.Call(form, "FormatString", "123456"));
				Assert.Equal("1,234,567", Ui.Call(form, "FormatString", "1234567"));
			}
		}
	}
}
