/*
 * Replaces the texture of the UITexture on the same object with a Resources texture chosen by the
 * current Localization language, then resizes the widget to that texture's pixel size.
 */
using UnityEngine;

/// <summary>
/// 依語系換圖: key 加上 _tw/_cn/_jp/_en
/// </summary>
public class LocaleChangeTexture : MonoBehaviour
{
	public string key;

	void Start()
	{
		OnLocalize();
	}

	public void OnLocalize()
	{
		UITexture texture = GetComponent<UITexture>();
		if (texture == null || string.IsNullOrEmpty(key))
		{
			return;
		}

		string strKey = key;
		if (Localization.language.Equals("TraditionalChinese"))
		{
			strKey += "_tw";
		}
		else if (Localization.language.Equals("SimplifiedChinese"))
		{
			strKey += "_cn";
		}
		else if (Localization.language.Equals("Japanese"))
		{
			strKey += "_jp";
		}
		else
		{
			// Any language other than the three named ones falls back to English, so key "title"
			// loads "title_en".
			strKey += "_en";
		}

		texture.mainTexture = Resources.Load(strKey, typeof(Texture)) as Texture;
		texture.MakePixelPerfect();
	}
}
