// Stand-in for NGUI's Localization: reads src/Assets/Resources/Localization.txt (a CSV: KEY, then one
// column per language name) and answers Get(key) in the current language, or the key itself; UILocalize (a
// label's text by key, set at Start and again on the OnLocalize message that a language change broadcasts).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Localization
{
	static string[] m_Languages;
	static Dictionary<string, string[]> m_Values;
	static string m_Language = "English";

	public static string language
	{
		get { return m_Language; }
		set { m_Language = value; }
	}

	public static string Get(string key)
	{
		Load();
		string[] values;
		int column = System.Array.IndexOf(m_Languages, m_Language);
		if (m_Values.TryGetValue(key, out values) && column > 0 && column < values.Length && values[column].Length > 0)
		{
			return values[column];
		}
		return key;
	}

	static void Load()
	{
		if (m_Values != null)
		{
			return;
		}
		m_Values = new Dictionary<string, string[]>();
		string[] lines = File.ReadAllLines(Path.Combine(Application.dataPath, "Resources/Localization.txt"));
		m_Languages = SplitCsv(lines[0]);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] values = SplitCsv(lines[i]);
			if (values.Length > 0 && values[0].Length > 0)
			{
				m_Values[values[0]] = values;
			}
		}
	}

	// One CSV line: fields split on commas, a field in double quotes may hold commas and "" for a quote;
	// \n in a field stands for a line break.
	static string[] SplitCsv(string line)
	{
		List<string> fields = new List<string>();
		System.Text.StringBuilder field = new System.Text.StringBuilder();
		bool quoted = false;
		for (int i = 0; i < line.Length; i++)
		{
			char c = line[i];
			if (quoted)
			{
				if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
				else if (c == '"') quoted = false;
				else field.Append(c);
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { fields.Add(field.ToString().Replace("\\n", "\n")); field.Length = 0; }
			else field.Append(c);
		}
		fields.Add(field.ToString().Replace("\\n", "\n"));
		return fields.ToArray();
	}
}

public class UILocalize : MonoBehaviour
{
	public string key;

	void Start()
	{
		OnLocalize();
	}

	void OnLocalize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label != null && !string.IsNullOrEmpty(key))
		{
			label.text = Localization.Get(key);
		}
	}
}
