/*
 * Sends one message to the server over a fresh TCP connection and reports whether any reply came
 * back. The message is a JSON object with MsgCode, MachineNum and Msg, encoded as UTF-16 and
 * framed by TransferFiles.SendVarData.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ErpCommon;
using ErpCommon.Msg;
using Newtonsoft.Json;

namespace ErpClient.Update
{
    /// <summary>
    /// 向Erp服务器端（吧台）发送一条消息
    /// </summary>
    public static class ClientSocketMsg
    {
        /// <summary>
        /// 发送消息，吧台应答后返回true；无地址或无服务返回false
        /// </summary>
        public static bool SendMsg(EnumMsgCode msgCode, string machineNum, string msg)
        {
            if (string.IsNullOrEmpty(AppUtil.ErpSrvUpdateIp)) return false;
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // A server that does not answer makes the receive throw after 5 seconds, and
                    // the catch turns that into false.
                    socket.ReceiveTimeout = 5000;
                    socket.Connect(new IPEndPoint(IPAddress.Parse(AppUtil.ErpSrvUpdateIp), AppUtil.ErpSrvUpdatePort));
                    // MsgCode carries the enum member's name, for example "MsgCallWebmaster".
                    string json = JsonConvert.SerializeObject(new { MsgCode = msgCode.ToString(), MachineNum = machineNum, Msg = msg });
                    // Status 3 means the send failed; the reply's content is not inspected, and
                    // any non-empty packet counts as an acknowledgement.
                    if (ErpCommon.Net.TransferFiles.SendVarData(socket, Encoding.Unicode.GetBytes(json)) == 3) return false;
                    return ErpCommon.Net.TransferFiles.ReceiveVarData(socket).Length > 0;
                }
            }
            catch (Exception ex)
            {
                LogWrite.WriteErrorLine(ex.Source, string.Format("发送Erp服务器消息{0}失败：{1}", msgCode, ex.Message));
                return false;
            }
        }
    }

    /// <summary>
    /// 升级文件信息
    /// </summary>
    public class TransferFileJson
    {
        public string FileName { get; set; }
        public long FileLenth { get; set; }
    }
}
