/*
 * Sequential struct passed to native code as three inline text buffers of 16, 16 and 32
 * characters.
 */
using System.Runtime.InteropServices;

namespace Cloud.DownEngine
{
	[StructLayout(LayoutKind.Sequential)]
	public struct tagDogDeviceInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string mDogDeviceID;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
		public string mDogDeveloperID;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
		public string mDogBAK;
	}
}
