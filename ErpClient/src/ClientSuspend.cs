/*
 * Shows a small borderless always-on-top window near the top-right of the screen that hosts the
 * suspend.html page and opens the client's other windows. The constructor lays out the window and
 * builds the right-click menu. The Load handler builds the page address with PageUrl, creates the
 * browser, gives it the same menu and starts two background workers. SetJs runs from
 * BasePage.InitWebBrowserData once the browser exists, and the Show methods keep one instance of
 * each target window in AppUtil and reuse it when present.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ErpClient.Html;
using ErpClient.Update;
using ErpCommon;
using ErpCommon.ErpForm;

namespace ErpClient
{
    /// <summary>
    /// 悬浮窗：小窗口置顶显示悬浮页面，右键菜单打开呼叫服务、游戏及绑定服务器IP
    /// </summary>
    public class ClientSuspend : BasePage
    {
        private ThreadUpate threadUpate;
        private ThreadMove threadMove;

        public ClientSuspend()
        {
            Text = "Erp客户端";
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            ClientSize = new Size(240, 80);
            // With a working-area right edge of 1920 the window starts at x = 1660 and, being 240
            // wide, ends 20 pixels from that edge.
            Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - 260, 20);
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add("呼叫服务", null, (s, e) => ShowFrmCall());
            ContextMenuStrip.Items.Add("游戏", null, (s, e) => ShowFrmGame());
            ContextMenuStrip.Items.Add("绑定服务器IP", null, (s, e) => AppUtil.BindFrmShow(1));
            ContextMenuStrip.Items.Add("选择服务器IP", null, (s, e) => AppUtil.BindFrmShow2(1));
            Load += ClientSuspend_Load;
        }

        /// <summary>
        /// 页面地址：Erp服务器本地nginx(7511)可连时用它，否则用erpurlmain
        /// </summary>
        public static string PageUrl(string page)
        {
            string mainUrl = AppUtil.DomainSite.ErpMainDomain;
            if (!string.IsNullOrEmpty(AppUtil.ErpSrvUpdateIp) && PortConnection.PortConn(AppUtil.ErpSrvUpdateIp, AppUtil.NginxM))
            {
                mainUrl = string.Format("http://{0}:{1}", AppUtil.ErpSrvUpdateIp, AppUtil.NginxM);
            }
            return string.Format("{0}/speech-wrap/{1}", mainUrl, page);
        }

        private void ClientSuspend_Load(object sender, EventArgs e)
        {
            WebBrowserUrl = PageUrl("suspend.html");
            LogWrite.WriteLine(string.Format("Erp客户端悬浮窗url={0}", WebBrowserUrl));
            InitWebBrowserData();
            // The browser is created inside InitWebBrowserData, so this assignment must come after
            // that call.
            WebBrowser.ContextMenuStrip = ContextMenuStrip;
            threadUpate = new ThreadUpate();
            threadUpate.Start();
            threadMove = new ThreadMove();
            threadMove.Start();
        }

        protected override void SetJs()
        {
            SuspendJS suspendJS = new SuspendJS(AppUtil.DomainSite.PayLogDomain, AppUtil.ParamInfo.PlaceCode, AppUtil.ParamInfo.UserNo);
            WebBrowser.RegisterJsObject("window_external", suspendJS, true);
            suspendJS.SetChromeBrowser(WebBrowser);
        }

        /// <summary>
        /// 打开主窗口到指定菜单，已打开时定位并置前
        /// </summary>
        public void ShowFrmMain(string menuId, string goodId, string goodType)
        {
            // Stored before either branch, so it is already set when a new FrmMain is constructed.
            AppUtil.CurrentMenuId = menuId;
            if (AppUtil.CurrentMain == null)
            {
                AppUtil.CurrentMain = new FrmMain();
                AppUtil.CurrentMain.Show();
            }
            else
            {
                // Only an already-open main window is moved to the item; a newly created one gets
                // just CurrentMenuId.
                AppUtil.CurrentMain.PositionMenuId(goodId, goodType);
                AppUtil.CurrentMain.WindowState = FormWindowState.Normal;
                AppUtil.CurrentMain.Activate();
            }
        }

        public void ShowFrmCall()
        {
            // A disposed instance is replaced as well as a missing one.
            if (AppUtil.CurrentCall == null || AppUtil.CurrentCall.IsDisposed)
            {
                AppUtil.CurrentCall = new FrmCall();
            }
            AppUtil.CurrentCall.Show();
            AppUtil.CurrentCall.Activate();
        }

        public void ShowFrmGame()
        {
            // Only null is checked; FrmGame clears AppUtil.CurrentGame when it closes, and that is
            // what makes a fresh window get created here.
            if (AppUtil.CurrentGame == null)
            {
                AppUtil.CurrentGame = new FrmGame();
            }
            AppUtil.CurrentGame.Show();
            AppUtil.CurrentGame.Activate();
        }
    }
}
