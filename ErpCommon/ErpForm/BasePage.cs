/*
 * Base window that embeds a Chromium browser filling the form. Subclasses set WebBrowserUrl and
 * then call InitWebBrowserData, which creates the browser and calls the virtual SetJs so they can
 * register objects for the page. The close, minimize and maximize methods are called from the page
 * and run their work on the UI thread through Invoke.
 */
using System;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace ErpCommon.ErpForm
{
    /// <summary>
    /// 内嵌Chromium浏览器页面的窗体基类
    /// </summary>
    public class BasePage : Form
    {
        public ChromiumWebBrowser WebBrowser { get; set; }

        public string WebBrowserUrl { get; set; }

        public bool IsFormLoad { get; set; }

        /// <summary>
        /// 按WebBrowserUrl创建浏览器，填满窗体，注册页面调用的对象
        /// </summary>
        public void InitWebBrowserData()
        {
            WebBrowser = new ChromiumWebBrowser(WebBrowserUrl);
            WebBrowser.Dock = DockStyle.Fill;
            Controls.Add(WebBrowser);
            // Runs after the browser has been added, so overrides can register objects on it.
            SetJs();
            IsFormLoad = true;
        }

        protected virtual void SetJs()
        {
        }

        // 以下由页面在浏览器线程调用
        public void Close_Window()
        {
            Invoke(new Action(Close));
        }

        public void Min_Window()
        {
            Invoke(new Action(() => WindowState = FormWindowState.Minimized));
        }

        public void Max_Window()
        {
            // Toggles between maximized and normal.
            Invoke(new Action(() => WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized));
        }
    }
}
