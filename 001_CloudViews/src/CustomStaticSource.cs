using System.Collections.Generic;

namespace Cloud.Views
{
    /// <summary>
    /// 筛选下拉框 (CustomPop) 的选项, 按键存逗号分隔的文字: "@language" 语种 (国际曲库 DepotType 2 时由启动窗口换成国际语种),
    /// "@theme" 主题 (启动时由 AppManager.GetTheme 取回 "键|值" 写入)
    /// </summary>
    public class CustomStaticSource
    {
        private static readonly CustomStaticSource _instance = new CustomStaticSource();
        public static CustomStaticSource Instance
        {
            get { return _instance; }
        }

        private readonly Dictionary<string, string> _values = new Dictionary<string, string>()
        {
            { "@language", "全部,国语,粤语,闽南语,英语,日语,韩语,其它" },
            { "@theme", "全部" }
        };

        /// <summary>
        /// 取不到的键为空串
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                lock (_values)
                {
                    return _values.TryGetValue(key, out value) ? value : "";
                }
            }
            set
            {
                lock (_values)
                {
                    _values[key] = value;
                }
            }
        }
    }
}
