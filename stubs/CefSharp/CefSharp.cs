// Stand-in for CefSharp: the Chromium control has no build for Mono/Linux and is not served here.
// It renders nothing: the control shows the address it holds and keeps the objects registered for
// the page, so that the program's calls into them can be made as a page would make them.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CefSharp
{
    public class CefSettings
    {
        public string CachePath { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public Dictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();
    }

    public static class Cef
    {
        public static bool Initialize(CefSettings settings, bool performDependencyCheck, bool browserProcessHandler)
        {
            return true;
        }
    }

    public class Browser
    {
        public void CloseBrowser(bool forceClose)
        {
        }
    }
}

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control
    {
        private readonly Browser browser = new Browser();

        public ChromiumWebBrowser(string address)
        {
            Address = address;
            BackColor = Color.White;
        }

        public string Address { get; private set; }

        /// <summary>Objects registered for the page, by the name the page reaches them under.</summary>
        public Dictionary<string, object> BoundObjects { get; } = new Dictionary<string, object>();

        public void RegisterJsObject(string name, object objectToBind, bool isAsync)
        {
            BoundObjects[name] = objectToBind;
        }

        public void Reload()
        {
            Invalidate();
        }

        public Browser GetBrowser()
        {
            return browser;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Address, Font, new Point(8, 8), Color.Black);
        }
    }
}
