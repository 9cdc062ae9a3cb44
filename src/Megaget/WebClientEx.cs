using System;
using System.Collections.Specialized;
using System.Net;
using Java.Net;
using Megaget.Downloading;

namespace Megaget
{
    public class WebClientEx : WebClient
    {
        // the headers it sends
        public NameValueCollection CustomHeaders = new NameValueCollection();

        internal event SegmentProgressEventHandler ProgressChanged;

        internal int m_responseCode;
        private WebHeaderCollection m_responseHeaders;
        private SegmentDownloader m_segment;

        public string UploadStringEx(string url, string data)
        {
            // Each call copies the headers again; keys set by earlier calls stay in Headers.
            foreach (string key in CustomHeaders)
                Headers[key] = CustomHeaders[key];
            return UploadString(url, "POST", data);
        }

        public WebHeaderCollection GetResponseHeaders()
        {
            return m_responseHeaders;
        }

        public string GetLocation()
        {
            // This only works after DownloadFileAsyncEx has run; until then m_responseHeaders is
            // null.
            return m_responseHeaders[HttpResponseHeader.Location];
        }

        // Connects before it returns, then downloads on the thread pool and raises DownloadFileCompleted.
        public void DownloadFileAsyncEx(Uri address, long offset, string path)
        {
            HttpURLConnection connection = (HttpURLConnection)new URL(address.AbsoluteUri).OpenConnection();
            foreach (string key in CustomHeaders)
                connection.SetRequestProperty(key, CustomHeaders[key]);
            // The open-ended form "bytes=N-" asks for everything from N on.
            if (offset > 0)
                connection.SetRequestProperty("Range", "bytes=" + offset + "-");
            connection.Connect();
            m_responseCode = connection.ResponseCode;
            m_responseHeaders = new WebHeaderCollection();
            // Java's header map holds the status line under a null key. Only the first value of
            // each header is kept.
            foreach (string key in connection.HeaderFields.Keys)
                if (key != null)
                    m_responseHeaders.Add(key, connection.HeaderFields[key][0]);

            // The end is inclusive: offset 1000 with ContentLength 500 gives a 1500-byte file and
            // a segment of 1000 to 1499.
            DownloadFileWriter writer = new DownloadFileWriter(path, offset + connection.ContentLength);
            m_segment = new SegmentDownloader(this, connection, writer, offset, offset + connection.ContentLength - 1);
            m_segment.ProgressChanged += (sender, e) =>
            {
                if (ProgressChanged != null)
                    ProgressChanged(this, e);
            };
            m_segment.Completed += (sender, e) =>
            {
                // The writer is closed before completion is raised, so handlers find the file
                // written out.
                writer.Close();
                OnDownloadFileCompleted(e);
            };
            m_segment.Start();
        }

        /// <summary>
        /// This hides the base method, so only calls made through a WebClientEx reference stop the
        /// segment.
        /// </summary>
        public new void CancelAsync()
        {
            if (m_segment != null)
                m_segment.Cancel();
            base.CancelAsync();
        }
    }
}
