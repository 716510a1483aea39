/*
 * Tests whether a TCP port at an IPv4 address accepts connections by opening a socket and closing
 * it at once. getNginxUrl uses it to choose between local and remote proxies.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;

namespace ErpClient.Update
{
    public class PortConnection
    {
         /// <summary>
        /// 判断指定的IP地址端口是否开放
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口号</param>
        /// <returns></returns>
        public static bool PortConn(string ip, int port)
        {
            // Parse runs outside the try, so a malformed address throws FormatException to the
            // caller instead of returning false.
            IPAddress serverIp = IPAddress.Parse(ip);
            try
            {
                // 创建服务端的节点对象（包含IP地址和端口）
                IPEndPoint ipe = new IPEndPoint(serverIp, port);
                // 创建客户端的Socket对象（负责监听）
                using (Socket socketClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    //绑定端口号和IP
                    socketClient.Connect(ipe);
                }
                return true;//端口开放
            }
            catch (SocketException se)
            {
                //错误代码10061(可能是因为目标计算机积极拒绝而无法实现网络连接) 是代表远程计算机拒绝端口监听，其实就可能是端口未通 
                if (se.ErrorCode != 10061)//否者是其他错误问题
                {
                    // 10061 is the Winsock connection-refused code, the normal answer from a
                    // closed port. Only other socket errors are printed to the console; every
                    // SocketException still returns false.
                    Console.WriteLine(se.Message);
                }
            }
            return false;//端口不开放
        }
    }
}
