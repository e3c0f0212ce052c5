/*
 * Builds an outgoing client message. Each shorter constructor chains to the nine-argument one and
 * fills in default values, and that constructor stores every value, escaping only the title and
 * content for XML. After construction, all values except Content, DownUserCount and LoginCount are
 * read-only, so the target, command type, message type and sender are fixed once the message is
 * built.
 */
using System;
using System.Net;

namespace Cloud.ShowModels
{
    /// <summary>
    /// 向客户端发送消息类
    /// </summary>
    public class MsgModel
    {
        /// <summary>
        /// 发送者节点
        /// </summary>
        private IPEndPoint _revendpont;

        /// <summary>
        /// 消息是否要提醒  0 表示直接显示 .1系统消息 ,2参数配置,3行业资讯 4电信提测 5 应用程序更新消息,6登入消息,7登出消息 8 新消息提示 9 广播消息
        /// </summary>
        private string _cmdtype;

        /// <summary>
        /// 网络地址
        /// </summary>
        private string _url;
        
        /// <summary>
        /// 消息标题
        /// </summary>
        private string _title;
        
        /// <summary>
        /// 消息内容
        /// </summary>
        private string _content;
        
        /// <summary>
        /// 图片URL地址
        /// </summary>
        private string _imgurl;
        
        /// <summary>
        /// 消息类型
        /// </summary>
        private string _msgtype;
        
        /// <summary>
        /// 消息接收ID
        /// </summary>
        private string _userId;
        
        /// <summary>
        /// 发送的的用户ID
        /// </summary>
        private string _sendUser;

        /// <summary>
        /// The parameterless constructor skips escaping and leaves every field null.
        /// </summary>
        public MsgModel()
        { }

        /// <summary>
        /// Broadcast form: no endpoint, cmdType "1", msgType "0" and user id "-1". The next two
        /// constructors keep the same defaults and add a url and an image url.
        /// </summary>
        public MsgModel(string title, string content,string senduer)
            : this(default(IPEndPoint), null, "1", title, content, null, "0", "-1", senduer)
        { }

        public MsgModel(string url, string title, string content,string senduer)
        :this(default(IPEndPoint),url,"1",title,content,null,"0","-1",senduer)
        { }

        public MsgModel(string url, string title, string content, string imgurl, string senduer)
            : this(default(IPEndPoint), url, "1", title, content, imgurl, "0", "-1", senduer)
        { }

        /// <summary>
        /// Addressed form: keeps the given endpoint and user id, and uses cmdType "0" and msgType
        /// "0".
        /// </summary>
        public MsgModel(IPEndPoint endpoint, string title, string content, string userid,string senduer)
        : this(endpoint, null, "0", title, content, null, "0", userid,senduer)
        { }

        public MsgModel(IPEndPoint endpoint, string url, string title, string content, string imgurl, string userid,string senduer)
        :this(endpoint,url,"0",title,content,imgurl,"0",userid,senduer)
        { }

        public MsgModel(IPEndPoint endpoint, string url, string cmdType, string title, string content, string imgurl, string msgType, string userid,string senduser)
        {
            _revendpont = endpoint;
            _url = url;
            _cmdtype = cmdType;
            // Only title and content are escaped. For example, Tom & "Jerry" is stored as Tom
            // &amp; &quot;Jerry&quot;. A null title or content throws a NullReferenceException
            // from Replace, while url, imgurl and the ids are stored unescaped.
            _title = FromatXml(title);
            _content = FromatXml(content);
            _imgurl = imgurl;
            _msgtype = msgType;
            _userId = userid;
            _sendUser = senduser;
        }

        #region 字符转义
        /// <summary>
        /// 格式化XML
        /// </summary>
        /// <returns></returns>
        private string FromatXml(string v)
        {
            // "&" must be replaced first. Otherwise the ampersands produced by later replacements
            // would be escaped again, turning "<" into "&amp;lt;" instead of "&lt;".
            return v.Replace("&", "&amp;").Replace("<", "&lt;")
                .Replace(">", "&gt;").Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }
        #endregion

        /// <summary>
        /// RevEndPont is null for the broadcast constructors, which pass default(IPEndPoint).
        /// </summary>
        public System.Net.IPEndPoint RevEndPont
        {
            get
            {
                return _revendpont;
            }
        }

        public string CmdType
        {
            get
            {
                return _cmdtype;
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
        }

        public string Content
        {
            get
            {
                return _content;
            }
            // The setter stores the value as given, skipping the escaping that the constructor
            // applies.
            set
            {
                _content = value;
            }
        }

        public string ImgUrl
        {
            get
            {
                return _imgurl;
            }
        }

        public string MsgType
        {
            get
            {
                return _msgtype;
            }
        }

        public string UserId
        {
            get
            {
                return _userId;
            }
        }

        /// <summary>
        /// 发送的用户
        /// </summary>
        public string SendUser
        {
            get
            {
                return _sendUser;
            }
        }

        /// <summary>
        /// 推送用户数量
        /// </summary>
        public string DownUserCount { set; get; }

        /// <summary>
        /// 登录用户数
        /// </summary>
        public string LoginCount { set; get; }
    }
}
