/*
 * Runs one HTTP job, a file download, a GET or a form-encoded POST, on its own background thread.
 * Each public starter stores the URL, parameters and callbacks in fields and then starts a thread
 * on the matching Run method, so one instance serves one request. Each Run method turns the
 * outcome into an APISTATE. In its finally block it calls the data callback first and passes the
 * status that callback returns on to the plain callback. It then closes network objects, removes
 * itself from ApiTaskHelper by hash code and aborts its own thread. Callbacks therefore run on the
 * worker thread.
 */
using UnityEngine;
using System;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using LitJson;

public class HttpRequestHelper
{
	/// <summary>
	/// Request timeout of 5 seconds, used only by GET and POST. The WebClient download sets no
	/// timeout here.
	/// </summary>
	private static readonly int TIMEOUT_MILLISEC = 5 * 1000;
	
	/// <summary>
	/// Set by the starters. AbortSelfThread does nothing before a thread has been started.
	/// </summary>
	private Thread m_Thread = null;

	string m_strUrl;
	string m_strParams;

	ApiTaskHelper.CallbackDelegate m_Callback;
	DataManager.DataCallbackDelegate m_DataCallback;

	/// <summary>
	/// strVersion is kept in m_strParams and used as the requested version in RunDownloadZip.
	/// </summary>
	public void DownloadZip(string strUrl, string strVersion, ApiTaskHelper.CallbackDelegate callback1, DataManager.DataCallbackDelegate callback2)
	{
		m_strUrl = strUrl;
		m_strParams = strVersion;
		m_Callback = callback1;
		m_DataCallback = callback2;
		
		m_Thread = new Thread(new ThreadStart(RunDownloadZip));
		m_Thread.Start();
	}
	
	private void RunDownloadZip()
	{
		// Local target path, made from the assets folder and the URL's file name. For example, a
		// URL ending in "/pack.zip" saves to m_strAssetsDataPath + "pack.zip". This path is
		// reported even when the download fails.
		string strResult = DataManager.GetInstance().m_strAssetsDataPath + Path.GetFileName(m_strUrl);
		ApiTaskHelper.APISTATE apiStatus = ApiTaskHelper.APISTATE.API_STATE_ERROR;
		
		try
		{
			// Downloads only when this URL has no recorded version, or when CheckVersion returns
			// true for the recorded version and the requested one. Otherwise the file is not
			// fetched and the result is still SUCCESS.
			if (!DataManager.GetInstance().m_lDownloadAssetsInfo.ContainsKey(m_strUrl) ||
				DataManager.CheckVersion(DataManager.GetInstance().m_lDownloadAssetsInfo[m_strUrl], m_strParams))
			{
				using (WebClient webClient = new WebClient())
				{
					webClient.DownloadFile(m_strUrl, strResult);
				}
			}

			apiStatus = ApiTaskHelper.APISTATE.API_STATE_SUCCESS;
		}
		catch (WebException webException)
		{
			if (DataManager.IsDebugMode)
			{
				Debug.Log("Download Zip WebException " + webException.Status + " " + webException.Message);
			}
			// Only connect failures and timeouts become TIMEOUT; other web errors stay ERROR.
			if (webException.Status.Equals(WebExceptionStatus.ConnectFailure) ||
				webException.Status.Equals(WebExceptionStatus.Timeout))
			{
				apiStatus = ApiTaskHelper.APISTATE.API_STATE_TIMEOUT;
			}
		}
		catch (Exception exception)
		{
			if (DataManager.IsDebugMode)
			{
				Debug.Log("Download Zip Exception " + exception.Source + " " + exception.Message);
			}
		}
		finally
		{
			// Built in finally, so callers get the url and filePath on failure too.
			JsonData result = new JsonData();

			result["url"] = m_strUrl;
			result["filePath"] = strResult;

			// When a data callback exists, m_Callback receives the status the data callback
			// returns, not apiStatus.
			if (m_DataCallback != null)
			{
				ApiTaskHelper.APISTATE stCallbackStatus = m_DataCallback(apiStatus, result.ToJson());
				if (m_Callback != null)
				{
					m_Callback(stCallbackStatus, result.ToJson());
				}
			}
			else if (m_Callback != null)
			{
				m_Callback(apiStatus, result.ToJson());
			}

			// Removal has to come before Abort, because aborting the current thread stops anything
			// after it from running.
			ApiTaskHelper.RemoveThread(GetHashCode());

			if (m_Thread != null)
			{
				m_Thread.Abort();
			}
		}
	}

	public void GetData(string strUrl, ApiTaskHelper.CallbackDelegate callback1, DataManager.DataCallbackDelegate callback2)
	{
		m_strUrl = strUrl;
		m_Callback = callback1;
		m_DataCallback = callback2;
		
		m_Thread = new Thread(new ThreadStart(RunGet));
		m_Thread.Start();
	}
	
	private void RunGet()
	{
		HttpWebRequest request = null;
		HttpWebResponse response = null;
		Stream stream = null;
		StreamReader reader = null;
		
		string strResult = null;
		ApiTaskHelper.APISTATE apiStatus = ApiTaskHelper.APISTATE.API_STATE_ERROR;
		
		try
		{
			request = (HttpWebRequest)WebRequest.Create(m_strUrl);
			// With automatic redirects on, a 302 is normally followed by the request itself. The
			// Found branch below fetches the Location URL with WebClient if a 302 still arrives.
			request.AllowAutoRedirect = true;
			request.Timeout = TIMEOUT_MILLISEC;
			
			request.Method = "GET";
			
			// GetResponse throws WebException for error statuses, so only successful responses
			// reach this block.
			using (response = (HttpWebResponse)request.GetResponse())
			{
				if (response.StatusCode.Equals(HttpStatusCode.Found))
				{
					string redirectUrl = response.Headers["Location"];

					using (WebClient webClient = new WebClient())
					{
						strResult = webClient.DownloadString(redirectUrl);
					}
				}
				else
				{
					stream = response.GetResponseStream();
					reader = new StreamReader(stream);

					strResult = reader.ReadToEnd();
				}

				apiStatus = ApiTaskHelper.APISTATE.API_STATE_SUCCESS;
			}
		}
		catch (WebException webException)
		{
			if (DataManager.IsDebugMode)
			{
				Debug.Log("HttpRequest GET WebException " + webException.Status + " " + webException.Message);
			}
			if (webException.Status.Equals(WebExceptionStatus.ConnectFailure) ||
				webException.Status.Equals(WebExceptionStatus.Timeout))
			{
				apiStatus = ApiTaskHelper.APISTATE.API_STATE_TIMEOUT;
			}
		}
		catch (Exception exception)
		{
			if (DataManager.IsDebugMode)
			{
				Debug.Log("HttpRequest GET Exception " + exception.Source + " " + exception.Message);
			}
		}
		finally
		{
			// strResult is still null here whenever the request threw.
			if (m_DataCallback != null)
			{
				ApiTaskHelper.APISTATE stCallbackStatus = m_DataCallback(apiStatus, strResult);
				if (m_Callback != null)
				{
					m_Callback(stCallbackStatus, strResult);
				}
			}
			else if (m_Callback != null)
			{
				m_Callback(apiStatus, strResult);
			}

			// Streams are closed only after the callbacks, which already hold the fully read
			// string.
			if (stream != null)
			{
				stream.Close();
			}
			
			if (reader != null)
			{
				reader.Close();
			}
			
			if (response != null)
			{
				response.Close();
			}
			
			if (request != null)
			{
				request.Abort();
			}
			
			ApiTaskHelper.RemoveThread(GetHashCode());
			
			if (m_Thread != null)
			{
				m_Thread.Abort();
			}
		}
	}

	public void PostData(string strUrl, string strParams, ApiTaskHelper.CallbackDelegate callback1, DataManager.DataCallbackDelegate callback2)
	{
		m_strUrl = strUrl;
		m_strParams = strParams;
		m_Callback = callback1;
		m_DataCallback = callback2;
		
		m_Thread = new Thread(new ThreadStart(RunPost));
		m_Thread.Start();
	}
	
	private void RunPost()
	{
		HttpWebRequest request = null;
		HttpWebResponse response = null;
		Stream stream = null;
		StreamReader reader = null;
		
		string strResult = null;
		ApiTaskHelper.APISTATE apiStatus = ApiTaskHelper.APISTATE.API_STATE_ERROR;
		
		try
		{
			request = (HttpWebRequest)WebRequest.Create(m_strUrl);
			// Redirects are not followed automatically. A 302 is handled below by downloading the
			// Location URL with WebClient, which makes a GET without the form body.
			request.AllowAutoRedirect = false;
			request.Timeout = TIMEOUT_MILLISEC;
			
			request.Method = "POST";
			
			// ContentLength must be the byte count, not the character count. For example, "é"
			// becomes 2 UTF-8 bytes.
			byte[] bytePost = Encoding.UTF8.GetBytes(m_strParams);
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = bytePost.Length;

			// The body is written and its stream closed before GetResponse sends the request.
			using (Stream writer = request.GetRequestStream())
			{
				writer.Write(bytePost, 0, bytePost.Length);
			}

			using (response = (HttpWebResponse)request.GetResponse())
			{
				if (response.StatusCode.Equals(HttpStatusCode.Found))
				{
					string redirectUrl = response.Headers["Location"];
					
					using (WebClient webClient = new WebClient())
					{
						strResult = webClient.DownloadString(redirectUrl);
					}
				}
				else
				{
					stream = response.GetResponseStream();
					reader = new StreamReader(stream);
					
					strResult = reader.ReadToEnd();
				}

				apiStatus = ApiTaskHelper.APISTATE.API_STATE_SUCCESS;
			}
		}
		catch (WebException webException)
		{
			if (DataManager.IsDebugMode)
			{
				Debug.Log("HttpRequest POST WebException " + webException.Status + " " + webException.Message);
			}
			if (webException.Status.Equals(WebExceptionStatus.ConnectFailure) ||
				webException.Status.Equals(WebExceptionStatus.Timeout))
			{
				apiStatus = ApiTaskHelper.APISTATE.API_STATE_TIMEOUT;
			}
		}
		catch (Exception exception)
		{
			if (DataManager.IsDebugMode)
			{
				Debug.Log("HttpRequest POST Exception " + exception.Source + " " + exception.Message);
			}
		}
		finally
		{
			if (m_DataCallback != null)
			{
				ApiTaskHelper.APISTATE stCallbackStatus = m_DataCallback(apiStatus, strResult);
				if (m_Callback != null)
				{
					m_Callback(stCallbackStatus, strResult);
				}
			}
			else if (m_Callback != null)
			{
				m_Callback(apiStatus, strResult);
			}

			if (stream != null)
			{
				stream.Close();
			}

			if (reader != null)
			{
				reader.Close();
			}

			if (response != null)
			{
				response.Close();
			}

			if (request != null)
			{
				request.Abort();
			}
			
			ApiTaskHelper.RemoveThread(GetHashCode());

			if (m_Thread != null)
			{
				m_Thread.Abort();
			}
		}
	}

	/// <summary>
	/// Called by ApiTaskHelper.AbortAllThread. The abort exception is caught by the general catch,
	/// so the finally block still runs the callbacks, reporting ERROR unless success was already
	/// set.
	/// </summary>
	public void AbortSelfThread()
	{
		if (m_Thread != null)
		{
			m_Thread.Abort();
		}
	}
}
