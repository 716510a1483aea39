/*
 * Holds the client's process-wide settings and UI state as static members, with some defaults read
 * from the executable's appSettings. The static constructor runs once, before any member is first
 * used. It normalizes AppPath and sets IsDebug from "is_debug". In debug mode it also loads the
 * server address and port into BillCenterSocket, and it always clamps the socket timeout into
 * 5..180 seconds. Other code reads and assigns these statics directly. BindFrmShow and
 * BindFrmShow2 open the two binding dialogs modally, PortInUse checks local TCP listeners, and
 * UpdateAppCfg writes one appSettings key back to the executable's config file and reloads that
 * section so later reads see it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ErpCommon.Html;
using System.Net.NetworkInformation;
using System.Net;
using System.Configuration;
using ErpCommon;
namespace ErpClient
{
    /// <summary>
    /// 应用程序工具集
    /// </summary>
    public static class AppUtil
    {
        /// <summary>
        /// 更新END服务的IP
        /// </summary>
        public static string ErpSrvUpdateIp = ConfigurationManager.AppSettings["erp_server_ip"];
        /// <summary>
        /// 男公共场区
        /// </summary>
        public static int NginxM = 7511;
        /// <summary>
        ///  女公共场区
        /// </summary>
        public static int NginxF = 7512;
        /// <summary>
        /// 更新END服务的IP的端口
        /// </summary>
        public static int ErpSrvUpdatePort = 55998;
        /// <summary>
        /// 获取客户端IP端口
        /// </summary>
        public static int ErpIPBindRecivePort = 12788;
        /// <summary>
        /// 发送客户端IP端口
        /// </summary>
        public static int ErpIPBindSendPort = 12789;

        /// <summary>
        /// 启动更新动作END服务
        /// </summary>
        public static int StratUpdateFlag = 0;
        /// <summary>
        /// 服务配置ini文件名
        /// </summary>
        public static string IniGrgNameSrv = "RsErpServer";
        /// <summary>
        /// 客户端配置ini文件名
        /// </summary>
        public static string IniGrgNameClient = "RsErpClient";
        /// <summary>
        /// 应用程序路径
        /// </summary>
        public static string AppPath = Application.StartupPath;
        /// <summary>
        /// 网页站点
        /// </summary>
        public static WebSiteDomain DomainSite = new WebSiteDomain();

        /// <summary>
        /// 窗体背景透明度
        /// </summary>
        public static double OpacityVal = 0.86;
        /// <summary>
        /// 记录上次呼叫时间
        /// </summary>
        public static DateTime LastCallTime = DateTime.Now.AddSeconds(-10);
        /// <summary>
        /// 参数对象
        /// </summary>
        public static ParameterEty ParamInfo = new ParameterEty();
        /// <summary>
        /// 用于关系应用程序时的标志
        /// True-不要弹出 退出确认窗口!
        /// </summary>
        public static bool IsExitApp = false;

        /// <summary>
        /// 调试环境标志
        /// True 是  调试环境
        /// False 否
        /// </summary>
        public static bool IsDebug = true;

        /// <summary>
        /// 客户端当前保存的登录服务IP
        /// </summary>
        public static ClientSuspend CurrentSuspend { get; set; }
        /// <summary>
        /// Holds a ServerIPBind form reference; BindFrmShow below creates its own instance and does
        /// not assign this property.
        /// </summary>
        public static ServerIPBind CurrentIPBind { get; set; }
        /// <summary>
        /// FrmMain
        /// </summary>
        public static FrmMain CurrentMain { get; set; }
        /// <summary>
        /// 当前所在编辑单据Id
        /// </summary>
        public static string CurrentMenuId { get; set; }
        /// <summary>
        /// 当前单据
        /// </summary>
        public static FrmCall CurrentCall { get; set; }
        /// <summary>
        /// CurrentGame
        /// </summary>
        public static FrmGame CurrentGame { get; set; }
        /// <summary>
        /// Creates a new ServerIPBind dialog on every call and passes actionType to Init before
        /// ShowDialog, because ShowDialog blocks until the dialog closes. It returns the dialog's
        /// modal result to the caller.
        /// </summary>
        public static DialogResult BindFrmShow(int actionType)
        {
            var bin = new ServerIPBind();
            bin.Init(actionType);
            return bin.ShowDialog();
        }

        /// <summary>
        /// Same pattern as BindFrmShow, but for the ServiceIPListBind dialog; the instance is not
        /// kept after it closes.
        /// </summary>
        public static DialogResult BindFrmShow2(int actionType)
        {
            var bin = new ServiceIPListBind();
            bin.Init(actionType);
            return bin.ShowDialog();
        }

        public static FrmLeave CurrentLeave { get; set; }


        /// <summary>
        /// 初始化
        /// </summary>
        static AppUtil()
        {
            // Any exception in the body is logged and swallowed, so one bad value stops the
            // remaining steps. For example, a non-numeric server_port throws before the timeout
            // section, so DelayTimeOut is not set here.
            try
            {
                // Field initializers run before this body, so AppPath already holds StartupPath;
                // adding a trailing backslash lets callers append file names directly, e.g.
                // "C:\App" becomes "C:\App\".
                if (AppPath.Substring(AppPath.Length - 1, 1) != "\\")
                {
                    AppPath = AppPath + "\\";
                }

                #region 运行环境标志

                string isDebug = ConfigurationManager.AppSettings["is_debug"];
                // Only the exact text "1" enables debug mode. A missing, empty or any other value
                // turns it off, overriding the field's initial true.
                if (isDebug == null || isDebug == "")
                {
                    IsDebug = false;
                }
                else if (isDebug == @"1")
                {
                    IsDebug = true;
                }
                else
                {
                    IsDebug = false;
                }

                #endregion

                #region 调试启动必要参数
                // In debug mode the server address comes from config; otherwise
                // ClientGet.GetAppInitParameter sets ServerIp from the native handshake reply.
                if (IsDebug)
                {
                    BillCenterSocket.ServerIp = ConfigurationManager.AppSettings["server_ip"];
                    if (BillCenterSocket.ServerIp == null)
                    {
                        BillCenterSocket.ServerIp = "";
                    }

                    string serverPort = ConfigurationManager.AppSettings["server_port"];
                    // A missing or empty port becomes 0; non-numeric text makes Convert.ToInt32
                    // throw, which the catch below logs.
                    if (serverPort == null || serverPort.Length <= 0)
                    {
                        serverPort = "0";
                    }
                    BillCenterSocket.ServerPort = Convert.ToInt32(serverPort);
                }
                #endregion

                #region 通讯参数-超时设置
                // Defaults to 10 when the key is missing or empty.
                string delayTimeout = ConfigurationManager.AppSettings["delay_time_out"];
                if (delayTimeout == null || delayTimeout.Length <= 0)
                {
                    delayTimeout = "10";
                }
                BillCenterSocket.DelayTimeOut = Convert.ToInt32(delayTimeout);
                // Clamps the timeout into 5..180: a configured 2 becomes 5, 300 becomes 180, and
                // 60 is kept as is.
                if (BillCenterSocket.DelayTimeOut < 5)
                {
                    BillCenterSocket.DelayTimeOut = 5;
                }

                if (BillCenterSocket.DelayTimeOut > 180)
                {
                    BillCenterSocket.DelayTimeOut = 180;
                }
                #endregion

            }
            catch (Exception pError)
            {
                LogWrite.WriteErrorLine(pError.Source, "程序变量初始化错误：" + pError.Message);
            }
        }


        /// <summary>
        /// 检查端口号是否冲突
        /// </summary>
        /// <param name="port">端口号</param>
        public static bool PortInUse(int port)
        {
            // Only active TCP listeners are checked, so a port used just for UDP or for outgoing
            // connections reports false. The loop stops at the first match.
            bool inUse = false;
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        /// <summary>
        /// 更新应用程序配置文件
        /// </summary>
        public static void UpdateAppCfg(string newKey, string newValue)
        {
            // Opens the running executable's own config file for editing, separate from the cached
            // values ConfigurationManager.AppSettings returns.
            string execPath = Application.ExecutablePath;
            var cxApp = ConfigurationManager.OpenExeConfiguration(execPath);
            bool exists = false;
            foreach (string key in cxApp.AppSettings.Settings.AllKeys)
            {
                if (key == newKey)
                {
                    exists = true;
                }
            }
            // The existing entry is removed first so the new value replaces the old one instead of
            // being combined with it.
            if (exists)
            {
                cxApp.AppSettings.Settings.Remove(newKey);
            }

            cxApp.AppSettings.Settings.Add(newKey, newValue);
            // Save writes only the changed settings. RefreshSection drops the cached appSettings
            // so the next AppSettings read loads the new value from disk.
            cxApp.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
