/*
 * Downloads one byte span of a remote resource into a shared file writer on a thread-pool thread,
 * and reports progress and completion or failure through events. Start queues Run. Run either
 * reads from the connection given to the constructor or opens a new one to the same URL, with the
 * client's custom headers and a range from the current position to the end position. ReadResponse
 * writes each chunk at the current position and moves it forward, so a later Run picks up where
 * the last one stopped. Cancel disconnects the live connection so the blocked read fails and is
 * reported as canceled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Java.Net;
using Java.IO;
using System.Threading;
using Megaget;
using System.Collections.Specialized;
using System.ComponentModel;
using Android.Content;
using System.IO;

namespace Megaget.Downloading {
	internal class SegmentDownloader {
		private long startPosition;
		/// <summary>
		/// Inclusive last offset of the span: ReadResponse trims writes so the byte at this
		/// position is the last one written.
		/// </summary>
		private long endPosition;
		/// <summary>
		/// Counts every byte written across all runs and is never lowered, so after a rewind it can
		/// exceed GetBytesReceived.
		/// </summary>
		private long downloadedBytes;
		private HttpURLConnection connection;
		private Stream outputStream;
		private long currentPosition;
		private byte[] buffer;
		private DownloadFileWriter fileWriter;
		private bool cancelled;
		/// <summary>
		/// Set in the constructor, so the first Run reads from the supplied connection instead of
		/// opening a new one.
		/// </summary>
		private bool isConnected;
		private WebClientEx webClient;

		public DownloadState State;

		public Exception Error;

		public event SegmentProgressEventHandler ProgressChanged;

		public event AsyncCompletedEventHandler Completed;

		public SegmentDownloader(WebClientEx webClient, HttpURLConnection connection, DownloadFileWriter fileWriter, long startPosition, long endPosition) {
			this.webClient = webClient;
			this.connection = connection;
			this.fileWriter = fileWriter;
			this.startPosition = startPosition;
			this.endPosition = endPosition;
			currentPosition = startPosition;
			isConnected = true;
		}

		public long GetStartPosition() {
			return startPosition;
		}

		public long GetEndPosition() {
			return endPosition;
		}

		public long GetBytesReceived() {
			return currentPosition - startPosition;
		}

		public long GetCurrentPosition() {
			return currentPosition;
		}

		public long GetDownloadedBytes() {
			return downloadedBytes;
		}

		private void SetRange(HttpURLConnection request, long from, long to) {
			String text;
			// A positive end formats both bounds into the header value; otherwise only the start
			// offset is formatted in.
			if (to > 0) {
				text = String.Format(MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4140), from, to);
			} else {
				text = String.Format(MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4116), from);
			}
			request.SetRequestProperty(MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4170), text);
		}

		public void Start() {
			ThreadPool.QueueUserWorkItem(new WaitCallback(Run));
		}

		private void Run(object state) {
			if (isConnected) {
				ReadResponse();
				return;
			}
			// Nothing is left to fetch, so completion is raised without opening a connection.
			if (currentPosition >= endPosition) {
				State = DownloadState.Completed;
				if (Completed != null) {
					Completed(this, new AsyncCompletedEventArgs(null, false, null));
				}
				return;
			}
			try {
				connection = (HttpURLConnection) connection.URL.OpenConnection();
				connection.InstanceFollowRedirects = true;
				connection.RequestMethod = MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4184);
				connection.SetRequestProperty(MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4194), MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4218));
				// Both timeouts are in milliseconds, 160 seconds each.
				connection.ReadTimeout = 160000;
				connection.ConnectTimeout = 160000;
				ApplyHeaders(connection);
				// Requests from currentPosition rather than startPosition so a rerun continues
				// after the bytes already written.
				SetRange(connection, currentPosition, endPosition);
				connection.Connect();
				ReadResponse();
			} catch (Exception ex) {
				OnError(ex);
			}
		}

		private void OnError(Exception e) {
			Error = e;
			// Cancel sets this flag before disconnecting, so the exception from the broken read is
			// reported as Canceled instead of Failed.
			if (cancelled) {
				State = DownloadState.Canceled;
			} else {
				State = DownloadState.Failed;
			}
			if (Completed != null) {
				Completed(this, new AsyncCompletedEventArgs(e, cancelled, this));
			}
		}

		private void ReadResponse() {
			try {
				buffer = new byte[12288];
				// If the first value of the header named by the first lookup, lowercased, contains
				// the second lookup string, the response is rejected before any body is read.
				if (connection.HeaderFields[MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4232)] != null && connection.HeaderFields[MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4232)][0].ToLower().Contains(MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(1970))) {
					connection.Disconnect();
					Exception e = new Exception(MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4260));
					OnError(e);
					return;
				}
				try {
					bool done = false;
					int read;
					InputStream inputStream = new BufferedInputStream(connection.InputStream);
					do {
						Task<int> task = inputStream.ReadAsync(buffer);
						task.Wait();
						read = task.Result;
						if (read > 0) {
							// Holding the writer across Seek and Write stops another thread that
							// uses the same writer from moving its position between the two calls.
							lock (fileWriter) {
								int count = read;
								// Example: start 0, end 99999, current 99000, read 12288. 111288
								// exceeds 100000, so count is 99999 − 99000 + 1 = 1000 and the
								// segment is done.
								if (read + currentPosition > endPosition + 1L) {
									count = (int)(endPosition - currentPosition) + 1;
									done = true;
								}
								if (count > 0) {
									fileWriter.Seek(currentPosition);
									fileWriter.Write(buffer, 0, count);
									currentPosition += count;
									downloadedBytes += count;
								}
							}
							if (ProgressChanged != null) {
								ProgressChanged(this, new SegmentProgressEventArgs(currentPosition - startPosition, endPosition - startPosition, downloadedBytes));
							}
							if (done) {
								connection.Disconnect();
								inputStream.Close();
								connection = null;
							}
						} else {
							// A read of zero or less means the body ended, so the connection is
							// released before deciding between success and failure.
							connection.Disconnect();
							inputStream.Close();
							connection = null;
							if (read + currentPosition < endPosition) {
								// Too little progress to keep. With start 0 and the stream ending
								// at 50000, read −1 gives 49999, which is below 90000, so
								// currentPosition goes back to 0 and a later Run fetches the whole
								// span again.
								if (read + currentPosition < startPosition + 90000L) {
									currentPosition = startPosition;
								}
								Exception e3 = new Exception(MegaDownloaderAdvanced.Protection.StringDecryptor.GetString(4316));
								OnError(e3);
								return;
							}
							done = true;
						}
					} while (read != -1 && !done);
					if (done) {
						State = DownloadState.Completed;
						if (Completed != null) {
							Completed(this, new AsyncCompletedEventArgs(null, false, null));
						}
					}
				} catch (Exception ex) {
					// An exception raised after the position has reached endPosition still counts
					// as completion.
					if (currentPosition >= endPosition) {
						State = DownloadState.Completed;
						if (Completed != null) {
							Completed(this, new AsyncCompletedEventArgs(null, false, null));
						}
					} else {
						OnError(ex);
					}
				}
			} catch (Exception ex) {
				OnError(ex);
			}
		}

		public void Cancel() {
			try {
				if (connection != null) {
					cancelled = true;
					connection.Disconnect();
				}
			} catch (Exception ex) {
				// Only these three exception kinds propagate; any other failure from Disconnect is
				// ignored.
				if (ex is OutOfMemoryException || ex is StackOverflowException || ex is ThreadAbortException) {
					throw;
				}
			}
		}

		private void ApplyHeaders(HttpURLConnection request) {
			// Copies each custom header of the client onto the request under its own name.
			foreach (string key in webClient.CustomHeaders) {
				request.SetRequestProperty(key, webClient.CustomHeaders[key]);
			}
		}
	}
}
