/*
 * Shows progress for a main task and a sub task on two bars, and can run one file download with
 * its own bar, status label and cancel button. Callers drive it on the UI thread through the
 * Start, Add, Next and End methods, and each change calls Application.DoEvents so the form
 * repaints while the caller keeps running. StartDownload starts an asynchronous WebClient download
 * and spins on DoEvents until the completion handler clears the downloading flag. The progress
 * handler stores byte counts and resets a watchdog. The timer copies those counts to the screen
 * and cancels the download once the watchdog passes the timeout.
 */
using System;
using System.Windows.Forms;
using System.Net;
using ZalroLin.Utils;
using System.Drawing;

using System.Threading;
using System.ComponentModel;

namespace ZalroLin.Updater
{
    public partial class fTaskStatus : Form, IFormDownloadSupport
    {
        private DateTime start;
        /// <summary>
        /// Counts timer ticks since the last progress event; StartDownload and the progress handler
        /// reset it to zero.
        /// </summary>
        private int watchDog;
        /// <summary>
        /// Download timeout from StartDownload; the timer compares watchDog against ten times this
        /// value.
        /// </summary>
        private int timeOut;

        /// <summary>
        /// Range and position of the sub-task bar, also read by RefreshDownloadBar.
        /// </summary>
        private int SubMaxStep { get; set; }
        private int SubStep { get; set; }

        private int MainMaxStep { get; set; }
        private int MainStep { get; set; }

        string title;

        WebClient webClient = new WebClient();


        // state del dowload
        private bool downloadCompleted;
        /// <summary>
        /// True while the async download runs; StartDownload's wait loop exits when the completion
        /// handler clears it.
        /// </summary>
        private bool downloading;
        /// <summary>
        /// Written by the progress handler and read by timer1_Tick, which moves them onto the
        /// controls.
        /// </summary>
        private int downProgressPercentage;
        private long downTot;
        private long downCur;
        /// <summary>
        /// Every place that could call Activate checks this first; it starts true, and BuildMode
        /// and ForceIndexMode also set it to true.
        /// </summary>
        private bool notAutoActivate = true;
        


        /// <summary>
        /// Handlers are wired once here, so every StartDownload call reuses the same WebClient.
        /// </summary>
        public fTaskStatus(string title)
        {
            this.InitializeComponent();

            this.webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            this.webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);

            this.title = title;
            this.Text = title;
            this.lblMainTask.Text = "";
            this.lblSubTask.Text = "";
        }


        #region elementi del form

        /// <summary>
        /// Swaps the sub-task bar for the download bar, cancel button and status label, and clears
        /// both labels in either mode.
        /// </summary>
        void refreshUI(bool downloadMode)
        {
            lblDownloadStatus.Text = "";
            lblSubTask.Text = "";

            if (downloadMode) 
            {
                this.progressBarSubTask.Visible = false;
                this.progressBarDownload.Visible = true;
                btnStopDownload.Visible = true;
                lblDownloadStatus.Visible = true;
                lblSubTask.Text = "Download...";

                
            }
            else
            {
                this.progressBarSubTask.Visible = true;
                this.progressBarDownload.Visible = false;
                btnStopDownload.Visible = false;
                lblDownloadStatus.Visible = false;

            }
        }

        /// <summary>
        /// Stops the timer first so no further tick can refresh the bar or cancel. An error or
        /// cancellation leaves downloadCompleted false, and clearing downloading releases
        /// StartDownload's loop.
        /// </summary>
        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            this.timer1.Stop();

            Application.DoEvents();

            if (e.Error != null || e.Cancelled)
            {
                downloadCompleted = false;
                downloading = false;
                return;
            }


            downloadCompleted = true;
            downloading = false;
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Resetting here means the timeout measures only time without progress, not the total
            // download time.
            watchDog = 0;
            downProgressPercentage = e.ProgressPercentage;
            downTot = e.TotalBytesToReceive;
            downCur = e.BytesReceived;

            Application.DoEvents();
        }

        private void btnStopDownload_Click(object sender, EventArgs e)
        {
            // Cancelling ends in the completion handler with Cancelled set, so StartDownload
            // returns false.
            this.webClient.CancelAsync();
        }

        private void fTaskStatus_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// The designer leaves Interval at the default 100 ms, so with timeOut 30 the download is
        /// cancelled once watchDog exceeds 300, about 30 seconds without a progress event.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // time-out del download
            if (watchDog > timeOut * 10)
            {
                timer1.Stop();
                webClient.CancelAsync();
                return;
            }

            // refresh del download
            watchDog++;

            this.progressBarDownload.Value = downProgressPercentage;
            // Integer division truncates, so 1536 bytes shows as 1 KB. An unknown total of -1
            // shows as 0 KB.
            this.lblDownloadStatus.Text = string.Format("{0:0} KB / {1:0} KB", downCur / 1024, downTot / 1024);
        }

        private void fTaskStatus_Load(object sender, EventArgs e)
        {
            refreshUI(false);

        }


        private void RefreshDownloadBar()
        {
            this.progressBarDownload.Maximum = this.SubMaxStep;
            this.progressBarDownload.Value = this.SubStep;
            Application.DoEvents();
        }

        private void RefreshSubTaskBar()
        {
            this.progressBarSubTask.Maximum = this.SubMaxStep;
            this.progressBarSubTask.Value = this.SubStep;
            Application.DoEvents();
        }

        private void RefreshMainTaskBar()
        {
            this.progressBarMainTask.Maximum = this.MainMaxStep;
            this.progressBarMainTask.Value = this.MainStep;
            Application.DoEvents();
        }

        #endregion 

        #region funzioni per gestire la barra di avanzamento

        /// <summary>
        /// There is no bound check: stepping past SubMaxStep sets a Value above Maximum, which
        /// ProgressBar rejects with an exception.
        /// </summary>
        public void NextSubTask(string desc)
        {
            this.lblSubTask.Text = desc;

            SubStep++;
            this.progressBarSubTask.Value = SubStep;

            Application.DoEvents();
        }

        internal void NextMainTask(string desc)
        {
            // A null or empty description keeps the current main label.
            if (desc != null )
            {
                if (desc != "")
                    this.lblMainTask.Text = desc;
            }

            
            MainStep++;
            RefreshMainTaskBar();


            if (!notAutoActivate)
                this.Activate();

            Application.DoEvents();
        }
        

        /// <summary>
        /// The delay is in milliseconds and blocks the UI thread between two message pumps.
        /// </summary>
        internal void NextMainTask(string desc, int delay)
        {
            NextMainTask(desc);
            Application.DoEvents();
            Thread.Sleep(delay);
            Application.DoEvents();

        }

        public void StartMainTask(string desc, int maxStep)
        {
            refreshUI(false);

            this.lblMainTask.Text = desc;
            this.lblSubTask.Text = "";

            MainStep = 0;
            MainMaxStep = maxStep;
            RefreshMainTaskBar();

            if (!notAutoActivate)
                this.Activate();
            Application.DoEvents();
  
        }

        /// <summary>
        /// Extends the range without resetting the position. For example, at step 2 of 3, adding 5
        /// gives step 2 of 8.
        /// </summary>
        public void AddMainTask(string desc, int maxStep)
        {
            refreshUI(false);

            this.lblMainTask.Text = desc;
            MainMaxStep += maxStep;
            RefreshMainTaskBar();

            if (!notAutoActivate)
                this.Activate();
            Application.DoEvents();

        }

        public void StartSubTask(string desc, int maxStep)
        {
            refreshUI(false);

            // Starting a sub task also advances the main bar by one step and shows desc as the
            // main label.
            NextMainTask(desc);

            SubStep = 0;
            SubMaxStep = maxStep;

            this.progressBarSubTask.Maximum = SubMaxStep;
            this.progressBarSubTask.Value = SubStep;

            if (!notAutoActivate)
                this.Activate();
            Application.DoEvents();
        }

        internal void EndSubTask(string desc)
        {
            // The count is fixed by the starting values. For example, SubStep 2 of 5 gives three
            // NextSubTask calls, which leaves the bar full.
            for (int i = SubStep; i < SubMaxStep; i++)
                NextSubTask(desc);
        }

        internal void EndMainTask(string desc)
        {
            for (int i = MainStep; i < MainMaxStep; i++)
                NextMainTask(desc);
        }


        #endregion

        #region  funzioni Pause

        /// <summary>
        /// Pumps pending messages once, then blocks the thread for the given milliseconds.
        /// </summary>
        internal void Pause(int pause)
        {

            
            Application.DoEvents();
            System.Threading.Thread.Sleep(pause);
            
        }

        #endregion 
        
        #region Implementazione dell'interfaccia simil dialog box

        public bool CancelAction { get; set; }

        private void fTaskStatus_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void fTaskStatus_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // Only set here and never cleared in this class.
                this.CancelAction = true;
            }
        }

        public void ShowInfoMessage(string message)
        {
            MessageBox.Show(message, this.title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }


        #endregion

        #region Funzioni pubbliche

        /// <summary>
        /// Returns true only when the completion handler saw neither an error nor a cancellation.
        /// The caller stays inside the DoEvents loop until then.
        /// </summary>
        public bool StartDownload(string sourceFile, string destFile, int downloadTimeout, WebProxy wProxy, bool withTimeStamp)
        {
            this.ShowForce();

            downloadCompleted = false;
            refreshUI(true);

            this.progressBarDownload.Maximum = 100;
            this.progressBarDownload.Value = 0;
            this.lblDownloadStatus.Text = "";

            start = System.DateTime.Now;
            watchDog = 0;
            timer1.Start();
            timeOut = downloadTimeout;

            // se il flag is impostato fare sempre il download          
            if (withTimeStamp && sourceFile.StartsWith(@"http://"))
                sourceFile = WebUtils.addTimeStamp(sourceFile);
                

            downloading = true;
            Uri u = new Uri(sourceFile);

            webClient.Proxy = wProxy;

            // Called from the UI thread, so the progress and completion events arrive through the
            // message pump that the loop below keeps running.
            webClient.DownloadFileAsync(u, destFile);

            // wait in loop
            while (downloading)
            {
                Application.DoEvents();
            }

            refreshUI(false);

            return downloadCompleted;
        }

        /// <summary>
        /// Pumps messages after showing so the form is painted before the caller continues.
        /// </summary>
        internal void ShowForce()
        {
            if (!this.Visible)
                this.Show();
            Application.DoEvents();
            if (!notAutoActivate)
                this.Activate();
            Application.DoEvents();
        }


        internal void BuildMode()
        {
            this.notAutoActivate = true;
            this.ShowInTaskbar = true;
        }

        internal void ForceIndexMode()
        {
            this.notAutoActivate = true;

            this.StartPosition = FormStartPosition.Manual;
            // Pins the form to the top-right corner of the primary screen's working area.
            this.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width - this.Width, 0);
        }


        #endregion

    }
}
