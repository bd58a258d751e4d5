/*
 * Fills one row of a collection book popup with a stage name, three collectible item icons and a
 * claim button, and passes clicks to the parent BookPopUpScript. SetUpData must run first, because
 * it stores the row index, parent and item keys that the click handlers send back. It looks up
 * each key's image name in DataManager's collection data and loads the textures from the area's
 * asset bundle, or from Resources when there is no bundle. Collected items are drawn fully opaque
 * with their button enabled, and uncollected items are dimmed to 0.4 alpha with their button
 * disabled.
 */
using UnityEngine;

public class BookObjScript : MonoBehaviour {
    /// <summary>
    /// PRESENT_GET enables the claim button. PRESENT_RECEIVE shows the open sprite, disabled. Any
    /// other state shows the cant sprite, disabled.
    /// </summary>
    public enum PRESENT_STATE {
        PRESENT_GET,
        PRESENT_CANT_GET,
        PRESENT_RECEIVE,
    }


    /// <summary>
    /// SetUpData indexes elements 0 to 2 directly, so both arrays need at least three entries.
    /// Items entries may be null; ItemButtons entries are not checked.
    /// </summary>
    public UITexture[] Items;
    public UIButton[] ItemButtons;

    public UIButton GetButton;
    public UISprite GetSprite;
    public StageNameScript StageNScript;

    /// <summary>
    /// Row index sent back to the parent when the claim button is clicked.
    /// </summary>
    int m_iIdx;
    BookPopUpScript m_BookScript;

    /// <summary>
    /// Item keys, not image names, kept for the Item*OnClick handlers.
    /// </summary>
    string strItem1 = "";
    string strItem2 = "";
    string strItem3 = "";

    public void SetUpData(int idx, int area, int stage, string item1, bool isCollect1, string item2, bool isCollect2, string item3, bool isCollect3, PRESENT_STATE state, BookPopUpScript parentScript)
    {
        // StageNScript is optional; it is cleared before the new name is set.
        if (StageNScript != null) {
            StageNScript.Clear();
            StageNScript.SetStageName(area, stage);
        }
        
        m_iIdx = idx;
        m_BookScript = parentScript;

        strItem1 = item1;
        strItem2 = item2;
        strItem3 = item3;

        // An image name stays string.Empty when its key is not in m_CollectionData.
        string strImage1 = string.Empty;
        string strImage2 = string.Empty;
        string strImage3 = string.Empty;

        if (DataManager.GetInstance().m_CollectionData.ContainsKey(item1))
        {
            strImage1 = DataManager.GetInstance().m_CollectionData[item1].m_strImageName;
        }

        if (DataManager.GetInstance().m_CollectionData.ContainsKey(item2))
        {
            strImage2 = DataManager.GetInstance().m_CollectionData[item2].m_strImageName;
        }

        if (DataManager.GetInstance().m_CollectionData.ContainsKey(item3))
        {
            strImage3 = DataManager.GetInstance().m_CollectionData[item3].m_strImageName;
        }

        ItemButtons[0].isEnabled = isCollect1;
        ItemButtons[1].isEnabled = isCollect2;
        ItemButtons[2].isEnabled = isCollect3;

		// Each area has its own bundle. For area 2 the path is m_strAssetsDataPath +
		// "Ingame2ImageBundle.unity3d". If no bundle is returned, each texture is loaded from
		// Resources under the same name.
		AssetBundle subAtlasBundle = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + area + "ImageBundle.unity3d");
		Texture t1 = (subAtlasBundle != null) ? subAtlasBundle.Load(strImage1, typeof(Texture)) as Texture : Resources.Load(strImage1, typeof(Texture)) as Texture;
        if (Items[0] != null)
        {
            Items[0].mainTexture = t1;
            if (!isCollect1)
            {
                Items[0].alpha = 0.4f;
            }
            else
            {
                Items[0].alpha = 1.0f;
            }
        }

		Texture t2 = (subAtlasBundle != null) ? subAtlasBundle.Load(strImage2, typeof(Texture)) as Texture : Resources.Load(strImage2, typeof(Texture)) as Texture;
		if (Items[1] != null)
        {
            Items[1].mainTexture = t2;
            if (!isCollect2)
            {
                Items[1].alpha = 0.4f;
            }
            else
            {
                Items[1].alpha = 1.0f;
            }
        }

		Texture t3 = (subAtlasBundle != null) ? subAtlasBundle.Load(strImage3, typeof(Texture)) as Texture : Resources.Load(strImage3, typeof(Texture)) as Texture;
        if (Items[2] != null)
        {
            Items[2].mainTexture = t3;
            if (!isCollect3)
            {
                Items[2].alpha = 0.4f;
            }
            else
            {
                Items[2].alpha = 1.0f;
            }
        }
        // The button state is set from the state argument alone, separately from which items are
        // collected.
        SetButtonStatus(state);

    }

    /// <summary>
    /// In the two disabled states both sprites are set, so the button looks right while disabled.
    /// PRESENT_GET sets only normalSprite and leaves disabledSprite as the last state set it.
    /// </summary>
    public void SetButtonStatus(PRESENT_STATE state)
    {
        if (PRESENT_STATE.PRESENT_GET.Equals(state))
        {
            GetButton.normalSprite = "bookbutton_off";
            GetSprite.enabled = true;
            GetButton.isEnabled = true;
        }
        else if (PRESENT_STATE.PRESENT_RECEIVE.Equals(state))
        {
            GetButton.normalSprite = "bookbutton_open";
            GetButton.disabledSprite = "bookbutton_open";
            GetButton.isEnabled = false;
            GetSprite.enabled = false;
        }
        else
        {
            GetButton.normalSprite = "bookbutton_cant";
            GetButton.disabledSprite = "bookbutton_cant";
            GetButton.isEnabled = false;
            GetSprite.enabled = false;
        }
    }

    /// <summary>
    /// Does nothing until SetUpData has given this row a parent.
    /// </summary>
    public void GetButtonOnClick()
    {
        if (m_BookScript != null)
        {
            m_BookScript.CellGetButtonOnClick(m_iIdx);
        }
    }

    /// <summary>
    /// Sends the item key to the parent. The three handlers differ only in which stored key they
    /// send.
    /// </summary>
    public void Item1OnClick()
    {
        if (m_BookScript != null)
        {
            m_BookScript.ShowDisp(strItem1);
        }
    }
    public void Item2OnClick()
    {
        if (m_BookScript != null)
        {
            m_BookScript.ShowDisp(strItem2);
        }
    }
    public void Item3OnClick()
    {
        if (m_BookScript != null)
        {
            m_BookScript.ShowDisp(strItem3);
        }
    }

    
    
}
