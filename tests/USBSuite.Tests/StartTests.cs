using System;
using System.IO;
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
				MDIParent parent = host.Start();
				Assert.True(parent.Visible);
				Assert.Equal("E:\\", MDIParent.USBDrive);
				Assert.Equal("E:\\", OptionForm.USBDrive);
				Assert.True(MDIParent.panelHash.ContainsKey(MDIParent.f1));
				Assert.True(MDIParent.f1.Visible);
				Assert.Matches(@"^Used\n[\d,]+\.\d\d MB$", Ui.Field<Label>(parent, "label1").Text);
				Assert.Matches(@"^Capacity\n[\d,]+\.\d\d MB$", Ui.Field<Label>(parent, "label2").Text);
				for (int i = 1; i <= 5; i++)
					Assert.NotNull(Ui.Field<PictureBox>(parent, "pictureBox" + i).Image);
				Assert.Contains("showbar.exe", host.ProgramLog);
			}
		}
	}
}
