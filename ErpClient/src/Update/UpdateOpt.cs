/*
 * Static helpers for update versioning and installation. Versions come from the ExeVersion key of
 * BrisaLin.cfg, read through ReadIni with the Win32 profile API, both in the application folder
 * (installed version) and in its update folder (downloaded version). ThreadUpate calls IsUpdate,
 * UnZipPackage and ExeUpdateTipShow in that order: compare versions, extract the package into
 * update\temp, then launch the updater. The window functions raise a running updater window by
 * matching its title.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;


namespace ErpClient.Update
{
    public static class UpdateOpt
    {
        /// <summary>
        /// 执行升级进程
        /// </summary>
        private static Process p = null;
        
     
        /// <summary>
        /// 激活已经在运行的程序
        /// </summary>
        private const int WS_SHOWNORMAL = 1;
        private const int SW_RESTORE = 9;

        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(int hWnd, int cmdShow);

        //写INI文件
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        //读INI文件
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
 
        /// <summary>
        /// 设置窗体位置
        /// </summary>        
        [DllImport("user32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        private static extern bool SetWindowPos(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, int flags);
        /// <summary>
        /// 将创建指定窗口的线程设置到前台，并且激活该窗口。键盘输入定向到该窗口，为用户改各种可视的记号。
        /// 系统给创建前台窗口的线程分配的权限稍高于其他线程。
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(int hWnd);
     
        /// <summary>
        /// 枚举窗口回调
        /// </summary>
        public delegate bool EnumWindowsCallback(int hwnd, int lParam);
        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsCallback x, int y);

        /// <summary>
        /// 传回窗口的标题文本
        /// </summary>
        /// <param name="h">窗体句柄</param>
        /// <param name="s">String Builder 类的实例用来存储窗口的标题 如果窗口标题内包含有非准ANSI值，函数可能导致不可预知的结果。</param>
        /// <param name="nMaxCount"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern void GetWindowText(int h, StringBuilder s, int nMaxCount);


        /// <summary>
        /// 返回程序版本号
        /// </summary>
        public static string AppVersion()
        {
            string curVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string updateVersion = GetAppVersion();
            try
            {
                //当前程序版本号
                Version appCurVersion = new Version(curVersion);
                //升级文件中程序版本号
                Version appUpdateVersion = new Version(updateVersion);
                if (appCurVersion > appUpdateVersion)
                {
                    return curVersion;
                }
                else
                {
                    return updateVersion;
                }
            }
            catch
            {
                return curVersion;
            }
        }

        /// <summary>
        /// 获取App版本号
        /// </summary>
        /// <returns></returns>
        public static string GetAppVersion()
        {
            string iniFile=AppUtil.AppPath + "BrisaLin.cfg";
            string appVersion = "";
            // A missing file and an empty value both give 1.0.0.0.
            if (System.IO.File.Exists(iniFile))
            {
                appVersion = ReadIni(AppUtil.IniGrgNameClient, "ExeVersion", "", iniFile);
                if (appVersion == null || appVersion == "")
                    appVersion = "1.0.0.0";
            }
            else 
            {
                appVersion = "1.0.0.0";
            }
            return appVersion;
        }

        /// <summary>
        /// 获取Update目录下程序版本号
        /// </summary>
        /// <returns></returns>
        public static string GetUpdateVersion()
        {
            string iniFile = AppUtil.AppPath + @"update\BrisaLin.cfg";
            // An empty value, whether from a missing file or a missing key, gives 1.0.0.0.
            string updateVer = ReadIni(AppUtil.IniGrgNameClient, "ExeVersion", "", iniFile);
            if (updateVer == "")
            {
                updateVer = "1.0.0.0";
            }
            return updateVer;
        }

        /// <summary>
        /// 升级包升级类型0自动升级1手动升级
        /// </summary>
        /// <returns></returns>
        public static int GetUpdateType()
        {
            try
            {
                string iniFile = AppUtil.AppPath + @"update\BrisaLin.cfg";
                // An empty value means 0 (automatic). A non-numeric value makes Convert throw;
                // that is logged and also yields 0.
                string updateType = ReadIni(AppUtil.IniGrgNameClient, "AutoUpdate", "", iniFile);
                if (updateType == "")
                {
                    updateType = "0";
                }
                return Convert.ToInt32(updateType);
            }
            catch
            {
                ErpCommon.LogWrite.WriteErrorLine("BrisaLin.cfg未配置AutoUpdate", "BrisaLin.cfg未配置AutoUpdate");
                return 0;
            }
        }

        /// <summary>
        /// 比较版本号是否要升级
        /// </summary>
        /// <returns></returns>
        public static bool IsUpdate()
        {
            string curVer = GetAppVersion();
            string updateVer = GetUpdateVersion();
            int updateType = GetUpdateType();
            ErpCommon.LogWrite.WriteLine(string.Format("本地程序版本号curVersion={0},update目录下版本号updateVersion={1},updateType={2}",curVer,updateVer, updateType.ToString()));
            // Only type 0 is compared. Any other type, such as 1, returns false.
            if (updateType == 0)
            {
                Version appCurVersion = null;
                try
                {
                    appCurVersion = new Version(curVer);
                }
                catch
                {
                    appCurVersion = new Version("1.0.0.0");
                }
                try
                {
                    //升级文件中程序版本号
                    Version appUpdateVersion = new Version(updateVer);
                    if (appUpdateVersion > appCurVersion)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception exp)
                {
                    ErpCommon.LogWrite.WriteErrorLine(exp.Source, exp.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public static void ExeUpdateTipShow(bool isUpdate)
        {
           
            string exePath=AppUtil.AppPath + @"update\temp\AlraLiaUpdateAuto.exe";
            try
            {
                // Keeps a single updater process in p. A new one is started only when none was
                // started here or the last one has exited. Otherwise, with isUpdate true, the
                // running updater's window is raised.
                if (p == null || p.HasExited)
                {
                    p = new Process();
                    // The copy extracted to update\temp is preferred over the one in the
                    // application folder.
                    if (File.Exists(exePath))
                    {
                        p.StartInfo.FileName = exePath;
                    }
                    else
                    {
                        p.StartInfo.FileName = AppUtil.AppPath + "AlraLiaUpdateAuto.exe";
                    }
                    p.StartInfo.Arguments = "\"ErpClient\" \"AlraLia\" \"Erp网民端升级工具\"";
                    p.Start();
                }
                else
                {
                    if (isUpdate)
                    {
                        HandleRunningInstance();
                    }
                }
            }
            catch (Exception exp)
            {
                ErpCommon.LogWrite.WriteErrorLine(exp.Source, "启动升级小程序错误=" + exp.Message);
            }
        }
        /// <summary>
        /// 解压升级包
        /// </summary>
        public static bool UnZipPackage()
        {
            bool result = true;
            try
            {
                // The package file name comes from the BrisaLinPackage key in the downloaded
                // config.
                string packageName = ReadIni(AppUtil.IniGrgNameClient, "BrisaLinPackage", "", AppUtil.AppPath+ @"update\BrisaLin.cfg");
               
                if (!System.IO.Directory.Exists(AppUtil.AppPath + @"update\temp"))
                {
                    System.IO.Directory.CreateDirectory(AppUtil.AppPath + @"update\temp");
                }
                // Deletes the top-level files in update\temp before extraction; subfolders are
                // left as they are.
                System.Linq.Enumerable.ToList(System.IO.Directory.GetFiles(AppUtil.AppPath + @"update\temp")).ForEach(System.IO.File.Delete);
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(AppUtil.AppPath + @"update\"+packageName))
                {
                    string tempDir = AppUtil.AppPath + @"update\temp";
                    string basePath = Path.GetFullPath(string.IsNullOrEmpty(tempDir) ? "." : tempDir);
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        basePath += Path.DirectorySeparatorChar;
                    // Every entry is checked before any is extracted, so one bad name aborts the
                    // whole package.
                    foreach (Ionic.Zip.ZipEntry entry in zip)
                    {
                        string fullPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                        // The separator appended to fullPath lets an entry that resolves to the
                        // temp folder itself pass. For example, "..\a.dll" resolves to
                        // update\a.dll, fails the prefix test and throws.
                        if (!(fullPath + Path.DirectorySeparatorChar).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                            throw new IOException("升级包文件名无效：" + entry.FileName);
                    }
                    // Existing files in update\temp are overwritten without prompting.
                    zip.ExtractAll(tempDir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
            }
            catch (Exception exp)
            {
                // Any failure, including a missing package, is logged and reported as false, and
                // ThreadUpate then does not launch the updater.
                ErpCommon.LogWrite.WriteErrorLine(exp.Source, "解压升级包发送错误=" + exp.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 寻找在运行程序
        /// </summary>
        /// <param name="exeName">程序名</param>
        /// <param name="exePath">程序路径</param>
        /// <returns></returns>
        public static Process FindExeExists(String exeName, string exePath)
        {
            Process[] process = Process.GetProcesses();
            Process exeProcess = null;
            for (int i = 0; i < process.Length; i++)
            {
                // Lower-cased process names, which have no .exe suffix, are compared with exeName
                // as given, so callers pass a lower-case name. The first match is returned, or
                // null if there is none.
                if (exeName.Equals(process[i].ProcessName.ToLower()))//找到要打开的程序
                {
                    exeProcess = process[i];
                    break;
                }
            }
            return exeProcess;
        }

        public static void HandleRunningInstance()
        {
            EnumWindowsCallback ewc = new EnumWindowsCallback(Report);
            // Walks all top-level windows and calls Report for each one.
            EnumWindows(ewc, 0);
        }

        public static bool Report(int hwnd, int lParam)
        {
            string strWindowTitle = "旺旺小助手升级工具";
            // Logs every enumerated handle, not only the matching ones.
            ErpCommon.LogWrite.WriteLine( "handle ="+hwnd + " title =" + strWindowTitle);
            //得到标题  
            StringBuilder title = new StringBuilder(1024);
            GetWindowText(hwnd, title, title.Capacity);
            // Matches on a substring of the title, which is read into a 1024-character buffer.
            if (title.ToString().IndexOf(strWindowTitle) >= 0)
            {
                //弹出主窗体
                ShowWindowAsync(hwnd, WS_SHOWNORMAL);
                //指定升级工具窗口到前台
                SetForegroundWindow(hwnd);
            }
            // Returning true keeps the enumeration going, so every matching window is raised.
            return true;
        }
        /// <summary>
        /// 写入INI文件
        /// </summary>
        /// <param name="group">栏目名称</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        /// <param name="filepath">文件路径</param>
        public static void WriteIni(string group, string key, string value, string filepath)
        {
            WritePrivateProfileString(group, key, value, filepath);
        }
        /// <summary>
        /// 读取INI文件
        /// </summary>
        /// <param name="group">栏目名称</param>
        /// <param name="key">键</param>
        /// <param name="default_value">默认值</param>
        /// <param name="filepath">文件路径</param>
        /// <returns></returns>
        public static string ReadIni(string group, string key, string default_value, string filepath)
        {
            StringBuilder stringBuilder = new StringBuilder(255);
            // The profile API writes the default into the buffer when the key or file is missing.
            // Values longer than the 255-character buffer come back truncated.
            GetPrivateProfileString(group, key, default_value, stringBuilder, 255, filepath);
            return stringBuilder.ToString();
        }
    }
}
