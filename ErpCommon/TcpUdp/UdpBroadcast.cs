/*
 * Sends one UDP datagram carrying the text ErpClient to a broadcast address and port, then logs
 * where it went; replies are not read here.
 */
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ErpCommon.TcpUdp
{
    /// <summary>
    /// 局域网广播查找Erp服务器
    /// </summary>
    public class UdpBroadcast
    {
        /// <summary>
        /// 向广播地址（appSetting broadcast_ip可改）的指定端口发送一个查找报文
        /// </summary>
        public void BroadcastMessage(int port)
        {
            string ip = ConfigurationManager.AppSettings["broadcast_ip"];
            IPAddress address = string.IsNullOrEmpty(ip) ? IPAddress.Broadcast : IPAddress.Parse(ip);
            using (Socket udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Sending to a broadcast address fails unless broadcasting is enabled on the
                // socket.
                udp.EnableBroadcast = true;
                udp.SendTo(Encoding.UTF8.GetBytes("ErpClient"), new IPEndPoint(address, port));
            }
            LogWrite.WriteLine(string.Format("广播查找Erp服务器 {0}:{1}", address, port));
        }
    }
}
