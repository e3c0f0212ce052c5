/*
 * Runs a delegate on a background thread through its BeginInvoke/EndInvoke pair and reports
 * progress through two events. Executing fires on the caller's thread before the work starts.
 * Executed fires from the completion callback with the result. The three AsynDo overloads differ
 * only in how many arguments they pass on.
 */
using System;
using System.Windows;

// 异步操作
namespace Cloud.ViewModes
{
    /// <summary>
    /// Handler shape for both events: the first argument carries the result, not an event source.
    /// </summary>
    public delegate void Asynandler<T>(T t, EventArgs eventArgs);

    public class AnsyHelper<T>
    {
        public event Asynandler<T> Executed;
        public event Asynandler<T> Executing;

        // 无参数
        public void AsynDo(Func<T> fun)
        {
            // No result exists yet, so Executing gets default(T), e.g. 0 when T is int; subscribe
            // before calling AsynDo, since this fires synchronously.
            OnExecuting(default(T),new EventArgs());

            var func = new AsyncCallback(asyncResult =>
            {
                //调用此方法来检索异步操作的结果
                T result;
                // EndInvoke rethrows any exception from fun; it is swallowed here and reported as
                // default(T), so with T = int a failure reports 0.
                try { result = fun.EndInvoke(asyncResult); }
                catch (Exception) { result = default(T); }
                OnExecuted(result, new EventArgs());
            });

            // Returns at once; the callback runs after fun finishes, on the worker side, so
            // Executed handlers run off the calling thread.
            fun.BeginInvoke(func, null);
        }

        // 一个参数
        public void AsynDo<T1>(Func<T1, T> fun, T1 t1)
        {
          
          OnExecuting(default(T), new EventArgs());

          var func = new AsyncCallback(asyncResult =>
          {
                //调用此方法来检索异步操作的结果
              T result;
              try { result = fun.EndInvoke(asyncResult); }
              catch (Exception) { result = default(T); }
              OnExecuted(result, new EventArgs());
          });

            fun.BeginInvoke(t1, func, null);
        }

        // 两个参数
        public void AsynDo<T1, T2>(Func<T1, T2, T> fun, T1 t1, T2 t2)
        {
          
            OnExecuting(default(T), new EventArgs());

            var func = new AsyncCallback(asyncResult =>
            {
                //调用此方法来检索异步操作的结果
                T result;
                try { result = fun.EndInvoke(asyncResult); }
                catch (Exception) { result = default(T); }
                OnExecuted(result, new EventArgs());
            });

            fun.BeginInvoke(t1, t2, func, null);
        }

        void OnExecuting(T sender, EventArgs e)
        {
            if (Executing != null)
                Executing(sender, e);
        }

        void OnExecuted(T sender, EventArgs e)
        {
            if (Executed != null)
                Executed(sender, e);
        }
    }
}
