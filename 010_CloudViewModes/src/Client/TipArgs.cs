using System;

namespace Cloud.ViewModes.Client
{
    /// <summary>
    /// 页面内的提示 (001 UpLoad 页的 ShowMessage): Meg 文字, Res 是否为成功的提示
    /// </summary>
    public class TipArgs : EventArgs
    {
        public string Meg { get; set; }

        public bool Res { get; set; }
    }
}
