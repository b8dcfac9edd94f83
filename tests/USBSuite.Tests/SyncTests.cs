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
	/// Sync jobs between the PC and the drive. On this host the folders that CreateJob's tree
	/// resolves are those directly under "/": each test makes its own there and removes them.
	/// </summary>
	public class SyncTests : IDisposable
	{
		private readonly Host host = new Host();
		private readonly List<string> folders = new List<string>();
		private readonly MDIParent parent;

		public SyncTests()
		{
			parent = host.Start();
		}

		public void Dispose()
		{
			host.Dispose();
			foreach (string folder in folders)
				Directory.Delete(folder, true);
		}

		/// <summary>A PC folder directly under "/" with a file and a subfolder holding another.</summary>
		private string PcFolder()
		{
			string folder = "/usbsuite-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			folders.Add(folder);
			Directory.CreateDirectory(folder + "/sub");
			File.WriteAllText(folder + "/a.txt", "pc");
			File.WriteAllText(folder + "/sub/b.txt", "pc sub");
			return folder;
		}

		/// <summary>The folder's job key, as the tree names it: "My Computer\" and "/" taken off.</summary>
		private static string Key(string folder)
		{
			return "/\\" + folder;
		}

		private string OnDrive(string folder, string file)
		{
			return host.At("E:/" + folder.TrimStart('/') + "/" + file);
		}

		/// <summary>Opens the SYNC panel from the main window's second button.</summary>
		private OptionForm SyncPanel()
		{
			if (MDIParent.frm == null || MDIParent.frm.IsDisposed)
				Ui.Click(parent, "pictureBox2_Click");
			return MDIParent.frm;
		}

		private CreateJob OpenCreateJob()
		{
			Ui.Click(SyncPanel(), "button1_Click");
			return MDIParent.objCreateJob;
		}

		private static TreeNode Node(CreateJob job, string text)
		{
			TreeView tree = Ui.Field<TreeView>(job, "m_tvFolderView");
			return tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == text);
		}

		private List<string> CreateJobs(params string[] pcFolders)
		{
			CreateJob job = OpenCreateJob();
			foreach (string folder in pcFolders)
				Node(job, folder).Checked = true;
			return Ui.Answer(() => Ui.Click(job, "button1_Click"), Ui.Buttons("OK"));
		}

		/// <summary>Opens SYNC in a direction (button1 drive to PC, button2 PC to drive).</summary>
		private SYNC OpenSync(string direction)
		{
			Ui.Click(SyncPanel(), "button2_Click");
			SYNC sync = MDIParent.sync;
			Ui.Click(sync, direction);
			return sync;
		}

		private List<string> SyncPcToDrive(string folder, params string[] answers)
		{
			SYNC sync = OpenSync("button2_Click");
			// The PC tree matches folders to drives by their first three characters, which "/"
			// never gives, so the job is ticked as the tree would tick it.
			sync.checkedNodes[Key(folder)] = folder;
			return Ui.Answer(() => Ui.Click(sync, "button3_Click"), Ui.Buttons(answers));
		}

		[Fact]
		public void CreateJobCopiesTheTickedFoldersAndMarksBothSides()
		{
			string first = PcFolder(), second = PcFolder();
			var seen = CreateJobs(first, second);
			Assert.EndsWith("2 Synch job(s) created.", seen.Single());
			foreach (string folder in new[] { first, second })
			{
				Assert.Equal("pc", File.ReadAllText(OnDrive(folder, "a.txt")));
				Assert.Equal("pc sub", File.ReadAllText(OnDrive(folder, "sub/b.txt")));
				Assert.True(File.Exists(folder + "/Desktop.ini"));
				Assert.True(File.Exists(OnDrive(folder, "Desktop.ini")));
				string key = System.Xml.Linq.XDocument.Load(folder + "/usbxml.xml").Descendants("FolderKey").Single().Value;
				string drive = File.ReadAllText(host.At("E:/usbxml.xml"));
				Assert.Contains("<FolderKey>" + key + "</FolderKey>", drive);
				Assert.Contains("<HDDfolder>" + Key(folder) + "</HDDfolder>", drive);
			}
			Assert.True(MDIParent.frm.Visible);

			seen = CreateJobs(first);
			Assert.Equal(Key(first) + " is already synced.", seen[0]);
			Assert.EndsWith("0 Synch job(s) created.", seen[1]);
		}

		[Fact]
		public void CreateJobRefusesADriveRootAndCancelReturnsToTheSyncPanel()
		{
			CreateJob job = OpenCreateJob();
			TreeNode root = new TreeNode("C:\\");
			Ui.Field<TreeView>(job, "m_tvFolderView").Nodes[0].Nodes.Add(root);
			var seen = Ui.Answer(() => root.Checked = true, Ui.Buttons("OK"));
			Assert.Equal("You cannot SYNC an entire Hard disk!", seen.Single());
			Assert.False(root.Checked);
			Assert.Empty(job.checkedNodes);

			Ui.Click(job, "button2_Click");
			Assert.True(job.IsDisposed);
			Assert.True(MDIParent.frm.Visible);
			Assert.False(MDIParent.panelHash.ContainsKey(job));
		}

		[Fact]
		public void SyncWithoutJobsSaysSoAndOpensNothing()
		{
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
			File.WriteAllText(folder + "/a.txt", "changed");
			File.SetLastWriteTime(folder + "/a.txt", DateTime.Now.AddMinutes(1));
			File.WriteAllText(folder + "/sub/new.txt", "new");
			var seen = SyncPcToDrive(folder, "OK");
			Assert.Equal("1 Folder(s) have been synched.", seen.Single());
			Assert.Equal("changed", File.ReadAllText(OnDrive(folder, "a.txt")));
			Assert.Equal("new", File.ReadAllText(OnDrive(folder, "sub/new.txt")));
			// The PC's markers are never copied over the drive's own.
			Assert.False(File.Exists(OnDrive(folder, "usbxml.xml")));
			Assert.DoesNotContain("Folder is marked for SYNC", File.ReadAllText(OnDrive(folder, "Desktop.ini")));

			SYNC sync = OpenSync("button2_Click");
			sync.checkedNodes["/\\/elsewhere"] = "/elsewhere";
			seen = Ui.Answer(() => Ui.Click(sync, "button3_Click"), Ui.Buttons("OK"));
			Assert.StartsWith("Skipping /\\/elsewhere because it is not marked for SYNC.", seen[0]);
			Assert.Equal("0 Folder(s) have been synched.", seen[1]);
		}

		[Fact]
		public void ANewerTargetFileIsOverwrittenOnlyAsTheUserAnswers()
		{
			string folder = PcFolder();
			CreateJobs(folder);
			File.WriteAllText(folder + "/sub/b.txt", "pc 2");
			Action newerOnDrive = delegate
			{
				foreach (string file in new[] { "a.txt", "sub/b.txt" })
				{
					File.WriteAllText(OnDrive(folder, file), "drive");
					File.SetLastWriteTime(OnDrive(folder, file), DateTime.Now.AddHours(1));
				}
			};

			newerOnDrive();
			var seen = SyncPcToDrive(folder, "No", "No", "OK");
			Assert.Equal(3, seen.Count);
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "a.txt")));
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "sub/b.txt")));

			seen = SyncPcToDrive(folder, "Yes", "No", "OK");
			Assert.Equal(3, seen.Count);
			Assert.Equal(1, new[] { "a.txt", "sub/b.txt" }.Count(f => File.ReadAllText(OnDrive(folder, f)) != "drive"));

			newerOnDrive();
			seen = SyncPcToDrive(folder, "No to all", "OK");
			Assert.Equal(2, seen.Count);
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "a.txt")));
			Assert.Equal("drive", File.ReadAllText(OnDrive(folder, "sub/b.txt")));

			seen = SyncPcToDrive(folder, "Yes to all", "OK");
			Assert.Equal(2, seen.Count);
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
			File.SetLastWriteTime(OnDrive(folder, "sub/b.txt"), DateTime.Now.AddMinutes(1));
			SYNC sync = OpenSync("button1_Click");
			Assert.True(sync.checkedNodes.ContainsKey("E:\\" + folder));
			var seen = Ui.Answer(() => Ui.Click(sync, "button3_Click"), Ui.Buttons("OK"));
			Assert.Equal("1 Folder(s) have been synched.", seen.Single());
			Assert.Equal("from drive", File.ReadAllText(folder + "/sub/b.txt"));
		}

		[Fact]
		public void UnsyncRemovesTheMarkersAndTheDriveCopyOnlyOnYes()
		{
			string kept = PcFolder(), deleted = PcFolder();
			CreateJobs(kept, deleted);
			foreach (string folder in new[] { kept, deleted })
			{
				SYNC sync = OpenSync("button2_Click");
				sync.checkedNodes[Key(folder)] = folder;
				var seen = Ui.Answer(() => Ui.Click(sync, "button4_Click"), Ui.Buttons(folder == kept ? "No" : "Yes", "OK"));
				Assert.StartsWith("Do you wish to delete the corresponding", seen[0]);
				Assert.Equal("Folders are unSynchronized.", seen[1]);
				Assert.False(File.Exists(folder + "/usbxml.xml"));
				Assert.False(File.Exists(folder + "/Desktop.ini"));
				Assert.DoesNotContain(Key(folder), File.ReadAllText(host.At("E:/usbxml.xml")));
			}
			Assert.True(File.Exists(OnDrive(kept, "a.txt")));
			Assert.False(File.Exists(OnDrive(kept, "Desktop.ini")));
			Assert.False(Directory.Exists(OnDrive(deleted, "")));
		}

		[Fact]
		public void AutoSyncAtStartRunsTheJobsInTheDirectionSet()
		{
			string folder = PcFolder();
			CreateJobs(folder);
			OptionForm panel = SyncPanel();
			Ui.Field<CheckBox>(panel, "checkBox1").Checked = true;
			Ui.Field<RadioButton>(panel, "radioButton1").Checked = true;
			Assert.Equal("True", OptionForm.ReadSetting("AutoSync"));
			Assert.Equal("USB2HDD", OptionForm.ReadSetting("AutoSyncDirection"));
			parent.Close();
			File.WriteAllText(OnDrive(folder, "a.txt"), "from drive");
			File.SetLastWriteTime(OnDrive(folder, "a.txt"), DateTime.Now.AddMinutes(1));

			var seen = Ui.Answer(() => host.Start(), Ui.Buttons("OK"));
			Assert.Equal("1 Folder(s) have been synched.", seen.Single());
			Assert.Equal("from drive", File.ReadAllText(folder + "/a.txt"));
		}

		[Fact]
		public void FileSizesGetACommaBetweenEveryThreeDigits()
		{
			foreach (object form in new object[] { new SYNC(0), OpenCreateJob() })
			{
				Assert.Equal("123", Ui.Call(form, "FormatString", "123"));
				Assert.Equal("1,234", Ui.Call(form, "FormatString", "1234"));
				Assert.Equal("123,456", Ui.Call(form, "FormatString", "123456"));
				Assert.Equal("1,234,567", Ui.Call(form, "FormatString", "1234567"));
			}
		}
	}
}
