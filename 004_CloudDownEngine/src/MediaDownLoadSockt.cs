/*
 * Sequential struct mirroring a native record: state and percent values, a 100-character inline
 * path buffer, and two IDs.
 */
using System.Runtime.InteropServices;

namespace Cloud.DownEngine
{
	[StructLayout(LayoutKind.Sequential)]
	public struct MediaDownLoadSockt
	{
		public uint nDownLoadState;

		public uint nDownLoadPercent;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
		public string szMediaPath;

		public uint nGroupID;

		public uint nSongID;
	}
}
