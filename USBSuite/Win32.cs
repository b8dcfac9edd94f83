/*
 * P/Invoke declarations for the disk free-space query and device-notification registration, plus
 * the device-interface structure used as a notification filter.
 */
using System;
using System.Runtime.InteropServices;

namespace USB_Suite
{
	/// <summary>
	/// The Windows API functions that the suite calls.
	/// </summary>
	public class Win32
	{
		public static readonly Guid GUID_DEVINTERFACE_HID = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

		/// <summary>
		/// Sequential layout marshals the fields in declared order, matching the native
		/// DEV_BROADCAST_DEVICEINTERFACE; dbcc_size must hold the structure's byte size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct DEV_BROADCAST_DEVICEINTERFACE
		{
			public int dbcc_size;
			public int dbcc_devicetype;
			public int dbcc_reserved;
			public Guid dbcc_classguid;
			/// <summary>
			/// The first character of the variable-length device name that follows the fixed
			/// fields.
			/// </summary>
			public short dbcc_name;
		}

		/// <summary>
		/// All three out values are byte counts; a false return means the call failed and the
		/// outputs are not set.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out UInt64 lpFreeBytesAvailable, out UInt64 lpTotalNumberOfBytes, out UInt64 lpTotalNumberOfFreeBytes);

		/// <summary>
		/// Returns a handle to pass later to UnregisterDeviceNotification, or IntPtr.Zero on
		/// failure.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

		[DllImport("user32.dll")]
		public static extern bool UnregisterDeviceNotification(IntPtr hHandle);

		[DllImport("kernel32.dll")]
		public static extern int GetLastError();
	}
}
