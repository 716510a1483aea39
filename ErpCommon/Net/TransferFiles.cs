/*
 * Length-prefixed framing over a TCP socket: each packet is a 4-byte Int32 length followed by that
 * many bytes, and the receiver reads exactly the header and then exactly the body.
 */
using System;
using System.Net.Sockets;

namespace ErpCommon.Net
{
    /// <summary>
    /// 分包收发：4字节长度（小端）后接数据
    /// </summary>
    public static class TransferFiles
    {
        /// <summary>
        /// 发送一个数据包，返回0成功，3发送失败
        /// </summary>
        public static int SendVarData(Socket s, byte[] data)
        {
            try
            {
                byte[] packet = new byte[data.Length + 4];
                // BitConverter uses machine byte order, which is little-endian on common Windows
                // hardware; a 5-byte payload gives a 9-byte packet starting 05 00 00 00.
                BitConverter.GetBytes(data.Length).CopyTo(packet, 0);
                data.CopyTo(packet, 4);
                int sent = 0;
                while (sent < packet.Length)
                {
                    // Send can take fewer bytes than asked for, so the loop continues from the
                    // last offset.
                    sent += s.Send(packet, sent, packet.Length - sent, SocketFlags.None);
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogWrite.WriteErrorLine(ex.Source, "发送数据包错误：" + ex.Message);
                return 3;
            }
        }

        /// <summary>
        /// 接收一个数据包，对方关闭时返回空数组
        /// </summary>
        public static byte[] ReceiveVarData(Socket s)
        {
            byte[] head = Receive(s, 4);
            if (head.Length < 4) return new byte[0];
            int size = BitConverter.ToInt32(head, 0);
            byte[] data = Receive(s, size);
            // A zero-length payload also returns an empty array, the same result as a closed
            // connection.
            return data.Length < size ? new byte[0] : data;
        }

        private static byte[] Receive(Socket s, int size)
        {
            byte[] data = new byte[size];
            int total = 0;
            while (total < size)
            {
                int recv = s.Receive(data, total, size - total, SocketFlags.None);
                // Zero from Receive means the peer closed the connection.
                if (recv == 0) return new byte[0];
                total += recv;
            }
            return data;
        }
    }
}
