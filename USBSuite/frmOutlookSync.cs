using System;

namespace USB_Suite
{
	/// <summary>
	/// The Outlook module's sync panel.
	/// </summary>
	public class frmOutlookSync : TitledPanel
	{
		public frmOutlookSync() : base("USB Suite - Outlook Sync Module")
		{
			this.Name = "frmOutlookSync";
		}
	}
}
