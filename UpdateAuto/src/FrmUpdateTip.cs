/*
 * Runs the update silently at start: a hidden window stops the running main program and reads
 * update\temp\filelist.ini, then a background thread copies each listed file from update\temp into
 * the program folder, creating subfolders as needed. Only if all copies succeed is BrisaLin.cfg
 * replaced as well. Progress is shown only in lblInfo, through the Invoke-based UpdateInfo.
 * Whatever the result, ExitApp starts the main program again and closes the application on the UI
 * thread. The window can be dragged from any point by sending a system move message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace UpdateAuto
{
    public partial class FrmUpdateTip : Form
    {
        /// <summary>
        /// SendMessage and ReleaseCapture from user32 back the window dragging in
        /// FrmUpdateTip_MouseDown.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        [DllImportAttribute("user32.dll")]
        public static extern bool ReleaseCapture();
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;

        List<string> lstUpdateFile = new List<string>();
        /// <summary>
        /// Set true only when filelist.ini was read; UpdateRun starts its result from this value.
        /// </summary>
        bool bUpdateFlag = false;
        Thread threadUpdate;
        Process p;

        public FrmUpdateTip()
        {
            InitializeComponent();  
        }

        private void FrmUpdateTip_Load(object sender, EventArgs e)
        {
            // BeginInvoke queues the Hide to run after Load has returned rather than inside it.
            this.BeginInvoke(new Action(() => {
                this.Hide();//这一句是窗体不显示出来  

                this.Opacity = 1;
            }));
  
            lblInfo.Text = "检查到新版本正在升级中...";

            // 检查升级主程序是否正在运行，如果在运行先Kill 掉在进行升级
            Process mainProcess = Program.FindExeExists(AppUtil.StartExeName.ToLower());
            // Kill followed by WaitForExit holds the UI thread until the main program has ended,
            // so no copy starts while it still runs.
            if (mainProcess != null)
            {
                LogWrite.WriteLine("升级主程序正在运行，将Kill退出程序后进行升级！" + AppUtil.StartExeName);
                mainProcess.Kill();
                mainProcess.WaitForExit();
            }

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(AppUtil.MainAppPath + @"update\temp\filelist.ini", Encoding.Default);
                String sLine;
                while ((sLine = sr.ReadLine()) != null)
                {
                    if (sLine != null && sLine.Length > 0)
                    {
                        lstUpdateFile.Add(sLine);
                    }
                }
                sr.Close();
                bUpdateFlag = true;
            }
            catch(Exception ex)
            {
                MessageBox.Show("读取filelist.ini发送错误！", "温馨提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (sr != null)
                {
                    sr.Close();
                }
                LogWrite.WriteErrorLine(ex.Source, "读取升级文件列表filelist.ini错误" + ex.Message);
            }

            // This runs even if filelist.ini could not be read: then nothing is copied, the update
            // counts as failed and the main app is still restarted.
            UpdateInfo("正在准备升级文件...", Color.Black);
            // 升级线程
            threadUpdate = new Thread(new ThreadStart(UpdateRun));
            // As a background thread it doesn't keep the process alive once Application.Exit runs.
            threadUpdate.IsBackground = true;
            threadUpdate.Start();
        }

        private void UpdateRun()
        {
            UpdateInfo("正在开始替换文件...", Color.Black);

            bool bResult = bUpdateFlag;
            foreach (string fileName in lstUpdateFile)
            {
                try
                {
                    // Each line must resolve inside update\temp as the source and inside the
                    // program folder as the target; otherwise it is reported as a failed file.
                    if (!IsInsideFolder(AppUtil.MainAppPath + @"update\temp\", AppUtil.MainAppPath + @"update\temp\" + fileName)
                        || !IsInsideFolder(AppUtil.MainAppPath, AppUtil.MainAppPath + fileName))
                    {
                        throw new IOException("文件路径超出程序目录：" + fileName);
                    }
                    // Creates any missing folders of the target path before copying.
                    CheckDirCreate(AppUtil.MainAppPath, fileName);
                    File.Copy(AppUtil.MainAppPath + @"update\temp\" + fileName, AppUtil.MainAppPath + fileName, true);
                    UpdateInfo("正在替换 " + fileName, Color.Black);
                }
                catch (Exception ex)
                {
                    // One failure keeps BrisaLin.cfg from being replaced, yet the loop goes on
                    // with the rest.
                    bResult = false;
                    UpdateInfo(fileName + "升级替换文件错误：" + ex.Message, Color.Red);
                    LogWrite.WriteErrorLine(ex.Source, fileName + "升级替换文件错误：" + ex.Message);
                }
            }

            if (bResult)
            {
                try
                {
                    // 更新BrisaLin.cfg 配置文件
                    File.Copy(AppUtil.MainAppPath + @"update\BrisaLin.cfg", AppUtil.MainAppPath + @"BrisaLin.cfg", true);
                    UpdateInfo("正在替换 BrisaLin.cfg", Color.Black);
                    UpdateInfo("本次升级完成...", Color.Black);
                }
                catch (Exception ex)
                {
                    // A failed BrisaLin.cfg copy is shown, but the restart below still follows.
                    UpdateInfo("BrisaLin.cfg升级替换文件错误：" + ex.Message, Color.Red);
                    LogWrite.WriteErrorLine(ex.Source, "BrisaLin.cfg升级替换文件错误：" + ex.Message);
                }
            }
            else
            {
                UpdateInfo("本次升级失败...", Color.Red);
            }

            UpdateInfo("正在准备重启程序请稍后...", Color.Black);
            // Called on the worker thread; ExitApp passes the final close to the UI thread itself.
            ExitApp();
       
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Example: startPath C:\App\ and strPath sub\lib\a.dll split into sub, lib and a.dll; the
        /// loop stops before the last part and creates C:\App\sub, then C:\App\sub\lib. Parts are
        /// appended directly, so startPath needs its trailing backslash.
        /// </summary>
        private void CheckDirCreate(string startPath, string strPath)
        {
            // Errors are swallowed here; a folder that could not be made shows up later as the
            // copy's failure.
            try
            {
                // Only backslashes separate parts, and empty parts from doubled separators are
                // dropped.
                string[] strArr = strPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                string absPath = "";
                string tempPath = startPath;
                for (int i = 0; i < strArr.Length - 1; i++)
                {
                    absPath = tempPath + strArr[i];
                    if (!System.IO.Directory.Exists(absPath))
                    {
                        System.IO.Directory.CreateDirectory(absPath);
                    }
                    tempPath = absPath;
                    tempPath += @"\";
                }
            }
            catch { }

        }

        // 直接退出APP 程序
        private void ExitApp()
        {
            // 重启动程序
            try
            {
                p = new Process();
                string executableFileName = AppUtil.StartExeName + ".exe";
                p.StartInfo.FileName = AppUtil.MainAppPath + executableFileName;
                LogWrite.WriteLine("StartInfo.FileName =" + p.StartInfo.FileName);
                // A failed start is only logged; the updater still exits.
                p.Start();
            }
            catch (Exception ex)
            {
                LogWrite.WriteErrorLine(ex.Source, "启动主程序发送错误！" + ex.Message);
            }

            // Close and Application.Exit must run on the UI thread, so the worker goes through
            // Invoke.
            lblInfo.Invoke(new EventHandler(delegate
            {
                AppUtil.CurFrmUpdateTip.Close();
                Application.Exit();
            }));
        }

        private void UpdateInfo(string curFileName, Color foreColor)
        {
            // Invoke waits for the UI thread, so each message is shown before the worker
            // continues.
            lblInfo.Invoke(new EventHandler(delegate
            {
                lblInfo.Text = curFileName;
                lblInfo.ForeColor = foreColor;
            }));
        }

        private void FrmUpdateTip_MouseDown(object sender, MouseEventArgs e)
        {
            // ReleaseCapture frees the mouse so the system move can take over the drag.
            ReleaseCapture();
            // SC_MOVE + HTCAPTION = 0xF010 + 0x0002 = 0xF012, a move command that makes the system
            // treat the press as a grab of the title bar.
            FrmUpdateTip.SendMessage(this.Handle, FrmUpdateTip.WM_SYSCOMMAND, FrmUpdateTip.SC_MOVE + FrmUpdateTip.HTCAPTION, 0);
        }

        private void lblUpdate_Click(object sender, EventArgs e)
        {
            UpdateRun();
            lblInfo.Visible = false;
        }
    }
}
