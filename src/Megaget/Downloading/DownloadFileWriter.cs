using System;
using System.IO;

namespace Megaget.Downloading {
	public enum DownloadState {
		Downloading,
		Completed,
		Failed,
		Canceled
	}

	internal delegate void SegmentProgressEventHandler(object sender, SegmentProgressEventArgs e);

	internal class SegmentProgressEventArgs : EventArgs {
		public readonly long BytesReceived;
		public readonly long TotalBytes;
		public readonly long DownloadedBytes;

		public SegmentProgressEventArgs(long bytesReceived, long totalBytes, long downloadedBytes) {
			BytesReceived = bytesReceived;
			TotalBytes = totalBytes;
			DownloadedBytes = downloadedBytes;
		}
	}

	// The file that the segments write into, at the positions they give.
	internal class DownloadFileWriter {
		private FileStream stream;

		public DownloadFileWriter(string path, long length) {
			stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite);
			stream.SetLength(length);
		}

		public void Seek(long position) {
			stream.Seek(position, SeekOrigin.Begin);
		}

		public void Write(byte[] buffer, int offset, int count) {
			stream.Write(buffer, offset, count);
		}

		public void Close() {
			stream.Close();
		}
	}
}
