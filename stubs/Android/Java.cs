// Stand-in for the Java APIs that the app calls through Xamarin (java.io, java.net):
// HttpURLConnection hands on to HttpWebRequest, so that WebRequest.DefaultWebProxy reaches it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Java.IO
{
	public class File
	{
		public readonly string AbsolutePath;

		public File(string path)
		{
			AbsolutePath = Path.GetFullPath(path);
		}
	}

	public class InputStream
	{
		protected readonly Stream m_stream;

		protected InputStream(Stream stream)
		{
			m_stream = stream;
		}

		// The number of bytes read, -1 at the end of the stream: as in Java, also where the connection closed early.
		public async Task<int> ReadAsync(byte[] buffer)
		{
			try
			{
				int read = await m_stream.ReadAsync(buffer, 0, buffer.Length);
				return read == 0 ? -1 : read;
			}
			catch (HttpIOException e) when (e.HttpRequestError == HttpRequestError.ResponseEnded)
			{
				return -1;
			}
		}

		public void Close()
		{
			m_stream.Close();
		}
	}

	public class BufferedInputStream : InputStream
	{
		public BufferedInputStream(Stream stream) : base(new BufferedStream(stream))
		{
		}
	}
}

namespace Java.Net
{
	public class URL
	{
		private readonly string m_spec;

		public URL(string spec)
		{
			m_spec = spec;
		}

		public URLConnection OpenConnection()
		{
			return new HttpURLConnection(this);
		}

		public override string ToString()
		{
			return m_spec;
		}
	}

	// Java's header map: a missing header gives null.
	public class HeaderMap : Dictionary<string, IList<string>>
	{
		public HeaderMap() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public new IList<string> this[string key]
		{
			get { return TryGetValue(key, out IList<string> values) ? values : null; }
			set { base[key] = value; }
		}
	}

	public abstract class URLConnection
	{
	}

	public class HttpURLConnection : URLConnection
	{
		private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();
		private HttpWebResponse m_response;

		public readonly URL URL;
		public bool InstanceFollowRedirects = true;
		public string RequestMethod = "GET";
		public int ReadTimeout;
		public int ConnectTimeout;
		public int ResponseCode;
		public long ContentLength = -1;
		public HeaderMap HeaderFields = new HeaderMap();

		public HttpURLConnection(URL url)
		{
			URL = url;
		}

		public Stream InputStream
		{
			get { return m_response.GetResponseStream(); }
		}

		public void SetRequestProperty(string key, string value)
		{
			m_properties[key] = value;
		}

		public void Connect()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL.ToString());
			request.Method = RequestMethod;
			request.AllowAutoRedirect = InstanceFollowRedirects;
			if (ConnectTimeout > 0)
				request.Timeout = ConnectTimeout;
			if (ReadTimeout > 0)
				request.ReadWriteTimeout = ReadTimeout;
			foreach (KeyValuePair<string, string> property in m_properties)
			{
				if (property.Key == "Connection")
				{
					request.KeepAlive = property.Value != "close";
				}
				else if (property.Key == "Range")
				{
					string[] range = property.Value.Substring("bytes=".Length).Split('-');
					if (range[1].Length > 0)
						request.AddRange(long.Parse(range[0]), long.Parse(range[1]));
					else
						request.AddRange(long.Parse(range[0]));
				}
				else
				{
					request.Headers[property.Key] = property.Value;
				}
			}
			// An error status makes GetResponse throw WebException, so Connect throws here; Java's
			// connect does not, and getResponseCode gives the status.
			m_response = (HttpWebResponse)request.GetResponse();
			ResponseCode = (int)m_response.StatusCode;
			ContentLength = m_response.ContentLength;
			foreach (string key in m_response.Headers.AllKeys)
				HeaderFields[key] = new List<string> { m_response.Headers[key] };
		}

		public void Disconnect()
		{
			if (m_response != null)
				m_response.Close();
		}
	}
}
