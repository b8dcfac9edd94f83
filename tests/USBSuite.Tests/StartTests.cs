/*
 * Runs the program's start-up through Host and checks what MDIParent leaves behind: the main
 * window with its drive figures, the early end when path.txt is missing, decryption of .cpt files
 * at start and re-encryption at close, closing on drive removal, and the F1 help page. Each test
 * builds its own Host in a using block, so every start works in a fresh setting that is disposed
 * at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Crypto;
using USB_Suite;
using Xunit;

namespace USBSuite.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartOpensTheMainWindowWithTheDriveFigures()
		{
			using (Host host = new Host())
			{
				// host.Start returns the shown main window, and the asserts below expect MDIParent
				// and OptionForm to both hold "E:\" as the drive.
				MDIParent parent = host.Start();
				Assert.True(parent.Visible);
				// The splash and the wait form are gone once the main window is up.
				Assert.Null(MDIParent.lForm);
				Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is About || f is lastForm);
				Assert.Equal("E:\\", MDIParent.USBDrive);
				Assert.Equal("E:\\", OptionForm.USBDrive);
				Assert.True(MDIParent.panelHash.ContainsKey(MDIParent.f1));
				Assert.True(MDIParent.f1.Visible);
				// Used and capacity are shown in megabytes with two decimals and comma grouping,
				// for example "Used\n1,234.56 MB".
				Assert.Matches(@"^Used\n[\d,]+\.\d\d MB$", Ui.Field<Label>(parent, "label1").Text);
				Assert.Matches(@"^Capacity\n[\d,]+\.\d\d MB$", Ui.Field<Label>(parent, "label2").Text);
				for (int i = 1; i <= 5; i++)
					Assert.NotNull(Ui.Field<PictureBox>(parent, "pictureBox" + i).Image);
				// The program log records that showbar.exe was launched during start.
				Assert.Contains("showbar.exe", host.ProgramLog("showbar.exe"));
			}
		}
	
		[Fact]
		public void StartWithoutPathTxtAsksForZLaunchAndEnds()
		{
			using (Host host = new Host())
			{
				// Without path.txt beside the program, the start takes the branch that tells the
				// user to run zLaunch.
				File.Delete(Path.Combine(Application.StartupPath, "path.txt"));
				MDIParent parent = null;
				// The one message is answered with OK, and the window returned is already
				// disposed, so the start ended there.
				var seen = Ui.Answer(() => parent = host.Start(), Ui.Buttons("OK"));
				Assert.StartsWith("Please run zLaunch from the USB drive", seen[0]);
				Assert.True(parent.IsDisposed);
			}
		}

		[Fact]
		public void EncryptedFilesAreDecryptedAtStartAndEncryptedAtClose()
		{
			using (Host host = new Host())
			{
				clsRijndael rijndael = new clsRijndael();
				// One encrypted file sits on the drive and one beside the program, both made with
				// the same key string, so both places the start decrypts from are covered.
				string onDrive = host.At("E:/USBSuite/usbjobs.xml"), besideProgram = Path.Combine(Application.StartupPath, "local.xml");
				File.WriteAllText(host.At("plain.xml"), "<a>drive</a>");
				rijndael.EncryptFile(host.At("plain.xml"), onDrive + ".cpt", "<file-encryption-key>");
				// A .cpt file that holds plain text cannot be decrypted and serves as the failing
				// case.
				File.WriteAllText(host.At("E:/USBSuite/other.xml.cpt"), "not encrypted with the program's key");
				File.WriteAllText(host.At("plain.xml"), "<a>local</a>");
				rijndael.EncryptFile(host.At("plain.xml"), besideProgram + ".cpt", "<file-encryption-key>");
				// This confirms the .cpt holds encrypted bytes, so a pass below shows that
				// decryption really happened.
				Assert.NotEqual("<a>drive</a>", File.ReadAllText(onDrive + ".cpt"));

				MDIParent parent = host.Start();
				Assert.Equal("<a>drive</a>", File.ReadAllText(onDrive));
				Assert.Equal("<a>local</a>", File.ReadAllText(besideProgram));
				Assert.False(File.Exists(onDrive + ".cpt"));
				// A file that does not decrypt is left as it was.
				Assert.True(File.Exists(host.At("E:/USBSuite/other.xml.cpt")));
				Assert.False(File.Exists(host.At("E:/USBSuite/other.xml")));
				File.Delete(besideProgram);

				// A password is set before closing so the assert below can show that closing
				// clears it.
				Form1.USBpassword = "secret";
				parent.Close();
				// At close the plain copy is removed and a new .cpt is written that decrypts back
				// to the drive text.
				Assert.False(File.Exists(onDrive));
				rijndael.DecryptFile(onDrive + ".cpt", host.At("back.xml"), "<file-encryption-key>");
				Assert.Equal("<a>drive</a>", File.ReadAllText(host.At("back.xml")));
				Assert.Equal("", Form1.USBpassword);
				Assert.Contains("SampleBars.dll /unregister", host.ProgramLog("/unregister"));
			}
		}

		[Fact]
		public void DriveRemovalClosesTheProgramOnlyWhenTheDriveIsGone()
		{
			using (Host host = new Host())
			{
				MDIParent parent = host.Start();
				// The same message is sent twice: first while the drive folder still exists, then
				// after it is moved away, and only the second closes the window.
				Message removed = Message.Create(parent.Handle, 0x0219, (IntPtr)0x8004, IntPtr.Zero);
				Ui.Call(parent, "WndProc", removed);
				Assert.False(parent.IsDisposed);
				Directory.Move(host.Drive, host.At("unplugged"));
				Ui.Call(parent, "WndProc", removed);
				Assert.True(parent.IsDisposed);
			}
		}

		[Fact]
		public void F1OpensTheHelpPageOnTheDrive()
		{
			using (Host host = new Host())
			{
				MDIParent parent = host.Start();
				// OnHelpRequested is called directly instead of through a key press.
				Ui.Call(parent, "OnHelpRequested", new HelpEventArgs(new System.Drawing.Point(0, 0)));
				// Mono reads the argument string as a shell does, so its backslashes do not arrive.
				Assert.Matches(@"IExplore\.exe E:\\?USBSuite\\?Help\\?index\.html", host.ProgramLog("IExplore.exe"));
			}
		}
	}
}
