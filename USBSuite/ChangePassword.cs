/*
 * An empty Form subclass; it declares no members of its own.
 */
using System;

namespace USB_Suite
{
	public class ChangePassword : System.Windows.Forms.Form
	{
	}
}
