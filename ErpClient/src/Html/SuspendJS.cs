/*
 * Provides the methods an embedded HTML page calls on the window held in AppUtil.CurrentSuspend.
 * One returns startup parameters as JSON, and two act on page clicks. openUrl and setBuyCommodity
 * share the LastOptTime timestamp, so a click on either can suppress the other for a short while.
 * Both hand their window work to AppUtil.CurrentSuspend.Invoke instead of doing it inline.
 */
using System;

using System.Windows.Forms;

using System.Diagnostics;

using ErpCommon;
using ErpCommon.Net;

using Newtonsoft.Json;
using ErpCommon.Model;
using ErpCommon.Msg;
using ErpCommon.Html;
using ErpClient.Update;
using ErpCommon.TcpUdp;

namespace ErpClient.Html
{
    public class SuspendJS : BaseJS
    {
        /// <summary>
        /// Starts one minute in the past so that the first click passes both throttles (2 s in
        /// openUrl, 1 s in setBuyCommodity).
        /// </summary>
        private DateTime LastOptTime = System.DateTime.Now.AddMinutes(-1);

        public SuspendJS(String payLogDomain, String placeCode, String userNo)
            : base(payLogDomain, placeCode, userNo)
        {

        }

        /// <summary>
        /// Html页面调用获取Erp吧台客户端启动上机参数
        /// </summary>
        /// <returns></returns>
        public string getMainParamInfo()
        {
            MainHtmlParamInfo paramInfo = new MainHtmlParamInfo();
            paramInfo.placeCode = AppUtil.ParamInfo.PlaceCode;
            paramInfo.sign = AppUtil.ParamInfo.Sign;
            paramInfo.barCounterId = AppUtil.ParamInfo.BarCounterId;
            paramInfo.userId = AppUtil.ParamInfo.UserId;
            paramInfo.clientVersion = "V" + UpdateOpt.AppVersion();
            paramInfo.menuId = AppUtil.CurrentMenuId;
            return JsonConvert.SerializeObject(paramInfo);
        }

        /// <summary>
        /// 调用默认浏览器打开地址
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <returns></returns>
        public bool openUrl(string siteUrl)
        {
            // Throttle example: a call 1.0 s after an accepted one gives TotalSeconds 1.0, which
            // is below 2, so it is ignored, yet the page still gets true.
            TimeSpan TimeSpanFo = DateTime.Now.Subtract(LastOptTime);
            if (TimeSpanFo.TotalSeconds >= 2)
            {
                LastOptTime = System.DateTime.Now;
                LogWrite.WriteLine(String.Format("SuspendJS.openUrl siteUrl={0}", siteUrl));
                AppUtil.CurrentSuspend.Invoke(new EventHandler(delegate
                {
                    System.Diagnostics.Process.Start("IEXPLORE.EXE", siteUrl);
                }));
            }
            return true;
        }
        /// <summary>
        /// Sends a log message to the server first. If that send fails, the method returns false
        /// before the throttle check. The message is sent even when the click is then throttled.
        /// </summary>
        public bool setBuyCommodity(string dataId, string dataType)
        {
            //Erp吧台客户端发送获取Erp服务器端IP地址命令到Erp服务端程序，以绑定Erp服务器端IP地址
            if (!ClientSocketMsg.SendMsg(EnumMsgCode.加入数据库日志, AppUtil.ParamInfo.MachineNum, "获取ErpServer登录信息"))
            {
                return false;
            }
            TimeSpan TimeSpanFo = DateTime.Now.Subtract(LastOptTime);
            if (TimeSpanFo.TotalSeconds >= 1)
            {
                LastOptTime = System.DateTime.Now;
                LogWrite.WriteLine(String.Format("SuspendJS.setBuyCommodity dataId={0}", dataId));
                // Inside the delegate the chosen item is stored in AppUtil.ParamInfo, where the
                // other pages' getMainParamInfo reads it back as goodId and goodType. The main
                // window is then shown on the commodity tab.
                AppUtil.CurrentSuspend.Invoke(new EventHandler(delegate
                {
                    //商品选择Id
                    AppUtil.ParamInfo.goodId = dataId;
                    AppUtil.ParamInfo.goodType = dataType;
                    AppUtil.CurrentSuspend.ShowFrmMain("tbCommodity", dataId, dataType);
                }));
            }
            return true;
        }
    }
}
