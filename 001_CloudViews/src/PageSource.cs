using System;
using System.Collections.Generic;
using System.Linq;

namespace Cloud.Views
{
    /// <summary>
    /// 主窗口各框架 (mainf/mainD/mainU/mainT/mainR) 的页: 按页的文件名 (不分大小写) 建页并缓存, 同一名字返回同一页对象 (DownHis 除外, 每次新建)
    /// (MainWindow.LoginOut 按引用比较). 带参数时 (优先曲目页的 MusicStateList.LoadNumber), 参数与缓存的页建立时不同则重建该页
    /// </summary>
    public static class PageSource
    {
        private static readonly Dictionary<string, object> _pages = new Dictionary<string, object>();
        private static readonly Dictionary<string, object[]> _args = new Dictionary<string, object[]>();

        public static object Convert(string xaml, params object[] args)
        {
            string key = xaml.ToLower();
            if (key == "downhis.xaml")
            {
                return Create(key);     // mainD 与 mainU 两个框架都显示它, 一个元素只能有一个父元素, 故每次新建
            }
            object page;
            object[] old;
            bool rebuild = args != null && args.Length > 0 && (!_args.TryGetValue(key, out old) || !old.SequenceEqual(args));
            if (!_pages.TryGetValue(key, out page) || rebuild)
            {
                page = Create(key);
                _pages[key] = page;
                if (args != null && args.Length > 0)
                {
                    _args[key] = args;
                }
            }
            return page;
        }

        private static object Create(string key)
        {
            switch (key)
            {
                case "newmusic.xaml": return new NewMusic();
                case "cloudmusic.xaml": return new CloudMusic();
                case "thundermusic.xaml": return new ThunderMusic();
                case "replacemusic.xaml": return new ReplaceMusic();
                case "singerlist.xaml": return new SingerList();
                case "bestmusic.xaml": return new BestMusic();
                case "prioritymusic.xaml": return new PriorityMusic();
                case "material.xaml": return new Material();
                case "blacklist.xaml": return new BlackList();
                case "downloading.xaml": return new DownLoading();
                case "downloadcomplete.xaml": return new DownLoadComplete();
                case "downhis.xaml": return new DownHis();
                case "upload.xaml": return new UpLoad();
                case "uploadcomplete.xaml": return new UpLoadCompletePage();
                case "lostmusic.xaml": return new LostMusic();
                case "spaceremind.xaml": return new SpaceRemind();
                case "feedback.xaml": return new Feedback();
                case "toolsbox.xaml": return new ToolsBox();
                case "queryresult.xaml": return new QueryResult();
                default:
                    throw new ArgumentException("没有这个页: " + key);
            }
        }
    }
}
