/*
 * Drives one stage node on an area map. SetUpData takes a stage type, a status and a star count,
 * and from them sets the node's marker colour, stars, name, route dots and boss art; a click then
 * opens the pass-condition popup for that stage. Awake must run before SetUpData, because
 * SetUpData reads the route sprite arrays that Awake fills from child objects. Assets load in
 * coroutines: the "Omi" prefab is placed under MainUser, and the boss texture comes from Resources
 * or an asset bundle. Area and stage positions are compared against the DataManager singleton's
 * stage list and the user's current area and stage.
 */
using UnityEngine;
using System.Collections;

public class StageSpotScript : MonoBehaviour
{
    public UIButton PointButton;

    public UISprite PointImage;

    public GameObject MainUser;

    public UITexture BossImage;

    public UISprite[] EvaluateStar;

    public int AreaIdx;

    public int StageIdx;

    public StageNameScript NameScript;

    public UISprite NumSprite;

    public GameObject RoutesParent;
    /// <summary>
    /// Filled in Awake with one entry per child of RoutesParent, in child order; an entry stays
    /// null when that child has no UISprite.
    /// </summary>
    private UISprite[] RoutesSprite;

    public GameObject NextRouteParent;
    /// <summary>
    /// Filled in Awake the same way from NextRouteParent's children; stays null when
    /// NextRouteParent is unset.
    /// </summary>
    private UISprite[] NextRouteSprite;

    /// <summary>
    /// Star count from SetUpData, used to fill the star sprites and passed on to the popup when the
    /// node is clicked.
    /// </summary>
    private int m_iEvaluate;

    /// <summary>
    /// Defaults to STATUS_CLOSE, the enum's first member, until SetUpData runs, so a click before
    /// setup does nothing.
    /// </summary>
    private STAGESTATUS m_eStageStatus;

    public enum STAGESTATUS
    {
        STATUS_CLOSE,
        STATUS_OPEN,
        STATUS_RECORD,
    }

    private BoxCollider m_BoxCollider;

    /// <summary>
    /// Caches the collider and route sprites so that SetUpData can be called right after the node
    /// is created.
    /// </summary>
    void Awake()
    {
        m_BoxCollider = GetComponent<BoxCollider>();

        if (RoutesParent != null)
        {
            RoutesSprite = new UISprite[RoutesParent.transform.childCount];
            for (int i = 0; i < RoutesParent.transform.childCount; i++)
            {
                if (RoutesParent.transform.GetChild(i) != null)
                {
                    GameObject tmpObj = RoutesParent.transform.GetChild(i).gameObject;
                    if (tmpObj != null)
                    {
                        RoutesSprite[i] = tmpObj.GetComponent<UISprite>();
                    }
                }
            }
        }

        if (NextRouteParent != null)
        {
            NextRouteSprite = new UISprite[NextRouteParent.transform.childCount];
            for (int i = 0; i < NextRouteParent.transform.childCount; i++)
            {
                if (NextRouteParent.transform.GetChild(i) != null)
                {
                    GameObject tmpObj = NextRouteParent.transform.GetChild(i).gameObject;
                    if (tmpObj != null)
                    {
                        NextRouteSprite[i] = tmpObj.GetComponent<UISprite>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A stageType of "B" gives a red marker on recorded stages and loads the boss image; any other
    /// value, null included, gives blue and no boss image.
    /// </summary>
    public void SetUpData(string stageType, STAGESTATUS status, int starCount = 0)
    {
        m_eStageStatus = status;

        m_iEvaluate = starCount;

        if (!STAGESTATUS.STATUS_CLOSE.Equals(m_eStageStatus))
        {
            // Recorded stage: shows stars and the stage name, and colours the marker by stage
            // type.
            if (STAGESTATUS.STATUS_RECORD.Equals(m_eStageStatus))
            {
                if (EvaluateStar != null && EvaluateStar.Length > 0)
                {
                    for (int i = 0; i < EvaluateStar.Length; i++)
                    {
                        // With starCount 2 and three star sprites, stars 0 and 1 get "map_star"
                        // and star 2 gets "map_star_no".
                        if (i < m_iEvaluate)
                        {
                            EvaluateStar[i].spriteName = "map_star";
                        }
                        else
                        {
                            EvaluateStar[i].spriteName = "map_star_no";
                        }

                        EvaluateStar[i].enabled = true;
                    }
                }

                if (NameScript != null)
                {
                    NameScript.SetStageName(AreaIdx, StageIdx);
                }

                if (PointButton != null)
                {
                    if ("B".Equals(stageType))
                    {
                        PointButton.normalSprite = "map_point_red";
                    }
                    else
                    {
                        PointButton.normalSprite = "map_point_blue";
                    }
                }
            }
            else if (STAGESTATUS.STATUS_OPEN.Equals(m_eStageStatus))
            {
                // Open stage: attaches the "Omi" prefab under MainUser and turns the marker green.
                StartCoroutine(LoadOmi());
                if (PointButton != null)
                {
                    PointButton.normalSprite = "map_point_green";
                }
            }

            //Last Stage
            if (AreaIdx == DataManager.GetInstance().m_Stages.Count && StageIdx == 20 && 
                DataManager.GetInstance().m_UserData.m_iCurArea == DataManager.GetInstance().m_Stages.Count && DataManager.GetInstance().m_UserData.m_iCurStage == 20)
            {
                // Runs when this node is stage 20 of the last area and the user's current area and
                // stage are that same stage, whether the node is Open or Record.
                StartCoroutine(LoadOmi());
            }
        }
        else
        {
            // A closed node loses its collider so it cannot be tapped; StageOnClick also checks
            // the status.
            if (m_BoxCollider != null)
            {
                m_BoxCollider.enabled = false;
            }
        }

        // The marker image is shown for every status, closed included.
        if (PointImage != null)
        {
            PointImage.enabled = true;
        }

        if (BossImage != null && "B".Equals(stageType))
        {
            StartCoroutine(LoadBossImage());
        }

        if (RoutesSprite != null)
        {
            // For closed stages the route dots are shown with the sprite they already have; for
            // any other status they are first switched to "mapwalkpoint_ya".
            if (STAGESTATUS.STATUS_CLOSE.Equals(m_eStageStatus))
            {
                for (int i = 0; i < RoutesSprite.Length; i++)
                {
                    if (RoutesSprite[i] != null)
                    {
                        RoutesSprite[i].enabled = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < RoutesSprite.Length; i++)
                {
                    if (RoutesSprite[i] != null)
                    {
                        RoutesSprite[i].spriteName = "mapwalkpoint_ya";
                        RoutesSprite[i].enabled = true;
                    }
                }
            }
        }

        // The last area (AreaIdx at or past the stage-list count) has no route onward, so its
        // next-route dots are hidden.
        if (AreaIdx >= DataManager.GetInstance().m_Stages.Count)
        {
            if (NextRouteSprite != null)
            {
                for (int i = 0; i < NextRouteSprite.Length; i++)
                {
                    if (NextRouteSprite[i] != null)
                    {
                        NextRouteSprite[i].enabled = false;
                    }
                }
            }
        }
        else if (AreaIdx < DataManager.GetInstance().m_UserData.m_iCurArea || 
                (AreaIdx == DataManager.GetInstance().m_UserData.m_iCurArea && DataManager.GetInstance().m_UserData.m_iCurStage == 20))
        {
            // Reached when the user is in a later area or on stage 20 of this area. For example,
            // AreaIdx 2 qualifies with a current area of 3, or with current area 2 and stage 20.
            // In any other case the dots are left as they were.
            if (NextRouteSprite != null)
            {
                for (int i = 0; i < NextRouteSprite.Length; i++)
                {
                    if (NextRouteSprite[i] != null)
                    {
                        NextRouteSprite[i].spriteName = "mapwalkpoint_ya";
                        NextRouteSprite[i].enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads the "Omi" prefab from Resources without blocking and adds it as a child of MainUser;
    /// if the asset or MainUser is missing, nothing is added.
    /// </summary>
    IEnumerator LoadOmi()
    {
        ResourceRequest rr = Resources.LoadAsync("Omi", typeof(GameObject));
        yield return rr;

        if (rr != null && rr.asset != null && MainUser != null)
        {
            NGUITools.AddChild(MainUser, rr.asset as GameObject);
        }
    }

    IEnumerator LoadBossImage()
    {
        // The bundle path is built from the asset data path and AreaIdx; for area 3 it ends in
        // "Map3ImageBundle.unity3d".
        yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Map" + AreaIdx + "ImageBundle.unity3d"));

        AssetBundle assetBundle = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Map" + AreaIdx + "ImageBundle.unity3d");

        Object bAsset = null;
        // The Resources texture "map_boss_<AreaIdx>" is tried first; the same name is only looked
        // up in the bundle when Resources has no such texture.
        ResourceRequest br = Resources.LoadAsync("map_boss_" + AreaIdx, typeof(Texture));
        yield return br;
        if (br != null && br.asset != null)
        {
            bAsset = br.asset;
        }
        else if (assetBundle != null)
        {
            AssetBundleRequest bar = assetBundle.LoadAsync("map_boss_" + AreaIdx, typeof(Texture));
            yield return bar;
            if (bar != null && bar.asset != null)
            {
                bAsset = bar.asset;
            }
        }
        // If neither source has the texture, BossImage keeps its current texture and enabled
        // state.
        if (bAsset != null)
        {
            if (BossImage != null)
            {
                BossImage.mainTexture = bAsset as Texture;
                BossImage.enabled = true;
            }
        }
    }

    public void StageOnClick()
    {
        // Only open or recorded stages react: they play the menu click sound, show the loading bar
        // and then load the popup.
        if (!STAGESTATUS.STATUS_CLOSE.Equals(m_eStageStatus))
        {
            GameObject gWorld = GameObject.Find("GameWorld");
            if (gWorld != null)
            {
                MenuScript menuScript = gWorld.GetComponent<MenuScript>();
                if (menuScript != null)
                {
                    menuScript.StageItemOnClickMakeSound();
                }
            }

            GameObject loadingBar = GameObject.FindGameObjectWithTag("Loading");
            if (loadingBar != null)
            {
                LoadingScript loadingScript = loadingBar.GetComponent<LoadingScript>();
                // The progress is set to 0 before the bar is shown.
                loadingScript.UpdateProgressBar(0f);
                loadingScript.SetVisibility(true);
            }

            StartCoroutine(ShowStageCondition());
        }
    }

    /// <summary>
    /// Loads the PassConditionPopUp prefab without blocking and creates it under GameWorld.
    /// </summary>
    IEnumerator ShowStageCondition()
    {
        ResourceRequest rr = Resources.LoadAsync("PassConditionPopUp", typeof(GameObject));
        yield return rr;

        if (rr != null)
        {
            GameObject parent = GameObject.Find("GameWorld");
            GameObject obj = NGUITools.AddChild(parent, (GameObject)rr.asset);
            PassConditionPopUp script = obj.GetComponent<PassConditionPopUp>();
            if (script != null)
            {
                // The popup receives this node's area, stage and star count.
                script.SetUpData(AreaIdx, StageIdx, m_iEvaluate);
            }
        }
    }
}
