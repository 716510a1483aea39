/*
 * Exercises the objects that the main, suspend and game windows bind as "window_external", calling
 * their methods as a page script would, against a FakeErpServer. Each test opens a window through
 * Ui, takes its bound object and checks URLs, JSON parameters, balances, the payment log and the
 * messages the fake server records. The windows share static state in AppUtil (current windows,
 * server IP, domains, parameter info). Dispose therefore clears that state and closes every open
 * form so each test starts fresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ErpClient.Html;
using ErpCommon;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ErpClient.Tests
{
    /// <summary>The windows' pages call the objects the windows registered.</summary>
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own fake server; its
        /// port is handed to Ui in the constructor.
        /// </summary>
        readonly FakeErpServer erp = new FakeErpServer();

        public WindowTests()
        {
            // Runs before any window is created, so windows opened in a test use the fake server's
            // port.
            Ui.Seat(erp.Port);
        }

        public void Dispose()
        {
            erp.Dispose();
            // The open forms are copied to a list first, because disposing a form removes it from
            // Application.OpenForms while the loop would still be walking it.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            // Cleared after the forms are gone so a later test never reaches a disposed window
            // through AppUtil.
            AppUtil.CurrentMain = null;
            AppUtil.CurrentGame = null;
        }

        /// <summary>The state the window was set to; with no window manager under Xvfb, X never applies it.</summary>
        static FormWindowState Asked(Form form)
        {
            // GetValue returns null if the runtime's Form has no field with this name, and the
            // cast then throws.
            return (FormWindowState)typeof(Form).GetField("window_state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form);
        }

        static WebMainHtmlJS MainPage(FrmMain main)
        {
            // The cast fails if the main window bound a different type under this key.
            return (WebMainHtmlJS)main.WebBrowser.BoundObjects["window_external"];
        }

        [Fact]
        public void MainWindowOpensTheLocalNginxPageWithTheSeatsParametersAndWindowButtons()
        {
            // The assignment sets AppUtil.CurrentMain before Ui.Open runs, so page methods that go
            // through CurrentMain find this window.
            FrmMain main = Ui.Open(AppUtil.CurrentMain = new FrmMain());
            Assert.Equal("http://127.0.0.1:7511/speech-wrap/erp.html", main.WebBrowserUrl);
            WebMainHtmlJS page = MainPage(main);
            JObject param = JObject.Parse(page.getMainParamInfo());
            Assert.Equal("W016", (string)param["machineNum"]);
            Assert.Equal("13800000000", (string)param["userNo"]);
            Assert.Equal("普通会员", (string)param["cardType"]);
            Assert.Equal("V1.0.0.0", (string)param["clientVersion"]);
            Assert.Equal("13800000000", page.getParameterVal("UserNo"));
            Assert.Equal("未定义", page.getParameterVal("seat"));
            Assert.Equal("http://127.0.0.1:7511", page.getNginxUrl("0"));
            Assert.Equal("http://127.0.0.1:7512", page.getNginxUrl("1"));
            Assert.True(page.isConnectServer());
            Ui.Until(() => { lock (erp.Messages) return erp.Messages.Contains(""); });

            page.maxWindow();
            Assert.Equal(FormWindowState.Maximized, Asked(main));
            page.minWindow();
            Assert.Equal(FormWindowState.Minimized, Asked(main));
            // The page's close button is expected both to clear AppUtil.CurrentMain and to dispose
            // the form.
            page.closeWindow();
            Assert.Null(AppUtil.CurrentMain);
            Assert.True(main.IsDisposed);
        }

        [Fact]
        public void WithoutALocalNginxPagesComeFromTheConfiguredDomains()
        {
            AppUtil.ErpSrvUpdateIp = "127.0.0.2";
            AppUtil.DomainSite.ErpMainDomain = "http://main.site";
            AppUtil.DomainSite.ErpDomain = "http://erp.site";
            WebMainHtmlJS page = MainPage(Ui.Open(AppUtil.CurrentMain = new FrmMain()));
            Assert.Equal("http://main.site/speech-wrap/erp.html", AppUtil.CurrentMain.WebBrowserUrl);
            Assert.Equal("http://main.site", page.getNginxUrl("0"));
            Assert.Equal("http://erp.site", page.getNginxUrl("1"));
            Assert.Equal("", page.getNginxUrl("2"));
            Assert.False(page.isConnectServer());
        }

        [Fact]
        public void RechargesReachTheBillingCenterAddUpAndAreLogged()
        {
            WebMainHtmlJS page = MainPage(Ui.Open(AppUtil.CurrentMain = new FrmMain()));
            string account = AppUtil.ParamInfo.UserNo;
            // A result of "0" means the deposit design was accepted; the balance is read as
            // decimal so sums compare exactly.
            JObject design = JObject.Parse(page.depositDesign("W016", account));
            Assert.Equal("0", (string)design["result"]);
            decimal before = (decimal)design["data"]["balance"];

            page.recharge(Recharge(account, "0.8"));
            JObject after = JObject.Parse(page.recharge(Recharge(account, "2.5")));

            // Two recharges of 0.8 and 2.5 must raise the balance by 3.3, e.g. from 10 to 13.3.
            Assert.Equal(before + 3.3m, (decimal)after["data"]["balance"]);
            Assert.Contains("\"total_fee\":\"2.5\"", File.ReadAllText(PaymentLog));
            // A machine number containing a double quote must still produce a valid JSON reply
            // with result "0".
            Assert.Equal("0", (string)JObject.Parse(page.depositDesign("A\"16", account))["result"]);
        }

        static string PaymentLog
        {
            // A path of the form BaseDirectory/Log/Payment_ followed by the day as yyyyMMdd, so a
            // test that runs across midnight reads the next day's file.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "Payment_" + DateTime.Now.ToString("yyyyMMdd") + ".log"); }
        }

        [Fact]
        public void AnotherAccountIsRefusedOrReplacedByTheSeatsUser()
        {
            WebMainHtmlJS page = MainPage(Ui.Open(AppUtil.CurrentMain = new FrmMain()));
            JObject refused = JObject.Parse(page.depositDesign("W016", "someone-else"));
            Assert.Equal("11", (string)refused["result"]);
            Assert.Equal("充值失败", (string)refused["errormsg"]);

            // Notes how long the log already is, so the check below looks only at text that
            // prerecharge appends; 0 if the file does not exist yet.
            int logged = File.Exists(PaymentLog) ? File.ReadAllText(PaymentLog).Length : 0;
            JObject pre = JObject.Parse(page.prerecharge("{\"m\":\"200\",\"s\":\"9\",\"data\":{\"computer\":\"W016\",\"accountid\":\"someone-else\",\"total_fee\":\"1\"}}"));
            Assert.Equal("0", (string)pre["result"]);
            // prerecharge is expected to replace the foreign account with the seat's user rather
            // than refuse it, and to log the replaced account.
            Assert.Equal(AppUtil.ParamInfo.UserNo, (string)pre["data"]["accountid"]);
            Assert.Contains("\"computer\":\"W016\",\"accountid\":\"13800000000\"", File.ReadAllText(PaymentLog).Substring(logged));
        }

        static string Recharge(string account, string fee)
        {
            // Compact JSON with client_cmd "2". out_trade_no is built from the current ticks, so
            // calls made at different moments get different order numbers.
            return new JObject(new JProperty("client_cmd", "2"), new JProperty("data", new JObject(
                new JProperty("placeCode", "100001"), new JProperty("machineNum", "W016"), new JProperty("userNo", account),
                new JProperty("fee_value", fee), new JProperty("total_fee", fee), new JProperty("out_trade_no", DateTime.Now.Ticks.ToString())))).ToString(Newtonsoft.Json.Formatting.None);
        }

        [Fact]
        public void OrderAndPaymentNoticesReachTheBarCounterOnlyWhenItAnswers()
        {
            WebMainHtmlJS page = MainPage(Ui.Open(AppUtil.CurrentMain = new FrmMain()));
            Assert.True(page.orderMessage("W016", "订单A1", "http://order"));
            Assert.True(page.payMessage("W016", "支付A1", "http://pay"));
            Assert.True(erp.Got("订单提示消息", "W016", "订单A1"));
            Assert.True(erp.Got("扫码支付消息", "支付A1"));

            // An update server that is not local, or none at all, means the bar counter is not
            // asked and both notices return false.
            AppUtil.ErpSrvUpdateIp = "127.0.0.2";
            Assert.False(page.orderMessage("W016", "订单A2", ""));
            AppUtil.ErpSrvUpdateIp = "";
            Assert.False(page.payMessage("W016", "支付A2", ""));
        }

        [Fact]
        public void SuspendPageBuysGoodsAndOpensLinksAtMostEveryTwoSeconds()
        {
            ClientSuspend suspend = Ui.Suspend();
            Assert.Equal("http://127.0.0.1:7511/speech-wrap/suspend.html", suspend.WebBrowserUrl);
            SuspendJS page = (SuspendJS)suspend.WebBrowser.BoundObjects["window_external"];

            // Buying through the suspend page switches the main window to the commodity menu with
            // the chosen good and shows it.
            Assert.True(page.setBuyCommodity("G7", "2"));
            Assert.Equal("tbCommodity", AppUtil.CurrentMenuId);
            Assert.Equal("G7", AppUtil.ParamInfo.goodId);
            Assert.True(AppUtil.CurrentMain.Visible);
            Assert.Equal("tbCommodity", (string)JObject.Parse(page.getMainParamInfo())["menuId"]);

            // The environment variable names a file that records each URL opened; the Guid keeps
            // lines from earlier runs from matching.
            string opened = Environment.GetEnvironmentVariable("ERP_IEXPLORE_LOG");
            string url = "http://example.site/" + Guid.NewGuid().ToString("N");
            page.openUrl(url + "/early");
            // The first call comes right after the window opened and is expected to be throttled;
            // moving the private LastOptTime 61 seconds back lets the next call through.
            typeof(SuspendJS).GetField("LastOptTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(page, DateTime.Now.AddSeconds(-61));
            page.openUrl(url);
            Ui.Until(() => File.Exists(opened) && File.ReadAllText(opened).Contains(url));
            Assert.DoesNotContain(url + "/early", File.ReadAllText(opened));
        }

        [Fact]
        public void GameWindowFromTheSuspendMenuCallsIntoItsPage()
        {
            ClientSuspend suspend = Ui.Suspend();
            // Single throws unless exactly one item has this text; clicking it is expected to open
            // the game window and set AppUtil.CurrentGame.
            suspend.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "游戏").PerformClick();
            FrmGame game = AppUtil.CurrentGame;
            Assert.Equal("http://127.0.0.1:7511/speech-wrap/game.html", game.WebBrowserUrl);
            WebGameHtmlJS page = (WebGameHtmlJS)game.WebBrowser.BoundObjects["window_external"];
            Assert.Equal("W016", (string)JObject.Parse(page.getMainParamInfo())["machineNum"]);
            Assert.True(page.orderMessage("W016", "游戏点单B2", ""));
            Assert.True(erp.Got("订单提示消息", "游戏点单B2"));

            page.maxWindow();
            Assert.Equal(FormWindowState.Maximized, Asked(game));
            page.minWindow();
            Assert.Equal(FormWindowState.Minimized, Asked(game));
            page.closeWindow();
            Assert.Null(AppUtil.CurrentGame);
        }
    }
}
