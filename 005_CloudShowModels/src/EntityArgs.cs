/*
 * Event argument types passed to handlers. CustomEventArgs carries one typed result and an
 * optional count, SocketCenterArgs carries an online flag and a returned MsgModel, and
 * UserKickOutArgs carries the IP that was kicked out.
 */
using System;
using Common.com;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 异步返回
    /// </summary>
    public class CustomEventArgs<T> : EventArgs
    {
        private T result;

        private int resCount;

        public CustomEventArgs(T result)
        {
            this.result = result;
        }

        /// <summary>
        /// Chains to the one-argument constructor to store the result, then sets the count. When
        /// the one-argument form is used, ResCount stays 0.
        /// </summary>
        public CustomEventArgs(T result,int count):this(result)
        {
            resCount = count;
        }

        public T Result
        {
            get { return result; }
        }

        public int ResCount
        {
            get { return resCount; }
        }
    }

    /// <summary>
    /// socket通讯参数
    /// </summary>
    public class SocketCenterArgs:EventArgs
    {
        public bool IsOnline;
        /// <summary>
        /// 返回
        /// </summary>
        public MsgModel ResMsg;
    }

    /// <summary>
    /// 服务器踢人Arg
    /// </summary>
    public class UserKickOutArgs : EventArgs
    {
        /// <summary>
        /// 踢出的IP
        /// </summary>
        public string KickIp;
    }
}
