/*
 * Keeps one loaded AssetBundle per file path, so a bundle is loaded once and fetched later by the
 * exact same path string. readAssetBundle loads synchronously from disk and then yields one frame.
 * A failed load is not cached, so a later call tries it again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 讀取並快取下載好的AssetBundle (以檔案路徑為key)
/// </summary>
public static class AssetBundleManager
{
	private static Dictionary<string, AssetBundle> m_AssetBundles = new Dictionary<string, AssetBundle>();

	/// <summary>
	/// 讀取路徑上的AssetBundle，已讀過的不再讀
	/// </summary>
	public static IEnumerator readAssetBundle(string path)
	{
		if (!m_AssetBundles.ContainsKey(path))
		{
			AssetBundle bundle = AssetBundle.CreateFromFile(path);
			if (bundle != null)
			{
				m_AssetBundles[path] = bundle;
			}
			else if (DataManager.IsDebugMode)
			{
				Debug.Log("readAssetBundle fail " + path);
			}
		}
		yield return null;
	}

	/// <summary>
	/// 取得已讀取的AssetBundle，沒有則為null
	/// </summary>
	public static AssetBundle getAssetBundle(string path)
	{
		AssetBundle bundle = null;
		if (path != null)
		{
			m_AssetBundles.TryGetValue(path, out bundle);
		}
		return bundle;
	}

	public static void Unload(string path, bool allObjects)
	{
		AssetBundle bundle = getAssetBundle(path);
		if (bundle != null)
		{
			bundle.Unload(allObjects);
			// The entry is removed after unloading, so a later readAssetBundle reloads the file
			// instead of finding the unloaded bundle.
			m_AssetBundles.Remove(path);
		}
	}

	public static void UnloadAllTrue()
	{
		foreach (AssetBundle bundle in m_AssetBundles.Values)
		{
			if (bundle != null)
			{
				bundle.Unload(true);
			}
		}
		m_AssetBundles.Clear();
	}
}
