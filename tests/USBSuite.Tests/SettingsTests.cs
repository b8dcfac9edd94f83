/*
 * These tests cover where settings and the USB password are stored and how the password gates the
 * Vault and Password Manager. Expected ciphertexts come from clsRijndael with a fixed key, and the
 * asserts require the program to store exactly those strings. Dialogs are answered through
 * Ui.Answer with the Type helper. The helper fills the password dialog and presses OK on message
 * boxes. Command-line handling is reached by calling MDIParent.Main through reflection.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Crypto;
using USB_Suite;
using Xunit;

namespace USBSuite.Tests
{
	public class SettingsTests
	{
		/// <summary>
		/// The tests compare ciphertexts directly, so they rely on EncryptString giving the same
		/// output for the same input on every call.
		/// </summary>
		private static string Encrypted(string password)
		{
			return new clsRijndael().EncryptString(password, "<settings-encryption-key>");
		}

		/// <summary>
		/// Gives the password dialog this text and presses OK, then Cancel if it stays; a message
		/// box is answered with OK.
		/// </summary>
		private static Action<Form> Type(string password)
		{
			// If OK leaves the dialog open, which is the case for a rejected password, Cancel is
			// pressed so that Ui.Answer's action can return.
			return delegate(Form form)
			{
				if (!(form is getPassword))
				{
					Ui.Buttons("OK")(form);
					return;
				}
				Ui.Field<TextBox>(form, "textBox1").Text = password;
				Ui.Field<Button>(form, "button1").PerformClick();
				if (!form.IsDisposed && form.Visible)
					Ui.Field<Button>(form, "button2").PerformClick();
			};
		}

		[Fact]
		public void PasswordCommandStoresTheEncryptedPasswordHereAndOnTheDrive()
		{
			using (Host host = new Host())
			{
				// The asserts require the "password" command to write the encrypted password both
				// to the program's own config and to the config copy on E:.
				Ui.Call(typeof(MDIParent), "Main", (object)new[] { "password", "s3cret", "E:\\" });
				Assert.Equal(Encrypted("s3cret"), OptionForm.ReadSetting("password"));
				Assert.Contains(Encrypted("s3cret"), File.ReadAllText(host.At("E:/USBSuite/USBSuite.exe.config")));
			}
		}

		[Fact]
		public void SettingsAreReadBackAlsoFromTheDrivesCopyAfterARestart()
		{
			using (Host host = new Host())
			{
				// A setting never written reads back as an empty string, not null.
				Assert.Equal("", OptionForm.ReadSetting("NeverWritten"));
				Assert.False(OptionForm.ReadSetting("AutoSync").Equals("True"));
				OptionForm.WriteSetting("AutoSync", "True");
				Assert.Equal("True", OptionForm.ReadSetting("AutoSync"));

				// A restart on another PC: zLaunch lays the drive's copy beside a fresh program.
				string config = Path.Combine(Application.StartupPath, "USBSuite.exe.config");
				// The fresh config from the build output reads "False". Copying the drive's copy
				// back gives "True", which shows that WriteSetting also wrote to the drive's copy.
				File.Copy(Path.Combine(Host.Output, "USBSuite.exe.config"), config, true);
				Assert.Equal("False", OptionForm.ReadSetting("AutoSync"));
				File.Copy(host.At("E:/USBSuite/USBSuite.exe.config"), config, true);
				Assert.Equal("True", OptionForm.ReadSetting("AutoSync"));

				// With OptionForm.USBDrive set to "return", the write still reaches the local
				// config, but the drive's copy is left without it.
				OptionForm.USBDrive = "return";
				OptionForm.WriteSetting("AutoSyncDirection", "USB2HDD");
				Assert.Equal("USB2HDD", OptionForm.ReadSetting("AutoSyncDirection"));
				Assert.DoesNotContain("USB2HDD", File.ReadAllText(host.At("E:/USBSuite/USBSuite.exe.config")));
			}
		}

		[Fact]
		public void VaultOpensOnlyWithTheRightPassword()
		{
			using (Host host = new Host())
			{
				OptionForm.WriteSetting("password", Encrypted("s3cret"));
				MDIParent parent = host.Start();
				// An empty password and a wrong one each bring up their own message. In both cases
				// the Vault panel is never created.
				var seen = Ui.Answer(() => Ui.Click(parent, "pictureBox1_Click"), Type(""));
				Assert.Contains("Please enter the USB password.", seen);
				Assert.Null(MDIParent.objVaultOptions);
				seen = Ui.Answer(() => Ui.Click(parent, "pictureBox1_Click"), Type("wrong"));
				Assert.Contains("The password is wrong.", seen);
				Assert.Null(MDIParent.objVaultOptions);

				// Only the right password is kept in Form1.USBpassword. It then shows the Vault
				// and hides the home panel f1.
				Ui.Answer(() => Ui.Click(parent, "pictureBox1_Click"), Type("s3cret"));
				Assert.Equal("s3cret", Form1.USBpassword);
				Assert.True(MDIParent.objVaultOptions.Visible);
				Assert.False(MDIParent.f1.Visible);

				// The Vault button again leaves the Vault for the home panel, without the password.
				Ui.Click(parent, "pictureBox1_Click");
				Assert.True(MDIParent.f1.Visible);
				Assert.False(MDIParent.objVaultOptions.Visible);
			}
		}

		[Fact]
		public void PasswordManagerOpensWithThePasswordAndItsButtonsOpenTheirPanels()
		{
			using (Host host = new Host())
			{
				OptionForm.WriteSetting("password", Encrypted("s3cret"));
				MDIParent parent = host.Start();
				Ui.Answer(() => Ui.Click(parent, "pictureBox5_Click"), Type("s3cret"));
				PM_options options = MDIParent.pmo;
				Assert.True(options.Visible);

				// pictureBox1 shows the pc panel in the same MDI parent. pictureBox5 then shows pm
				// and hides pc, and pictureBox2 starts iexplore.exe. ProgramLog waits for
				// iexplore.exe to appear because the host program runs on its own.
				Ui.Click(options, "pictureBox1_Click");
				Assert.True(MDIParent.pc.Visible);
				Assert.Equal(options.MdiParent, MDIParent.pc.MdiParent);
				Ui.Click(options, "pictureBox5_Click");
				Assert.True(MDIParent.pm.Visible);
				Assert.False(MDIParent.pc.Visible);
				Ui.Click(options, "pictureBox2_Click");
				Assert.Contains("iexplore.exe", host.ProgramLog("iexplore.exe"));
			}
		}

		[Fact]
		public void OtherCommandLineWordsOpenThePasswordDialogWithThem()
		{
			using (Host host = new Host())
			{
				string typed = null;
				// The filter also catches a getPassword that is not shown modally. The dialog is
				// closed without pressing OK.
				Ui.Answer(() => Ui.Call(typeof(MDIParent), "Main", (object)new[] { "two", "words" }), f =>
				{
					typed = Ui.Field<TextBox>(f, "textBox1").Text;
					f.Close();
				}, f => f is getPassword);
				// Each command-line word reaches textBox1 with a leading space, so "two" and
				// "words" become " two words".
				Assert.Equal(" two words", typed);
			}
		}
	}
}
