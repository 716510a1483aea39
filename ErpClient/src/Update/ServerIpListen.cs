/*
 * Finds update servers on the local network. ServiceListen sends a UDP broadcast, listens for
 * replies for about two seconds, and stores each reply's text in QueConfigs.serverIps. The first
 * collected address becomes AppUtil.ErpSrvUpdateIp and is saved to the config under erp_server_ip.
 */
using ErpCommon;
using ErpCommon.Msg;
using ErpCommon.Service;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Net.Mail;

namespace ErpClient.Update
{
    /// <summary>
    /// Server服务器Ip监听
    /// </summary>
    public class ServerIpListen
    {
        private static Socket udpServer;  //UDP服务端

        /// <summary>
        /// 服务监听
        /// </summary>
        public static void ServiceListen()
        {
            //局域网内自动广播udp消息，检测在线ErpServer主机IP
            ErpCommon.TcpUdp.UdpBroadcast udpBroadcast = new ErpCommon.TcpUdp.UdpBroadcast();
            udpBroadcast.BroadcastMessage(AppUtil.ErpIPBindRecivePort);
            // The listener is set up only when no socket exists. ListUdpServer closes it after the
            // 2-second sleep and nulls the field, so a later call can listen again.
            if (udpServer == null)
            {
                udpServer = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udpServer.Bind(new IPEndPoint(IPAddress.Any, AppUtil.ErpIPBindSendPort)); //绑定端口号 
                Thread listenUdpThread = new Thread(ReceiveMessage){IsBackground = true}; //收网络消息线程
                listenUdpThread.Start();
                // ServiceListen blocks here for the listening window. Replies that arrive after
                // ListUdpServer runs are not read.
                Thread.Sleep(2000);
                Thread listenServerThread = new Thread(ListUdpServer);
                listenServerThread.Start();
            }
            //发现继续设置升级IP
            if (QueConfigs.serverIps.Count >= 1)
            {
                // Addresses collected by earlier calls also count, and the first entry wins.
                AppUtil.ErpSrvUpdateIp = QueConfigs.serverIps.FirstOrDefault();
                AppUtil.UpdateAppCfg("erp_server_ip",AppUtil.ErpSrvUpdateIp);
            }
        }

        //关闭UDP监听
        private static void ListUdpServer()
        {
            udpServer.Close();
            udpServer = null;
        }

        //接收网络数据
        private static void ReceiveMessage()
        {
            // Takes a local copy because ListUdpServer sets the field to null while this loop may
            // still be running.
            Socket server = udpServer;
            try
            {
            // The loop ends only when ListUdpServer closes the socket. ReceiveFrom then throws one
            // of the two exceptions caught below, and the thread exits quietly.
            while (true)
            {
                EndPoint point = new IPEndPoint(IPAddress.Any, 0);//用来保存发送方的ip和端口号  
                byte[] buffer = new byte[1024];
                // Each datagram of up to 1024 bytes is decoded as UTF-8 and added as is.
                int length = server.ReceiveFrom(buffer, ref point);//接收数据报  
                string serverIp = Encoding.UTF8.GetString(buffer, 0, length);
                QueConfigs.serverIps.Add(serverIp);
            }
            }
            catch (SocketException) { }//监听已被ListUdpServer关闭
            catch (System.ObjectDisposedException) { }
        }
    }
}
