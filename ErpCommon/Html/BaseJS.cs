/*
 * Base state for C# objects exposed to pages: the payment-log domain, place code and user number
 * given at construction, plus the browser set afterwards with SetChromeBrowser. WebSiteDomain
 * groups the site base addresses; PageUrl falls back to ErpMainDomain, and the windows pass
 * PayLogDomain to their page objects.
 */
using CefSharp.WinForms;

namespace ErpCommon.Html
{
    /// <summary>
    /// 页面调用的C#对象基类
    /// </summary>
    public class BaseJS
    {
        protected string payLogDomain;
        protected string placeCode;
        protected string userNo;
        protected ChromiumWebBrowser chromeBrowser;

        public BaseJS(string payLogDomain, string placeCode, string userNo)
        {
            this.payLogDomain = payLogDomain;
            this.placeCode = placeCode;
            this.userNo = userNo;
        }

        public void SetChromeBrowser(ChromiumWebBrowser browser)
        {
            // This is set after construction, as ClientSuspend and FrmGame do right after
            // registering; until then chromeBrowser is null.
            chromeBrowser = browser;
        }
    }

    /// <summary>
    /// 商品及充值页面调用的对象基类
    /// </summary>
    public class BaseCommodityJS : BaseJS
    {
        public BaseCommodityJS(string payLogDomain, string placeCode, string userNo)
            : base(payLogDomain, placeCode, userNo)
        {
        }
    }

    /// <summary>
    /// 网页站点域名
    /// </summary>
    public class WebSiteDomain
    {
        public string ErpMainDomain { get; set; }
        public string YmDomain { get; set; }
        public string ErpDomain { get; set; }
        public string PayLogDomain { get; set; }
        public string RegDomain { get; set; }
    }
}
