// Stand-in for the game's servers (the login server and the game server): a small HTTP server on
// 127.0.0.1 (System.Net.HttpListener), run in-process by the player and by tests. It answers every
// endpoint named in ApiTaskHelper that the game calls (GameServerApi.cs) and keeps each account in memory
// and in the save folder (GameServerAccount.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class GameServer
{
	// The client's own version (DataManager.m_strVersion) and the version of the one assets zip.
	public const string ClientVersion = "1.0.0.1";
	public const string AssetsZipPath = "assets/Assets1.zip";

	public int Port { get; private set; }
	public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

	// The newest app version that get_assets.php announces ("appver"); newer than the client's = "needs update".
	public string NewestAppVersion { get; set; }
	// Seconds for one energy point to come back.
	public int EnergyRecoverSeconds { get; set; }

	readonly object m_Lock = new object();
	readonly Dictionary<string, int> m_FailNext = new Dictionary<string, int>();
	HttpListener m_Listener;
	Thread m_Thread;

	public GameServer()
	{
		NewestAppVersion = ClientVersion;
		EnergyRecoverSeconds = 1800;
		LoadData();
		LoadAccounts();
	}

	// Starts listening on 127.0.0.1:port; port 0 picks a free one.
	public void Start(int port = 0)
	{
		if (m_Listener != null)
		{
			throw new InvalidOperationException("GameServer already started on port " + Port);
		}
		for (int attempt = 0; ; attempt++)
		{
			int p = port != 0 ? port : FreePort();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
			try
			{
				listener.Start();
			}
			catch (Exception) when (port == 0 && attempt < 5)
			{
				listener.Close();
				continue;
			}
			m_Listener = listener;
			Port = p;
			break;
		}
		m_Thread = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
		m_Thread.Start(m_Listener);
		Log("started on " + Url);
	}

	public void Stop()
	{
		HttpListener listener = m_Listener;
		if (listener == null)
		{
			return;
		}
		m_Listener = null;
		try { listener.Stop(); listener.Close(); } catch (Exception) { }
		if (m_Thread != null && m_Thread != Thread.CurrentThread)
		{
			m_Thread.Join(2000);
		}
		m_Thread = null;
		Log("stopped");
	}

	// The next request to this endpoint ("minus_energy" or "minus_energy.php") answers {"status":"fail"};
	// called n times, the next n requests do.
	public void FailNext(string endpoint)
	{
		lock (m_Lock)
		{
			string name = EndpointName(endpoint);
			int n;
			m_FailNext.TryGetValue(name, out n);
			m_FailNext[name] = n + 1;
		}
	}

	static string EndpointName(string endpoint)
	{
		string name = endpoint.Trim().TrimStart('/');
		return name.EndsWith(".php") ? name : name + ".php";
	}

	static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	void Listen(object state)
	{
		HttpListener listener = (HttpListener)state;
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return; // stopped
			}
			ThreadPool.QueueUserWorkItem(Serve, context);
		}
	}

	void Serve(object state)
	{
		HttpListenerContext context = (HttpListenerContext)state;
		try
		{
			string path = context.Request.Url.AbsolutePath.TrimStart('/');
			if (path == AssetsZipPath)
			{
				byte[] zip = MakeAssetsZip();
				Log("GET /" + path + " -> zip of " + zip.Length + " bytes");
				Send(context, 200, "application/zip", zip);
				return;
			}
			Dictionary<string, string> form = ParseForm(context.Request.Url.Query.TrimStart('?'));
			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			foreach (KeyValuePair<string, string> pair in ParseForm(body))
			{
				form[pair.Key] = pair.Value;
			}
			int code;
			string answer = Answer(path, form, out code);
			Log(path + " " + Describe(form) + " -> " + (answer.Length > 300 ? answer.Substring(0, 300) + "..." : answer));
			Send(context, code, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(answer));
		}
		catch (Exception e)
		{
			Log("error " + e);
			try { Send(context, 500, "application/json", Encoding.UTF8.GetBytes("{\"status\":\"fail\"}")); } catch (Exception) { }
		}
	}

	static void Send(HttpListenerContext context, int code, string type, byte[] data)
	{
		context.Response.StatusCode = code;
		context.Response.ContentType = type;
		context.Response.ContentLength64 = data.Length;
		context.Response.OutputStream.Write(data, 0, data.Length);
		context.Response.OutputStream.Close();
		context.Response.Close();
	}

	// Answers one endpoint: the JSON text and the HTTP status code.
	string Answer(string path, Dictionary<string, string> form, out int code)
	{
		code = 200;
		lock (m_Lock)
		{
			JObject answer;
			string name = EndpointName(path);
			int n;
			if (m_FailNext.TryGetValue(name, out n) && n > 0)
			{
				m_FailNext[name] = n - 1;
				answer = Fail();
			}
			else
			{
				answer = Handle(name, form);
				if (answer == null)
				{
					code = 404;
					answer = Fail("unknown api");
				}
				SaveAccounts();
			}
			// Non-ASCII escaped as \uXXXX, as the PHP server's json_encode writes it.
			return JsonConvert.SerializeObject(answer, new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
		}
	}

	static Dictionary<string, string> ParseForm(string text)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string part in text.Split('&'))
		{
			if (part.Length == 0)
			{
				continue;
			}
			int eq = part.IndexOf('=');
			string key = eq < 0 ? part : part.Substring(0, eq);
			string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
			form[Unescape(key)] = Unescape(value);
		}
		return form;
	}

	static string Unescape(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}

	static string Describe(Dictionary<string, string> form)
	{
		StringBuilder sb = new StringBuilder();
		foreach (KeyValuePair<string, string> pair in form)
		{
			bool secret = pair.Key == "password" || pair.Key == "access_token" || pair.Key == "receipt_data";
			sb.Append(sb.Length == 0 ? "" : "&").Append(pair.Key).Append('=').Append(secret ? "***" : pair.Value);
		}
		return sb.ToString();
	}

	void Log(string message)
	{
		Console.WriteLine("[GameServer] " + message);
	}

	// The zip that get_assets.php lists: the files of <Application.dataPath>/EditorAsset/File, made anew
	// on each download (an empty zip when the folder is missing).
	static byte[] MakeAssetsZip()
	{
		string dir = Path.Combine(Path.Combine(UnityEngine.Application.dataPath, "EditorAsset"), "File");
		using (MemoryStream stream = new MemoryStream())
		{
			using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
			{
				if (Directory.Exists(dir))
				{
					string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
					Array.Sort(files, StringComparer.Ordinal);
					foreach (string file in files)
					{
						string entryName = file.Substring(dir.Length).TrimStart('/', '\\').Replace('\\', '/');
						using (Stream entry = zip.CreateEntry(entryName).Open())
						{
							byte[] data = File.ReadAllBytes(file);
							entry.Write(data, 0, data.Length);
						}
					}
				}
			}
			return stream.ToArray();
		}
	}

	// The data files in GameServer/Data, embedded in this assembly as "GameServer.Data.<file>".
	static JArray ReadData(string file)
	{
		using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GameServer.Data." + file))
		{
			if (stream == null)
			{
				throw new FileNotFoundException("GameServer data file not embedded: " + file);
			}
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
			{
				return JArray.Parse(reader.ReadToEnd());
			}
		}
	}
}
