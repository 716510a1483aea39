/*
 * Shows a window that copies each file named in update\temp\filelist.ini from the update\temp
 * folder over the program folder, logging each result in a colored list and advancing a progress
 * bar. Load reads the list and starts UpdateRun on a worker thread, and the worker reaches the
 * controls only through the Invoke-based UpdateListBox. When a run ends, the button's Tag decides
 * what a click does: "0" restarts the main program and "1" reruns the same list. bUpdateFlag, set
 * by the worker, tells FormClosing whether to ask before quitting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;

namespace UpdateAuto
{
    public partial class FrmUpdate : Form
    {
        /// <summary>
        /// Filled once in Load; a retry reuses these lines without reading filelist.ini again.
        /// </summary>
        List<string> lstUpdateFile = new List<string>();
        /// <summary>
        /// True only after a run in which every listed file and BrisaLin.cfg were copied;
        /// FormClosing reads it.
        /// </summary>
        bool bUpdateFlag = false;
        Thread threadUpdate;
        Process p;

        public FrmUpdate()
        {
            InitializeComponent();
        }

        private void FrmUpdate_Load(object sender, EventArgs e)
        {
            bUpdateFlag = false;
            btnRestart.Enabled = false;
            // An int 0 here, but btnRestart_Click compares Tag.ToString() with "0", so this and
            // the later string "0" act alike.
            btnRestart.Tag = 0;
            btnRestart.Text = "立即重启";

            this.Text = AppUtil.AppTitle;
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
                proBar.Value = 0;
                // One step per listed file: with 3 lines Maximum is 3, and the three per-file
                // UpdateListBox calls with proFlag true bring Value to 3; the start and
                // BrisaLin.cfg messages pass false and do not move the bar.
                proBar.Maximum = lstUpdateFile.Count;

                // 升级线程
                threadUpdate = new Thread(new ThreadStart(UpdateRun));
                threadUpdate.Start();
            }
            catch (Exception ex)
            {
                // When the list can't be read, no thread is started and the button stays disabled,
                // so closing the window is the only way out.
                MessageBox.Show("读取filelist.ini发送错误！", "温馨提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                if (sr != null)
                {
                    sr.Close();
                }
                LogWrite.WriteErrorLine(ex.Source, "读取升级文件列表filelist.ini错误" + ex.Message);
            }
        }

        private void UpdateRun()
        {
            UpdateListBox("正在开始替换文件...", "升级开始...", false, Color.Black);

            bool bResult = true;
            foreach (string fileName in lstUpdateFile)
            {
                try
                {
                    // Both the source under update\temp and the target under the program folder
                    // must resolve inside their folders; a line such as ..\x.dll fails here and is
                    // counted as an error like a failed copy.
                    if (!IsInsideFolder(AppUtil.MainAppPath + @"update\temp\", AppUtil.MainAppPath + @"update\temp\" + fileName)
                        || !IsInsideFolder(AppUtil.MainAppPath, AppUtil.MainAppPath + fileName))
                    {
                        throw new IOException("文件路径超出程序目录：" + fileName);
                    }
                    File.Copy(AppUtil.MainAppPath + @"update\temp\" + fileName, AppUtil.MainAppPath + fileName, true);
                    UpdateListBox("正在替换 " + fileName, fileName + " 替换成功！", true, Color.Blue);
                }
                catch (Exception ex)
                {
                    // A failure does not stop the loop; the remaining files are still tried and
                    // only the final result changes.
                    bResult = false;
                    UpdateListBox("正在替换 " + fileName, fileName + " 升级替换文件错误：" + ex.Message, true, Color.Red);
                    LogWrite.WriteErrorLine(ex.Source, fileName + "升级替换文件错误：" + ex.Message);
                }
            }

            // BrisaLin.cfg is replaced only when every listed file was copied, so the stored
            // version changes only on a complete update.
            if (bResult)
            {
                try
                {
                    // 更新BrisaLin.cfg 配置文件
                    File.Copy(AppUtil.MainAppPath + @"update\BrisaLin.cfg", AppUtil.MainAppPath + @"BrisaLin.cfg", true);
                    UpdateListBox("正在替换 BrisaLin.cfg", "BrisaLin.cfg 替换成功！", false, Color.Blue);
                }
                catch (Exception ex)
                {
                    bResult = false;
                    UpdateListBox("正在替换 BrisaLin.cfg", "BrisaLin.cfg 升级替换文件错误：" + ex.Message, false, Color.Red);
                    LogWrite.WriteErrorLine(ex.Source, "BrisaLin.cfg升级替换文件错误：" + ex.Message);
                }
            }
            if (bResult)
            {
                UpdateListBox("升级成功！", "本次升级完成...", false, Color.Blue);
                // Invoke applies the button change on the UI thread and waits for it, so the
                // button is ready before bUpdateFlag is set.
                this.Invoke(new EventHandler(delegate
                {
                    btnRestart.Enabled = true;
                    btnRestart.Tag = "0";
                    btnRestart.Text = "立即重启";
                }));
            }
            else
            {
                UpdateListBox("升级失败！", "本次升级失败...", false, Color.Red);
                this.Invoke(new EventHandler(delegate
                {
                    btnRestart.Enabled = true;
                    btnRestart.Tag = "1";
                    btnRestart.Text = "重新升级";
                }));
            }
            bUpdateFlag = bResult;
        }

        private static bool IsInsideFolder(string baseDir, string path)
        {
            // Both paths are made absolute, so ".." segments are resolved before comparing; an
            // empty base means the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The added separator keeps a sibling folder such as C:\App2 from matching the root
            // C:\App.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // Example: root C:\App\ and path C:\App\..\Windows\a.dll give full C:\Windows\a.dll,
            // which does not start with the root, so the result is false. Case is ignored in the
            // comparison.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateListBox(string curFileName, string text, bool proFlag, Color color)
        {
            // Invoke blocks the worker until the UI thread has applied the change, so messages
            // appear in the order they were sent.
            listBoxUpdateFile.Invoke(new EventHandler(delegate
            {
                if (proFlag)
                {
                    proBar.Value += 1;
                }
                lblCurFile.Text = curFileName;
                listBoxUpdateFile.AddLog(text, color);
            }));
        }

        // 重启动程序
        private void btnRestart_Click(object sender, EventArgs e)
        {
            // "0" means restart the main program; "1", set after a failed run, means retry the
            // update.
            if (btnRestart.Tag.ToString() == "0")
            {
                // Close runs FormClosing first; after a successful, finished run it asks nothing.
                // The main program is started only when the tip form is set.
                Close();
                if (AppUtil.CurFrmUpdateTip != null)
                {
                    try
                    {
                        p = new Process();
                        string executableFileName = AppUtil.StartExeName + ".exe";
                        p.StartInfo.FileName = AppUtil.MainAppPath + executableFileName;
                        LogWrite.WriteLine("StartInfo.FileName =" + p.StartInfo.FileName);
                        p.Start();
                    }
                    catch (Exception ex)
                    {
                        LogWrite.WriteErrorLine(ex.Source, "启动主程序发送错误！" + ex.Message);
                    }

                    AppUtil.CurFrmUpdateTip.Close();
                    Application.Exit();
                }
            }
            else
            {
                // Retry path: clears the log, resets the bar to the same maximum and disables the
                // button until the new run ends.
                listBoxUpdateFile.Items.Clear();
                proBar.Value = 0;
                proBar.Maximum = lstUpdateFile.Count;
                btnRestart.Enabled = false;
                threadUpdate = new System.Threading.Thread(new System.Threading.ThreadStart(UpdateRun));
                threadUpdate.Start();
            }
        }

        private void FrmUpdate_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Asks before closing if the run failed or is still going. When Load failed,
            // threadUpdate is null, but !bUpdateFlag is already true, so IsAlive is never reached.
            if (!bUpdateFlag || threadUpdate.IsAlive)
            {
                if (MessageBox.Show("本次升级失败确定要退出吗？", "温馨提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if (threadUpdate != null)
                    {
                        if (threadUpdate.IsAlive)
                        {
                            try
                            {
                                // Stops the worker mid-run when the user confirms leaving.
                                threadUpdate.Abort();
                            }
                            catch { }
                        }
                    }
                }
                else
                {
                    // Answering No keeps the window open.
                    e.Cancel = true;
                }
            }
        }

        private void FrmUpdate_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this window ends the whole application.
            Application.Exit();
        }
    }
}
