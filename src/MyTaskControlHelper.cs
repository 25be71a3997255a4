/*
 * Holds two shared static thread-coordination objects: a cancellation token source created on
 * first use, and a manual-reset event.
 */
using System.Threading;

namespace ZalbeNo.Common
{
    /// <summary>
    /// 辅助线程工具，提供线程状态保存
    /// </summary>
    public class MyTaskControlHelper
    {
        /// <summary>
        /// 线程停止取消凭据
        /// </summary>
        private static CancellationTokenSource tokenSource;
        public static CancellationTokenSource TokenSource
        {
            get
            {
                // Created on the first read; later reads return that same instance.
                if (tokenSource == null)
                {
                    tokenSource = new CancellationTokenSource();
                }
                return tokenSource;
            }            
        }


        /// <summary>
        /// Starts signaled, so waiters pass through until Reset is called.
        /// </summary>
        private static ManualResetEvent resetEvent=new ManualResetEvent(true);
        public static ManualResetEvent ResetEvent
        {
            get
            {
                return resetEvent;
            }
        }

    }
}
