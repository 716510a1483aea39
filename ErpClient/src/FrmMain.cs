/*
 * Hosts the main ERP page in the browser control inherited from BasePage. On load it makes sure
 * the start-up parameters are present and picks a base address: the update server's host and port
 * if that port answers, otherwise the configured main domain. It then appends the page path and
 * hands the address to the base class initializer. SetJs exposes a script bridge object to the
 * page. Closing the form shuts the browser down and clears the application's reference to the main
 * window.
 */
using System;
using System.Windows.Forms;
using ErpCommon.ErpForm;
using ErpCommon;
using CefSharp;
using ErpClient.Html;
using ErpCommon.Msg;
using ErpClient.Update;

namespace ErpClient
{
    public partial class FrmMain : BasePage
    {

        public FrmMain()
        {
            InitializeComponent();
           
        }

        protected override void SetJs()
        {
            // The bridge is built from values that Program.GetCfgValue and the start-up parameters
            // fill in, such as PayLogDomain, which comes from the "ymsite" entry.
            WebMainHtmlJS webMainHtmlJS = new WebMainHtmlJS(AppUtil.DomainSite.PayLogDomain, AppUtil.ParamInfo.PlaceCode, AppUtil.ParamInfo.UserNo);
            // Page script reaches the bridge under the name "window_external". The bridge also
            // gets the browser itself, so it can act on the page.
            WebBrowser.RegisterJsObject("window_external", webMainHtmlJS, true);
            webMainHtmlJS.SetChromeBrowser(WebBrowser);
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            try
            {
                // An empty UserNo means the start-up parameters were never loaded, so they are
                // fetched again before the address is built.
                if (string.IsNullOrEmpty(AppUtil.ParamInfo.UserNo))
                {
                    ClientGet.GetAppInitParameter(AppUtil.IsDebug);
                }
                string MainUrl = "";

                    if (PortConnection.PortConn(AppUtil.ErpSrvUpdateIp, AppUtil.NginxM))
                    {
                        MainUrl = string.Format("http://{0}:{1}", AppUtil.ErpSrvUpdateIp, AppUtil.NginxM);
                    }
                    else
                    {
                        MainUrl =  AppUtil.DomainSite.ErpMainDomain;
                    }

                WebBrowserUrl = string.Format("{0}/speech-wrap/erp.html", MainUrl);
                LogWrite.WriteLine(string.Format("Erp客户端主页面窗口url={0}", WebBrowserUrl));
                InitWebBrowserData();
            }
            catch (Exception ex)
            {
                // Any failure here is only logged, and the form stays open.
                LogWrite.WriteErrorLine("", string.Format("FrmMain_Load 发送错误={0},错误源={1}", ex.Message, ex.Source));
            }


        }
        /// <summary>
        /// 激活整个页面显示
        /// </summary>
        public void PositionMenuId(string goodId, string goodType)
        {
            // The first call after the form loads sees IsFormLoad true and skips the reload,
            // because the page has only just been loaded. Clearing the flag makes every later call
            // reload the page.
            if (IsFormLoad != true)
            {
                if (null != WebBrowser)
                {
                    WebBrowser.Reload();
                }
            }
            IsFormLoad = false;
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (null != WebBrowser)
            {
                // The browser is closed before the form goes away.
                WebBrowser.GetBrowser().CloseBrowser(false);

            }
            // Cleared so that other code sees no main window after this one closes.
            AppUtil.CurrentMain = null;
          
        }



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


    }
    /// <summary>
    /// Shape of the registration server's reply, {"result":{"data":...},"sucess":...}. PostGetUrl
    /// reads only result.data from it.
    /// </summary>
    [Serializable]
    public class RequestRegJson
    {
        public ResultJson result { get; set; }
        /// <summary>
        /// 是否返回成功
        /// </summary>
        public bool sucess { get; set; }


        [Serializable]
        public class ResultJson
        {
            public string data { get; set; }

        }

    }
}
