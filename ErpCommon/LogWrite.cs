/*
 * Appends timestamped lines to day-based files in a Log folder under the program directory, using
 * one file prefix per kind: none for normal lines, Error_ for errors and Payment_ for payment
 * lines. Payment lines are also posted to the payment-log service once WritePaymentInit has
 * supplied its domain, place code and user number.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace ErpCommon
{
    /// <summary>
    /// 日志：程序目录下Log文件夹中按日期的日志文件，以及充值支付日志
    /// </summary>
    public static class LogWrite
    {
        private static readonly object lockObj = new object();
        private static string payLogDomain = "";
        private static string payPlaceCode = "";
        private static string payUserNo = "";

        public static void WriteLine(string msg)
        {
            Write("", msg);
        }

        public static void WriteErrorLine(string msg)
        {
            Write("Error_", msg);
        }

        public static void WriteErrorLine(string source, string msg)
        {
            Write("Error_", string.Format("错误源={0} {1}", source, msg));
        }

        /// <summary>
        /// 设置支付日志写入接口及场所、账号
        /// </summary>
        public static void WritePaymentInit(string payLogDomain, string placeCode, string userNo)
        {
            // Nulls become empty strings, so later formatting and the Length check never meet
            // null.
            LogWrite.payLogDomain = payLogDomain ?? "";
            payPlaceCode = placeCode ?? "";
            payUserNo = userNo ?? "";
        }

        /// <summary>
        /// 写支付日志：本地Payment_日志文件，并提交到支付日志接口
        /// </summary>
        public static void WritePayment(string msg)
        {
            Write("Payment_", string.Format("placeCode={0} userNo={1} {2}", payPlaceCode, payUserNo, msg));
            // Before WritePaymentInit, or with an empty domain, only the local file is written.
            if (payLogDomain.Length == 0) return;
            try
            {
                // Each value is percent-escaped, so a message "a b&c" is sent as a%20b%26c.
                byte[] data = Encoding.UTF8.GetBytes(string.Format("placeCode={0}&userNo={1}&msg={2}",
                    Uri.EscapeDataString(payPlaceCode), Uri.EscapeDataString(payUserNo), Uri.EscapeDataString(msg)));
                // Trimming trailing slashes keeps exactly one slash before the path, whether or
                // not the domain ends with one.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(payLogDomain.TrimEnd('/') + "/paylog/write.do");
                request.Method = "POST";
                request.Timeout = 5000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
                // The response is closed without being read; failures, including the 5-second
                // timeout, are logged instead of thrown.
                request.GetResponse().Close();
            }
            catch (Exception ex)
            {
                WriteErrorLine(ex.Source, "支付日志提交失败：" + ex.Message);
            }
        }

        private static void Write(string prefix, string msg)
        {
            // Any I/O failure is swallowed, so logging never throws into the caller.
            try
            {
                // The lock keeps concurrent threads from interleaving or colliding on the same
                // file.
                lock (lockObj)
                {
                    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    Directory.CreateDirectory(dir);
                    // The file name is the prefix, then the eight-digit date, then .log, so a new
                    // file starts each day.
                    File.AppendAllText(Path.Combine(dir, prefix + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + msg + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch { }
        }
    }
}
