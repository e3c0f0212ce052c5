using System;
using System.Threading;

namespace Cloud.FileTransmit.Common
{
    /// <summary>
    /// 读写锁: LockForRead/LockForWrite 取得锁, Dispose 返回的对象释放锁.
    /// 允许递归: DownList 等读取在 ChangeDownList 的写锁内还会再取读锁.
    /// </summary>
    public class ReaderWriterObjectLocker
    {
        private readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public IDisposable LockForRead()
        {
            locker.EnterReadLock();
            return new Releaser(locker.ExitReadLock);
        }

        public IDisposable LockForWrite()
        {
            locker.EnterWriteLock();
            return new Releaser(locker.ExitWriteLock);
        }

        private class Releaser : IDisposable
        {
            private Action exit;

            public Releaser(Action exit)
            {
                this.exit = exit;
            }

            public void Dispose()
            {
                Action a = Interlocked.Exchange(ref exit, null);
                if (a != null)
                    a();
            }
        }
    }
}
