namespace Cloud.SetApp.Properties
{
    /// <summary>
    /// 嵌入资源 Cloud.SetApp.Properties.Resources.resources (Resources.resx 的建表/存储过程脚本) 所在的类型,
    /// CreateDatabase 以 typeof 取其程序集, 再按名读取脚本
    /// </summary>
    internal class Resources
    {
    }
}
