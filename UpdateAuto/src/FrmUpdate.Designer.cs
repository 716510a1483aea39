using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace UpdateAuto
{
    partial class FrmUpdate
    {
        private IContainer components = null;
        private MyListBox listBoxUpdateFile;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmUpdate));
            this.label3 = new System.Windows.Forms.Label();
            this.lblCurFile = new System.Windows.Forms.Label();
            this.proBar = new System.Windows.Forms.ProgressBar();
            this.btnRestart = new System.Windows.Forms.Button();
            this.listBoxUpdateFile = new MyListBox(this.components);
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(26, 70);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(113, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "本次升级文件列表：";
            // 
            // lblCurFile
            // 
            this.lblCurFile.AutoSize = true;
            this.lblCurFile.Location = new System.Drawing.Point(26, 18);
            this.lblCurFile.Name = "lblCurFile";
            this.lblCurFile.Size = new System.Drawing.Size(95, 12);
            this.lblCurFile.TabIndex = 0;
            this.lblCurFile.Text = "正在更新xxx文件";
            // 
            // proBar
            // 
            this.proBar.Location = new System.Drawing.Point(28, 34);
            this.proBar.Name = "proBar";
            this.proBar.Size = new System.Drawing.Size(416, 23);
            this.proBar.TabIndex = 2;
            // 
            // btnRestart
            // 
            this.btnRestart.Location = new System.Drawing.Point(462, 34);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Size = new System.Drawing.Size(75, 23);
            this.btnRestart.TabIndex = 3;
            this.btnRestart.Text = "立即启动";
            this.btnRestart.UseVisualStyleBackColor = true;
            this.btnRestart.Click += new System.EventHandler(this.btnRestart_Click);
            // 
            // listBoxUpdateFile
            // 
            this.listBoxUpdateFile.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBoxUpdateFile.FormattingEnabled = true;
            this.listBoxUpdateFile.Location = new System.Drawing.Point(28, 86);
            this.listBoxUpdateFile.MaxLength = 1000;
            this.listBoxUpdateFile.Name = "listBoxUpdateFile";
            this.listBoxUpdateFile.Size = new System.Drawing.Size(509, 174);
            this.listBoxUpdateFile.TabIndex = 4;
            // 
            // FrmUpdate
            // 
            this.ClientSize = new System.Drawing.Size(567, 282);
            this.Controls.Add(this.listBoxUpdateFile);
            this.Controls.Add(this.btnRestart);
            this.Controls.Add(this.proBar);
            this.Controls.Add(this.lblCurFile);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "0";
            this.Text = "旺旺小助手升级工具V1.0";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmUpdate_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmUpdate_FormClosed);
            this.Load += new System.EventHandler(this.FrmUpdate_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private Label label1;
        private ProgressBar progressBar1;
        private Button btnUpdate;
        private Label label2;
        private ListBox lstBoxFile;
        private Label label3;
        private Label lblCurFile;
        private ProgressBar proBar;
        private Button btnRestart;
    }
}
