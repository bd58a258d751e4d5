/*
 * Maps the UI culture name to a game language. A name starting with "ja" gives Japanese. A "zh"
 * name that contains Hant or ends in TW, HK or MO gives Chinese_T, as "zh-TW" does. Other "zh"
 * names give Chinese_S, and all else gives English.
 */
using System.Globalization;

/// <summary>
/// 裝置資訊: 語系取自系統的文化設定
/// </summary>
public class Device
{
	private static CultureInfo m_Culture;

	public static void Init()
	{
		m_Culture = CultureInfo.CurrentUICulture;
	}

	public static Native.Language GetDeviceLanguage()
	{
		if (m_Culture == null)
		{
			Init();
		}

		string strName = m_Culture.Name;
		if (strName.StartsWith("ja"))
		{
			return Native.Language.Japanese;
		}
		if (strName.StartsWith("zh"))
		{
			if (strName.Contains("Hant") || strName.EndsWith("TW") || strName.EndsWith("HK") || strName.EndsWith("MO"))
			{
				return Native.Language.Chinese_T;
			}
			return Native.Language.Chinese_S;
		}
		return Native.Language.English;
	}
}
