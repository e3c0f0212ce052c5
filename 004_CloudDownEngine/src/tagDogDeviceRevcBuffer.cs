/*
 * Sequential struct of two signed ints and four inline text buffers; same layout as tagRevcBuffer,
 * which uses unsigned ints.
 */
using System.Runtime.InteropServices;

namespace Cloud.DownEngine
{
	[StructLayout(LayoutKind.Sequential)]
	public struct tagDogDeviceRevcBuffer
	{
		public int nType;

		public int nReserve;

		/// <summary>
		/// Room for three characters plus the terminator.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
		public string strReserve;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
		public string strReserve2;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string strIP;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
		public string strEnd;
	}
}
