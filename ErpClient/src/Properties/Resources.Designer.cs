namespace ErpClient.Properties
{
    using System.Drawing;

    /// <summary>
    /// 强类型资源类：Resources.resx 中的图片
    /// </summary>
    internal static class Resources
    {
        private static readonly System.Resources.ResourceManager resourceMan = new System.Resources.ResourceManager("ErpClient.Properties.Resources", typeof(Resources).Assembly);

        private static Bitmap Get(string name)
        {
            return (Bitmap)resourceMan.GetObject(name);
        }

        internal static Bitmap back_call_manager { get { return Get("back_call_manager"); } }
        internal static Bitmap btn_call_webmaster_normal { get { return Get("btn_call_webmaster_normal"); } }
        internal static Bitmap btn_call_webmaster_hover { get { return Get("btn_call_webmaster_hover"); } }
        internal static Bitmap btn_call_waiter_normal { get { return Get("btn_call_waiter_normal"); } }
        internal static Bitmap btn_call_waiter_hover { get { return Get("btn_call_waiter_hover"); } }
        internal static Bitmap btn_net_pay_normal { get { return Get("btn_net_pay_normal"); } }
        internal static Bitmap btn_net_pay_hover { get { return Get("btn_net_pay_hover"); } }
        internal static Bitmap btn_commodity_supermarket_normal { get { return Get("btn_commodity_supermarket_normal"); } }
        internal static Bitmap btn_commodity_supermarket_hover { get { return Get("btn_commodity_supermarket_hover"); } }
    }
}
