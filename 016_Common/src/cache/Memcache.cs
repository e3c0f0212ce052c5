using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Common.cache
{
    /// <summary>
    /// memcached 文本协议客户端 (对象以 BinaryFormatter 序列化), 使用第一个 "ip:port"
    /// </summary>
    public class Memcache : IDisposable
    {
        private readonly string host;
        private readonly int port;
        private readonly object locker = new object();
        private TcpClient client;
        private NetworkStream stream;

        public Memcache(string[] hosts)
        {
            string[] parts = hosts[0].Split(':');
            host = parts[0];
            port = parts.Length > 1 ? int.Parse(parts[1]) : 11211;
        }

        public bool AddObject(string key, object obj)
        {
            return AddObject(key, obj, 0);
        }

        /// <summary>
        /// expire: 过期秒数, 0 不过期
        /// </summary>
        public bool AddObject(string key, object obj, int expire)
        {
            byte[] data;
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                data = ms.ToArray();
            }
            lock (locker)
            {
                Send(string.Format("set {0} 0 {1} {2}\r\n", key, expire, data.Length));
                stream.Write(data, 0, data.Length);
                Send("\r\n");
                return ReadLine() == "STORED";
            }
        }

        public object RetrieveObject(string key)
        {
            lock (locker)
            {
                Send("get " + key + "\r\n");
                string line = ReadLine();
                if (!line.StartsWith("VALUE "))
                    return null;
                int length = int.Parse(line.Split(' ')[3]);
                byte[] data = new byte[length + 2];
                int read = 0;
                while (read < data.Length)
                {
                    int n = stream.Read(data, read, data.Length - read);
                    if (n <= 0)
                        throw new IOException("memcached connection closed");
                    read += n;
                }
                ReadLine();
                using (MemoryStream ms = new MemoryStream(data, 0, length))
                {
                    return new BinaryFormatter().Deserialize(ms);
                }
            }
        }

        public bool RemoveObject(string key)
        {
            lock (locker)
            {
                Send("delete " + key + "\r\n");
                return ReadLine() == "DELETED";
            }
        }

        public void FlushAll()
        {
            lock (locker)
            {
                Send("flush_all\r\n");
                ReadLine();
            }
        }

        private void Send(string text)
        {
            if (client == null || !client.Connected)
            {
                client = new TcpClient(host, port);
                stream = client.GetStream();
            }
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        private string ReadLine()
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == '\n')
                    break;
                if (b != '\r')
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        public void Dispose()
        {
            lock (locker)
            {
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
            }
        }
    }
}
