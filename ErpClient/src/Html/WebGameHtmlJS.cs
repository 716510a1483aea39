/*
 * Connects an HTML page hosted in the window held by AppUtil.CurrentGame to the client. It reports
 * startup parameters as JSON, forwards window commands to that window, and relays order messages
 * to the server through ClientSocketMsg. Each call stands alone; the only shared state is the
 * static AppUtil values it reads and the window object it acts on.
 */
using System;
using System.Windows.Forms;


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
    public class WebGameHtmlJS : BaseCommodityJS
    {
        public WebGameHtmlJS(String payLogDomain, String placeCode, String userNo)
            : base(payLogDomain, placeCode, userNo)
        {

        }

        /// <summary>
        /// Html页面调用获取Erp吧台客户端启动上机参数
        /// </summary>
        /// <returns></returns>
        public String getMainParamInfo()
        {
            MainHtmlParamInfo paramInfo = new MainHtmlParamInfo();
            paramInfo.placeCode = AppUtil.ParamInfo.PlaceCode;
            paramInfo.sign = AppUtil.ParamInfo.Sign;
            // Null identifiers become empty strings, so the page receives "" instead of null.
            // UserNo and CardType are copied as they are.
            paramInfo.barCounterId = AppUtil.ParamInfo.BarCounterId == null ? "" : AppUtil.ParamInfo.BarCounterId;
            paramInfo.userId = AppUtil.ParamInfo.UserId == null ? "" : AppUtil.ParamInfo.UserId;
            paramInfo.clientVersion = "V" + UpdateOpt.AppVersion();
            paramInfo.menuId = AppUtil.CurrentMenuId;
            paramInfo.machineNum = AppUtil.ParamInfo.MachineNum == null ? "" : AppUtil.ParamInfo.MachineNum;
            paramInfo.userNo = AppUtil.ParamInfo.UserNo;
            paramInfo.cardType = AppUtil.ParamInfo.CardType;
            paramInfo.goodId = AppUtil.ParamInfo.goodId == null ? "" : AppUtil.ParamInfo.goodId;
            paramInfo.goodType = AppUtil.ParamInfo.goodType == null ? "" : AppUtil.ParamInfo.goodType;
            string js = JsonConvert.SerializeObject(paramInfo);
            // The full JSON, sign included, is logged before it is returned.
            LogWrite.WriteLine(string.Format("Erp客户端启动参数getMainParamInfo={0}", js));
            return js;
        }

        /// <summary>
        /// 关闭Erp吧台
        /// </summary>
        /// <returns></returns>
        public bool closeWindow()
        {
            // Returns true whatever Close_Window does; the same holds for minWindow and maxWindow.
            AppUtil.CurrentGame.Close_Window();
            return true;
        }

        /// <summary>
        /// 吧台最小化
        ///
        /// </summary>
        /// <returns></returns>
        public bool minWindow()
        {
            AppUtil.CurrentGame.Min_Window();
            return true;
        }

        /// <summary>
        /// 吧台最大化
        ///
        /// </summary>
        /// <returns></returns>
        public bool maxWindow()
        {
            AppUtil.CurrentGame.Max_Window();
            return true;
        }

        /// <summary>
        /// 通过Erp客户端发送Erp服务器端消息弹出订单提示框
        /// </summary>
        public bool orderMessage(string machineNum, string msg, string url)
        {
            LogWrite.WriteLine(string.Format("收到网民端页面推送订单消息,\r\n机器号={0},消息内容={1},\r\n 连接地址={2}", machineNum, msg, url));
            try
            {
                // msg goes to the server under the order-prompt code, and url is only logged. Any
                // exception from the send becomes false, so the page always gets a plain boolean.
                return ClientSocketMsg.SendMsg(EnumMsgCode.订单提示消息, machineNum, msg);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 通过Erp客户端发送Erp服务器端消息弹出订单提示框
        /// </summary>
        public bool payMessage(string machineNum, string msg, string url)
        {
            // Unlike orderMessage, this version only logs. Its try block cannot fail, so it always
            // returns true.
            LogWrite.WriteLine(string.Format("收到网民端充值页面推送订单消息,\r\n机器号={0},消息内容={1},\r\n 连接地址={2}", machineNum, msg, url));
            try
            {
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
