// Stand-in for the engine's (Unity 4) Application: the platform the game is written for, its folders
// from settings (GAME_SAVE_PATH, GAME_DATA_PATH), and scene loading handed to the host (EngineHost.SceneLoader,
// at the end of the frame); Quit sets EngineHost.QuitRequested; OpenURL prints.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android
	}

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.Android;

		static string m_PersistentDataPath;
		static string m_DataPath;

		public static string persistentDataPath
		{
			get
			{
				if (m_PersistentDataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("GAME_SAVE_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OmiGame");
					}
					Directory.CreateDirectory(path);
					m_PersistentDataPath = Path.GetFullPath(path).TrimEnd('/');
				}
				return m_PersistentDataPath;
			}
		}

		public static string dataPath
		{
			get
			{
				if (m_DataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = FindSourceAssets();
					}
					m_DataPath = Path.GetFullPath(path).TrimEnd('/');
				}
				return m_DataPath;
			}
		}

		public static void LoadLevel(string name)
		{
			EngineHost.RequestLevel(name);
		}

		// Done once the scene is made, at the end of the frame.
		public static AsyncOperation LoadLevelAsync(string name)
		{
			return EngineHost.RequestLevel(name);
		}

		public static void OpenURL(string url)
		{
			Console.WriteLine("[engine] open url " + url);
		}

		public static void Quit()
		{
			Console.WriteLine("[engine] quit");
			EngineHost.QuitRequested = true;
		}

		// src/Assets of this checkout, looked for upward from the running program.
		static string FindSourceAssets()
		{
			foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "src", "Assets");
					if (Directory.Exists(candidate))
					{
						return candidate;
					}
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets");
		}
	}
}
