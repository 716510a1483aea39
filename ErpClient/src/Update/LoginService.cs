/*
 * Defines a BaseServer worker whose Circulation override has an empty try block, so a call does no
 * work. The catch would log any exception with a strategy-update message.
 */
using ErpCommon;
using ErpCommon.Msg;
using ErpCommon.Service;
using System;
using System.Net.Sockets;
using System.Net.Mail;

namespace ErpClient.Update
{
    /// <summary>
    /// 策略更新服务-线程
    /// </summary>
    public class LoginService : BaseServer
    {
        public override void Circulation()
        {
            try
            {
                
            }
            catch (Exception exp)
            {
                LogWrite.WriteErrorLine(exp.Source, string.Format("更新策略数据！ \r\n错误信息：{0}", exp.Message));
            }
        }
    }
}
