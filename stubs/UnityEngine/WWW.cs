// Stand-in for the engine's (Unity 4) WWW and WWWForm: real HTTP through System.Net on a worker thread (GET,
// or POST of the form url-encoded); a "file://" URL or a plain path reads the file. A coroutine yielding it
// resumes when isDone. Errors read as the engine's: "Could not connect to the server" for a refused or failed
// connection, "Request timed out" for a time-out (EngineHost.WwwTimeoutMilliseconds), "404 Not Found" and such
// for an HTTP error status.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		internal byte[] Encode()
		{
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in m_Fields)
			{
				if (body.Length > 0)
				{
					body.Append('&');
				}
				body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? ""));
			}
			return Encoding.UTF8.GetBytes(body.ToString());
		}
	}

	public sealed class WWW : IDisposable
	{
		string m_Url;
		byte[] m_PostData;
		volatile bool m_IsDone;
		string m_Error;
		byte[] m_Bytes;
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		HttpWebRequest m_Request;

		public WWW(string url)
		{
			Start(url, null);
		}

		public WWW(string url, WWWForm form)
		{
			Start(url, form.Encode());
		}

		void Start(string url, byte[] postData)
		{
			m_Url = url;
			m_PostData = postData;
			Thread thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public string error
		{
			get { return m_IsDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_IsDone && m_Bytes != null ? m_Bytes : new byte[0]; }
		}

		public string text
		{
			get
			{
				if (!m_IsDone || m_Bytes == null)
				{
					return "";
				}
				string value = Encoding.UTF8.GetString(m_Bytes);
				return value.Length > 0 && value[0] == '\uFEFF' ? value.Substring(1) : value;
			}
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return m_IsDone ? m_ResponseHeaders : new Dictionary<string, string>(); }
		}

		public void Dispose()
		{
			HttpWebRequest request = m_Request;
			if (!m_IsDone && request != null)
			{
				request.Abort();
			}
		}

		void Run()
		{
			try
			{
				string path = FilePath(m_Url);
				if (path != null)
				{
					ReadFile(path);
				}
				else
				{
					Request();
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			m_IsDone = true;
		}

		// The file a URL names: "file://" + path, or a plain path; null for http(s).
		static string FilePath(string url)
		{
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				return Uri.UnescapeDataString(url.Substring("file://".Length));
			}
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				return null;
			}
			return url;
		}

		void ReadFile(string path)
		{
			if (!File.Exists(path))
			{
				m_Error = "Couldn't open file " + path;
				return;
			}
			m_Bytes = File.ReadAllBytes(path);
		}

		void Request()
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_Url);
			m_Request = request;
			request.Timeout = EngineHost.WwwTimeoutMilliseconds;
			request.ReadWriteTimeout = EngineHost.WwwTimeoutMilliseconds;
			request.KeepAlive = false;
			if (request.RequestUri.IsLoopback)
			{
				request.Proxy = null;
			}
			HttpWebResponse response = null;
			try
			{
				if (m_PostData != null)
				{
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = m_PostData.Length;
					using (Stream stream = request.GetRequestStream())
					{
						stream.Write(m_PostData, 0, m_PostData.Length);
					}
				}
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				response = e.Response as HttpWebResponse;
				if (response == null)
				{
					m_Error = e.Status == WebExceptionStatus.Timeout
						? "Request timed out"
						: "Could not connect to the server (" + e.Message + ")";
					return;
				}
				m_Error = (int)response.StatusCode + " " + response.StatusDescription;
			}
			using (response)
			{
				m_ResponseHeaders["STATUS"] = "HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription;
				foreach (string key in response.Headers.AllKeys)
				{
					m_ResponseHeaders[key.ToUpperInvariant()] = response.Headers[key];
				}
				using (Stream stream = response.GetResponseStream())
				using (MemoryStream memory = new MemoryStream())
				{
					stream.CopyTo(memory);
					m_Bytes = memory.ToArray();
				}
			}
		}
	}
}
