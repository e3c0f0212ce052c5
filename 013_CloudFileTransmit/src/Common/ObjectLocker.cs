/*
 * Holds a Monitor lock on the given object from construction until Dispose, so a using block
 * brackets a critical section.
 */
using System;
using System.Threading;

namespace Cloud.FileTransmit.Common
{
    public class ObjectLocker:IDisposable 
       
    {
        object obj;
       public ObjectLocker(object obj)
        {
            this.obj = obj;
            Monitor.Enter(this.obj);
        }

        #region IDisposable 成员

        public void Dispose()
        {
            Monitor.Exit(this.obj);
        }

        #endregion
    }
}
