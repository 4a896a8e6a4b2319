/*
 * Shows one file download as a label and a progress bar and runs it with WebClient's asynchronous
 * download. When the download ends, it raises DownloadFileCompleted with the item's id, whether
 * the download finished, failed or was cancelled. The progress and completion callbacks arrive on
 * other threads, so every control update goes through ui. Completions from all items are
 * serialized by one shared lock.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using UsbStickguard_Update.Net;

namespace UsbStickguard_Update.UserControlXY
{
    /// <summary>
    /// One download in the list: the file's name and its progress.
    /// </summary>
    public class utklistitem : UserControl
    {
        public delegate void DownloadHandler(int object_id, AsyncCompletedEventArgs e);
        public event DownloadHandler DownloadFileCompleted;

        private const int FullHeight = 74;
        private Label lblFile;
        private System.Windows.Forms.ProgressBar progressFile;
        private WebClient client;
        /// <summary>
        /// The lock is static, so it is shared by every item rather than held per item.
        /// </summary>
        private static readonly object completedLock = new object();

        public int ObjectId { get; set; }

        public utklistitem()
        {
            lblFile = new Label { Left = 10, Top = 10, Width = 380, BackColor = System.Drawing.Color.Transparent };
            progressFile = new System.Windows.Forms.ProgressBar { Left = 10, Top = 40, Width = 380, Height = 18 };
            Controls.Add(lblFile);
            Controls.Add(progressFile);
            Size = new System.Drawing.Size(400, FullHeight);
        }

        /// <summary>
        /// UI updates go to the control's own thread; the download events arrive on others.
        /// </summary>
        private void ui(Action action)
        {
            // BeginInvoke needs a window handle, so before the handle exists the action runs
            // directly on the calling thread.
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        public void StartDownload(string url, string target, int object_id, bool show)
        {
            ObjectId = object_id;
            ui(() =>
            {
                lblFile.Text = Path.GetFileName(target);
                progressFile.Value = 0;
                if (show) Height = FullHeight;
                // The parent grows to this item's bottom edge so a newly shown item is not
                // clipped. It is never shrunk here.
                if (show && Parent != null && Parent.Height < Bottom) Parent.Height = Bottom;
            });
            client = new WebClient();
            client.Headers.Add(HttpRequestHeader.UserAgent, userAgent.getHeader());
            // Each call creates a new WebClient with its own handlers. ProgressPercentage stays
            // within the bar's 0..100 range.
            client.DownloadProgressChanged += (s, e) => ui(() => progressFile.Value = e.ProgressPercentage);
            client.DownloadFileCompleted += (s, e) =>
            {
                // The bar is only filled on success. A failed or cancelled download leaves it
                // where it stopped, and listeners tell the cases apart through e.
                if (e.Error == null && !e.Cancelled) ui(() => progressFile.Value = 100);
                // One completion at a time, so the list sees each one after the one before.
                lock (completedLock)
                {
                    if (DownloadFileCompleted != null)
                        DownloadFileCompleted(object_id, e);
                }
            };
            client.DownloadFileAsync(new Uri(url), target);
        }

        public void Stop()
        {
            // Cancelling still raises the completion handler, with Cancelled set.
            if (client != null)
                client.CancelAsync();
        }
    }
}
