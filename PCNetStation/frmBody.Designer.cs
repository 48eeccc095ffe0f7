namespace PCNetStation
{
    partial class frmBody
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.NotifyIcon ni;
        private System.Windows.Forms.ContextMenuStrip mnuBody;
        private System.Windows.Forms.ToolStripSeparator mnuSeparator;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.ToolStripMenuItem mnuLog;
        private System.Windows.Forms.ToolStripMenuItem mnuVersion;
        private System.Windows.Forms.ToolStripMenuItem mnuUserLogin;
        private System.Windows.Forms.ToolStripMenuItem mnuSchduleTb;


        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ni = new System.Windows.Forms.NotifyIcon(this.components);
            this.mnuBody = new System.Windows.Forms.ContextMenuStrip(this.components);

            this.mnuSchduleTb = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.mnuLog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuUserLogin = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBody.SuspendLayout();
            this.SuspendLayout();
            // 
            // ni
            // 
            this.ni.ContextMenuStrip = this.mnuBody;
            this.ni.Text = "修片平台客户端";
            this.ni.Visible = true;
            // 
            // mnuBody
            // 
            this.mnuBody.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuUserLogin,
            this.mnuVersion,
            this.mnuSeparator,
            this.mnuSchduleTb,
            this.mnuLog,
            this.mnuExit});
            this.mnuBody.Name = "mnuBody";
            this.mnuBody.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.mnuBody.ShowImageMargin = false;
            this.mnuBody.Size = new System.Drawing.Size(124, 120);
            this.mnuBody.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuBody_ItemClicked);
            // 
            // mnuSchduleTb
            // 

            this.mnuSchduleTb.Name = "mnuSchduleTb";
            this.mnuSchduleTb.Size = new System.Drawing.Size(123, 22);
            this.mnuSchduleTb.Text = "任务进度明细";
            // 
            // mnuSeparator
            // 
            this.mnuSeparator.Name = "mnuSeparator";
            this.mnuSeparator.Size = new System.Drawing.Size(120, 6);
            // 
            // mnuLog
            // 
            this.mnuLog.Name = "mnuLog";
            this.mnuLog.Size = new System.Drawing.Size(123, 22);
            this.mnuLog.Text = "修改账号";
            // 
            // mnuUserLogin
            // 
            this.mnuUserLogin.Name = "mnuUserLogin";
            this.mnuUserLogin.Size = new System.Drawing.Size(123, 22);
            this.mnuUserLogin.Text = "当前登录账号";
            // 
            // mnuVersion
            // 
            this.mnuVersion.Name = "mnuVersion";
            this.mnuVersion.Size = new System.Drawing.Size(123, 22);
            this.mnuVersion.Text = "当前版本";
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(123, 22);
            this.mnuExit.Text = "退出";


            #endregion
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(10, 10);
            ControlBox = false;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmBody";
            Opacity = 0D;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Load += new System.EventHandler(Form1_Load);
            this.mnuBody.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
