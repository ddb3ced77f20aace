namespace ZalroLin.Updater
{
    partial class fTaskStatus
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fTaskStatus));
            this.lblSubTask = new System.Windows.Forms.Label();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.lblDownloadStatus = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.progressBarMainTask = new System.Windows.Forms.ProgressBar();
            this.lblMainTask = new System.Windows.Forms.Label();
            this.btnStopDownload = new System.Windows.Forms.Button();
            this.progressBarSubTask = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblSubTask
            // 
            resources.ApplyResources(this.lblSubTask, "lblSubTask");
            this.lblSubTask.Name = "lblSubTask";
            // 
            // progressBarDownload
            // 
            resources.ApplyResources(this.progressBarDownload, "progressBarDownload");
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.UseWaitCursor = true;
            // 
            // lblDownloadStatus
            // 
            resources.ApplyResources(this.lblDownloadStatus, "lblDownloadStatus");
            this.lblDownloadStatus.Name = "lblDownloadStatus";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // progressBarMainTask
            // 
            resources.ApplyResources(this.progressBarMainTask, "progressBarMainTask");
            this.progressBarMainTask.Name = "progressBarMainTask";
            this.progressBarMainTask.UseWaitCursor = true;
            // 
            // lblMainTask
            // 
            resources.ApplyResources(this.lblMainTask, "lblMainTask");
            this.lblMainTask.Name = "lblMainTask";
            // 
            // btnStopDownload
            // 
            resources.ApplyResources(this.btnStopDownload, "btnStopDownload");
            this.btnStopDownload.Image = global::ZalroLin.Properties.Resources.cancel;
            this.btnStopDownload.Name = "btnStopDownload";
            this.btnStopDownload.UseVisualStyleBackColor = true;
            this.btnStopDownload.Click += new System.EventHandler(this.btnStopDownload_Click);
            // 
            // progressBarSubTask
            // 
            resources.ApplyResources(this.progressBarSubTask, "progressBarSubTask");
            this.progressBarSubTask.Name = "progressBarSubTask";
            this.progressBarSubTask.UseWaitCursor = true;
            // 
            // fTaskStatus
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.progressBarSubTask);
            this.Controls.Add(this.lblMainTask);
            this.Controls.Add(this.progressBarMainTask);
            this.Controls.Add(this.lblDownloadStatus);
            this.Controls.Add(this.lblSubTask);
            this.Controls.Add(this.btnStopDownload);
            this.Controls.Add(this.progressBarDownload);
            this.Cursor = System.Windows.Forms.Cursors.AppStarting;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "fTaskStatus";
            this.Load += new System.EventHandler(this.fTaskStatus_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.fTaskStatus_KeyDown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.fTaskStatus_KeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblSubTask;
        private System.Windows.Forms.Button btnStopDownload;
        private System.Windows.Forms.ProgressBar progressBarDownload;
        private System.Windows.Forms.Label lblDownloadStatus;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ProgressBar progressBarMainTask;
        private System.Windows.Forms.Label lblMainTask;
        private System.Windows.Forms.ProgressBar progressBarSubTask;
    }
}
