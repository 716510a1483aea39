/*
 * Keeps one TCP connection to the billing centre. ConnectServer opens it and starts a background
 * thread that reads framed packets and raises ReceiveChange with each decoded message. Send writes
 * a framed UTF-8 packet on the same socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ErpCommon.Net
{
    /// <summary>
    /// 与计费中心的长连接，消息为UTF-8 JSON，分包格式同TransferFiles
    /// </summary>
    public class ClientSocket
    {
        private readonly string serverIp;
        private readonly int serverPort;
        private Socket socket;

        /// <summary>
        /// 收到服务端的每条消息
        /// </summary>
        public event Action<string> ReceiveChange;

        public ClientSocket(string ip, int port)
        {
            serverIp = ip;
            serverPort = port;
        }

        public bool ConnectServer()
        {
            try
            {
                // Each call creates a new socket; the receive thread is started only after a
                // successful connect.
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(new IPEndPoint(IPAddress.Parse(serverIp), serverPort));
            }
            catch (Exception ex)
            {
                LogWrite.WriteErrorLine(ex.Source, string.Format("连接计费中心{0}:{1}失败：{2}", serverIp, serverPort, ex.Message));
                return false;
            }
            // Runs as a background thread, so it does not keep the process alive.
            new Thread(Receive) { IsBackground = true }.Start();
            return true;
        }

        public bool Send(string msg)
        {
            // Before ConnectServer the socket is null; the catch in SendVarData then yields 3, and
            // this returns false.
            return TransferFiles.SendVarData(socket, Encoding.UTF8.GetBytes(msg)) != 3;
        }

        private void Receive()
        {
            try
            {
                while (true)
                {
                    byte[] data = TransferFiles.ReceiveVarData(socket);
                    // An empty array means the peer closed the connection or a packet was cut
                    // short, and either ends the loop.
                    if (data.Length == 0) break;
                    // Handlers run on this receive thread, not on the UI thread.
                    ReceiveChange?.Invoke(Encoding.UTF8.GetString(data));
                }
            }
            catch (Exception ex)
            {
                LogWrite.WriteErrorLine(ex.Source, "接收计费中心消息错误：" + ex.Message);
            }
            LogWrite.WriteLine("与计费中心的连接已断开");
        }
    }
}
