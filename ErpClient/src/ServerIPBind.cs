/*
 * Two dialogs for choosing the server address: one takes typed text, and the other lists the
 * addresses in QueConfigs.serverIps. Both pass the choice to the static ServerIPBind.BindIp, which
 * checks it, stores it in AppUtil.ErpSrvUpdateIp and saves it as erp_server_ip. The OK button
 * closes a dialog only when that succeeds. Init fills each dialog's control from the currently
 * bound address.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using ErpCommon.Msg;

namespace ErpClient
{
    /// <summary>
    /// 手动输入绑定Erp服务器IP
    /// </summary>
    public class ServerIPBind : Form
    {
        private readonly TextBox txtIp = new TextBox { Location = new Point(20, 20), Width = 200 };

        public ServerIPBind()
        {
            Text = "绑定Erp服务器IP";
            ClientSize = new Size(320, 60);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Button btnOk = new Button { Text = "确定", Location = new Point(230, 18) };
            // Setting DialogResult closes a modally shown form, so a rejected address keeps the
            // dialog open for another try.
            btnOk.Click += (s, e) => { if (BindIp(txtIp.Text)) DialogResult = DialogResult.OK; };
            Controls.Add(txtIp);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        public void Init(int actionType)
        {
            txtIp.Text = AppUtil.ErpSrvUpdateIp;
        }

        /// <summary>
        /// 设置并保存Erp服务器IP（erp_server_ip），IP无效时提示并返回false
        /// </summary>
        public static bool BindIp(string ip)
        {
            IPAddress address;
            // Surrounding spaces are trimmed before parsing; IPv6 text also parses, as do short
            // forms such as "10.1", which becomes 10.0.0.1.
            if (ip == null || !IPAddress.TryParse(ip.Trim(), out address))
            {
                ErpMessageBox.Show("请输入正确的IP地址！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // The address text as formatted by IPAddress is stored, not the raw input.
            AppUtil.ErpSrvUpdateIp = address.ToString();
            AppUtil.UpdateAppCfg("erp_server_ip", AppUtil.ErpSrvUpdateIp);
            ErpCommon.LogWrite.WriteLine("绑定Erp服务器IP=" + AppUtil.ErpSrvUpdateIp);
            return true;
        }
    }

    /// <summary>
    /// 从局域网查找到的Erp服务器IP中选择绑定
    /// </summary>
    public class ServiceIPListBind : Form
    {
        private readonly ListBox lstIp = new ListBox { Location = new Point(20, 20), Size = new Size(200, 100) };

        public ServiceIPListBind()
        {
            Text = "选择Erp服务器IP";
            ClientSize = new Size(320, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Button btnOk = new Button { Text = "确定", Location = new Point(230, 18) };
            // SelectedItem is null when nothing is selected, and BindIp rejects that with the same
            // error message.
            btnOk.Click += (s, e) => { if (ServerIPBind.BindIp(lstIp.SelectedItem as string)) DialogResult = DialogResult.OK; };
            Controls.Add(lstIp);
            Controls.Add(btnOk);
            AcceptButton = btnOk;
        }

        public void Init(int actionType)
        {
            lstIp.Items.Clear();
            // Duplicates are dropped, so each address is listed once.
            lstIp.Items.AddRange(QueConfigs.serverIps.Distinct().ToArray<object>());
            // If the bound address is not in the list, nothing ends up selected.
            lstIp.SelectedItem = AppUtil.ErpSrvUpdateIp;
        }
    }
}
