/*
 * Loads up to two tool prefabs asynchronously and instantiates each under the scene objects
 * "tool1" and "tool2", then passes each one's usable flag to its EffectScript. Awake must run
 * before SetUpData, because it finds the two parent objects. Both prefabs come from the shared
 * in-game asset bundle when it is available, and from Resources otherwise. Tool 2 is requested
 * only after tool 1 has finished loading and been placed.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class EffectToolController : MonoBehaviour
{
    private GameObject m_Tool1;
    private GameObject m_Tool2;
    public string[] ToolId = new string[2];

    private void Awake()
    {
        m_Tool1 = GameObject.Find("tool1");
        m_Tool2 = GameObject.Find("tool2");
    }

    public void SetUpData(string tool1Id, bool canUse1, string tool2Id, bool canUse2)
    {
        // The coroutine starts if either id is non-empty, and each empty id is then skipped on its
        // own.
        if (!string.IsNullOrEmpty(tool1Id) || !string.IsNullOrEmpty(tool2Id))
        {
            StartCoroutine(ShowEffectTool(tool1Id, canUse1, tool2Id, canUse2));
        }
    }

    private IEnumerator ShowEffectTool(string tool1Id, bool canUse1, string tool2Id, bool canUse2)
    {
        // One lookup decides the source for both tools, so both loads come from the same place.
        var assetPrefab = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameSharePrefabBundle.unity3d");

        AsyncOperation rr1 = null;
        if (string.IsNullOrEmpty(tool1Id))
        {
            // no tool 1: nothing to load
        }
        else if (null != assetPrefab)
        {
            rr1 = assetPrefab.LoadAsync(tool1Id, typeof(GameObject));
        }
        else
        {
            rr1 = Resources.LoadAsync(tool1Id, typeof(GameObject));
        }

        // When tool 1 is skipped, rr1 is null and this yield only waits one frame.
        yield return rr1;

        if (null != rr1)
        {
            // The cast depends on the same assetPrefab test that chose the loader, so each `as`
            // cast matches the request type actually created.
            var tool1Asset = null != assetPrefab ? (rr1 as AssetBundleRequest).asset : (rr1 as ResourceRequest).asset;
            if (tool1Asset != null)
            {
                GameObject tool1 = NGUITools.AddChild(m_Tool1, (GameObject)tool1Asset);
                if (tool1 != null)
                {
                    EffectScript script = tool1.GetComponent<EffectScript>();
                    if (script != null)
                    {
                        script.SetCanClick(canUse1);
                    }
                }
            }
        }

        // Tool 2 repeats tool 1's steps with its own parent and flag.
        AsyncOperation rr2 = null;
        if (string.IsNullOrEmpty(tool2Id))
        {
            // no tool 2: nothing to load
        }
        else if (null != assetPrefab)
        {
            rr2 = assetPrefab.LoadAsync(tool2Id, typeof(GameObject));
        }
        else
        {
            rr2 = Resources.LoadAsync(tool2Id, typeof(GameObject));
        }

        yield return rr2;

        if (null != rr2)
        {
            var tool2Asset = null != assetPrefab ? (rr2 as AssetBundleRequest).asset : (rr2 as ResourceRequest).asset;
            if (tool2Asset != null)
            {
                GameObject tool2 = NGUITools.AddChild(m_Tool2, (GameObject)tool2Asset);
                if (tool2 != null)
                {
                    EffectScript script = tool2.GetComponent<EffectScript>();
                    if (script != null)
                    {
                        script.SetCanClick(canUse2);
                    }
                }
            }
        }
    }
}
