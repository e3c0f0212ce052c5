/*
 * Holds one process-wide wrapper around a Memcache client, created lazily through Ins. Init must
 * run before caching does anything. Until mc is set, every add, remove, flush and dispose call is
 * skipped and RetrieveObject returns null, so a missing Init shows up as cache misses rather than
 * errors.
 */
using Common.com;
using Common.cache;

namespace Cloud.DataAccess
{
    public class MemcacheManager
    {
        private static object locker = new object();
        private static MemcacheManager _ins;
        private Memcache mc;
        private MemcacheManager()
        {
        }
        public void Init(string[] host)
        {
            mc=new Memcache(host);
        }
        public static MemcacheManager Ins
        {
            get
            {
                // The second check inside the lock makes two threads racing here create only one
                // instance.
                if (_ins == null)
                {
                    lock (locker)
                    {
                        if (_ins == null)
                            _ins = new MemcacheManager();
                    }
                }
                return _ins;

            }
        }
        //增加缓存
        public void AddObject(string objId, object o)
        {
            if(mc!=null)
                mc.AddObject(objId, o);
        }

        //增加缓存
        public void AddObject(string objId, object o, int expire)
        {
            if (mc != null) 
                mc.AddObject(objId, o, expire);
        }


        //检索
        public object RetrieveObject(string objId)
        {
            // A null return means either a miss or an uninitialised client.
            if (mc != null)
                return mc.RetrieveObject(objId);
            return null;
        }


        //删除
        public void RemoveObject(string objId)
        {
            if (mc != null)
                mc.RemoveObject(objId);
        }
 
        //清空系统中所有内容
        public void FlushAll()
        {
            if (mc != null)
                mc.FlushAll();
        }

        public void Dispose()
        {
            if (mc != null)
                mc.Dispose();
        }
    }
}
