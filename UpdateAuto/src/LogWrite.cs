/*
 * Appends a timestamped line to a per-day log file in the install folder's Log directory, creating
 * the directory if needed. Messages and errors go to files with different prefixes. Any exception
 * while writing is swallowed, so logging never throws to its caller.
 */
using System;
using System.IO;
using System.Text;

namespace UpdateAuto
{
    /// <summary>
    /// 升级日志：安装目录Log文件夹中按日期的日志文件
    /// </summary>
    public static class LogWrite
    {
        public static void WriteLine(string msg)
        {
            Write("Update_", msg);
        }

        public static void WriteErrorLine(string source, string msg)
        {
            Write("UpdateError_", string.Format("错误源={0} {1}", source, msg));
        }

        private static void Write(string prefix, string msg)
        {
            try
            {
                string dir = AppUtil.MainAppPath + "Log";
                Directory.CreateDirectory(dir);
                File.AppendAllText(dir + "\\" + prefix + DateTime.Now.ToString("yyyyMMdd") + ".log",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + msg + Environment.NewLine, Encoding.UTF8);
            }
            catch { }
        }
    }
}
