// Stand-in for the engine's (Unity 4) Resources and AssetBundle. A GameObject (or no type) loads the view file
// "<name>.json" from Application.dataPath/Resources (see ViewLoader) as a template that Instantiate copies;
// any other asset (Texture, AudioClip) is a blank placeholder of that name. An AssetBundle is opened from a
// file and holds no assets, so the callers fall back to Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance == null)
			{
				systemTypeInstance = typeof(GameObject);
			}
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (m_Cache.TryGetValue(key, out asset) && asset)
			{
				return asset;
			}
			if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object))
			{
				string file = ViewFile(path);
				if (!File.Exists(file))
				{
					Debug.Log("[engine] Resources.Load: no view " + file);
					return null;
				}
				asset = ViewLoader.LoadTemplate(file);
			}
			else if (typeof(Object).IsAssignableFrom(systemTypeInstance) && !typeof(Component).IsAssignableFrom(systemTypeInstance))
			{
				asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
				asset.name = Path.GetFileName(path);
			}
			else
			{
				return null;
			}
			m_Cache[key] = asset;
			return asset;
		}

		// Done at once; the asset is there when the coroutine resumes.
		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_Asset = Load(path, type);
			request.m_IsDone = true;
			return request;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation operation = new AsyncOperation();
			operation.m_IsDone = true;
			return operation;
		}

		internal static string ViewFile(string name)
		{
			return Path.Combine(Path.Combine(Application.dataPath, "Resources"), name + ".json");
		}

		internal static void ClearCache()
		{
			m_Cache.Clear();
		}
	}

	public sealed class AssetBundle : Object
	{
		// The bundle file at a path, or null when there is none.
		public static AssetBundle CreateFromFile(string path)
		{
			if (!File.Exists(path))
			{
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			bundle.name = Path.GetFileName(path);
			return bundle;
		}

		// A bundle here holds no assets.
		public Object Load(string name, Type type)
		{
			return null;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.m_IsDone = true;
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_Destroyed = true;
		}
	}
}
