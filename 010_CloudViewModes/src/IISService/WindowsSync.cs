using System.Text;
using System.Runtime.InteropServices;


namespace Cloud.ViewModes.IISService
{
    /// <summary>
    /// windows的同步接口
    /// </summary>
    public class WindowsSync
    {
        //文件上传
        [DllImport("modulesyn.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "syncdirectorydata", CharSet = CharSet.Ansi)]
        public static extern int syncdirectorydata(string sourcedir, string destdir, StringBuilder fileserver);

        //文件上传 当还原记录视频存放时
        [DllImport("modulesyn.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "syncdirectorydataSpecial", CharSet = CharSet.Ansi)]
        public static extern int syncdirectorydataSpecial(string fileserver, string sourcedir, string destdir);

        //文件删除
        [DllImport("modulesyn.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "deletedirectioryfile", CharSet = CharSet.Ansi)]
        public static extern int deletedirectioryfile(string destpath, int type, StringBuilder fileserver);

        //文件删除
        [DllImport("modulesyn.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "deletedirectioryfileSpecial", CharSet = CharSet.Ansi)]
        public static extern int deletedirectioryfileSpecial(string serverip, string destpath, int type);

        //文件解压
        [DllImport("modulesyn.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "decompressfile", CharSet = CharSet.Ansi)]
        public static extern int decompressfile(string srczipfile, string dstPath, StringBuilder fileserver);

        //文件解压
        [DllImport("modulesyn.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "decompressfileSpecial", CharSet = CharSet.Ansi)]
        public static extern int decompressfileSpecial(string serverip, string srczipfile, string dstPath);
    }
}
