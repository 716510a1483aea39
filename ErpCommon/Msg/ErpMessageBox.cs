/*
 * A message-box wrapper that logs the caption and text before showing the box, and the enum of
 * message codes sent to the server.
 */
using System.Windows.Forms;

namespace ErpCommon.Msg
{
    /// <summary>
    /// 消息提示框，同时写入日志
    /// </summary>
    public static class ErpMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            LogWrite.WriteLine(string.Format("提示框[{0}] {1}", caption, text));
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }

    /// <summary>
    /// Erp客户端发送Erp服务器端的消息类型
    /// </summary>
    public enum EnumMsgCode
    {
        /// <summary>
        /// ClientSocketMsg sends the member name via ToString, so renaming a member changes what
        /// the server receives.
        /// </summary>
        CONST_BIZ_USRGETBGERPDATA,
        MsgQueryError,
        MsgCallWebmaster,
        MsgCallHouseKeeper,
        加入数据库日志,
        订单提示消息,
        扫码支付消息
    }
}
