/*
 * Fetches the message history for the current user, store and local machine name and shows each
 * message whose state is 1 through MessageBlock, after turning XML entity escapes back into
 * characters. Query reads the user and store from the Global singleton, so what it finds depends
 * on the values Global holds when it is called.
 */
using System;
using System.Collections.Generic;
using Cloud.ShowModels.Json;
using Cloud.Foundations;
using Cloud.DataAccess;
using Cloud.ViewModes.IISService;
using System.Windows.Threading;
using Common.com;

namespace Cloud.ViewModes
{
    public class ClientMsgViewModel:ViewModelBase
    {
        MessageAccess _msgAccess;

        static ClientMsgViewModel _ins;
        /// <summary>
        /// Created on first access and kept for the rest of the process; the private constructor
        /// makes this the only way to get an instance.
        /// </summary>
        public static ClientMsgViewModel Ins
        {
            get
            {
                if (_ins == null)
                    _ins = new ClientMsgViewModel();
                return _ins;
            }
        }

        private ClientMsgViewModel()
        {

        }

        public void Query()
        {
          
            // Any failure in the lookup or the display is swallowed, so the caller gets no sign
            // that nothing was shown.
            try
            {
            
                _msgAccess = new MessageAccess();
                string localip = Utils.DogName;
                List<MessageInfo> infos = _msgAccess.GetMsgHis(Global.Instance.UID, Global.Instance.StoreId, localip);

                if (infos != null && infos.Count > 0)
                {
                    foreach (MessageInfo info in infos)
                    {
                        if (info.state == 1)
                        {
                            MessageBlock.Start(FromatString(info.msgcontent), "0");
                        }
                    }
                }
                GC.Collect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Example: "a &amp;lt;b&amp;gt; &amp;amp; c" becomes "a &lt;b&gt; &amp; c".
        /// </summary>
        private string FromatString(string v)
        {
            return v.Replace("&amp;", "&")
            .Replace("&lt;", "<")
            .Replace("&gt;", ">")
            .Replace("&quot;", "\"")
            .Replace("&apos;", "'");
        }
    }
}
