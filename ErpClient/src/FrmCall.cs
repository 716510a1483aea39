/*
 * Shows a borderless call-service window with buttons that send a webmaster or cleaner call to the
 * server through ClientSocketMsg, or open the main window on its pay or commodity tab. Before
 * calling, each call button probes the server with a MsgQueryError message. It then enforces a
 * ten-second gap through the shared AppUtil.LastCallTime before SendMsgProcess shows progress text
 * and sends the call. The pay and commodity buttons instead need AppUtil.ErpSrvUpdateIp, which
 * they try to obtain through ServerIpListen. Closing clears AppUtil.CurrentCall.
 */
using ErpClient.Update;
using ErpCommon;
using ErpCommon.Msg;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace ErpClient
{
	public class FrmCall : Form
	{
		private System.Windows.Forms.Button btnPay;
		private System.Windows.Forms.Button btnCommodity;
		private System.Windows.Forms.Label lblCaption;
		private System.Windows.Forms.Label lblTip;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnWebmaster;
		private System.Windows.Forms.Button btnWaiter;
		private System.ComponentModel.IContainer components = null;
		public FrmCall()
		{
			this.InitializeComponent();
		}
		private void FrmCall_Load(object sender, EventArgs e)
		{
			this.Opacity = AppUtil.OpacityVal;
			ErpCommon.ApiFun.SetBtnStyle(this.btnWebmaster);
			ErpCommon.ApiFun.SetBtnStyle(this.btnWaiter);
			ErpCommon.ApiFun.SetBtnStyle(this.btnPay);
			ErpCommon.ApiFun.SetBtnStyle(this.btnCommodity);
			ErpCommon.ApiFun.SetBtnStyle(this.btnClose);
			Color borderColor = Color.FromArgb(62, 69, 74);
			this.btnWebmaster.FlatAppearance.BorderColor = borderColor;
			this.btnWaiter.FlatAppearance.BorderColor = borderColor;
			this.btnPay.FlatAppearance.BorderColor = borderColor;
			this.btnCommodity.FlatAppearance.BorderColor = borderColor;
			this.btnClose.FlatAppearance.BorderColor = borderColor;
			this.lblTip.Text = "";
			// Shapes the window region from the background bitmap, giving the frameless form its
			// outline.
			ErpCommon.BitmapRegion.CreateControlRegion(this, Properties.Resources.back_call_manager);
		}
		private void btnClose_Click(object sender, EventArgs e)
		{
			this.Close();
			// Cleared after Close, so code that checks AppUtil.CurrentCall no longer finds this
			// instance.
			AppUtil.CurrentCall = null;
		}
		private void btnClose_MouseHover(object sender, EventArgs e)
		{
			this.btnClose.BackgroundImage = ErpCommon.ErpCommonResource.win_close_hover;
		}
		private void btnClose_MouseLeave(object sender, EventArgs e)
		{
			this.btnClose.BackgroundImage = ErpCommon.ErpCommonResource.win_close_normal;
		}
		protected override void WndProc(ref Message m)
		{
			// 163 is WM_NCLBUTTONDBLCLK and a WParam of 2 is HTCAPTION; such a double-click inside
			// the client rectangle is rewritten to HTCLIENT and never reaches the base handler, so
			// it does not toggle maximize.
			bool isClick = m.Msg == 163 && this.ClientRectangle.Contains(this.PointToClient(new System.Drawing.Point(m.LParam.ToInt32()))) && m.WParam.ToInt32() == 2;
			if (isClick)
			{
				m.WParam = new IntPtr(1);
			}
			else
			{
				base.WndProc(ref m);
			}
			// 132 is WM_NCHITTEST; turning an HTCLIENT (1) result into HTCAPTION (2) lets the user
			// drag the window by any point of its client area.
			if (m.Msg == 132 && m.Result.ToInt32() == 1)
			{
				m.Result = new IntPtr(2);
			}
		}

		private void btnWebmaster_Click(object sender, EventArgs e)
		{
			// A failed send means the server did not take the message, so the user is told and no
			// call goes out; this probe runs before the rate check, so it is sent even for clicks
			// that are then refused.
			bool res = ClientSocketMsg.SendMsg(EnumMsgCode.MsgQueryError, AppUtil.ParamInfo.MachineNum, "获取ErpServer登录信息");
			if (!res)
			{
				ErpMessageBox.Show("目前吧台暂不提供服务请稍后再试！", "问题提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			TimeSpan span = DateTime.Now.Subtract(AppUtil.LastCallTime);
			// Example: a click 7 seconds after the last accepted call is refused, and since
			// LastCallTime is not updated, the next click succeeds from 10 seconds after that
			// accepted call.
			if (span.TotalSeconds < 10)
			{
				ErpMessageBox.Show("呼叫频繁，请稍后再继续！", "问题提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			AppUtil.LastCallTime = DateTime.Now;
			this.SendMsgProcess(EnumMsgCode.MsgCallWebmaster, "呼叫网管");
		}
		/// <summary>
		/// The body runs on the UI thread through Invoke and blocks it for about 4.5 seconds in
		/// total; DoEvents lets the label repaint before each sleep.
		/// </summary>
		private void SendMsgProcess(EnumMsgCode msgCode, string optMsg)
		{
			lblTip.Invoke(new EventHandler((e, h) =>
			{
				lblTip.Text = string.Format("请稍后正在，{0}中...", optMsg);
				Application.DoEvents();
				System.Threading.Thread.Sleep(1500);
				string seat = AppUtil.ParamInfo.MachineNum;
				// A non-empty seat name replaces the machine number as the caller identity sent
				// with the call.
				if (AppUtil.ParamInfo.Seat != null && AppUtil.ParamInfo.Seat.Length > 0)
					seat = AppUtil.ParamInfo.Seat;
				ClientSocketMsg.SendMsg(msgCode, seat, optMsg);
				lblTip.Text = "呼叫成功！";
				Application.DoEvents();
				System.Threading.Thread.Sleep(3000);
				lblTip.Text = "";
			}));
		}
		private void btnWebmaster_MouseLeave(object sender, EventArgs e)
		{
			this.btnWebmaster.BackgroundImage =Properties.Resources.btn_call_webmaster_normal;
		}
		private void btnWebmaster_MouseHover(object sender, EventArgs e)
		{
			this.btnWebmaster.BackgroundImage = Properties.Resources.btn_call_webmaster_hover;
		}
		private void btnWaiter_Click(object sender, EventArgs e)
		{
			bool res = ClientSocketMsg.SendMsg(EnumMsgCode.MsgQueryError, AppUtil.ParamInfo.MachineNum, "获取ErpServer登录信息");
			if (!res)
			{
				ErpMessageBox.Show("目前吧台暂不提供服务请稍后再试！", "问题提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			// Shares AppUtil.LastCallTime with btnWebmaster_Click, so a webmaster call also holds
			// back a cleaner call for 10 seconds.
			TimeSpan span = DateTime.Now.Subtract(AppUtil.LastCallTime);
			if (span.TotalSeconds < 10)
			{
				ErpMessageBox.Show("呼叫频繁，请稍后再继续！", "温馨提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			AppUtil.LastCallTime = DateTime.Now;
			this.SendMsgProcess(EnumMsgCode.MsgCallHouseKeeper, "呼叫保洁员");
		}
		private void btnWaiter_MouseLeave(object sender, EventArgs e)
		{
			this.btnWaiter.BackgroundImage = Properties.Resources.btn_call_waiter_normal;
		}
		private void btnWaiter_MouseHover(object sender, EventArgs e)
		{
			this.btnWaiter.BackgroundImage = Properties.Resources.btn_call_waiter_hover;
		}
		private void btnPay_Click(object sender, EventArgs e)
		{
			// With no server IP known, ServerIpListen.ServiceListen and a query message are tried
			// once; the second check then decides, with no retry loop.
			if (string.IsNullOrEmpty(AppUtil.ErpSrvUpdateIp))
			{
				ServerIpListen.ServiceListen();
				ClientSocketMsg.SendMsg(EnumMsgCode.MsgQueryError, AppUtil.ParamInfo.MachineNum, "获取ErpServer登录信息");
			}
			if (string.IsNullOrEmpty(AppUtil.ErpSrvUpdateIp))
			{
				ErpCommon.Msg.ErpMessageBox.Show(string.Format("收银台正在维护当中,请稍后再试！", AppUtil.ErpSrvUpdateIp), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			// Opens the main window on its pay tab through the shared AppUtil.CurrentSuspend
			// instance.
			AppUtil.CurrentSuspend.ShowFrmMain("tbPay", "", "");
		}
		private void btnPay_MouseHover(object sender, EventArgs e)
		{
			this.btnPay.BackgroundImage = Properties.Resources.btn_net_pay_hover;
		}
		private void btnPay_MouseLeave(object sender, EventArgs e)
		{
			this.btnPay.BackgroundImage = Properties.Resources.btn_net_pay_normal;
		}
		private void btnCommodity_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(AppUtil.ErpSrvUpdateIp))
			{
				ServerIpListen.ServiceListen();
				ClientSocketMsg.SendMsg(EnumMsgCode.MsgQueryError, AppUtil.ParamInfo.MachineNum, "获取ErpServer登录信息");
			}
			if (string.IsNullOrEmpty(AppUtil.ErpSrvUpdateIp))
			{
				ErpCommon.Msg.ErpMessageBox.Show(string.Format("收银台正在维护当中,请稍后再试！", AppUtil.ErpSrvUpdateIp), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			AppUtil.CurrentSuspend.ShowFrmMain("tbCommodity", "", "");
		}
		private void btnCommodity_MouseHover(object sender, EventArgs e)
		{
			this.btnCommodity.BackgroundImage = Properties.Resources.btn_commodity_supermarket_hover;
		}
		private void btnCommodity_MouseLeave(object sender, EventArgs e)
		{
			this.btnCommodity.BackgroundImage = Properties.Resources.btn_commodity_supermarket_normal;
		}

		private void btnleave_Click(object sender, EventArgs e)
		{
			// Keeps one FrmLeave in AppUtil.CurrentLeave, creating it only on first use; in both
			// branches it is shown and activated.
			if (AppUtil.CurrentLeave == null)
			{
                AppUtil.CurrentLeave = new FrmLeave();
				AppUtil.CurrentLeave.Show();
                AppUtil.CurrentLeave.Activate();
			}
			else
			{
				AppUtil.CurrentLeave.Show();
                AppUtil.CurrentLeave.Activate();
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Lays out the buttons on a 694x567 borderless client and wires each button's Click,
		/// MouseHover and MouseLeave handlers plus the form's Load handler.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmCall));
			this.btnPay = new System.Windows.Forms.Button();
			this.btnCommodity = new System.Windows.Forms.Button();
			this.lblCaption = new System.Windows.Forms.Label();
			this.lblTip = new System.Windows.Forms.Label();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnWebmaster = new System.Windows.Forms.Button();
			this.btnWaiter = new System.Windows.Forms.Button();
			base.SuspendLayout();
			this.btnPay.BackColor = System.Drawing.Color.Transparent;
			this.btnPay.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnPay.BackgroundImage");
			this.btnPay.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnPay.FlatAppearance.BorderSize = 0;
			this.btnPay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnPay.Location = new System.Drawing.Point(58, 444);
			this.btnPay.Name = "btnPay";
			this.btnPay.Size = new System.Drawing.Size(236, 81);
			this.btnPay.TabIndex = 7;
			this.btnPay.UseVisualStyleBackColor = false;
			this.btnPay.Click += new System.EventHandler(this.btnPay_Click);
			this.btnPay.MouseLeave += new System.EventHandler(this.btnPay_MouseLeave);
			this.btnPay.MouseHover += new System.EventHandler(this.btnPay_MouseHover);
			this.btnCommodity.BackColor = System.Drawing.Color.Transparent;
			this.btnCommodity.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnCommodity.BackgroundImage");
			this.btnCommodity.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnCommodity.FlatAppearance.BorderSize = 0;
			this.btnCommodity.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnCommodity.Location = new System.Drawing.Point(394, 444);
			this.btnCommodity.Name = "btnCommodity";
			this.btnCommodity.Size = new System.Drawing.Size(236, 81);
			this.btnCommodity.TabIndex = 7;
			this.btnCommodity.UseVisualStyleBackColor = false;
			this.btnCommodity.Click += new System.EventHandler(this.btnCommodity_Click);
			this.btnCommodity.MouseLeave += new System.EventHandler(this.btnCommodity_MouseLeave);
			this.btnCommodity.MouseHover += new System.EventHandler(this.btnCommodity_MouseHover);
			this.lblCaption.AutoSize = true;
			this.lblCaption.BackColor = System.Drawing.Color.Transparent;
			this.lblCaption.Font = new System.Drawing.Font("宋体", 14f, System.Drawing.FontStyle.Bold);
			this.lblCaption.ForeColor = System.Drawing.Color.FromArgb(1, 204, 225);
			this.lblCaption.Location = new System.Drawing.Point(26, 13);
			this.lblCaption.Name = "lblCaption";
			this.lblCaption.Size = new System.Drawing.Size(89, 19);
			this.lblCaption.TabIndex = 8;
			this.lblCaption.Text = "呼叫服务";
			this.lblTip.BackColor = System.Drawing.Color.Transparent;
			this.lblTip.Font = new System.Drawing.Font("宋体", 14f, System.Drawing.FontStyle.Bold);
			this.lblTip.ForeColor = System.Drawing.Color.White;
			this.lblTip.Location = new System.Drawing.Point(176, 374);
			this.lblTip.Name = "lblTip";
			this.lblTip.Size = new System.Drawing.Size(324, 26);
			this.lblTip.TabIndex = 8;
			this.lblTip.Text = "请稍后，正在呼叫网管...";
			this.lblTip.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnClose.BackColor = System.Drawing.Color.Transparent;
			this.btnClose.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnClose.BackgroundImage");
			this.btnClose.Cursor = System.Windows.Forms.Cursors.Hand;
			this.btnClose.FlatAppearance.BorderSize = 0;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnClose.Location = new System.Drawing.Point(651, 3);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(32, 32);
			this.btnClose.TabIndex = 9;
			this.btnClose.UseVisualStyleBackColor = false;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			this.btnClose.MouseLeave += new System.EventHandler(this.btnClose_MouseLeave);
			this.btnClose.MouseHover += new System.EventHandler(this.btnClose_MouseHover);
			this.btnWebmaster.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnWebmaster.BackgroundImage");
			this.btnWebmaster.Location = new System.Drawing.Point(86, 141);
			this.btnWebmaster.Name = "btnWebmaster";
			this.btnWebmaster.Size = new System.Drawing.Size(195, 195);
			this.btnWebmaster.TabIndex = 10;
			this.btnWebmaster.UseVisualStyleBackColor = true;
			this.btnWebmaster.Click += new System.EventHandler(this.btnWebmaster_Click);
			this.btnWebmaster.MouseLeave += new System.EventHandler(this.btnWebmaster_MouseLeave);
			this.btnWebmaster.MouseHover += new System.EventHandler(this.btnWebmaster_MouseHover);
			this.btnWaiter.BackgroundImage = (System.Drawing.Image)resources.GetObject("btnWaiter.BackgroundImage");
			this.btnWaiter.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 0, 0, 0);
			this.btnWaiter.FlatAppearance.BorderSize = 0;
			this.btnWaiter.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.btnWaiter.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.btnWaiter.Location = new System.Drawing.Point(411, 141);
			this.btnWaiter.Name = "btnWaiter";
			this.btnWaiter.Size = new System.Drawing.Size(195, 195);
			this.btnWaiter.TabIndex = 10;
			this.btnWaiter.UseVisualStyleBackColor = true;
			this.btnWaiter.Click += new System.EventHandler(this.btnWaiter_Click);
			this.btnWaiter.MouseLeave += new System.EventHandler(this.btnWaiter_MouseLeave);
			this.btnWaiter.MouseHover += new System.EventHandler(this.btnWaiter_MouseHover);
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(694, 567);
			base.Controls.Add(this.btnWaiter);
			base.Controls.Add(this.btnWebmaster);
			base.Controls.Add(this.btnClose);
			base.Controls.Add(this.lblTip);
			base.Controls.Add(this.lblCaption);
			base.Controls.Add(this.btnCommodity);
			base.Controls.Add(this.btnPay);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
			base.Name = "FrmCall";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FrmCall";
			base.TransparencyKey = System.Drawing.Color.Black;
			base.Load += new System.EventHandler(this.FrmCall_Load);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
