using System;

namespace USB_Suite
{
	/// <summary>
	/// The Password Manager's profile panel.
	/// </summary>
	public class profileCreator : TitledPanel
	{
		public profileCreator() : base("USB Suite - Password Manager Profiles")
		{
			this.Name = "profileCreator";
		}
	}
}
