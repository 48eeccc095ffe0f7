namespace PCNetStation
{
    partial class TaskScheduleForm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.refreshTimer = new System.Windows.Forms.Timer(this.components);
            this.groupUpload = new System.Windows.Forms.GroupBox();
            this.gridUpload = new System.Windows.Forms.DataGridView();
            this.groupDownload = new System.Windows.Forms.GroupBox();
            this.gridDownload = new System.Windows.Forms.DataGridView();
            this.groupUpload.SuspendLayout();
            this.groupDownload.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupUpload
            // 
            this.groupUpload.Controls.Add(this.gridUpload);
            this.groupUpload.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupUpload.Name = "groupUpload";
            this.groupUpload.Size = new System.Drawing.Size(640, 220);
            this.groupUpload.Text = "上传进度";
            // 
            // gridUpload
            // 
            this.gridUpload.AllowUserToAddRows = false;
            this.gridUpload.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridUpload.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridUpload.Name = "gridUpload";
            this.gridUpload.ReadOnly = true;
            // 
            // groupDownload
            // 
            this.groupDownload.Controls.Add(this.gridDownload);
            this.groupDownload.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupDownload.Name = "groupDownload";
            this.groupDownload.Text = "下载进度";
            // 
            // gridDownload
            // 
            this.gridDownload.AllowUserToAddRows = false;
            this.gridDownload.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gridDownload.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridDownload.Name = "gridDownload";
            this.gridDownload.ReadOnly = true;
            // 
            // refreshTimer
            // 
            this.refreshTimer.Interval = 500;
            // 
            // TaskScheduleForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 440);
            this.Controls.Add(this.groupDownload);
            this.Controls.Add(this.groupUpload);
            this.Name = "TaskScheduleForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "任务进度明细";
            this.groupUpload.ResumeLayout(false);
            this.groupDownload.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupUpload;
        private System.Windows.Forms.DataGridView gridUpload;
        private System.Windows.Forms.GroupBox groupDownload;
        private System.Windows.Forms.DataGridView gridDownload;
        private System.Windows.Forms.Timer refreshTimer;
    }
}
