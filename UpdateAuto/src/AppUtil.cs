/*
 * Process-wide settings for the updater: the window title and the program to restart, which Main
 * can overwrite from its arguments; the install folder, computed once when the type loads; and the
 * tip window used for a silent update.
 */
using System.Windows.Forms;

namespace UpdateAuto
{
    public static class AppUtil
    {
        /// <summary>
        /// 窗口标题
        /// </summary>
        public static string AppTitle = "Erp网民端升级工具";
        /// <summary>
        /// 升级后启动的程序名（不含.exe）
        /// </summary>
        public static string StartExeName = "ErpClient";
        /// <summary>
        /// 安装目录（以目录分隔符结尾，Windows下为\），从update\temp\运行时为其上两级目录
        /// </summary>
        public static string MainAppPath = GetMainAppPath(Application.StartupPath);
        public static FrmUpdateTip CurFrmUpdateTip;

        public static string GetMainAppPath(string startupPath)
        {
            string path = startupPath.TrimEnd('\\', '/');
            if (path.Replace('/', '\\').EndsWith(@"\update\temp", System.StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(0, path.Length - @"\update\temp".Length);
            }
            return path + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
