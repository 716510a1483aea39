/*
 * Writes its arguments to the update log. With three or more arguments, it stores the program to
 * restart and the window title in AppUtil and runs the tip window, which it also keeps in
 * AppUtil.CurFrmUpdateTip; with fewer arguments it runs the full update window. FindExeExists
 * finds another running process by name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace UpdateAuto
{
    static class Program
    {
        /// <summary>
        /// 有参数（"要重启的程序" "-" "标题"）时静默升级后重启该程序；无参数时显示升级窗口
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Started by ErpClient as "...\AlraLiaUpdateAuto.exe", Mono misses this program's .config and its binding
            // redirect, and the form resources then ask for another version of System.Resources.Extensions.
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) => e.Name.StartsWith("System.Resources.Extensions,")
                ? Assembly.LoadFrom(AppUtil.MainAppPath + "System.Resources.Extensions.dll") : null;
            LogWrite.WriteLine("升级程序启动参数=" + string.Join(" ", args));
            if (args.Length >= 3)
            {
                // The second argument is not read.
                AppUtil.StartExeName = args[0];
                AppUtil.AppTitle = args[2];
                AppUtil.CurFrmUpdateTip = new FrmUpdateTip();
                Application.Run(AppUtil.CurFrmUpdateTip);
            }
            else
            {
                Application.Run(new FrmUpdate());
            }
        }

        /// <summary>
        /// 查找正在运行的指定名称（小写）程序，没有返回null
        /// </summary>
        public static Process FindExeExists(string exeName)
        {
            foreach (Process process in Process.GetProcesses())
            {
                // exeName must already be lowercase, because only the process name is lowered;
                // skipping the current process keeps the updater from finding itself.
                if (exeName.Equals(process.ProcessName.ToLower()) && process.Id != Process.GetCurrentProcess().Id)
                {
                    return process;
                }
            }
            return null;
        }
    }
}
