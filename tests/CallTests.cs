/*
 * Each test gets its own FakeErpServer on a free port and is seated against it by Ui.Seat. Dispose
 * stops that server, disposes every open form and clears AppUtil.CurrentMain and CurrentCall, so
 * no window carries over to the next test. Calls pass the cool-down by setting
 * AppUtil.LastCallTime ten seconds back. Results are checked through the message boxes shown and
 * the messages the server recorded.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;
using ErpClient.Update;
using Xunit;

namespace ErpClient.Tests
{
    /// <summary>Calling staff, the mobile permission, binding the Erp server address.</summary>
    public class CallTests : IDisposable
    {
        readonly FakeErpServer erp = new FakeErpServer();

        public CallTests()
        {
            Ui.Seat(erp.Port);
        }

        public void Dispose()
        {
            erp.Dispose();
            // ToList copies OpenForms first, because disposing a form removes it from that
            // collection.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            AppUtil.CurrentMain = null;
            AppUtil.CurrentCall = null;
        }

        static FrmCall OpenCall()
        {
            // Opens the call window through the suspend window's context menu, as a user would.
            Ui.Suspend().ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "呼叫服务").PerformClick();
            Assert.True(AppUtil.CurrentCall.Visible);
            return AppUtil.CurrentCall;
        }

        [Fact]
        public void CallWindowCallsTheWebmasterAndTheCleanerOncePerTenSeconds()
        {
            FrmCall call = OpenCall();
            // At ten seconds back the first call is allowed and restarts the cool-down, so the
            // immediate cleaner call is refused and never reaches the server.
            AppUtil.LastCallTime = DateTime.Now.AddSeconds(-10);
            Assert.Empty(Ui.Boxes(() => Ui.Click(call, "btnWebmaster")));
            Assert.True(erp.Got("MsgCallWebmaster", "A16", "呼叫网管"));

            Assert.Equal(new[] { "呼叫频繁，请稍后再继续！" }, Ui.Boxes(() => Ui.Click(call, "btnWaiter")));
            Assert.False(erp.Got("MsgCallHouseKeeper"));

            AppUtil.LastCallTime = DateTime.Now.AddSeconds(-10);
            // With the seat emptied, the call carries the machine number W016 instead of the seat
            // A16.
            AppUtil.ParamInfo.Seat = "";
            Assert.Empty(Ui.Boxes(() => Ui.Click(call, "btnWaiter")));
            Assert.True(erp.Got("MsgCallHouseKeeper", "W016", "呼叫保洁员"));

            Ui.Click(call, "btnClose");
            Assert.Null(AppUtil.CurrentCall);
            Assert.True(call.IsDisposed);
        }

        [Fact]
        public void CallIsRefusedWithoutStartingTheTenSecondsWhenTheBarCounterDoesNotAnswer()
        {
            FrmCall call = OpenCall();
            DateTime last = AppUtil.LastCallTime = DateTime.Now.AddSeconds(-10);
            // With the server gone the call fails, and the unchanged LastCallTime shows that a
            // failed call starts no cool-down.
            erp.Dispose();
            Assert.Equal(new[] { "目前吧台暂不提供服务请稍后再试！" }, Ui.Boxes(() => Ui.Click(call, "btnWebmaster")));
            Assert.Equal(last, AppUtil.LastCallTime);
        }

        [Fact]
        public void PayAndShopButtonsOpenTheMainWindowOnTheirMenu()
        {
            FrmCall call = OpenCall();
            Ui.Click(call, "btnPay");
            Assert.Equal("tbPay", AppUtil.CurrentMenuId);
            Assert.True(AppUtil.CurrentMain.Visible);
            Ui.Click(call, "btnCommodity");
            Assert.Equal("tbCommodity", AppUtil.CurrentMenuId);
        }

        [Fact]
        public void MobilePermissionIsRefreshedFromTheRegistrationCenter()
        {
            // Place code 100001 is granted the permission; an unknown code, and then a different
            // registration address, must both leave the cached "1" as it was.
            QueConfigs.isMove = "";
            AppUtil.ParamInfo.PlaceCode = "100001";
            new ThreadMove().Circulation();
            Assert.Equal("1", QueConfigs.isMove);

            AppUtil.ParamInfo.PlaceCode = "999999";
            new ThreadMove().Circulation();
            AppUtil.DomainSite.RegDomain = "http://127.0.0.2:8088";
            new ThreadMove().Circulation();
            Assert.Equal("1", QueConfigs.isMove);
        }

        [Fact]
        public void ErpServerAddressIsBoundByHandOrFromTheDiscoveredList()
        {
            ServerIPBind bind = Ui.Open(new ServerIPBind());
            bind.Init(1);
            Assert.Equal("127.0.0.1", Ui.Field<TextBox>(bind, "txtIp").Text);
            // 300 is outside 0 to 255, so the address is refused and the stored one stays
            // 127.0.0.1.
            Ui.Field<TextBox>(bind, "txtIp").Text = "300.1.1.1";
            Assert.Equal(new[] { "请输入正确的IP地址！" }, Ui.Boxes(() => ((Button)bind.AcceptButton).PerformClick()));
            Assert.Equal("127.0.0.1", AppUtil.ErpSrvUpdateIp);
            // The spaces are trimmed before the address is stored and saved.
            Ui.Field<TextBox>(bind, "txtIp").Text = " 127.0.0.3 ";
            ((Button)bind.AcceptButton).PerformClick();
            Assert.Equal("127.0.0.3", AppUtil.ErpSrvUpdateIp);
            Assert.Equal("127.0.0.3", Saved());

            QueConfigs.serverIps.Clear();
            QueConfigs.serverIps.AddRange(new[] { "127.0.0.4", "127.0.0.1", "127.0.0.4" });
            ServiceIPListBind list = Ui.Open(new ServiceIPListBind());
            list.Init(1);
            ListBox ips = Ui.Field<ListBox>(list, "lstIp");
            Assert.Equal(2, ips.Items.Count);
            ips.SelectedItem = "127.0.0.1";
            ((Button)list.AcceptButton).PerformClick();
            Assert.Equal("127.0.0.1", AppUtil.ErpSrvUpdateIp);
            Assert.Equal("127.0.0.1", Saved());
        }

        /// <summary>
        /// Reads erp_server_ip from the executable's config file on disk, which shows the address
        /// was saved and not only held in AppUtil.
        /// </summary>
        static string Saved()
        {
            return ConfigurationManager.OpenExeConfiguration(Application.ExecutablePath).AppSettings.Settings["erp_server_ip"].Value;
        }
    }
}
