/*
 * Runs a background loop that drives the update cycle through AppUtil.StratUpdateFlag. With the
 * flag at 0 or 2, it starts a ClientSocketOpt download when none is active. ClientSocketOpt sets
 * the flag to 1 once the server finishes; the next tick installs the package and sets the flag to
 * 2. Nothing runs until Start is called after construction.
 */
using System;
using System.Threading;


namespace ErpClient.Update
{
    /// <summary>
    /// 定时检测升级线程
    /// </summary>
    public class ThreadUpate
    {
        /// <summary>
        /// 升级线程
        /// </summary>
        private Thread threadUpdate = null;//升级线程
        private ClientSocketOpt clientSkt = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ThreadUpate()
        {
            threadUpdate = new Thread(Run);
            threadUpdate.IsBackground = true;
        }

        public void Start()
        {
            threadUpdate.Start();

        }

        public void Stop()
        {
            try
            {
                threadUpdate.Abort();
            }
            catch { }
        }

        private void Run()
        {
            // Ticks once a second. Work runs on every tick while the flag is 0 or 1, but only
            // every 300 ticks (about five minutes) once it is 2.
            int nCount = 300;//大概5分钟检测一次
            int iSecond = 0;//秒级计数器
            while (true)
            {
                Thread.Sleep(1000);
                iSecond = iSecond + 1;
                if ((iSecond >= nCount) || AppUtil.StratUpdateFlag <= 1)
                {
                    iSecond = 0;
                    #region 检测服务端是否有新升级包
                    if (AppUtil.StratUpdateFlag == 0 || AppUtil.StratUpdateFlag == 2)
                    {
                        try
                        {
                            // A new client is created only when none exists or the previous one's
                            // receive thread has ended.
                            if (clientSkt == null || !clientSkt.Status)//Erp发送消息启动检测升级
                            {
                                clientSkt = new ClientSocketOpt(AppUtil.ErpSrvUpdateIp, AppUtil.ErpSrvUpdatePort);
                                // Exceptions from connecting are logged, and the attempt repeats
                                // on a later tick.
                                clientSkt.ConnectServer();
                            }
                        }
                        catch (Exception exp)
                        {
                            ErpCommon.LogWrite.WriteErrorLine(exp.Source, "检测服务端是否有新升级包线程错误：" + exp.Message);
                        }
                    }
                    #endregion

                    #region 处理更新升级
                    if (AppUtil.StratUpdateFlag == 1)
                    {
                        try
                        {
                            if (UpdateOpt.IsUpdate())
                            {
                                // A running updater process, found by its lower-cased name, is
                                // killed, then the loop waits a second before unzipping into
                                // update\temp.
                                System.Diagnostics.Process ps = UpdateOpt.FindExeExists("AlraLiaUpdateAuto".ToLower(), AppUtil.AppPath);
                                if (ps != null)
                                {
                                    ps.Kill();
                                    ps = null;
                                }
                                System.Threading.Thread.Sleep(1000);
                                if (UpdateOpt.UnZipPackage())
                                {
                                    UpdateOpt.ExeUpdateTipShow(false);
                                }
                            }
                            else
                            {
                                ErpCommon.LogWrite.WriteLine("升级检查没有新版本升级");
                            }
                            // Reached even when no newer version is found. An exception skips this
                            // line, leaving the flag at 1, so the install step runs again on the
                            // next tick.
                            AppUtil.StratUpdateFlag = 2;
                        }
                        catch (Exception exp)
                        {
                            ErpCommon.LogWrite.WriteErrorLine("检查本地升级发生错误", "检查本地升级发生错误=" + exp.Message + exp.StackTrace);
                        }
                    }
                    #endregion
                }
            }
        }
        ~ThreadUpate()
        {
            // The finalizer drops the client reference and aborts the loop thread.
            if (clientSkt != null && clientSkt.Status)
            {
                clientSkt = null;
            }
            Stop();
        }
    }
}
