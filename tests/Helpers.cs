/*
 * Shared test plumbing. Ui opens forms, clicks buttons and reads private fields by reflection,
 * captures message boxes and starts processes. Env holds an environment variable for one using
 * block. FakeErpServer answers the client's socket messages on a loopback port. Parallel runs are
 * turned off because the tests share static AppUtil and BillCenterSocket state, the open forms and
 * the message boxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ErpClient.Update;
using ErpCommon;
using ErpCommon.Net;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ErpClient.Tests
{
    /// <summary>Drives the program's windows as a user would, and joins its parts as Program.Main does.</summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>The debug start: seat from App.config, site from ModularCfg.xml, member from the billing center.</summary>
        public static void Seat(int erpPort)
        {
            // Points the client at this test's server before the start parameters are read.
            AppUtil.ErpSrvUpdateIp = "127.0.0.1";
            AppUtil.ErpSrvUpdatePort = erpPort;
            // Each step asserts success, so a broken setup fails in the test class constructor
            // rather than inside a test.
            Assert.True(ClientGet.GetAppInitParameter(true));
            Assert.True((bool)Program("GetCfgValue"));
            ConnectBillCenter(BillCenterSocket.ServerPort);
            BillCenterSocket.GetCompuerMember(AppUtil.ParamInfo.MachineNum);
            AppUtil.ParamInfo.CardType = BillCenterSocket.ComputerMember.data.type;
            AppUtil.ParamInfo.Seat = BillCenterSocket.ComputerMember.data.seat;
            AppUtil.ParamInfo.payfrom = BillCenterSocket.ComputerMember.data.payfrom;
        }

        public static void ConnectBillCenter(int port)
        {
            BillCenterSocket.socket = new ClientSocket("127.0.0.1", port);
            Assert.True(BillCenterSocket.socket.ConnectServer());
            BillCenterSocket.socket.ReceiveChange += BillCenterSocket.Socket_ReceiveChange;
        }

        public static object Program(string method)
        {
            // Runs a parameterless static method of ErpClient.Program, private ones included, and
            // returns its result boxed, e.g. the bool from GetCfgValue.
            return typeof(AppUtil).Assembly.GetType("ErpClient.Program").GetMethod(method, Any).Invoke(null, null);
        }

        public static T Field<T>(object owner, string name)
        {
            // A wrong name gives a null FieldInfo, so the call fails with a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        public static void Click(Form form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }

        public static T Open<T>(T form) where T : Form
        {
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>Opens the suspend window; its update and permission threads are stopped, tests run those parts themselves.</summary>
        public static ClientSuspend Suspend()
        {
            // The assignment runs before Show, so AppUtil.CurrentSuspend already names the window
            // while it loads.
            ClientSuspend suspend = Open(AppUtil.CurrentSuspend = new ClientSuspend());
            Field<ThreadUpate>(suspend, "threadUpate").Stop();
            Field<ThreadMove>(suspend, "threadMove").Stop();
            return suspend;
        }

        public static void Until(Func<bool> done, int ms = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Pumps the message loop every 20 ms so work posted to the UI thread can run; done is
            // checked once more afterwards, so a timeout fails with "timed out".
            while (!done() && watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done(), "timed out");
        }

        /// <summary>Runs an action and closes each message box it shows, returning their texts.</summary>
        public static List<string> Boxes(Action action)
        {
            // MessageBoxForm and its msgbox_text field are private to the runtime's WinForms, so
            // both are reached by reflection.
            FieldInfo text = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic).GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            List<string> texts = new List<string>();
            bool done = false;
            // A background thread closes the boxes because MessageBox.Show blocks the test thread
            // until its box is closed.
            Thread closer = new Thread(() =>
            {
                HashSet<Form> seen = new HashSet<Form>();
                while (!done)
                {
                    // OpenForms may change while this thread reads it, which throws
                    // InvalidOperationException; the next pass tries again.
                    try
                    {
                        // seen stops a box from being recorded twice while its close is still
                        // pending.
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible && !seen.Contains(f)).ToList())
                        {
                            seen.Add(box);
                            lock (texts) texts.Add((string)text.GetValue(box));
                            // Close is posted to the box's own thread, because a form must be
                            // closed by the thread that owns it.
                            box.BeginInvoke(new Action(box.Close));
                        }
                    }
                    catch (InvalidOperationException) { }
                    Thread.Sleep(100);
                }
            }) { IsBackground = true };
            closer.Start();
            // done is set and the thread joined even when action throws; the texts come back in
            // the order the boxes were found.
            try { action(); }
            finally { done = true; closer.Join(); }
            return texts;
        }

        /// <summary>A copy of the runtime named after the program, as run.sh starts it, so processes are found by name.</summary>
        public static string Launcher(string name)
        {
            string launcher = Path.Combine(Path.GetTempPath(), "erp-launch", name);
            if (!File.Exists(launcher))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(launcher));
                File.Copy(Process.GetCurrentProcess().MainModule.FileName, launcher);
                // chmod makes the copy executable and is awaited, so the launcher is ready when
                // returned; later calls reuse the same copy.
                Process.Start("chmod", "+x " + launcher).WaitForExit();
            }
            return launcher;
        }

        public static Process Run(string exe, string args, string dir)
        {
            return Process.Start(new ProcessStartInfo(exe, args) { WorkingDirectory = dir, UseShellExecute = false });
        }
    }

    /// <summary>Sets an environment variable for the cashier stand-in while it is in use.</summary>
    sealed class Env : IDisposable
    {
        readonly string name;
        public Env(string name, string value) { this.name = name; Environment.SetEnvironmentVariable(name, value); }
        /// <summary>
        /// Dispose removes the variable rather than restoring any earlier value.
        /// </summary>
        public void Dispose() { Environment.SetEnvironmentVariable(name, null); }
    }

    /// <summary>An Erp server for one test: records each message and answers it, or sends its update package.</summary>
    sealed class FakeErpServer : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Messages = new List<string>();
        public readonly Dictionary<string, byte[]> Package = new Dictionary<string, byte[]>();

        public FakeErpServer()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public bool Got(params string[] parts)
        {
            // True when any recorded message contains every given part; with no parts, any
            // recorded message matches.
            lock (Messages) return Messages.Any(m => parts.All(m.Contains));
        }

        void Serve()
        {
            // Dispose stops the listener, which makes AcceptSocket throw and ends this thread
            // quietly.
            try
            {
                // Connections are served one at a time: each sends one message, which is recorded
                // and answered before its socket is closed.
                while (true)
                {
                    using (Socket socket = listener.AcceptSocket())
                    {
                        string text = Encoding.Unicode.GetString(TransferFiles.ReceiveVarData(socket));
                        lock (Messages) Messages.Add(text);
                        if (!text.StartsWith("110"))
                        {
                            TransferFiles.SendVarData(socket, Encoding.Unicode.GetBytes("OK"));
                            continue;
                        }
                        foreach (KeyValuePair<string, byte[]> file in Package)
                        {
                            Send(socket, new TransferFileJson { FileName = file.Key, FileLenth = file.Value.Length });
                            TransferFiles.SendVarData(socket, file.Value);
                        }
                        // The final header has no length; its file name tells the client whether a
                        // package was sent.
                        Send(socket, new TransferFileJson { FileName = Package.Count > 0 ? "发送升级包完成" : "无升级包" });
                        // Shutting down the send side and then waiting for one byte or the close
                        // keeps the socket open until the client has read everything.
                        socket.Shutdown(SocketShutdown.Send);
                        socket.Receive(new byte[1]);
                    }
                }
            }
            catch (SocketException) { }
            catch (InvalidOperationException) { }
        }

        static void Send(Socket socket, TransferFileJson json)
        {
            TransferFiles.SendVarData(socket, Encoding.Unicode.GetBytes(JsonConvert.SerializeObject(json)));
        }

        public void Dispose() { listener.Stop(); }
    }
}
