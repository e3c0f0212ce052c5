/*
 * Sequential struct holding one 64-character inline text buffer for native interop.
 */
using System.Runtime.InteropServices;

namespace Cloud.DownEngine
{
	[StructLayout(LayoutKind.Sequential)]
	public struct tagErrorCodes
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string szErrorInfo;
	}
}
