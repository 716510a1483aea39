/*
 * Tests the client's start without Ui.Seat, reading the test folder's own config files. Covered
 * here: the debug start from App.config and the bill center, the production start from the
 * environment variables the handshake reads, the sites from ModularCfg.xml, address discovery when
 * the config holds none, and a second start. The last two start real client processes through
 * Ui.Launcher and check them from outside.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ErpClient.Update;
using ErpCommon;
using ErpCommon.Net;
using Xunit;

namespace ErpClient.Tests
{
    /// <summary>Debug and production start, Erp server discovery, a second start.</summary>
    public class StartTests
    {
        [Fact]
        public void DebugStartTakesTheSeatFromTheBillingCenterAndTheSitesFromModularCfg()
        {
            // true selects the debug start; machine number W016 must be known to the bill center,
            // which answers result "0" with seat A16.
            Assert.True(ClientGet.GetAppInitParameter(true));
            Assert.Equal("W016", AppUtil.ParamInfo.MachineNum);
            Ui.ConnectBillCenter(BillCenterSocket.ServerPort);
            BillCenterSocket.GetCompuerMember(AppUtil.ParamInfo.MachineNum);
            Assert.Equal("0", BillCenterSocket.ComputerMember.result);
            Assert.Equal("A16", BillCenterSocket.ComputerMember.data.seat);
            Assert.True((bool)Ui.Program("GetCfgValue"));
            Assert.Equal("http://127.0.0.1:7511", AppUtil.DomainSite.ErpMainDomain);
            Assert.Equal("http://127.0.0.1:8088", AppUtil.DomainSite.RegDomain);
        }

        [Fact]
        public void BillingCenterDownSilentOrWithoutTheSeatGivesNoMember()
        {
            // Starting and stopping a listener yields a loopback port with nobody listening, so
            // connecting there must fail.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            int port = ((IPEndPoint)silent.LocalEndpoint).Port;
            silent.Stop();
            Assert.False(new ClientSocket("127.0.0.1", port).ConnectServer());

            Ui.ConnectBillCenter(BillCenterSocket.ServerPort);
            // An unknown machine number gets an answer whose result is not "0".
            BillCenterSocket.GetCompuerMember("W999");
            Assert.NotEqual("0", BillCenterSocket.ComputerMember.result);

            // This listener accepts but never answers. With DelayTimeOut at 1, the member request
            // must give up within the asserted 900 to 5000 ms and leave ComputerMember null.
            silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            int timeout = BillCenterSocket.DelayTimeOut;
            try
            {
                Ui.ConnectBillCenter(((IPEndPoint)silent.LocalEndpoint).Port);
                BillCenterSocket.DelayTimeOut = 1;
                Stopwatch watch = Stopwatch.StartNew();
                BillCenterSocket.GetCompuerMember("W016");
                Assert.Null(BillCenterSocket.ComputerMember);
                Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
            }
            finally
            {
                // The timeout is static, so it is restored even on failure for the tests that
                // follow.
                BillCenterSocket.DelayTimeOut = timeout;
                silent.Stop();
            }
        }

        [Fact]
        public void WithoutModularCfgTheSitesAreNotSet()
        {
            string cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModularCfg.xml");
            // Renaming the file hides it from GetCfgValue, which must then return false; the
            // finally puts the file back for other tests.
            File.Move(cfg, cfg + ".bak");
            try { Assert.False((bool)Ui.Program("GetCfgValue")); }
            finally { File.Move(cfg + ".bak", cfg); }
        }

        [Fact]
        public void ProductionStartTakesTheSeatFromTheCashierHandshake()
        {
            // Both variables exist only while GetAppInitParameter(false) runs; the values it
            // stored are checked after the variables are removed.
            using (new Env("ERP_MACHINE_NUM", "W017"))
            using (new Env("ERP_USER_NO", "13900000017"))
            {
                Assert.True(ClientGet.GetAppInitParameter(false));
            }
            Assert.Equal("W017", AppUtil.ParamInfo.MachineNum);
            Assert.Equal("13900000017", AppUtil.ParamInfo.UserNo);
            Assert.Equal("127.0.0.1", BillCenterSocket.ServerIp);
            Assert.Equal(5188, BillCenterSocket.ServerPort);
        }

        [Fact]
        public void HandshakeRefusesAnAnswerOlderThan30SecondsOrWithoutSixFields()
        {
            // An offset of -300 makes the answer's time fall outside the allowed age, so the start
            // is refused with a message.
            using (new Env("ERP_TIME_OFFSET", "-300"))
            {
                Assert.Equal(new[] { "获取启动参数时间错误！" }, Ui.Boxes(() => Assert.False(ClientGet.GetAppInitParameter(false))));
            }
            // The '|' in W0|17 adds a field, so the answer no longer has the expected number of
            // fields.
            using (new Env("ERP_MACHINE_NUM", "W0|17"))
            {
                Assert.Equal(new[] { "获取启动参数数目错误！" }, Ui.Boxes(() => Assert.False(ClientGet.GetAppInitParameter(false))));
            }
        }

        [Fact]
        public void EmptyErpServerAddressIsFoundByBroadcastAndSaved()
        {
            // Copies the test folder, minus the xunit files, into a fresh temp folder so its
            // config can be changed without affecting other tests.
            string dir = Path.Combine(Path.GetTempPath(), "erp-install-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => !Path.GetFileName(f).StartsWith("xunit")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            string config = Path.Combine(dir, "ErpClient.exe.config");
            // Emptying erp_server_ip makes the client look for the server itself; the following
            // assertion confirms the replacement matched.
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"erp_server_ip\" value=\"127.0.0.1\"", "key=\"erp_server_ip\" value=\"\""));
            Assert.Contains("key=\"erp_server_ip\" value=\"\"", File.ReadAllText(config));
            using (Process client = Ui.Run(Ui.Launcher("ErpClient"), "ErpClient.exe", dir))
            {
                try
                {
                    Ui.Until(() => File.ReadAllText(config).Contains("key=\"erp_server_ip\" value=\"127.0.0.1\""));
                    Thread.Sleep(6000);
                    Assert.False(client.HasExited);
                }
                finally { client.Kill(); Directory.Delete(dir, true); }
            }
        }

        [Fact]
        public void SecondStartLeavesOneClient()
        {
            string launcher = Ui.Launcher("ErpClient");
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            using (Process first = Ui.Run(launcher, "ErpClient.exe", dir))
            {
                try
                {
                    Thread.Sleep(5000);
                    using (Process second = Ui.Run(launcher, "ErpClient.exe", dir))
                    {
                        // The second client must exit on its own within 30 seconds with code 0
                        // while the first keeps running, leaving one process of that name.
                        Assert.True(second.WaitForExit(30000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                    Assert.Single(Process.GetProcessesByName("ErpClient"));
                }
                finally
                {
                    first.Kill();
                }
            }
        }
    }
}
