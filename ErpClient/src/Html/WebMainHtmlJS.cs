/*
 * Serves the main HTML page inside the window held by AppUtil.CurrentMain: startup parameters,
 * window commands, server messages, parameter lookup, a connectivity probe, proxy URL selection
 * and three payment calls. The payment methods pass JSON strings to BillCenterSocket and return
 * its reply, or a fixed failure JSON when an exception occurs. depositDesign and prerecharge first
 * call ClientGet.GetAppInitParameter, then compare the page's account with
 * AppUtil.ParamInfo.UserNo. This ties the account sent on to the logged-in user. getNginxUrl
 * probes local proxy ports on AppUtil.ErpSrvUpdateIp through PortConnection before falling back to
 * the configured domains.
 */
using System;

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
    public class WebMainHtmlJS : BaseCommodityJS
    {
        public WebMainHtmlJS(String payLogDomain, String placeCode, String userNo)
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
            paramInfo.barCounterId = AppUtil.ParamInfo.BarCounterId == null ? "" : AppUtil.ParamInfo.BarCounterId;
            paramInfo.userId = AppUtil.ParamInfo.UserId == null ? "" : AppUtil.ParamInfo.UserId;
            paramInfo.clientVersion = "V" + UpdateOpt.AppVersion();
            paramInfo.menuId = AppUtil.CurrentMenuId;
            paramInfo.machineNum = AppUtil.ParamInfo.MachineNum == null ? "" : AppUtil.ParamInfo.MachineNum;
            paramInfo.userNo = AppUtil.ParamInfo.UserNo;
            paramInfo.cardType = AppUtil.ParamInfo.CardType;
            paramInfo.goodId = AppUtil.ParamInfo.goodId == null ? "" : AppUtil.ParamInfo.goodId;
            paramInfo.goodType = AppUtil.ParamInfo.goodType == null ? "" : AppUtil.ParamInfo.goodType;
            // payfrom falls back to "1" when unset; it is the only field here with a non-empty
            // default.
            paramInfo.payfrom = AppUtil.ParamInfo.payfrom == null ? "1" : AppUtil.ParamInfo.payfrom;
            string js = JsonConvert.SerializeObject(paramInfo);
            LogWrite.WriteLine(string.Format("Erp客户端启动参数getMainParamInfo={0}", js));
            return js;
        }

        /// <summary>
        /// 关闭Erp吧台
        /// </summary>
        /// <returns></returns>
        public bool closeWindow()
        {
            // Returns true whatever Close_Window does; minWindow and maxWindow behave the same
            // way.
            AppUtil.CurrentMain.Close_Window();
            return true;
        }

        /// <summary>
        /// 吧台最小化
        ///
        /// </summary>
        /// <returns></returns>
        public bool minWindow()
        {
            AppUtil.CurrentMain.Min_Window();
            return true;
        }

        /// <summary>
        /// 吧台最大化
        ///
        /// </summary>
        /// <returns></returns>
        public bool maxWindow()
        {
            AppUtil.CurrentMain.Max_Window();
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
                // The prompt is sent under the order-prompt code and url is only logged.
                // Exceptions become false.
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
            LogWrite.WriteLine(string.Format("收到网民端充值页面推送订单消息,\r\n机器号={0},消息内容={1},\r\n 连接地址={2}", machineNum, msg, url));
            try
            {
                // Same pattern as orderMessage, but sent under the scan-payment message code.
                return ClientSocketMsg.SendMsg(EnumMsgCode.扫码支付消息, machineNum, msg);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取相应的参数信息
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public string getParameterVal(string paramName)
        {
            string paramVal = "";
            LogWrite.WriteLine(string.Format("getParameterVal() 收到Html获取相应参数信息:{0}", paramName));
            // Names match case-insensitively, so "UserNo" and "userno" both return the user
            // number. A null name throws NullReferenceException here, outside any try.
            if (paramName.ToLower() == "userno")
            {
                paramVal = AppUtil.ParamInfo.UserNo;
            }
            else if (paramName.ToLower() == "serialnum")
            {
                // serialnum is recognised but always answered with an empty string.
                paramVal = "";
            }
            else
            {
                // Any other name gets a fixed placeholder text, which differs from the empty
                // answer given for serialnum.
                paramVal = "未定义";
            }

            LogWrite.WriteLine(string.Format("getParameterVal() 返回Html获取相应参数信息={0}", paramVal));
            return paramVal;
        }

        /// <summary>
        /// 验证是否连接上服务器
        /// </summary>
        /// <returns></returns>
        public bool isConnectServer()
        {
            return checkConnectServer();
        }
        private bool checkConnectServer()
        {
            try
            {
                // Probes by opening and at once closing a TCP connection to the update server
                // address and port. A malformed IP makes Parse throw, and the general catch below
                // turns that into false.
                System.Net.IPAddress serverIp = System.Net.IPAddress.Parse(AppUtil.ErpSrvUpdateIp);
                System.Net.IPEndPoint ipe = new System.Net.IPEndPoint(serverIp, AppUtil.ErpSrvUpdatePort);
                // 创建服务端的Socket对象（负责监听）
                using (System.Net.Sockets.Socket socketClient = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp))
                {
                    //绑定端口号和IP
                    socketClient.Connect(ipe);
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                // A refused or timed-out connection lands here. It is logged and reported as
                // false.
                LogWrite.WriteErrorLine(ex.Source, "链接服务器错误：" + ex.Message);
                return false;
            }
            catch (Exception exp)
            {
                LogWrite.WriteErrorLine(exp.Source, "链接服务器错误：" + exp.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 网费充值方案同步接口
        /// </summary>
        /// <param name="inputJson">{"m":"200","s":"8","data":{"computer":"W016","accountid":"demouser"} }</param>
        /// <returns></returns>
        public string depositDesign(string computer, string accountid)
        {
            string result = "";
            LogWrite.WriteLine("depositDesign  computer =" + computer + " accountid =" + accountid);

            // Reloads the startup parameters first. The account check below then reads
            // AppUtil.ParamInfo as left by that call.
            ClientGet.GetAppInitParameter(AppUtil.IsDebug);
            if (accountid != AppUtil.ParamInfo.UserNo)//防止修改数字安全
            {
                // A mismatched account is refused without contacting the bill center. The reply
                // carries result 11 and puts the logged-in user number in response_code.
                return result = "{\"s\":\"7\",\"m\":\"" + AppUtil.ParamInfo.MachineNum + "\",\"result\":\"11\",\"response_code\":\"" + AppUtil.ParamInfo.UserNo + "\",\"errormsg\":\"充值失败\"}";
            }
            else
            {
                // JsonConvert.ToString quotes and escapes each value. For example, computer W016
                // and accountid demouser give
                // {"m":"200","s":"8","data":{"computer":"W016","accountid":"demouser"} }.
                string inputJson = "{\"m\":\"200\",\"s\":\"8\",\"data\":{\"computer\":" + JsonConvert.ToString(computer) + ",\"accountid\":" + JsonConvert.ToString(accountid) + "} }";
                LogWrite.WriteLine("depositDesign 页面调用【网费充值方案同步接口】  inputJson =" + inputJson);
                result = BillCenterSocket.DepositDesign(inputJson);
                return result;
            }
        }

        /// <summary>
        /// 网吧账户充值接口
        /// </summary>
        /// <param name="inputJson">
        /// {
        ///    "client_cmd": "2",
        ///    "data": {
        ///        "placeCode": "100001",
        ///        "machineNum": "W016",
        ///        "userNo": "13800000000",
        ///        "source": "2",
        ///        "paytype": "1",
        ///        "channel_id": "2",
        ///        "user_channel": "1",
        ///        "user_agent": "1",
        ///        "member_id": "",
        ///        "fee_name": "网费",
        ///        "order_description": "",
        ///        "device_info": "",
        ///        "coupon_fee": "0",
        ///        "return_fee": "0",
        ///        "out_trade_no": "16032209203943",
        ///        "trade_no": "",
        ///        "trade_state": "",
        ///        "favourable_no": "",
        ///        "pay_src": "A",
        ///        "fee_value": "0.8",
        ///        "total_fee": "0.8",
        ///        "authcode": ""
        ///    }
        ///   }
        /// </param>
        /// <returns></returns>

        public string recharge(string inputJson)
        {
            string result = "";
            try
            {
                LogWrite.WriteLine(string.Format("recharge本地日志={0}", inputJson));
                // WritePaymentInit runs before WritePayment so that the payment log entry uses the
                // current domain, place code and user.
                LogWrite.WritePaymentInit(AppUtil.DomainSite.PayLogDomain, AppUtil.ParamInfo.PlaceCode, AppUtil.ParamInfo.UserNo);
                LogWrite.WritePayment("recharge 页面调用【网吧账户充值接口】 inputJson =" + inputJson);
                // inputJson is forwarded unchanged. Unlike in prerecharge, its account is not
                // compared with the logged-in user.
                result = BillCenterSocket.Recharge(inputJson);
            }
            catch (Exception exp)
            {
                // Any exception yields this fixed failure reply with result -1, so the page always
                // receives JSON.
                result = "{\"s\":\"7\",\"m\":\"200\",\"result\":\"-1\",\"response_code\":\"\",\"errormsg\":\"充值失败\"}";
                LogWrite.WriteErrorLine(exp.Source, "网吧账户充值接口 发送错误:" + exp.Message + exp.StackTrace);
            }
            return result;
        }
        /// <summary>
        /// 获取nginx代理订餐url
        /// </summary>
        /// <returns>nginx代理域名账号，如：http://192.168.1.15:654/</returns>
        public string getNginxUrl(string type)
        {
            //吧台代理：0
            //前台PC代理（订餐）
            // 前台移动代理（充值）：2
            string erpDomain = "";
            string erpMainDomain = "";
            string wyDomain = "";
            
            //8.0调整代理判断webSite 优先使用本地服务器端代理 
            if (PortConnection.PortConn(AppUtil.ErpSrvUpdateIp, AppUtil.NginxF))
            {
                // The local proxy on NginxF is used when PortConn can connect to it; otherwise the
                // configured remote ErpDomain is used. PortConn parses ErpSrvUpdateIp before its
                // try, so an unparsable address throws out of this method.
                erpDomain = string.Format("http://{0}:{1}", AppUtil.ErpSrvUpdateIp, AppUtil.NginxF);
            }
            else
            {
                erpDomain = AppUtil.DomainSite.ErpDomain;
            }
            
            if (PortConnection.PortConn(AppUtil.ErpSrvUpdateIp, AppUtil.NginxM))
            {
                erpMainDomain = string.Format("http://{0}:{1}", AppUtil.ErpSrvUpdateIp, AppUtil.NginxM);
                // wyDomain is filled only from the local NginxM proxy and has no remote fallback.
                wyDomain = erpMainDomain;
            }
            else
            {
                erpMainDomain = AppUtil.DomainSite.ErpMainDomain;
            }
           
            if (type == "0")
            {
                return erpMainDomain;
            }
            else if (type == "2")
            {
                return wyDomain;
            }
            else
                return erpDomain;
        }
        /// <summary>
        /// 预充值
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        public string prerecharge(string inputJson)
        {
            string result = "";
            try
            {
                // Malformed JSON or a missing data object throws here, and the catch turns that
                // into the failure reply below.
                DepositMemberJson prerechargeInput = (DepositMemberJson)JsonConvert.DeserializeObject(inputJson, typeof(DepositMemberJson));
                ClientGet.GetAppInitParameter(AppUtil.IsDebug);
                // When the accounts differ, both accountid and computer are replaced with the
                // logged-in values and the JSON is rebuilt. When they match, the page's original
                // string is sent as is.
                if (prerechargeInput.data.accountid != AppUtil.ParamInfo.UserNo)//防止修改数字安全
                {
                    //充值账户，统一替换为登录账户
                    prerechargeInput.data.accountid = AppUtil.ParamInfo.UserNo;
                    prerechargeInput.data.computer = AppUtil.ParamInfo.MachineNum;
                    inputJson = JsonConvert.SerializeObject(prerechargeInput);
                }
                LogWrite.WriteLine(string.Format("prerecharge预充值本地日志={0}", inputJson));
                LogWrite.WritePaymentInit(AppUtil.DomainSite.PayLogDomain, AppUtil.ParamInfo.PlaceCode, AppUtil.ParamInfo.UserNo);
                LogWrite.WritePayment("prererecharge预充值 页面调用【网吧账户充值接口】 inputJson =" + inputJson);
                // Uses the same BillCenterSocket.Recharge call as recharge; only the account
                // rewriting above differs.
                result = BillCenterSocket.Recharge(inputJson);
            }
            catch (Exception exp)
            {
                result = "{\"s\":\"7\",\"m\":\"200\",\"result\":\"-1\",\"response_code\":\"\",\"errormsg\":\"充值失败\"}";
                LogWrite.WriteErrorLine(exp.Source, "网吧账户pre  rerecharge预充值 发送错误:" + exp.Message + exp.StackTrace);
            }
            return result;
        }
    }
}
