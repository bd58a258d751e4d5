/*
 * Loads a Facebook user's profile picture through FB.API into a UITexture, clearing the texture
 * first so an old picture never shows while the new one loads. Each request stores its query, and
 * the callback ignores any answer whose query no longer matches, so only the latest request's
 * picture is shown.
 */
using UnityEngine;

/// <summary>
/// 讀取Facebook好友的大頭照，放進同一物件上的UITexture (讀取失敗則留白)
/// </summary>
public class UrlImageLoader : MonoBehaviour
{
	public UITexture ImageTexture;

	private string m_strQuery;

	void Awake()
	{
		if (ImageTexture == null)
		{
			ImageTexture = GetComponent<UITexture>();
		}
	}

	public void ImageLoad(string fbUserId, int w, int h)
	{
		// Cleared before the id check, so an empty id also makes any pending answer be ignored.
		m_strQuery = null;
		if (ImageTexture != null)
		{
			ImageTexture.mainTexture = null;
		}
		if (string.IsNullOrEmpty(fbUserId))
		{
			return;
		}
		m_strQuery = "/" + fbUserId + "/picture?width=" + w + "&height=" + h;
		string query = m_strQuery;
		FB.API(query, Facebook.HttpMethod.GET, delegate(FBResult result) { OnImageLoaded(query, result); });
	}

	private void OnImageLoaded(string query, FBResult result)
	{
		//只顯示最後一次要求的圖
		if (!query.Equals(m_strQuery))
		{
			return;
		}
		if (result.Error == null && result.Texture != null)
		{
			if (ImageTexture != null)
			{
				ImageTexture.mainTexture = result.Texture;
			}
		}
		else if (DataManager.IsDebugMode)
		{
			print("ImageLoad error " + query + " " + result.Error);
		}
	}
}
