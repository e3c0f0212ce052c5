using System;

namespace Cloud.Foundations
{
    public enum CustomBoxButtons
    {
        OK = 0,
        Ok = OK,
        OKCancel = 1,
        OkCancel = OKCancel,
        OKAndCancel = OKCancel,
        YesNo = 2
    }

    public enum CustomBoxIcon
    {
        Info = 0,
        Information = Info,
        Hint = Info,
        Warning = 1,
        Warn = Warning,
        Exclamation = Warning,
        Alert = Warning,
        Error = 2,
        Question = 3,
        Success = 4
    }

    /// <summary>
    /// 消息框请求: 内容、标题、按钮与图标
    /// </summary>
    public class MessageBoxArgs : EventArgs
    {
        public MessageBoxArgs(string message, string title)
            : this(message, title, CustomBoxButtons.OK, CustomBoxIcon.Info)
        {
        }

        public MessageBoxArgs(string message, string title, CustomBoxButtons button, CustomBoxIcon icon)
        {
            Message = message;
            Title = title;
            this.button = button;
            this.icon = icon;
        }

        public string Message { get; set; }

        public string Title { get; set; }

        public CustomBoxButtons button { get; set; }

        public CustomBoxIcon icon { get; set; }
    }
}
