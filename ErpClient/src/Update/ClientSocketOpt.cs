/*
 * Downloads update package files from the update server over TCP. ConnectServer connects,
 * announces the local version, and starts a background RecMsg thread. RecMsg reads a JSON header
 * for each file, then that file's data chunks, and writes each file into the update folder. When
 * one of two end markers arrives, it closes the socket and sets AppUtil.StratUpdateFlag to 1,
 * which ThreadUpate reads to begin installing. Status tracks whether the receive thread is
 * running, and ThreadUpate checks it before opening another connection.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using System.IO;

using Newtonsoft.Json;

namespace ErpClient.Update
{
    public class ClientSocketOpt
    {
        private Thread threadClient = null;//负责监听服务器端消息线程
        private Socket socketClient = null;//负责连接服务器端Socket
        private String serverIp = "";
        /// <summary>
        /// The constructor always overwrites this value.
        /// </summary>
        private int serverPort = 59989;  //必须和服务端口一致

        /// <summary>
        /// Built from AppUtil.AppPath when the object is created. Every received file must resolve
        /// inside this folder.
        /// </summary>
        string fileSavePath = AppUtil.AppPath + "update\\";//文件保存路径

        public ClientSocketOpt(String srvIp, int srvPort)
        {
            this.serverIp = srvIp;
            this.serverPort = srvPort;
        }
        public bool ConnectServer()
        {
            IPAddress ip = IPAddress.Parse(serverIp);
            IPEndPoint ipe = new IPEndPoint(ip, serverPort);

            socketClient = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                //绑定端口号和IP
                socketClient.Connect(ipe);
            }
            catch (SocketException ex)
            {
                socketClient.Close();
                // The socket is closed before rethrowing. Only the message survives in the new
                // exception, which ThreadUpate catches and logs.
                throw (new Exception(ex.Message));
            }
            ErpCommon.LogWrite.WriteLine("与Erp吧台端服务器连接成功！！！");

            // The greeting is "110" followed by the local version, for example "1101.0.0.0" when
            // no version is configured. Like all text on this connection, it is encoded as UTF-16.
            String sendMsg = "110" + UpdateOpt.GetAppVersion();//取本地升级包版本号
            byte[] arrSendMsg = Encoding.Unicode.GetBytes(sendMsg);
            int iRet = ErpCommon.Net.TransferFiles.SendVarData(socketClient, arrSendMsg);
            
            //出现错误则断开连接
            if (iRet == 3)
            {
                // SendVarData returning 3 counts as a send failure: the socket is dropped and no
                // receive thread starts.
                CloseSocket();
                return false;
            }
            // Runs as a background thread, so it does not keep the process alive.
            threadClient = new Thread(RecMsg);
            threadClient.IsBackground = true;
            threadClient.Start();
            return true;
        }
        /// <summary>
        /// 获取连接状态
        /// </summary>
        public bool Status
        {
            get;set;
        }
        //接收服务器端返回信息
        void RecMsg()
        {
            // Set when the receive loop starts and cleared after it ends.
            Status = true;
            //用于存储文件信息的Json数据包
            TransferFileJson tfJson = null;
            //文件流对象
            FileStream fileStream=null;
            while (true)
            {
                try
                {
                    //接收服务器返回Json数据包
                    String strInfo = Encoding.Unicode.GetString(ErpCommon.Net.TransferFiles.ReceiveVarData(socketClient));
                    // An empty header means there is nothing to process yet, so the loop waits one
                    // second and reads again.
                    if (strInfo == "" || strInfo == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }
                    tfJson = (TransferFileJson)JsonConvert.DeserializeObject(strInfo, typeof(TransferFileJson));

                    // Either marker ends the session. Setting the flag to 1 hands control to
                    // ThreadUpate's install step.
                    if (tfJson.FileName == "发送升级包完成" || tfJson.FileName == "无升级包")
                    {
                        ErpCommon.LogWrite.WriteLine(string.Format("接受服务器信息完成后结束！={0}", strInfo));
                        socketClient.Close();
                        AppUtil.StratUpdateFlag = 1;
                        break;
                    }      
                    //用于记录已接受文件包大小
                    int iRecLen = 0;

                    // GetPathInFolder throws for names that leave the update folder. That drops to
                    // the catch and ends the session.
                    string filePath = GetPathInFolder(fileSavePath, tfJson.FileName);//文件保存路径
                    ErpCommon.LogWrite.WriteLine(string.Format("接受升级包文件={0}", filePath));
                    // FileMode.Create overwrites an existing file of the same name.
                    fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                    while (true)
                    {
                        //接收文件传输包
                        byte[] arrRecMsg = ErpCommon.Net.TransferFiles.ReceiveVarData(socketClient);
                        // A zero-length chunk ends this file early, and the length check below
                        // decides whether that is an error.
                        if (arrRecMsg.Length == 0)
                        {
                            break;
                        }
                        iRecLen = iRecLen + arrRecMsg.Length;
                        fileStream.Write(arrRecMsg, 0, arrRecMsg.Length);
                        // Example: FileLenth 10000 with chunks of 4096, 4096 and 1808 reaches
                        // 10000 and stops. A zero-length chunk after 8192 bytes would leave 8192
                        // and throw.
                        if (iRecLen >= tfJson.FileLenth)//判断是否接受文件包
                        {
                            break;
                        }
                    }
                    if (iRecLen < tfJson.FileLenth) throw new IOException("升级包文件接收不完整：" + tfJson.FileName);
                    fileStream.Close();
                }
                catch (Exception exp)
                {
                    try
                    {
                        // Any error closes the open file, drops the socket and stops receiving. A
                        // partly written file stays on disk.
                        if (fileStream != null) fileStream.Close();
                    }
                    catch { }
                    CloseSocket();
                    ErpCommon.LogWrite.WriteErrorLine(exp.Source, "接收文件信息发送错误：" + exp.Message);
                    break;
                }
            }
            Status = false;
        }
        /// <summary>
        /// 取保存目录下的文件完整路径，路径不在保存目录内时抛出异常
        /// </summary>
        private static string GetPathInFolder(string baseDir, string name)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(basePath, name ?? ""));
            // Rejects names that resolve outside the folder, such as "..\x.exe", and names that
            // resolve to the folder itself, such as an empty or null name. A rooted name replaces
            // the base in Path.Combine and is also rejected.
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) || fullPath.Length == basePath.Length)
                throw new IOException("文件名无效：" + name);
            return fullPath;
        }
        /// <summary>
        /// 关闭Socket
        /// </summary>
        private void CloseSocket()
        {
            try
            {
                if (socketClient != null)
                {
                    // Nulling the field makes a second call do nothing.
                    socketClient.Close(); socketClient = null;
                }
            }
            catch { }
        }
        private void OutMsg(String str)
        {
            ErpCommon.LogWrite.WriteLine(str + "\r\n");
        }

        ~ClientSocketOpt()
        {
            // The finalizer aborts the receive thread if it is still running, then closes the
            // socket and clears Status.
            if (threadClient != null && threadClient.ThreadState == System.Threading.ThreadState.Running)
            {
                try { threadClient.Abort(); }
                catch { }
            }
            CloseSocket();
            Status = false;
        }

    }
}
