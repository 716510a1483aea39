/*
 * Hosts game.html in a large, borderless, centred window whose page reaches a WebGameHtmlJS
 * object. On closing it shuts the browser and clears AppUtil.CurrentGame, so that
 * ClientSuspend.ShowFrmGame builds a new window next time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ErpClient.Html;
using ErpCommon;
using ErpCommon.ErpForm;

namespace ErpClient
{
    /// <summary>
    /// 游戏窗口
    /// </summary>
    public class FrmGame : BasePage
    {
        public FrmGame()
        {
            Text = "Erp客户端游戏窗口";
            FormBorderStyle = FormBorderStyle.None;
            ClientSize = new Size(1380, 858);
            StartPosition = FormStartPosition.CenterScreen;
            Load += FrmGame_Load;
            FormClosing += FrmGame_FormClosing;
        }

        protected override void SetJs()
        {
            WebGameHtmlJS webGameHtmlJS = new WebGameHtmlJS(AppUtil.DomainSite.PayLogDomain, AppUtil.ParamInfo.PlaceCode, AppUtil.ParamInfo.UserNo);
            WebBrowser.RegisterJsObject("window_external", webGameHtmlJS, true);
            webGameHtmlJS.SetChromeBrowser(WebBrowser);
        }

        private void FrmGame_Load(object sender, EventArgs e)
        {
            // Makes the same choice between local nginx and the main domain as the suspend window.
            WebBrowserUrl = ClientSuspend.PageUrl("game.html");
            LogWrite.WriteLine(string.Format("Erp客户端游戏窗口url={0}", WebBrowserUrl));
            InitWebBrowserData();
        }

        private void FrmGame_FormClosing(object sender, FormClosingEventArgs e)
        {
            // WebBrowser is still null if the form closes before Load has run InitWebBrowserData.
            if (null != WebBrowser)
            {
                WebBrowser.GetBrowser().CloseBrowser(false);
            }
            AppUtil.CurrentGame = null;
        }
    }
}
