using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("TestGameFramework", "Game.Tests")]

/// <summary>Before any test: the server stand-in started and the save folder set, as the player does.</summary>
public class TestGameFramework : Xunit.Sdk.XunitTestFramework
{
	public TestGameFramework(Xunit.Abstractions.IMessageSink messageSink) : base(messageSink)
	{
		// A fresh folder per run, so saves from other runs never mix in.
		Environment.SetEnvironmentVariable("GAME_SAVE_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
		// Reading Server starts it and sets GAME_LOGIN_HOST before any test runs.
		GameServer server = TestGame.Server;
	}
}

/// <summary>
/// What the engine and the player set up before the game runs: a save folder, the server stand-in on a
/// free loopback port with the login host pointed at it, and a fresh DataManager when a test needs one.
/// </summary>
public static class TestGame
{
	static GameServer m_Server;

	public static GameServer Server
	{
		get
		{
			// The lock keeps a single server per process.
			lock (typeof(TestGame))
			{
				if (m_Server == null)
				{
					m_Server = new GameServer();
					// Port 0 lets the OS pick a free port. The Url is only known after Start, so
					// the host is set after it.
					m_Server.Start(0);
					Environment.SetEnvironmentVariable("GAME_LOGIN_HOST", m_Server.Url);
				}
				return m_Server;
			}
		}
	}

	/// <summary>A new DataManager, as at the app's next start (saved PlayerPrefs stay).</summary>
	public static DataManager NewDataManager()
	{
		// Touching Server first makes sure the server runs and the host is set before the new
		// DataManager exists.
		GameServer server = Server;
		// The singleton is cleared by reflection, so this depends on the private field keeping the
		// name m_Instance.
		typeof(DataManager).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		return DataManager.GetInstance();
	}

	/// <summary>A request posted as the game posts it (with the login's token), its answer through the handler.</summary>
	public static ApiTaskHelper.APISTATE Post(DataManager data, string name, DataManager.DataCallbackDelegate handler, params string[] pairs)
	{
		// A missing token is sent as an empty value.
		System.Text.StringBuilder form = new System.Text.StringBuilder("token=" + Uri.EscapeDataString(data.m_strFENTATRAToken ?? string.Empty));
		// Pairs are read as name, value. An unpaired last name is dropped, and names are not
		// escaped.
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			form.Append("&" + pairs[i] + "=" + Uri.EscapeDataString(pairs[i + 1]));
		}
		return Wait<ApiTaskHelper.APISTATE>(done => new HttpRequestHelper().PostData(
			Server.Url + name, form.ToString(), (state, text) => done(state), handler));
	}

	/// <summary>Post, answered with success.</summary>
	public static void PostOk(DataManager data, string name, DataManager.DataCallbackDelegate handler, params string[] pairs)
	{
		Assert.Equal(ApiTaskHelper.APISTATE.API_STATE_SUCCESS, Post(data, name, handler, pairs));
	}

	/// <summary>Waits for a callback that the game's worker thread makes.</summary>
	public static T Wait<T>(Action<Action<T>> start)
	{
		T result = default(T);
		using (ManualResetEvent done = new ManualResetEvent(false))
		{
			// The callback may come on a worker thread. The result is written before the event is
			// set.
			start(value => { result = value; done.Set(); });
			// Fails after 15 s without a callback.
			Assert.True(done.WaitOne(15000), "no callback");
		}
		return result;
	}

	/// <summary>The app started anew on the scene, as the player starts it; with a new save when asked.</summary>
	public static DataManager StartScene(string scene, bool newSave)
	{
		EngineHost.Reset();
		if (newSave)
		{
			// A new save clears the login strings and the downloaded assets folder.
			PlayerPrefs.SetString("FENTATRAAccount", string.Empty);
			PlayerPrefs.SetString("FENTATRAPassword", string.Empty);
			PlayerPrefs.SetString("LoginType", string.Empty);
			string assets = Application.persistentDataPath + "/AssetsData";
			if (Directory.Exists(assets))
			{
				Directory.Delete(assets, true);
			}
		}
		DataManager data = NewDataManager();
		// Scene changes the game asks for go through the player's loader from here on.
		EngineHost.SceneLoader = Player.LoadScene;
		Player.LoadScene(scene);
		EngineHost.Frame();
		return data;
	}

	/// <summary>Runs frames until the condition holds.</summary>
	public static void RunUntil(Func<bool> condition, string what)
	{
		// 15 s of wall clock, not of game time.
		DateTime end = DateTime.Now.AddSeconds(15);
		while (!condition())
		{
			Assert.True(DateTime.Now < end, "never: " + what);
			EngineHost.Frame();
			// The short sleep lets worker threads answer between frames.
			Thread.Sleep(2);
		}
		// Frame exceptions are checked only once the condition holds.
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>A tap once the object shows, as the player sends it ("<name>#<n>" for the n-th of a name).</summary>
	public static void Tap(string objectName, string method, string argument = null)
	{
		RunUntil(() => Player.Find(objectName) != null, objectName);
		Player.Tap(objectName, method, argument);
	}

	/// <summary>Game time passing (frames without waiting on the clock).</summary>
	public static void Play(float seconds)
	{
		// The count rounds up. Were FrameTime 0.25, Play(0.5) would run 2 frames and Play(0.6) 3.
		for (int i = 0; i < seconds / EngineHost.FrameTime; i++)
		{
			EngineHost.Frame();
		}
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// What login and the map leave before a stage of area 1 (a guest with the day's award taken, the tools, the
	/// collections, the tip stages and the stages loaded; the stage chosen and the tools the condition box brings),
	/// then InGameScene prepared.
	/// </summary>
	public static DataManager StartStage(int stage, params string[] tools)
	{
		EngineHost.Reset();
		DataManager data = NewDataManager();
		PostOk(data, "guest_login.php", data.onLoginDone, "app_id", data.m_strAppId, "platform", "android", "language", "en");
		PostOk(data, "get_continue_days.php", data.onContinueDaysDone);
		PostOk(data, "get_tools.php", data.onToolsDataDone);
		PostOk(data, "get_collections.php", data.onCollectionsDone);
		PostOk(data, "get_stages.php", data.onGetStagesDataDone, "area", "1");
		// Both areas are loaded, as the map does, even though the stage is in area 1.
		PostOk(data, "get_stages.php", data.onGetStagesDataDone, "area", "2");
		data.LoadTipStageData(File.ReadAllText(Path.Combine(Application.dataPath, "EditorAsset/File/TipStages.txt")));
		data.m_iAreaId = 1;
		data.m_iStageId = stage;
		// Tools from an earlier stage in the same test must not carry over.
		data.m_BringTools.Clear();
		data.m_BringTools.AddRange(tools);
		Player.LoadScene("InGameScene");
		// The stage is ready once the splash is gone.
		RunUntil(() => !Shows("Splash"), "stage prepared");
		return data;
	}

	public static bool Shows(string name)
	{
		return GameObject.Find(name) != null;
	}

	public static string Text(string objectName, string labelPath)
	{
		return GameObject.Find(objectName).transform.FindChild(labelPath).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// A new guest, not signed in to Facebook, logged in on LoginScene as the player does (the guest boxes,
	/// the agreement, the day's award) and gone on to MenuScene, its map shown. setUp may change the
	/// server's account before the map asks for it.
	/// </summary>
	public static DataManager LoginAsGuestToMenu(Action<GameServer.Account> setUp = null)
	{
		// IsLoggedIn is set by reflection so every login starts as a guest.
		typeof(FB).GetProperty("IsLoggedIn").SetValue(null, false, null);
		DataManager data = StartScene("LoginScene", true);
		// Each entry names the object waited for, the object tapped and its method. The two
		// objects can differ.
		foreach (string[] tap in new[] { new[] { "LoginUI", "GameWorld", "GuestLogin" }, new[] { "PopUpBox(Clone)", "PopUpBox(Clone)", "RightButtonOnClick" },
			new[] { "PopUpBox(Clone)", "PopUpBox(Clone)", "RightButtonOnClick" }, new[] { "BigPopUpBox(Clone)", "BigPopUpBox(Clone)", "RightButtonOnClick" },
			new[] { "AdditiveLoginContent(Clone)", "AdditiveLoginContent(Clone)", "ConfirmOnClick" }, new[] { "Start", "GameWorld", "GoToMenuScene" } })
		{
			RunUntil(() => Shows(tap[0]), tap[0]);
			Player.Tap(tap[1], tap[2], null);
		}
		// setUp runs after login but before the map asks the server for the account.
		if (setUp != null)
		{
			setUp(Server.FindAccount(data.m_strFENTATRAToken));
		}
		RunUntilTheMap();
		return data;
	}

	/// <summary>Runs frames until MenuScene's map shows: its counts up, its loading panel gone.</summary>
	public static void RunUntilTheMap()
	{
		RunUntil(() => Shows("EnergyController") && !GameObject.Find("Loading").transform.FindChild("Panel").gameObject.activeSelf, "the map");
	}
}
