/*
 * Holds the connection to the billing centre and turns its asynchronous replies into blocking
 * request calls. Request sends JSON through ClientSocket and then waits on an event.
 * Socket_ReceiveChange, whose signature matches ClientSocket.ReceiveChange, sets that event when
 * any message arrives and treats the message as the answer. The lock allows one outstanding
 * request at a time, and the public wrappers either return the raw reply or parse it into
 * ComputerMember.
 */
using System.Threading;
using ErpCommon.Net;
using Newtonsoft.Json;

namespace ErpCommon
{
    /// <summary>
    /// 计费中心通讯：一次一个请求，等待其应答最多DelayTimeOut秒
    /// </summary>
    public static class BillCenterSocket
    {
        /// <summary>
        /// It must be connected before any request; while it is null, every request returns an
        /// empty string.
        /// </summary>
        public static ClientSocket socket;
        public static string ServerIp;
        public static int ServerPort;
        /// <summary>
        /// 请求等待应答的秒数
        /// </summary>
        public static int DelayTimeOut = 10;
        /// <summary>
        /// 计费中心订阅的上下机信息，本客户端不订阅
        /// </summary>
        public static object BarInfo;
        public static ComputerMemberJson ComputerMember;

        private static readonly object requestLock = new object();
        private static readonly AutoResetEvent answered = new AutoResetEvent(false);
        private static string answer;

        /// <summary>
        /// 计费中心的应答交给正在等待的请求
        /// </summary>
        public static void Socket_ReceiveChange(string msg)
        {
            LogWrite.WriteLine("计费中心返回=" + msg);
            // answer is written before Set, so the waiting thread reads this message once it is
            // released.
            answer = msg;
            answered.Set();
        }

        /// <summary>
        /// 发送请求并等待应答，超时或未连接返回空串
        /// </summary>
        private static string Request(string json)
        {
            lock (requestLock)
            {
                // Reset clears a Set left over from an earlier reply, so that it cannot release
                // this wait at once.
                answered.Reset();
                answer = "";
                LogWrite.WriteLine("发送计费中心=" + json);
                if (socket == null || !socket.Send(json)) return "";
                // DelayTimeOut is in seconds; the default of 10 waits 10000 ms.
                if (!answered.WaitOne(DelayTimeOut * 1000))
                {
                    LogWrite.WriteErrorLine("计费中心应答超时：" + json);
                    return "";
                }
                return answer;
            }
        }

        /// <summary>
        /// 获取指定机器的上机会员信息
        /// </summary>
        public static void GetCompuerMember(string machineNum)
        {
            // Sends {"m":"200","s":"1","data":{"computer":"<machine>"}}; an empty reply, from a
            // timeout or a failed send, leaves ComputerMember null.
            string result = Request(JsonConvert.SerializeObject(new { m = "200", s = "1", data = new { computer = machineNum } }));
            ComputerMember = result.Length == 0 ? null : JsonConvert.DeserializeObject<ComputerMemberJson>(result);
        }

        /// <summary>
        /// 网费充值方案同步
        /// </summary>
        public static string DepositDesign(string json)
        {
            return Request(json);
        }

        /// <summary>
        /// 账户充值
        /// </summary>
        public static string Recharge(string json)
        {
            return Request(json);
        }
    }

    public class ComputerMemberJson
    {
        public string result { get; set; }
        public ComputerMemberData data { get; set; }

        public class ComputerMemberData
        {
            public string type { get; set; }
            public string seat { get; set; }
            public string payfrom { get; set; }
        }
    }
}
