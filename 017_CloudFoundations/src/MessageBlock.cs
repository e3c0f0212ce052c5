using System.Diagnostics;

namespace Cloud.Foundations
{
    /// <summary>
    /// 弹出通知. 本库不引用 WPF (服务也加载它), 通知交给 Trace 的监听者
    /// </summary>
    public static class MessageBlock
    {
        public static void Start(string html, string flag)
        {
            Trace.TraceInformation("MessageBlock[{0}]: {1}", flag, html);
        }
    }
}
