// The start: does the engine's part of running the game. Starts the server stand-in (unless GAME_LOGIN_HOST
// is set), loads the first scene and runs frames in real time, reading commands on standard input, one a line:
//   <object name> <method> [argument]   a tap: SendMessage to that active object, as its button would
//                                       (<name>#<n>: the n-th active object of that name, e.g. a list's row)
//   look                                the active objects, with each label's text and sprite or texture name
//   wait <seconds>                      runs frames
//   drag <object> <object> ...          Fire1 held with the mouse over each object in turn, then released
//   pause / resume                      the app sent to the background / back (OnApplicationPause)
//   quit
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Player
{
	static readonly Queue<string> m_Commands = new Queue<string>();
	static bool m_bInputClosed;

	public static int Main(string[] args)
	{
		GameServer server = StartServer();
		// the game's scripts, whose components the scenes and views name
		System.Reflection.Assembly.Load("Game");
		// Set before the first load, so that scene loads asked of the engine host also print their
		// "==" line and read Scenes/<name>.json.
		EngineHost.SceneLoader = LoadScene;
		LoadScene("LoginScene");

		// A background thread, so a ReadLine still blocked on standard input does not keep the
		// process alive once Main returns.
		Thread reader = new Thread(ReadInput);
		reader.IsBackground = true;
		reader.Start();

		while (!EngineHost.QuitRequested)
		{
			string command = null;
			// The queue and m_bInputClosed share one lock, so every line read before input closed
			// is still run before the loop ends.
			lock (m_Commands)
			{
				if (m_Commands.Count > 0)
				{
					command = m_Commands.Dequeue();
				}
				else if (m_bInputClosed)
				{
					break;
				}
			}
			// With no command waiting the game keeps running one frame at a time, so servers and
			// timers go on between commands.
			if (command == null)
			{
				RunFrames(1);
			}
			else if (!Execute(command.Trim()))
			{
				break;
			}
		}

		EngineHost.SendToAll("OnApplicationQuit", null);
		if (server != null)
		{
			server.Stop();
		}
		return 0;
	}

	// The server stand-in on a free loopback port, the login host pointed at it.
	public static GameServer StartServer()
	{
		if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_LOGIN_HOST")))
		{
			return null;
		}
		GameServer server = new GameServer();
		server.Start(0);
		// Set only after Start, when the port is known; only this process's environment changes.
		Environment.SetEnvironmentVariable("GAME_LOGIN_HOST", server.Url);
		return server;
	}

	// What the engine makes of a scene: the objects its scripts look up, from Scenes/<name>.json.
	public static void LoadScene(string name)
	{
		Console.WriteLine("== " + name);
		ViewLoader.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scenes", name + ".json"));
	}

	static void ReadInput()
	{
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			lock (m_Commands)
			{
				m_Commands.Enqueue(line);
			}
		}
		lock (m_Commands)
		{
			m_bInputClosed = true;
		}
	}

	// Frames at the engine's fixed frame time, paced in real time so that the servers can answer.
	public static void RunFrames(int count)
	{
		Stopwatch clock = Stopwatch.StartNew();
		// Stops early when a frame asks to quit.
		for (int i = 1; i <= count && !EngineHost.QuitRequested; i++)
		{
			EngineHost.Frame();
			// Sleep is measured against the total time due so far, not per frame, so a slow frame
			// is made up by shorter sleeps later. With a frame time of 0.02 s, frame 3 is due at
			// 60 ms; if 70 ms have passed, there is no sleep.
			int sleep = (int)(i * EngineHost.FrameTime * 1000f - clock.ElapsedMilliseconds);
			if (sleep > 0)
			{
				Thread.Sleep(sleep);
			}
		}
	}

	// One command; false for quit.
	public static bool Execute(string command)
	{
		// At most three parts, so a tap's argument keeps its inner spaces; repeated spaces are
		// ignored.
		string[] words = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		float seconds;
		if (words.Length == 0)
		{
			return true;
		}
		if (words[0] == "quit")
		{
			return false;
		}
		if (words[0] == "look")
		{
			Console.Write(Look());
		}
		else if (words[0] == "pause" || words[0] == "resume")
		{
			EngineHost.SendToAll("OnApplicationPause", words[0] == "pause");
			RunFrames(1);
		}
		else if (words[0] == "wait" && words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
		{
			// Rounds up: 0.05 s at 0.02 s a frame runs 3 frames. Zero or a negative time runs
			// none.
			RunFrames((int)Math.Ceiling(seconds / EngineHost.FrameTime));
		}
		else if (words[0] == "drag" && words.Length > 1)
		{
			// Split again from the whole command, because words holds only three parts and a drag
			// may name any number of objects.
			Drag(command.Substring(4).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
		}
		else if (words.Length > 1)
		{
			Tap(words[0], words[1], words.Length > 2 ? words[2] : null);
		}
		else
		{
			Console.WriteLine("? " + command);
		}
		return true;
	}

	public static void Tap(string objectName, string method, string argument)
	{
		GameObject target = Find(objectName);
		if (target == null)
		{
			Console.WriteLine("no active object " + objectName);
			return;
		}
		int number;
		// An argument that parses as an int is always sent as an int, so "5" can never reach a
		// method as a string.
		if (argument == null)
		{
			target.SendMessage(method);
		}
		else if (int.TryParse(argument, out number))
		{
			target.SendMessage(method, number);
		}
		else
		{
			target.SendMessage(method, argument);
		}
		// One frame, so the tap's effects show before the next command.
		RunFrames(1);
	}

	// An active object by name; "<name>#<n>" is the n-th active object of that name in the order `look` prints
	// them (the rows of a list share their view's name).
	public static GameObject Find(string objectName)
	{
		// The last '#' is used, so a name with an earlier '#' still works. When the text after it
		// is not a number, the whole text is looked up as a plain name.
		int hash = objectName.LastIndexOf('#');
		int n;
		if (hash < 0 || !int.TryParse(objectName.Substring(hash + 1), out n))
		{
			return GameObject.Find(objectName);
		}
		List<GameObject> found = new List<GameObject>();
		foreach (GameObject root in EngineHost.RootObjects())
		{
			Find(root.transform, objectName.Substring(0, hash), found);
		}
		// n counts from 1; out of range gives null.
		return n >= 1 && n <= found.Count ? found[n - 1] : null;
	}

	static void Find(Transform transform, string name, List<GameObject> found)
	{
		// An inactive object hides its whole subtree, as in Look, so numbering matches what look
		// prints.
		if (!EngineHost.IsActive(transform.gameObject))
		{
			return;
		}
		if (transform.gameObject.name == name)
		{
			found.Add(transform.gameObject);
		}
		for (int i = 0; i < transform.childCount; i++)
		{
			Find(transform.GetChild(i), name, found);
		}
	}

	// Fire1 held with the mouse over each object in turn, a frame each (the stand-in camera's screen is the
	// world), then released.
	public static void Drag(params string[] objectNames)
	{
		foreach (string objectName in objectNames)
		{
			GameObject target = GameObject.Find(objectName);
			if (target == null)
			{
				Console.WriteLine("no active object " + objectName);
				continue;
			}
			Input.SetMousePosition(target.transform.position);
			Input.SetButton("Fire1", true);
			RunFrames(1);
		}
		// Released even when no named object was found.
		Input.SetButton("Fire1", false);
		RunFrames(1);
	}

	public static string Look()
	{
		StringBuilder text = new StringBuilder();
		foreach (GameObject root in EngineHost.RootObjects())
		{
			Look(root.transform, 0, text);
		}
		return text.ToString();
	}

	static void Look(Transform transform, int depth, StringBuilder text)
	{
		GameObject obj = transform.gameObject;
		if (!EngineHost.IsActive(obj))
		{
			return;
		}
		// Two spaces for each level of depth.
		text.Append(new string(' ', depth * 2)).Append(obj.name);
		UILabel label = obj.GetComponent<UILabel>();
		if (label != null && label.enabled)
		{
			text.Append(" \"").Append(label.text).Append('"');
		}
		UISprite sprite = obj.GetComponent<UISprite>();
		if (sprite != null && sprite.enabled && !string.IsNullOrEmpty(sprite.spriteName))
		{
			text.Append(" [").Append(sprite.spriteName).Append(']');
		}
		UITexture texture = obj.GetComponent<UITexture>();
		if (texture != null && texture.enabled && texture.mainTexture != null)
		{
			text.Append(" [").Append(texture.mainTexture.name).Append(']');
		}
		text.AppendLine();
		for (int i = 0; i < transform.childCount; i++)
		{
			Look(transform.GetChild(i), depth + 1, text);
		}
	}
}
