/*
 * Defines event argument types and a per-file upload record whose fields are XML-serialized as
 * attributes. UpLoadInfo holds a file's identity, sizes, timing and speeds. Setting State raises
 * OnStateChange with a MyEventArgs carrying the new state, file name and path, but only when the
 * value actually changes. Read-only properties turn the raw state, speeds and sizes into display
 * strings, and BufferCount defers to the UpLoadManager singleton when that holds a positive value.
 */
using System;
using Cloud.FileTransmit.Common;
using System.Xml.Serialization;
using System.Xml;

namespace Cloud.FileTransmit.UpLoad
{
    public class MyEventArgs : EventArgs
    {
        public Exception Error;
        public Cloud.FileTransmit.UpLoad.UpLoadState State;
        public string FilePath;
        public string FileName;
        public long Already;
    }
    public class UpLoadArgs : MyEventArgs
    {
        public string Aspeed;
        public string Cspeed;

    }

    [Serializable]
    public class UpLoadInfo
    {
        [XmlAttribute]
        public string FileName;
        [XmlAttribute]
        public int UploadType;
        [XmlAttribute]
        public int TUploadType;

        [XmlAttribute]
        public string FilePath;
        [XmlAttribute]
        public string UserName;
        [XmlAttribute]
        public long FileSize;
        [XmlAttribute]
        public double Cspeed;
        [XmlAttribute]
        public double Aspeed;
        [XmlAttribute]
        public DateTime Btime;
        [XmlAttribute]
        public DateTime Etime;
        [XmlAttribute]
        public double Times;
        [XmlAttribute]
        public long ReadySize;
        /// <summary>
        /// Backing field for State; the public property is the only path that raises OnStateChange.
        /// </summary>
        [NonSerialized]
        private Cloud.FileTransmit.UpLoad.UpLoadState _state;
        [XmlAttribute]
        public string ErrorMessage;
        public event Cloud.FileTransmit.UpLoad.MyEventHandler OnStateChange;

        [XmlAttribute]
        public int BufferCount
        {
            get
            {
                // A zero or negative manager setting falls back to 100 * 1024 = 102400.
                if (UpLoadManager.Instance.BufferCount > 0)
                {
                    return UpLoadManager.Instance.BufferCount;
                }

                return 100 * 1024; ;
            }
        }
        [XmlAttribute]
        public Cloud.FileTransmit.UpLoad.UpLoadState State
        {
            get { return _state; }
            set
            {
                // Assigning the current state again changes nothing and raises no event.
                if (value != _state)
                {
                    _state = value;
                    // With no subscribers the state still updates silently. Error and Already stay
                    // at their defaults in the event args.
                    if (OnStateChange != null)
                    {
                        MyEventArgs args = new MyEventArgs();
                        args.State = value;
                        args.FileName = FileName;
                        args.FilePath = FilePath;
                        OnStateChange(this, args);
                    }
                }
            }
        }


        [XmlAttribute]
        public string ShowState
        {
            get
            {
                string state = "";
                // Maps each known state to a Chinese display label; any state not listed yields an
                // empty string.
                switch (State)
                {
                    case UpLoadState.Complete:
                        state = "已完成";
                        break;
                    case UpLoadState.Error:
                        state = "错误";
                        break;
                    case UpLoadState.Ready:
                        state = "正在准备";
                        break;
                    case UpLoadState.Run:
                        state = "正在上传";
                        break;
                    case UpLoadState.Stop:
                        state = "已停止";
                        break;
                    case UpLoadState.Wait:
                        state = "等待开始";
                        break;
                    case UpLoadState.Conn:
                        state = "正在连接";
                        break;
                }
                return state;
            }
        }

        [XmlAttribute]
        public string GetAspeed
        {
            get { return ComSpeed(this.Aspeed); }
        }
        [XmlAttribute]
        public string GetCspeed
        {
            get { return ComSpeed(this.Cspeed); }
        }
        public string GetReadySize
        {
            get { return ComSize(this.ReadySize); }
        }
        [XmlAttribute]
        public string GetSize
        {
            get { return ComSize(this.FileSize); }
        }
        /// <summary>
        /// Formats a speed with two decimals, switching units at 1024. For example, 512 gives 512 /
        /// 1024 * 1000 = 500.00kb/s, and 2048 gives 2000, which is at least 1024, so it becomes
        /// 2000 / 1024 = 1.95mb/s.
        /// </summary>
        private string ComSpeed(double speed)
        {
            // Zero or negative speeds skip the arithmetic and return a fixed string.
            if (speed <= 0)
            {
                return "0kb/s";
            }
            string sSpeed;
            double size = speed / 1024 * 1000;
            sSpeed = size.ToString("F2") + "kb/s";
            if (size >= 1024)
            {
                sSpeed = (size / 1024).ToString("F2") + "mb/s";
            }

            return sSpeed;
        }
        /// <summary>
        /// Static, so sizes can be formatted without an UpLoadInfo instance; all formatting is
        /// delegated to ByteFormat.
        /// </summary>
        public static string ComSize(long size)
        {
            return global::Common.com.ByteFormat.ToString(size);
        }



    }
}
