using System;
using System.Collections.Generic;
using System.Linq;
using StackExchange.Redis;

namespace Common.cache
{
    /// <summary>
    /// Redis 连接 (StackExchange.Redis), Host 为 "ip:port"
    /// </summary>
    public class RedisPool : IDisposable
    {
        private static readonly RedisPool ins = new RedisPool();

        public static RedisPool Ins
        {
            get { return ins; }
        }

        private readonly object locker = new object();
        private string[] host = { "127.0.0.1:6379" };
        private ConnectionMultiplexer connection;

        public string[] Host
        {
            set
            {
                lock (locker)
                {
                    host = value;
                    Dispose();
                }
            }
        }

        internal IDatabase GetDatabase(int db)
        {
            lock (locker)
            {
                if (connection == null || !connection.IsConnected)
                {
                    if (connection != null)
                        connection.Dispose();
                    ConfigurationOptions options = new ConfigurationOptions { AbortOnConnectFail = true, ConnectTimeout = 3000, SyncTimeout = 5000 };
                    foreach (string h in host)
                        options.EndPoints.Add(h);
                    connection = ConnectionMultiplexer.Connect(options);
                }
                return connection.GetDatabase(db);
            }
        }

        public void Dispose()
        {
            lock (locker)
            {
                if (connection != null)
                {
                    connection.Dispose();
                    connection = null;
                }
            }
        }
    }

    public abstract class RedisBase
    {
        private readonly int db;

        protected RedisBase(int db)
        {
            this.db = db;
        }

        protected IDatabase Db
        {
            get { return RedisPool.Ins.GetDatabase(db); }
        }

        public bool Del(string key)
        {
            return Db.KeyDelete(key);
        }

        public bool Exists(string key)
        {
            return Db.KeyExists(key);
        }

        public bool Expire(string key, int seconds)
        {
            return Db.KeyExpire(key, TimeSpan.FromSeconds(seconds));
        }

        protected static List<string> ToList(RedisValue[] values)
        {
            return values.Select(v => (string)v).ToList();
        }
    }

    public class RedisString : RedisBase
    {
        public RedisString(int db)
            : base(db)
        {
        }

        public bool set(string key, string value)
        {
            return Db.StringSet(key, value);
        }

        public string get(string key)
        {
            return Db.StringGet(key);
        }
    }

    public class RedisHash : RedisBase
    {
        public RedisHash(int db)
            : base(db)
        {
        }

        public Dictionary<string, string> hgetall(string key)
        {
            return Db.HashGetAll(key).ToDictionary(e => (string)e.Name, e => (string)e.Value);
        }

        public bool hmset(string key, Dictionary<string, string> values)
        {
            Db.HashSet(key, values.Select(kv => new HashEntry(kv.Key, kv.Value)).ToArray());
            return true;
        }

        /// <summary>
        /// 新建字段返回 1, 覆盖已有字段返回 0
        /// </summary>
        public int hset(string key, string field, string value)
        {
            return Db.HashSet(key, field, value) ? 1 : 0;
        }
    }

    public class RedisList : RedisBase
    {
        public RedisList(int db)
            : base(db)
        {
        }

        public long LPush(string key, string value)
        {
            return Db.ListLeftPush(key, value);
        }

        public long LRem(string key, string value)
        {
            return Db.ListRemove(key, value);
        }

        public List<string> LRange(string key, int start, int stop)
        {
            return ToList(Db.ListRange(key, start, stop));
        }
    }

    public class RedisSortedSet : RedisBase
    {
        public RedisSortedSet(int db)
            : base(db)
        {
        }

        public bool zadd(string key, string member, int score)
        {
            return Db.SortedSetAdd(key, member, score);
        }

        public bool zrem(string key, string member)
        {
            return Db.SortedSetRemove(key, member);
        }

        /// <summary>
        /// 按分数从小到大取 start..stop (含)
        /// </summary>
        public List<string> zrang(string key, int start, int stop)
        {
            return ToList(Db.SortedSetRangeByRank(key, start, stop));
        }
    }
}
