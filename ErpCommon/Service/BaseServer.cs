/*
 * Base for background loops: Start runs Circulation on a background thread and then sleeps 60
 * seconds, repeating while running is true.
 */
using System.Threading;

namespace ErpCommon.Service
{
    /// <summary>
    /// 后台服务线程：每隔Interval毫秒执行一次Circulation
    /// </summary>
    public abstract class BaseServer
    {
        private const int Interval = 60 * 1000;
        private Thread thread;
        /// <summary>
        /// volatile, so the loop thread sees the write made by Stop.
        /// </summary>
        private volatile bool running;

        public abstract void Circulation();

        public void Start()
        {
            running = true;
            thread = new Thread(() =>
            {
                while (running)
                {
                    Circulation();
                    Thread.Sleep(Interval);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            // The loop checks the flag only after each sleep, so it exits up to a minute later.
            running = false;
        }
    }
}
