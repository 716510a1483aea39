/*
 * Entry point of the client, run in a fixed order. It stores the first argument as the tab type.
 * If another copy of the same executable is running, it only brings that copy's window forward and
 * exits. Otherwise it warns about screen size and DPI, loads the start-up parameters, notifies the
 * ERP server, connects to the billing-center socket and reads this machine's member data. It then
 * loads the domain settings into AppUtil.DomainSite, initializes CEF, and runs ClientSuspend as
 * the message loop. A failure at the parameter, billing-center or settings step shows a message
 * and ends Main without any UI.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ErpCommon;
using ErpCommon.ErpForm;
using ErpCommon.Msg;
using ErpCommon.Net;
using System.Net.Sockets;
using System.Text;
using CefSharp;
using System.IO;
using ErpClient.Update;

namespace ErpClient
{
    /// <summary>
    /// Static holders shared across the whole process, starting empty with isMove set to "0".
    /// </summary>
    public static class QueConfigs
    {
        public static string configContent = string.Empty;
        public static List<string> serverIps = new List<string>();
        public static string isMove = "0";
    }

    static class Program
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(int hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(int hWnd);

        /// <summary>
        /// Passed to ShowWindowAsync as the show command, matching SW_SHOWNORMAL, which restores a
        /// minimized window.
        /// </summary>
        private const int WS_SHOWNORMAL = 1;
        public const int USER = 0X0400;
        /// <summary>
        /// WM_USER (0x0400 = 1024) plus 101 gives 1125, a private message sent to the running copy
        /// when this launch had arguments.
        /// </summary>
        public const int WM_RELOAD = USER + 101;
        private static Socket udpServer;
        /// <summary>
        /// Set in Main and read by the Report callback, because the EnumWindows callback cannot
        /// take extra state.
        /// </summary>
        private static bool IsArgs = false;
        /// <summary>
        /// 
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            // Only args[0] is used, as the tab type. Without arguments the type defaults to "1".
            if (args.Length != 0)
            {
                IsArgs = true;
                ErpCommon.LogWrite.WriteLine("exe启动参数args=" + args[0]);
                AppUtil.ParamInfo.TabType = args[0];
            }
            else
            {
                AppUtil.ParamInfo.TabType = "1"; //默认充值
            }
            // When a copy is already running, this launch only activates it, and Main returns
            // without creating any form.
            Process instance = RunningInstance();
            if (instance != null)
            {
                HandleRunningInstance(instance);
            }
            else
            {
                // Both screen checks only warn, and start-up continues after the message.
                if (ErpCommon.PrimaryScreen.DESKTOP.Width < 1440)
                {
                    ErpCommon.Msg.ErpMessageBox.Show("当前系统分辨率小于1440 X 900,可能导致程序界面显示错位！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                if (ErpCommon.PrimaryScreen.DpiX != 96 || ErpCommon.PrimaryScreen.DpiY != 96)
                {
                    ErpCommon.Msg.ErpMessageBox.Show("当前系统Dpi不为96,可能导致程序界面定位错误！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                if (String.IsNullOrEmpty(AppUtil.ErpSrvUpdateIp))
                {
                 ServerIpListen.ServiceListen();
                }

                // All later steps depend on the start-up parameters loading. A false result only
                // shows a message.
                if (ClientGet.GetAppInitParameter(AppUtil.IsDebug))
                {

                    // The result is ignored, so start-up continues whether or not the message was
                    // sent.
                    if(!ClientSocketMsg.SendMsg(ErpCommon.Msg.EnumMsgCode.CONST_BIZ_USRGETBGERPDATA, AppUtil.ParamInfo.MachineNum, "获取ErpServer登录信息"))
                    {
                    }
                   
                    // A missing or empty machine number falls back to the Windows machine name,
                    // which the billing-center lookup below then uses.
                    if (null == AppUtil.ParamInfo.MachineNum || AppUtil.ParamInfo.MachineNum.Length < 1) AppUtil.ParamInfo.MachineNum = System.Environment.MachineName;
                    BillCenterSocket.socket = new ClientSocket(BillCenterSocket.ServerIp, BillCenterSocket.ServerPort);
                    // Without a billing-center connection Main ends here.
                    if (!BillCenterSocket.socket.ConnectServer())
                    {
                        ErpCommon.Msg.ErpMessageBox.Show("连接计费中心失败！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return;
                    }
                    //接收计费中心返回消息
                    BillCenterSocket.socket.ReceiveChange += BillCenterSocket.Socket_ReceiveChange;
                    // Member data is fetched only when BarInfo is still null. A null reply, or a
                    // result other than "0", aborts start-up.
                    if (null == BillCenterSocket.BarInfo)
                    {
                        //获取计费中心订阅的上下机信息             
                        BillCenterSocket.GetCompuerMember(AppUtil.ParamInfo.MachineNum);
                        if (null == BillCenterSocket.ComputerMember || "0" != BillCenterSocket.ComputerMember.result)
                        {
                            ErpCommon.Msg.ErpMessageBox.Show(string.Format("从计费中心获取指定客户端会员信息失败！"), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return;
                        }

                        AppUtil.ParamInfo.CardType = BillCenterSocket.ComputerMember.data.type;
                        AppUtil.ParamInfo.Seat = BillCenterSocket.ComputerMember.data.seat;
                        // An empty payfrom falls back to "1".
                        if (string.IsNullOrEmpty(BillCenterSocket.ComputerMember.data.payfrom))
                            AppUtil.ParamInfo.payfrom = "1";
                        else
                            AppUtil.ParamInfo.payfrom = BillCenterSocket.ComputerMember.data.payfrom; //1:其余优先扣赠送，2:指定账户部分必须现金，3:部分支付扣上机，4:部分支付扣下机  
                    }
                    // If a required domain entry is missing, start-up stops with a maintenance
                    // message.
                    if (!GetCfgValue())
                    {
                        ErpCommon.Msg.ErpMessageBox.Show("系统正在维护当中，请稍后再试！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    else
                    {
                        // CEF must be initialized before ClientSuspend creates any browser. The
                        // bool that InitCefSettings returns is not checked.
                        InitCefSettings();
                        AppUtil.CurrentSuspend = new ClientSuspend();
                        Application.Run(AppUtil.CurrentSuspend);
                    }
                }
                else
                {
                    ErpCommon.Msg.ErpMessageBox.Show("获取计费参数失败！", "温馨提示", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// 获取域名或静态文件地址
        /// </summary>
        /// <returns></returns>
        private static bool GetCfgValue()
        {
            // All four keys, erpurlmain, erpserver, ymsite and erpserverreg, are required, and an
            // empty dictionary fails at once. Each missing key is logged and makes the method
            // return false, but values already assigned stay set. For example, a file with only
            // the first three keys fills ErpMainDomain, YmDomain, ErpDomain and PayLogDomain and
            // still returns false.
            Dictionary<string, ErpCommon.CfgInfo> modularCfgInfo = ErpCommon.CfgOperateXml.ReadXML();
            if (modularCfgInfo.Count > 0)
            {
                if (modularCfgInfo.ContainsKey("erpurlmain"))
                {
                    // The single erpurlmain entry feeds two fields, ErpMainDomain and YmDomain.
                    AppUtil.DomainSite.ErpMainDomain = modularCfgInfo["erpurlmain"].CfgUrl;
                    AppUtil.DomainSite.YmDomain = modularCfgInfo["erpurlmain"].CfgUrl;
                }
                else
                {
                    ErpCommon.LogWrite.WriteLine("主页面域名无值");
                    return false;
                }
                if (modularCfgInfo.ContainsKey("erpserver"))
                {
                    AppUtil.DomainSite.ErpDomain = modularCfgInfo["erpserver"].CfgUrl;
                }
                else
                {
                    ErpCommon.LogWrite.WriteLine("Erp后台页面域名无值");
                    return false;
                }
                if (modularCfgInfo.ContainsKey("ymsite"))
                {
                    AppUtil.DomainSite.PayLogDomain = modularCfgInfo["ymsite"].CfgUrl;
                }
                else
                {
                    ErpCommon.LogWrite.WriteLine("支付充值日志写入接口域名地址无值");
                    return false;
                }
                if (modularCfgInfo.ContainsKey("erpserverreg"))
                {
                    AppUtil.DomainSite.RegDomain = modularCfgInfo["erpserverreg"].CfgUrl;
                }
                else
                {
                    ErpCommon.LogWrite.WriteLine("获取是否可移动全选失败");
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        public delegate bool EnumWindowsCallback(int hwnd, int lParam);

        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsCallback x, int y);

        [DllImport("user32.dll")]
        public static extern void GetWindowText(int h, StringBuilder s, int nMaxCount);

        [DllImport("User32.dll")]
        public static extern int SendMessage(int hWnd, uint Msg, uint wParam, uint lParam);


        private static List<string> ips = new List<string>();
        public static string gAddress = Application.StartupPath + "\\wbs.ini";


        /// <summary>
        /// 运行唯一程序
        /// </summary>
        /// <returns></returns>
        public static Process RunningInstance()
        {
            // Processes are matched by name and then by full executable path, so a copy run from
            // another folder does not count. The current process is skipped, and the first match
            // is returned, or null.
            Process current = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(current.ProcessName);
            //遍历与当前进程名称相同的进程列表 
            foreach (Process process in processes)
            {
                //如果实例已经存在则忽略当前进程 
                if (process.Id != current.Id)
                {
                    //保证要打开的进程同已经存在的进程来自同一文件路径
                    if (process.MainModule.FileName == current.MainModule.FileName)
                    {
                        //返回已经存在的进程
                        return process;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 窗口置于最前
        /// </summary>
        /// <param name="instance"></param>
        public static void HandleRunningInstance(Process instance)
        {
            LogWrite.WriteLine("instance.ProcessName=" + instance.ProcessName);
            // The process object is used only for logging. Every top-level window is passed to
            // Report, which selects windows by title.
            EnumWindowsCallback ewp = new EnumWindowsCallback(Report);
            EnumWindows(ewp, 0);
        }
        public static bool Report(int hwnd, int lParam)
        {
          string lpszWindow = "Erp客户端";
            // USER (1024) is reused here as the title buffer size.
            StringBuilder title = new StringBuilder(USER);
            GetWindowText(hwnd, title, title.Capacity);
            // Any title containing "Erp客户端" matches, for example FrmMain's "Erp客户端主窗口". Each
            // matching window is restored and brought forward.
            if (title.ToString().IndexOf(lpszWindow) >= 0)
            {
                LogWrite.WriteLine("handle =" + hwnd + " title =" + title);
                ShowWindowAsync(hwnd, WS_SHOWNORMAL);
                SetForegroundWindow(hwnd);

                if (IsArgs)
                {
                    // SendMessage waits until the running copy has handled WM_RELOAD.
                    SendMessage(hwnd, Program.WM_RELOAD, 0, 0);
                }
            }
            // Returning true keeps the enumeration going, so all windows are checked.
            return true;
        }
        public static bool InitCefSettings()
        {
            bool boo = true;
            try
            {
                // The cache folder under AppPath is created first, so CachePath points to an
                // existing folder.
                if (!Directory.Exists(AppUtil.AppPath + "Cache"))
                {
                    Directory.CreateDirectory(AppUtil.AppPath + "Cache");
                }

                CefSettings settings = new CefSettings()
                {
                    //Setting the CachePath is required to enable persistent storage for localStorage, indexedDb etc.
                    //Choose your own path as the CachePath if you want to share with other applications.
                    CachePath = AppUtil.AppPath + "Cache",
                    MultiThreadedMessageLoop = true,
                    //设置为true时，必须处理CefSharpWebBrowser.RenderHandler绘制视图
                    WindowlessRenderingEnabled = true
                };
                // Chromium command-line switches that turn off GPU use and proxy lookup.
                settings.CefCommandLineArgs.Add("disable-gpu", "1");
                
                //可以有效解决:回调GetCookies的下载量问题，不要错误的认为可以解决cookie下载不了问题
                settings.CefCommandLineArgs.Add("no-proxy-server", "1");
                // This runs once per process, before any browser is created.
                CefSharp.Cef.Initialize(settings, true, false);



            }
            catch (Exception ex)
            {
                // Any initialization error is logged, and the method reports it by returning
                // false.
                boo = false;
                LogWrite.WriteErrorLine("", string.Format("初始化InitCefSettings发送错误={0}，错误源={1}", ex.Message, ex.Source));
            }
            return boo;
        }
 

    }
}
