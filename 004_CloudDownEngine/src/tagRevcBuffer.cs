/*
 * Sequential struct of two unsigned ints and four inline text buffers of 4, 4, 20 and 4
 * characters.
 */
using System.Runtime.InteropServices;

namespace Cloud.DownEngine
{
	[StructLayout(LayoutKind.Sequential)]
	public struct tagRevcBuffer
	{
		public uint nType;

		public uint nReserve;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
		public string strReserve;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
		public string strReserve2;

		/// <summary>
		/// At most 19 characters fit beside the terminator; longer text is cut.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
		public string strIP;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
		public string strEnd;
	}
}
