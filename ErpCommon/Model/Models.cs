/*
 * Plain data classes for the client's start parameters and for billing-centre JSON; Newtonsoft
 * maps properties by their exact names, so the lower-case names are the keys on the wire.
 */
namespace ErpCommon
{
    /// <summary>
    /// 客户端启动参数
    /// </summary>
    public class ParameterEty
    {
        public string TabType { get; set; }
        public string PlaceCode { get; set; }
        public string MachineNum { get; set; }
        public string UserNo { get; set; }
        public string CardType { get; set; }
        public string Seat { get; set; }
        public string payfrom { get; set; }
        public string Sign { get; set; }
        public string BarCounterId { get; set; }
        public string UserId { get; set; }
        public string goodId { get; set; }
        public string goodType { get; set; }
    }
}

namespace ErpCommon.Model
{
    /// <summary>
    /// 页面getMainParamInfo返回的启动参数
    /// </summary>
    public class MainHtmlParamInfo
    {
        /// <summary>
        /// Names match the keys of the JSON the page returns; a renamed property no longer matches
        /// its key and is left null after deserialization.
        /// </summary>
        public string placeCode { get; set; }
        public string sign { get; set; }
        public string barCounterId { get; set; }
        public string userId { get; set; }
        public string clientVersion { get; set; }
        public string menuId { get; set; }
        public string machineNum { get; set; }
        public string userNo { get; set; }
        public string cardType { get; set; }
        public string goodId { get; set; }
        public string goodType { get; set; }
        public string payfrom { get; set; }
    }

    /// <summary>
    /// 充值请求：{"m":"200","s":"8","data":{"computer":"W016","accountid":"demouser"}}
    /// </summary>
    public class DepositMemberJson
    {
        /// <summary>
        /// m and s select the kind of request; GetCompuerMember sends m "200" with s "1".
        /// </summary>
        public string m { get; set; }
        public string s { get; set; }
        public DepositMemberData data { get; set; }
    }

    public class DepositMemberData
    {
        public string computer { get; set; }
        public string accountid { get; set; }
        /// <summary>
        /// Unset fields are still serialized as null under Newtonsoft's default settings.
        /// </summary>
        public string fee_value { get; set; }
        public string total_fee { get; set; }
    }
}
