using System;

namespace USB_Suite
{
	/// <summary>
	/// The Password Manager's panel.
	/// </summary>
	public class PasswordManager : TitledPanel
	{
		public PasswordManager() : base("USB Suite - Password Manager")
		{
			this.Name = "PasswordManager";
		}
	}
}
