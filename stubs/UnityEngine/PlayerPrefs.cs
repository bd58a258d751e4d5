// Stand-in for the engine's (Unity 4) PlayerPrefs: kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> m_Values;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				lock (typeof(PlayerPrefs))
				{
					if (m_Values == null)
					{
						m_Values = File.Exists(FilePath)
							? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
							: new Dictionary<string, object>();
					}
					return m_Values;
				}
			}
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is long ? (int)(long)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			lock (typeof(PlayerPrefs)) { Values[key] = value; }
		}

		public static void SetInt(string key, int value)
		{
			lock (typeof(PlayerPrefs)) { Values[key] = (long)value; }
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs))
			{
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
			}
		}
	}
}
