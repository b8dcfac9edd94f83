/*
 * These tests check that exporting Internet Explorer's registry settings to the drive and
 * importing them back restores them exactly. A test opens the export panel the way a user would.
 * It fills two HKCU keys with values of several kinds, then exports them. It then changes, deletes
 * and adds values before importing. The asserts require the import to restore every exported value
 * and also to drop values that did not exist at export time.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using USB_Suite;
using Xunit;

namespace USBSuite.Tests
{
	/// <summary>
	/// Internet Explorer's settings, exported to the drive and imported back, in Mono's registry.
	/// Favorites and history have no folder on this host, so they are left unticked here.
	/// </summary>
	public class IETests
	{
		private const string Main = @"Software\Microsoft\Internet Explorer\Main";
		private const string ZoneMap = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap";

		/// <summary>
		/// The main window's pictureBox4 shows usbExplorer, and that panel's button1 then hides it
		/// and shows the IEexportChoice kept in MDIParent.iexport.
		/// </summary>
		private static IEexportChoice OpenExportChoice(MDIParent parent)
		{
			Ui.Click(parent, "pictureBox4_Click");
			Assert.True(MDIParent.usbExplorer.Visible);
			Ui.Click(MDIParent.usbExplorer, "button1_Click");
			IEexportChoice choice = MDIParent.iexport;
			Assert.True(choice.Visible);
			Assert.False(MDIParent.usbExplorer.Visible);
			// Both boxes are cleared before returning, so the export covers only the registry
			// settings.
			Ui.Field<CheckBox>(choice, "chkFavorites").Checked = false;
			Ui.Field<CheckBox>(choice, "chkHistory").Checked = false;
			return choice;
		}

		[Fact]
		public void SettingsExportedToTheDriveComeBackAsTheyWere()
		{
			using (Host host = new Host())
			{
				// Passing false stops the call throwing when the key is absent. Clearing the key
				// first means it holds only the values set here, whatever earlier runs left.
				Registry.CurrentUser.DeleteSubKeyTree(Main, false);
				RegistryKey main = Registry.CurrentUser.CreateSubKey(Main);
				main.SetValue("Start Page", "http://home.example/");
				// The values cover string, DWord, binary and multi-string kinds, so each kind's
				// round trip through the export file is checked.
				main.SetValue("Count", 10, RegistryValueKind.DWord);
				main.SetValue("Window_Placement", new byte[] { 0x0A, 0xFF, 0x00, 0x2C }, RegistryValueKind.Binary);
				main.SetValue("Lines", new[] { "first", "second line" }, RegistryValueKind.MultiString);
				Registry.CurrentUser.CreateSubKey(ZoneMap).SetValue("ProxyBypass", 1, RegistryValueKind.DWord);

				IEexportChoice choice = OpenExportChoice(host.Start());
				Ui.Click(choice, "btnExport_Click");
				Assert.Equal("Settings exported, last stage: reading LOCAL POLICIES", Ui.Field<Label>(choice, "lblStatus").Text);

				// After the export, one value is changed, one deleted, two replaced and one added,
				// so every way the import can differ from the export is exercised.
				main.SetValue("Start Page", "http://changed.example/");
				main.DeleteValue("Count");
				main.SetValue("Window_Placement", new byte[] { 1 }, RegistryValueKind.Binary);
				main.SetValue("Lines", new[] { "other" }, RegistryValueKind.MultiString);
				main.SetValue("Added", "after the export");
				Registry.CurrentUser.CreateSubKey(ZoneMap).SetValue("Stray", "after the export");
				Ui.Click(choice, "btnImport_Click");
				Assert.Equal("Imported.", Ui.Field<Label>(choice, "lblStatus").Text);

				main = Registry.CurrentUser.OpenSubKey(Main);
				Assert.Equal("http://home.example/", main.GetValue("Start Page"));
				Assert.Equal(10, main.GetValue("Count"));
				Assert.Equal(new byte[] { 0x0A, 0xFF, 0x00, 0x2C }, main.GetValue("Window_Placement"));
				Assert.Equal(new[] { "first", "second line" }, main.GetValue("Lines"));
				// The values added after the export must be gone, so the import replaces the keys'
				// contents rather than merging into them.
				Assert.Null(main.GetValue("Added"));
				RegistryKey zoneMap = Registry.CurrentUser.OpenSubKey(ZoneMap);
				Assert.Equal(1, zoneMap.GetValue("ProxyBypass"));
				Assert.Null(zoneMap.GetValue("Stray"));
			}
		}
	}
}
