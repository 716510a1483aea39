/*
 * A BaseServer worker whose Circulation asks the registration domain, using the place code, for
 * the mobile-permission state. A non-empty answer is stored in QueConfigs.isMove. Nothing is
 * requested while PlaceCode is empty, and exceptions are only logged.
 */
using ErpCommon;
using ErpCommon.Msg;
using ErpCommon.Service;
using System;

namespace ErpClient.Update
{
    /// <summary>
    /// 更新WebSite移动权限服务-线程
    /// </summary>
    public class ThreadMove : BaseServer
    {
        public override void Circulation()
        {
            try
            {
                if (AppUtil.ParamInfo.PlaceCode != "")
                {
                    string result = PostRegRequest.PostGetUrl(AppUtil.DomainSite.RegDomain, AppUtil.ParamInfo.PlaceCode);
                    LogWrite.WriteLine("查询更新移动权限状态");
                    if (result != "")
                        QueConfigs.isMove = result;
                }
            }
            catch (Exception exp)
            {
                LogWrite.WriteErrorLine(exp.Source, string.Format("更新策略数据！ \r\n错误信息：{0}", exp.Message));
            }
        }
    }
}
