using UnityEngine;
using System.Collections;

/// <summary>
/// 讀取Facebook好友的大頭照，放進同一物件上的UITexture
/// </summary>
public class UrlImageLoader : MonoBehaviour
{
	public UITexture ImageTexture;

	private string m_strUrl;

	void Awake()
	{
		if (ImageTexture == null)
		{
			ImageTexture = GetComponent<UITexture>();
		}
	}

	public void ImageLoad(string fbUserId, int w, int h)
	{
		if (string.IsNullOrEmpty(fbUserId))
		{
			return;
		}
		m_strUrl = "https://graph.facebook.com/" + fbUserId + "/picture?width=" + w + "&height=" + h;
		StartCoroutine(LoadImage(m_strUrl));
	}

	IEnumerator LoadImage(string url)
	{
		WWW www = new WWW(url);
		yield return www;
		//只顯示最後一次要求的圖
		if (!url.Equals(m_strUrl))
		{
			yield break;
		}
		if (string.IsNullOrEmpty(www.error))
		{
			if (ImageTexture != null)
			{
				ImageTexture.mainTexture = www.texture;
			}
		}
		else if (DataManager.IsDebugMode)
		{
			print("ImageLoad error " + url + " " + www.error);
		}
	}
}
