using System;

namespace USB_Suite
{
	/// <summary>
	/// The Vault panel, shown once the USB password is given.
	/// </summary>
	public class frmVaultOptions : TitledPanel
	{
		public frmVaultOptions() : base("USB Suite - Vault")
		{
			this.Name = "frmVaultOptions";
		}
	}
}
