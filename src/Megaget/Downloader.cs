using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Megaget.Downloading;

namespace Megaget
{
    public enum DownloadMethod
    {
        Local
    }

    public abstract class Downloader
    {
        public enum Type
        {
            Http,
            Ftp,
            Unimplemented,
            Mega
        }

        private const int MaxRetries = 3;

        protected string m_url;
        protected string m_fileName;
        protected internal string m_dataLocation; // the folder, set by the host
        protected WebClientEx m_wc;
        protected DownloadMethod m_method;
        private int m_retries;

        public ulong DownloadLength;
        public string Status = "";
        public int Progress;
        public string Error = "";
        public DownloadState State;

        // raised by m_UpdateListItem whenever the host's list item should show a change
        public event EventHandler ListItemUpdated;

        protected Downloader(LinkInfo linkInfo, bool enabled)
        {
            m_url = linkInfo.Link;
            // A missing name becomes "", so m_PlainDownload can test Length without a null check.
            m_fileName = linkInfo.filename ?? "";
            DownloadLength = linkInfo.Size;
            m_wc = new WebClientEx();
            m_wc.DownloadFileCompleted += new AsyncCompletedEventHandler(m_wc_DownloadFileCompleted);
            m_wc.ProgressChanged += (sender, e) =>
            {
                // The +1 keeps a zero TotalBytes from dividing by zero. For example, 512 of 1023
                // bytes gives 51200 / 1024 = 50.
                int progress = (int)(e.BytesReceived * 100 / (e.TotalBytes + 1));
                // The list item is told only when the whole percentage changes, not on every block
                // received.
                if (progress != Progress)
                {
                    Progress = progress;
                    m_UpdateListItem();
                }
            };
        }

        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        public void Start()
        {
            State = DownloadState.Downloading;
            // State is set before queueing, so a caller that polls State sees Downloading at once.
            ThreadPool.QueueUserWorkItem(new WaitCallback(m_go));
        }

        public void Cancel()
        {
            m_wc.CancelAsync();
        }

        protected abstract void m_go(object state);

        public abstract string GetTOSLink();

        public virtual int GetMaxDownloads()
        {
            return 1;
        }

        protected void m_UpdateListItem()
        {
            if (ListItemUpdated != null)
                ListItemUpdated(this, EventArgs.Empty);
        }

        protected void m_Retry()
        {
            // The post-increment lets counts 0, 1 and 2 through, so there are four attempts in
            // all. m_retries is never reset.
            if (m_retries++ < MaxRetries)
            {
                Status = "Retrying";
                m_UpdateListItem();
                Thread.Sleep(500);
                Error = "";
                // The next attempt runs on the failing thread after a 500 ms pause. Error is
                // cleared first so that a later clean completion is not judged failed.
                m_go(null);
                return;
            }
            State = DownloadState.Failed;
            Status = "";
            m_UpdateListItem();
        }

        protected void m_wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                State = DownloadState.Canceled;
            }
            else if (e.Error != null)
            {
                Error = e.Error.Message;
                m_Retry();
                return;
            }
            else
            {
                // A transfer that ends without an exception still fails if Error was set
                // meanwhile.
                State = Error.Length == 0 ? DownloadState.Completed : DownloadState.Failed;
            }
            Status = "";
            m_UpdateListItem();
        }

        // The plain download: the URL's file into the data folder.
        protected void m_PlainDownload()
        {
            try
            {
                if (m_fileName.Length == 0)
                    m_fileName = Path.GetFileName(new Uri(m_url).LocalPath);
                // This connects before returning, so a connection failure throws here and is
                // retried by the catch.
                m_wc.DownloadFileAsyncEx(new Uri(m_url), 0L, Path.Combine(m_dataLocation, m_fileName));
            }
            catch (Exception e)
            {
                Error = e.Message;
                m_Retry();
            }
        }
    }
}
