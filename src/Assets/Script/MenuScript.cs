/*
 * Runs the main map menu scene: it builds one scrollable map panel per area, fills each panel's
 * stage spots from the player's progress, and keeps the energy, coin and diamond counters in sync
 * with server results. Start loads the map panels and then calls GetBigMapInfo. Each API callback
 * hands its result to HandleApiCallback with an ACTION_STATE value, and Update takes queued
 * messages from m_MsgQueue one per frame to act on them. A successful big-map result refreshes the
 * counters, starts the first-login check and places the stage spots. m_eActionState records the
 * step in progress, so retry popups and the FB login-and-bind chain know which call to repeat.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class MenuScript : ApiHandlerScene {
    /// <summary>
    /// Every script in this array is turned on at once when coins increase. CoinBling2 follows half
    /// a second later, and both groups are turned off five seconds after the start.
    /// </summary>
    public CoinBlingScript[] CoinBling1;
    public CoinBlingScript[] CoinBling2;

    public GoogleAnalyticsV3 GoogleAnalytics;
    private EnergyController EController;
    private ItemCountController CoinController;
    private ItemCountController DiamondController;
    /// <summary>
    /// Awake picks these two by the loop flag: a looping AudioSource becomes the background music
    /// and a non-looping one becomes the click sound. If several sources share a flag, the last one
    /// found wins.
    /// </summary>
    private AudioSource m_BackgroundMusic;
    private AudioSource m_ButtonClickSound;

    private GameObject[] m_MapObj;
    
    /// <summary>
    /// Set while a check_first_login request is outstanding, so that the call after the big-map
    /// result and the call on app resume cannot overlap. It is cleared in onCheckFirstLoginDone.
    /// </summary>
    private bool m_bGetContinueDaysBlock;

    //-----map scroll view-----
    private UIScrollView m_MapScrollView;
    /// <summary>
    /// The panel's clip offset x, read in Start before any saved offset is restored. MapOnClick
    /// uses it as the starting edge of the scroll range.
    /// </summary>
    private float m_fOriginalOffset;
    //----------
    private ACTION_STATE m_eActionState;
    /// <summary>
    /// Each value is cast to int and passed to HandleApiCallback, then read back from
    /// MsgData.iApiState in Update. PopUpBoxLeftButtonCallback also reads m_eActionState to choose
    /// which request a retry repeats.
    /// </summary>
    private enum ACTION_STATE {
        ACTION_GET_BIGMAP_INFO = 0,
        ACTION_GET_CONTINUE_DAYS,
        ACTION_CHECK_FIRST_LOGIN,
        ACTION_FB_SDK_LOGIN,
        ACTION_FB_BIND
    };
    protected override void Awake() {
        base.Awake();
        m_bGetContinueDaysBlock = false;
        EController = GameObject.Find("EnergyController").GetComponent<EnergyController>();
        CoinController = GameObject.Find("CoinController").GetComponent<ItemCountController>();
        DiamondController = GameObject.Find("DiamondController").GetComponent<ItemCountController>();
        // Only AudioSource components on this same GameObject are considered.
        AudioSource[] mySound = GetComponents<AudioSource>();
        if(mySound != null) {
            for(int i = 0; i < mySound.Length; ++i) {
                if(mySound[i] != null) {
                    if(!mySound[i].loop) {
                        m_ButtonClickSound = mySound[i];
                    }
                    else {
                        m_BackgroundMusic = mySound[i];
                    }
                }
            }
        }
        // Music starts only if both the saved setting and the component's enabled flag allow it.
        if(m_BackgroundMusic != null && DataManager.GetInstance().m_bMusicOn && m_BackgroundMusic.enabled) {
            m_BackgroundMusic.Play();
        }
        GameObject gameObj = GameObject.Find("MapScrollView");
        if(gameObj != null) {
            m_MapScrollView = gameObj.GetComponent<UIScrollView>();
        }
    }
    /// <summary>
    /// Runs as a coroutine, so each Resources or AssetBundle load is awaited before the next one
    /// begins. The map panels must exist before GetBigMapInfo is called, because the success path
    /// ends in SetUpStageSpot, which indexes m_MapObj.
    /// </summary>
    private IEnumerator Start() {
        if(!DataManager.IsInitDone) {
            DataManager.GetInstance();
        }
        DataManager.GetInstance().EditorInital();
        //read asset bundle
        ResourceRequest ll = Resources.LoadAsync("MapBG1", typeof(GameObject));
        yield return ll;
        ResourceRequest rr = Resources.LoadAsync("MapBG2", typeof(GameObject));
        yield return rr;
        if(ll != null && rr != null) {
            // m_MapObj holds one panel per area, in the same order as DataManager's m_Stages list.
            m_MapObj = new GameObject[DataManager.GetInstance().m_Stages.Count];
            GameObject Grid = GameObject.Find("Grid");
            if(Grid != null) {
                for(int i = 0; i < DataManager.GetInstance().m_Stages.Count; ++i) {
                    // The area's image bundle is read before its panel is made, so getAssetBundle
                    // below can return it. Areas are numbered from 1, so index 0 reads Map1.
                    yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Map" + (i + 1) + "ImageBundle.unity3d"));
                    GameObject map = null;
                    // Panels alternate between prefabs: even indexes (areas 1, 3, 5…) use MapBG1
                    // and odd indexes use MapBG2.
                    if((i % 2) == 0) {
                        map = NGUITools.AddChild(Grid, ll.asset as GameObject);
                    }
                    else {
                        map = NGUITools.AddChild(Grid, rr.asset as GameObject);
                    }
                    m_MapObj[i] = map;
                    MapAssetScript script = map.GetComponent<MapAssetScript>();
                    if(script != null) {
                        AssetBundle myLoadedAssetBundle = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Map" + (i + 1) + "ImageBundle.unity3d");
                        UnityEngine.Object asset = null;
                        // A texture named map_N in Resources takes priority. The asset bundle is
                        // tried only when that load gives no asset.
                        ResourceRequest bResource = Resources.LoadAsync("map_" + (i + 1), typeof(Texture));
                        yield return bResource;
                        if(bResource != null && bResource.asset != null) {
                            asset = bResource.asset;
                        } else if(myLoadedAssetBundle != null) {
                            AssetBundleRequest bRequest = myLoadedAssetBundle.LoadAsync("map_" + (i + 1), typeof(Texture));
                            yield return bRequest;
                            if(bRequest != null) {
                                if(bRequest.asset != null) {
                                    asset = bRequest.asset;
                                }
                            }
                        }
                        if(asset != null) {
                            if(script.MapBGTexture != null) {
                                script.MapBGTexture.mainTexture = asset as Texture;
                            }
                        }
                    }
                    // The grid is repositioned and the scroll view reset after each panel is
                    // added, so the layout stays left-pivoted as the content grows.
                    UIGrid gScript = Grid.GetComponent<UIGrid>();
                    if(gScript != null) {
                        gScript.Reposition();
                    }
                    if(m_MapScrollView != null) {
                        m_MapScrollView.contentPivot = UIWidget.Pivot.Left;
                        m_MapScrollView.ResetPosition();
                    }
                }
            }
        }
        if(m_MapScrollView != null) {
            m_fOriginalOffset = m_MapScrollView.panel.clipOffset.x;
            // A value of -1 means no offset has been saved yet. Otherwise the offset that
            // OnDestroy stored is restored. The transform is moved by minus x and the clip offset
            // by plus x, so the panel's content shows the same spot as before.
            if (DataManager.GetInstance().m_fMenuOffset != -1) {
                m_MapScrollView.transform.localPosition = new Vector3(-DataManager.GetInstance().m_fMenuOffset, 0, 0);
                m_MapScrollView.panel.clipOffset = new Vector2(DataManager.GetInstance().m_fMenuOffset, 0);
            }
        }
        // The login event and its PlayerPrefs markers are sent only once. The event label depends
        // on whether the saved login type is "FB".
        if(!DataManager.GetInstance().m_bHaveSendLogin) {
            DataManager.GoogleAnalyticTrackEvents(ref GoogleAnalytics, "登入", ("FB".Equals(DataManager.GetInstance().m_UserData.m_strLoginType)) ? "臉書帳號":"訪客帳號", string.Empty, 0L);
            DataManager.GetInstance().m_bHaveSendLogin = true;
            PlayerPrefs.SetString("FirstTimeUseApp", System.DateTime.Now.ToString());
            PlayerPrefs.SetInt("HaveSendLogin", 1);
            PlayerPrefs.Save();
        }
        // Sets the loading progress to zero and starts the big-map request. Its result reaches
        // Update through the message queue.
        GetBigMapInfo();
    }
    private void Update() {
        // Escape quits the app only when none of the four tagged popups is open. Otherwise it does
        // nothing here.
        if(Input.GetKeyDown(KeyCode.Escape)) {
            //back to exit
            if(GameObject.FindGameObjectWithTag("EnergyStore") == null &&
               GameObject.FindGameObjectWithTag("ConditionBox") == null &&
               GameObject.FindGameObjectWithTag("PopUpStore") == null &&
               GameObject.FindGameObjectWithTag("BookBox") == null) {
                Application.Quit();
            }
        }
        if(m_MsgQueue != null) {
            if(m_MsgQueue.Count > 0) {
                // Only one queued message is handled per frame.
                MessageData MsgData = m_MsgQueue.Dequeue();
                // Continue-days and first-login messages skip HandleApiUnSuccessState. If they
                // fail, they only fall through to ShowLoading(false) below.
                if(!ACTION_STATE.ACTION_GET_CONTINUE_DAYS.Equals((ACTION_STATE)MsgData.iApiState) &&
                    !ACTION_STATE.ACTION_CHECK_FIRST_LOGIN.Equals((ACTION_STATE)MsgData.iApiState)) {
                    HandleApiUnSuccessState(ref MsgData);
                }

                if(ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(MsgData.eApiState)) {
                    if(ACTION_STATE.ACTION_GET_CONTINUE_DAYS.Equals((ACTION_STATE)MsgData.iApiState)) {
                        StartCoroutine(ShowAdditiveLoginContent());
                    }
                    else if(ACTION_STATE.ACTION_CHECK_FIRST_LOGIN.Equals((ACTION_STATE)MsgData.iApiState)) {
                        // The continue-days request is made only when the server data marks this
                        // as the first login.
                        if(DataManager.GetInstance().m_UserData.m_bFirstLogin) {
                            doGetContinueDays();
                        }
                    }
                    else if(ACTION_STATE.ACTION_GET_BIGMAP_INFO.Equals(m_eActionState)) {
                        // Seconds until the next energy point. It falls back to 300 when
                        // onBigMapInfoDone found no integer timeleft_to_add_energy in the
                        // response.
                        int iAddEnergyTime = 300;
                        if(MsgData.information != null) {
                            iAddEnergyTime = (int)(MsgData.information);
                        }
                        if(EController != null) {
                            EController.ResetEnergySetting(DataManager.GetInstance().m_UserData.m_iEnergyCount, iAddEnergyTime, true);
                        }
                        if(CoinController != null) {
                            CoinController.ResetCount(DataManager.GetInstance().m_UserData.m_iGoldCount);
                        }
                        if(DiamondController != null) {
                            DiamondController.ResetCount(DataManager.GetInstance().m_UserData.m_iDiamondCount);
                        }

                        LoadingProgress(1.0f);

                        // The first-login check and the placement of stage spots start only after
                        // the counters are refreshed from the new user data.
                        doCheckFirstLogin();
                        StartCoroutine(SetUpStageSpot());
                    }
                    else if(ACTION_STATE.ACTION_FB_BIND.Equals((ACTION_STATE)MsgData.iApiState)) {
                        LoadingProgress(0.5f);
                        DataManager.GetInstance().m_UserData.m_strLoginType = "FB";
                        PlayerPrefs.SetString("LoginType", "FB");
                        PlayerPrefs.Save();
                        DataManager.GoogleAnalyticTrackScreens(ref GoogleAnalytics, "訪客帳號轉臉書帳號");
                        StartCoroutine(RestartBigMap());
                    }
                }
                else {
                    // Any failed result only hides the loading display here.
                    ShowLoading(false);
                }
            }
        }
    }
    /// <summary>
    /// Reloads MenuScene itself. OnDestroy on this instance saves the scroll offset, so the new
    /// instance restores the same position.
    /// </summary>
    private IEnumerator RestartBigMap() {
        AsyncOperation ar = Application.LoadLevelAsync("MenuScene");
        yield return ar;
        LoadingProgress(1.0f);
        ShowLoading(false);
    }
    
    /// <summary>
    /// Any open continue-days box is destroyed before the login-reward content is added. The
    /// counters are then refreshed, since that data may have changed the gold and diamond totals.
    /// </summary>
    private IEnumerator ShowAdditiveLoginContent() {
        GameObject box = GameObject.FindGameObjectWithTag("ContinueDaysBox");
        if(box != null) {
            Destroy(box);
        }
        ResourceRequest rr = Resources.LoadAsync("AdditiveLoginContent", typeof(GameObject));
        yield return rr;
        if(rr != null) {
            GameObject GameObj = NGUITools.AddChild(this.gameObject, (GameObject)rr.asset);
            if(GameObj != null) {
                AdditiveLoginContentScript script = GameObj.GetComponent<AdditiveLoginContentScript>();
                if(script != null) {
                    script.SetUpContentData(null);
                }
            }
        }
        CoinController.ResetCount(DataManager.GetInstance().m_UserData.m_iGoldCount);
        DiamondController.ResetCount(DataManager.GetInstance().m_UserData.m_iDiamondCount);
    }
    void OnDestroy() {
        // Saves the scroll offset for the next load of this scene, where Start reads it back as
        // m_fMenuOffset. The asset bundles and unused resources are then unloaded.
        DataManager.GetInstance().m_fMenuOffset = m_MapScrollView.panel.clipOffset.x;
        AssetBundleManager.UnloadAllTrue();
        Resources.UnloadUnusedAssets();
    }
    //play button click
    public void StageItemOnClickMakeSound() {
        if(m_ButtonClickSound != null && DataManager.GetInstance().m_bSoundOn && m_ButtonClickSound.enabled) {
            m_ButtonClickSound.Play();
        }
    }
    //reload bigmap data
    public void ReloadBigMapData() {
        GetBigMapInfo();
    }
    //api getbigmapinfo
    private void GetBigMapInfo() {
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_GET_BIGMAP_INFO;
        // Two callbacks are passed: this scene's onBigMapInfoDone and DataManager's
        // onBigMapInfoDone, together with the redirect URL, port and token that DataManager holds.
        doGetBigMapInfoTask(new ApiTaskHelper.CallbackDelegate(onBigMapInfoDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onBigMapInfoDone),
                            DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
    }
    /// <summary>
    /// Pulls only user.timeleft_to_add_energy out of the response. Each level is checked before it
    /// is read, so a missing key, a wrong type or a status other than "ok" leaves oResult null, and
    /// Update then uses its default.
    /// </summary>
    private void onBigMapInfoDone(ApiTaskHelper.APISTATE eApiStatus, string strResult) {
        System.Object oResult = null;
        if(ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus)) {
            JsonData jsonAPIResult = JsonMapper.ToObject<JsonData>(strResult);
            if(jsonAPIResult != null) {
                if(jsonAPIResult.IsObject) {
                    IDictionary jObj = jsonAPIResult as IDictionary;
                    if(jObj != null) {
                        if(jObj.Contains("status")) {
                            // The status must be a JSON string equal to "ok". A numeric or missing
                            // status skips the energy timer.
                            if(jsonAPIResult["status"].IsString && "ok".Equals(jsonAPIResult["status"].ToString())) {
                                if(jObj.Contains("user")) {
                                    if(jsonAPIResult["user"].IsObject) {
                                        IDictionary jsonUser = jsonAPIResult["user"] as IDictionary;
                                        if(jsonUser != null) {
                                            if(jsonUser.Contains("timeleft_to_add_energy")) {
                                                if(jsonAPIResult["user"]["timeleft_to_add_energy"].IsInt) {
                                                    oResult = (int)jsonAPIResult["user"]["timeleft_to_add_energy"];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Passes the current action state so that Update's big-map branch picks up this result.
        HandleApiCallback((int)m_eActionState, eApiStatus, strResult, oResult);
    }
    //show map item on big map
    private IEnumerator SetUpStageSpot() {
        // Areas are counted from 1 to match m_iCurArea, so m_MapObj and m_Stages are read at i -
        // 1.
        for(int i = 1; i <= m_MapObj.Length; ++i) {
            yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Map" + i + "ImageBundle.unity3d"));
            MapAssetScript MapScript = m_MapObj[i - 1].GetComponent<MapAssetScript>();
            if(MapScript != null) {
                SingleStageData[] stageData = new SingleStageData[DataManager.GetInstance().m_Stages[i - 1].Count];
                for(int j = 0; j < stageData.Length; ++j) {
                    StageData rData = DataManager.GetInstance().m_Stages[i - 1][j];
                    // A stage is a finished record when its area is below the current area, or
                    // when it is in the current area at an index below m_iCurStage. Example: with
                    // area 2 and stage 5, all of area 1 and stages 0–4 of area 2 become records.
                    if((i < DataManager.GetInstance().m_UserData.m_iCurArea) ||
                       ((i == DataManager.GetInstance().m_UserData.m_iCurArea) && (j < DataManager.GetInstance().m_UserData.m_iCurStage))) {
                        stageData[j] = new SingleStageData(
                            rData.m_strStageType,
                            StageSpotScript.STAGESTATUS.STATUS_RECORD,
                            rData.m_iEvaluate
                            );
                    }
                    else if((((i == DataManager.GetInstance().m_UserData.m_iCurArea) || ((DataManager.GetInstance().m_UserData.m_iCurArea == 0) && (i == 1))) && (j == DataManager.GetInstance().m_UserData.m_iCurStage)) ||
                            ((i == (DataManager.GetInstance().m_UserData.m_iCurArea + 1)) && (DataManager.GetInstance().m_UserData.m_iCurStage == 20) && (j == 0))) {
                        // A stage is open when it is at index m_iCurStage in the current area (or
                        // in area 1 when the current area is 0). When m_iCurStage is 20, the first
                        // stage of the next area is also open. Example: area 2 and stage 20 opens
                        // area 3 at index 0.
                        stageData[j] = new SingleStageData(
                            rData.m_strStageType,
                            StageSpotScript.STAGESTATUS.STATUS_OPEN,
                            0
                            );
                    }
                    else {
                        // Every other stage is closed, with an evaluation of 0.
                        stageData[j] = new SingleStageData(
                            rData.m_strStageType,
                            StageSpotScript.STAGESTATUS.STATUS_CLOSE,
                            0
                            );
                    }
                    // Spots on the panel are matched to stage data by index j. A null slot leaves
                    // that stage without a spot or friend markers.
                    if(MapScript.m_StageData[j] != null) {
                        MapScript.m_StageData[j].AreaIdx = i;
                        MapScript.m_StageData[j].StageIdx = j + 1;
                        MapScript.m_StageData[j].SetUpData(stageData[j].m_strType, stageData[j].m_eStatus, stageData[j].m_iEvaluate);
                        // Friend progress is keyed as area-stage from the stage data, for example
                        // "2-5".
                        string fKey = rData.m_iArea + "-" + rData.m_iStage;
                        if(DataManager.GetInstance().m_FriendProgress.ContainsKey(fKey)) {
                            ResourceRequest fMapObj = Resources.LoadAsync("FriendProgress", typeof(GameObject));
                            yield return fMapObj;
                            if(fMapObj != null) {
                                if(fMapObj.asset != null) {
                                    // One FriendProgress marker is added under the stage spot for
                                    // each friend in the list for this key.
                                    for(int k = 0; k < DataManager.GetInstance().m_FriendProgress[fKey].Count; ++k) {
                                        FriendProgressData fData = DataManager.GetInstance().m_FriendProgress[fKey][k];
                                        GameObject fSpot = NGUITools.AddChild(MapScript.m_StageData[j].gameObject, fMapObj.asset as GameObject);
                                        if(fSpot != null) {
                                            // Markers step left by 15 per friend and repeat every
                                            // four friends. On an open stage, friends 0–3 are
                                            // placed at -185, -200, -215 and -230, and friend 4
                                            // returns to -185. On other stages the steps are 15,
                                            // 0, -15 and -30. All markers sit at a height of 130.
                                            float _x = 0;
                                            bool isUserStage = false;
                                            if(StageSpotScript.STAGESTATUS.STATUS_OPEN.Equals(stageData[j].m_eStatus)) {
                                                _x = -185;
                                                if((k % 4) == 1) {
                                                    _x = -200;
                                                }
                                                else if((k % 4) == 2) {
                                                    _x = -215;
                                                }
                                                else if((k % 4) == 3) {
                                                    _x = -230;
                                                }
                                                // isUserStage is true only for markers on the stage
                                                // that is currently open.
                                                isUserStage = true;
                                            }
                                            else {
                                                _x = 15;
                                                if((k % 4) == 1) {
                                                    _x = 0;
                                                }
                                                else if((k % 4) == 2) {
                                                    _x = -15;
                                                }
                                                else if((k % 4) == 3) {
                                                    _x = -30;
                                                }
                                            }
                                            fSpot.transform.localPosition = new Vector3(_x, 130, 0);
                                            FriendProgress fScript = fSpot.GetComponent<FriendProgress>();
                                            if(fScript != null) {
                                                fScript.SetUpData(fData.m_strFBId, isUserStage);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // The loading display is hidden only after every area has been processed.
        ShowLoading(false);
    }
    //call by energy fill button
    public void EnergyRecovery(int diamondCount) {
        // Fills energy and sets the diamond count to the new total passed in by the caller.
        EController.EnergyFill();
        DiamondController.ResetCount(diamondCount);
    }
    //call by energy controller
    public void RefreshEnergy() {
        EController.ResetEnergyInfo();
    }
    public void IncreaseCoin(int coinCount, int diamondCount) {
        // The bling animation runs as its own coroutine, so both counters are updated right away.
        StartCoroutine(CoinBlinging());
        CoinController.ResetCount(coinCount);
        DiamondController.ResetCount(diamondCount);
    }
    /// <summary>
    /// CoinBling1 lights at once and CoinBling2 at 0.5 seconds, then both go dark at 5 seconds.
    /// </summary>
    private IEnumerator CoinBlinging() {
        if(CoinBling1 != null && CoinBling1.Length > 0) {
            for(int i = 0; i < CoinBling1.Length; ++i) {
                if(CoinBling1[i] != null) {
                    CoinBling1[i].TurnOn();
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
        if(CoinBling2 != null && CoinBling2.Length > 0) {
            for(int i = 0; i < CoinBling2.Length; ++i) {
                if(CoinBling2[i] != null) {
                    CoinBling2[i].TurnOn();
                }
            }
        }
        yield return new WaitForSeconds(4.5f);
        if(CoinBling1 != null && CoinBling1.Length > 0) {
            for(int i = 0; i < CoinBling1.Length; ++i) {
                if(CoinBling1[i] != null) {
                    CoinBling1[i].TurnOff();
                }
            }
        }
        if(CoinBling2 != null && CoinBling2.Length > 0) {
            for(int i = 0; i < CoinBling2.Length; ++i) {
                if(CoinBling2[i] != null) {
                    CoinBling2[i].TurnOff();
                }
            }
        }
    }
    public void IncreaseDiamond(int diamondCount) {
        DiamondController.ResetCount(diamondCount);
    }

    /// <summary>
    /// Holds one stage's type, status and evaluation as chosen in SetUpStageSpot before they are
    /// applied to the spot.
    /// </summary>
    private class SingleStageData {
        public string m_strType;
        public StageSpotScript.STAGESTATUS m_eStatus;
        public int m_iEvaluate;
        public SingleStageData(string type, StageSpotScript.STAGESTATUS status, int evaluate) {
            m_strType = type;
            m_eStatus = status;
            m_iEvaluate = evaluate;
        }
    }
    #region friend on click
    public void FriendOnClick() {
        // Users who are not logged in with FB get a popup. Its left button leads to
        // PopUpBoxLeftButtonCallback, which starts FBSDKLogin because the state is set here first.
        if(!"FB".Equals(DataManager.GetInstance().m_UserData.m_strLoginType)) {
            m_eActionState = ACTION_STATE.ACTION_FB_SDK_LOGIN;
            PopUpBoxHandler.OpenPopUpNotFBBox(true, gameObject, null, this);
        }
        else {
            StartCoroutine(ShowRequestFromFriendPopUp());
        }
    }
    IEnumerator FBSDKLogin() {
        LoadingProgress(0f);
        yield return new WaitForSeconds(0.2f);
        m_eActionState = ACTION_STATE.ACTION_FB_SDK_LOGIN;
        // The FB SDK is initialised only once. On the first call, login starts from the init
        // callback.
        if(!FB.IsInitialized) {
            FB.Init(this.doFBSDKLogin, null, null);
        }
        else {
            doFBSDKLogin();
        }
    }
    private void doFBSDKLogin() {
        FB.Login("read_stream,publish_stream,user_checkins,friends_checkins,publish_checkins,email,user_friends", OnFBLoginCallback);
    }
    /// <summary>
    /// On an error or a login that did not happen, a retry box opens while m_eActionState is still
    /// ACTION_FB_SDK_LOGIN, so retrying runs FBSDKLogin again.
    /// </summary>
    private void OnFBLoginCallback(FBResult result) {
        if(result.Error != null) {
            print("fb has error occur " + result.Error);
            PopUpBoxHandler.OpenRetryMessageBox(true, gameObject, Localization.Get("UnknownErrorMsg"), this);
            ShowLoading(false);
        }
        else if(!FB.IsLoggedIn) {
            if(DataManager.IsDebugMode)
                print("fb is not login");
            PopUpBoxHandler.OpenRetryMessageBox(true, gameObject, Localization.Get("UnknownErrorMsg"), this);
            ShowLoading(false);
        }
        else {
            if(DataManager.IsDebugMode)
                print("OnFBLoginCallback " + result.Text + " UserId " + FB.UserId);
            // The FB user id and access token are stored before the bind request, which sends that
            // token.
            DataManager.GetInstance().m_UserData.m_strFBUserId = FB.UserId;
            DataManager.GetInstance().m_UserData.m_strAccessToken = FB.AccessToken;
            DoFBBind();
        }
    }
    private void DoFBBind() {
        LoadingProgress(0.5f);
        m_eActionState = ACTION_STATE.ACTION_FB_BIND;

        // Binding uses the app id, token, the fixed values "1" and "fb", and the FB access token.
        // Update handles success by reloading the scene.
        doFBBindTask(new ApiTaskHelper.CallbackDelegate(onFBBindDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onFBBindDone), DataManager.GetInstance().m_strAppId, DataManager.GetInstance().m_strFENTATRAToken, "1", "fb", DataManager.GetInstance().m_UserData.m_strAccessToken);
    }
    private void onFBBindDone(ApiTaskHelper.APISTATE eApiStatus, string strResult) {
        // Only the status is forwarded, with no result text or payload.
        HandleApiCallback((int)m_eActionState, eApiStatus, null, null);
    }
    /// <summary>
    /// Opens the store popup in its friend mode.
    /// </summary>
    IEnumerator ShowRequestFromFriendPopUp() {
        LoadingProgress(0f);

        ResourceRequest rr = Resources.LoadAsync("PopUpStore", typeof(GameObject));
        yield return rr;
        if(rr != null) {
            GameObject GameObj = NGUITools.AddChild(this.gameObject, (GameObject)rr.asset);
            PopUpStoreScript script = GameObj.GetComponent<PopUpStoreScript>();
            if(script != null) {
                script.SetInformation(PopUpStoreScript.POPUPTYPE.TYPE_FRIEND, 0);
            }
        }
    }
    #endregion

    #region Book info
    /// <summary>
    /// Shows loading progress at zero before the book popup prefab is loaded.
    /// </summary>
    public void BookOnClick() {
        LoadingProgress(0f);
        StartCoroutine(ShowBookPopUp());
    }
    IEnumerator ShowBookPopUp() {
        ResourceRequest rr = Resources.LoadAsync("BookPopUp", typeof(GameObject));
        yield return rr;
        if(rr != null) {
            NGUITools.AddChild(this.gameObject, (GameObject)rr.asset);
        }
    }
    #endregion

    #region setting box
    public void OptionOnClick() {
        LoadingProgress(0.5f);
        StartCoroutine(ShowSettingBox());
    }
    /// <summary>
    /// Scrolls the map toward the object tagged Player. When there is none, it scrolls only in the
    /// case where the player has finished the last area.
    /// </summary>
    public void MapOnClick() {
        if(m_MapScrollView != null) {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if(player != null) {
                Vector3 scrollPos = -m_MapScrollView.panel.cachedTransform.InverseTransformPoint(player.transform.position);
                scrollPos.y = m_MapScrollView.panel.cachedTransform.localPosition.y;
                // The scroll range runs from -m_fOriginalOffset to that value minus (areas - 1) ×
                // 960 × 6. Example: with an offset of 0 and 3 areas, targets between -11520 and 0
                // (0 excluded) are used as they are. Anything below -11520 is clamped to -11520,
                // and anything at or above 0 leaves the view unmoved.
                if((scrollPos.x < -m_fOriginalOffset) && (scrollPos.x >= -(-m_fOriginalOffset + ((DataManager.GetInstance().m_Stages.Count - 1) * 960 * 6)))) {
                    SpringPanel.Begin(m_MapScrollView.panel.gameObject, scrollPos, 6f);
                }
                else if(scrollPos.x < -(-m_fOriginalOffset + ((DataManager.GetInstance().m_Stages.Count - 1) * 960 * 6))) {
                    SpringPanel.Begin(m_MapScrollView.panel.gameObject, new Vector3(-(-m_fOriginalOffset + ((DataManager.GetInstance().m_Stages.Count - 1) * 960 * 6)), 0, 0), 6f);
                }
            }
            else {
                // With no player marker, the view jumps to the far end only when the current area
                // is the last one and the current stage is 20.
                if((DataManager.GetInstance().m_UserData.m_iCurArea == DataManager.GetInstance().m_Stages.Count) && (DataManager.GetInstance().m_UserData.m_iCurStage == 20)) {
                    SpringPanel.Begin(m_MapScrollView.panel.gameObject, new Vector3(-(-m_fOriginalOffset + ((DataManager.GetInstance().m_Stages.Count - 1) * 960 * 6)), 0, 0), 6f);
                }
            }
        }
    }
    /// <summary>
    /// Shows full progress and waits one frame before the setting box is added and the loading
    /// display is hidden.
    /// </summary>
    IEnumerator ShowSettingBox() {
        ResourceRequest rr = Resources.LoadAsync("SettingBox", typeof(GameObject));
        yield return rr;
        LoadingProgress(1f);
        yield return null;
        if(rr != null) {
            NGUITools.AddChild(this.gameObject, (GameObject)rr.asset);
        }
        ShowLoading(false);
    }
    #endregion
    #region request a continue day block point
    //api check_first_login
    private void doCheckFirstLogin() {
        // If a check is already in flight, the call is skipped and not queued.
        if(!m_bGetContinueDaysBlock) {
            m_bGetContinueDaysBlock = true;
            doCheckFirstLoginTask(new ApiTaskHelper.CallbackDelegate(onCheckFirstLoginDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onCheckFirstLoginDone),
                                  DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
        
        }
        
    }
    private void onCheckFirstLoginDone(ApiTaskHelper.APISTATE eApiStatus, string strResult) {
        HandleApiCallback((int)ACTION_STATE.ACTION_CHECK_FIRST_LOGIN, eApiStatus, strResult, null);
        // The block is cleared only after the result has been handed on, so a later resume can
        // check again.
        m_bGetContinueDaysBlock = false;
    }
    //api get_continue_days
    private void doGetContinueDays() {
        doGetContinueDaysTask(new ApiTaskHelper.CallbackDelegate(onContinueDaysDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onContinueDaysDone),
                              DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
    }
    private void onContinueDaysDone(ApiTaskHelper.APISTATE eApiStatus, string strResult) {
        HandleApiCallback((int)ACTION_STATE.ACTION_GET_CONTINUE_DAYS, eApiStatus, strResult, null);
    }
    #endregion

    /// <summary>
    /// When the app resumes from pause, another first-login check runs, which can trigger the
    /// continue-days reward.
    /// </summary>
    private void OnApplicationPause(bool pauseState) {
        if(!pauseState) {
            doCheckFirstLogin();
        }
    }

    #region virtual function
    public override void PopUpBoxLeftButtonCallback() {
        // A retry repeats whichever request m_eActionState names. Other states do nothing.
        if(ACTION_STATE.ACTION_GET_BIGMAP_INFO.Equals(m_eActionState)) {
            GetBigMapInfo();
        }
        else if(ACTION_STATE.ACTION_FB_SDK_LOGIN.Equals(m_eActionState)) {
            StartCoroutine(FBSDKLogin());
        }
        else if(ACTION_STATE.ACTION_FB_BIND.Equals(m_eActionState)) {
            DoFBBind();
        }
    }
    public override void PopUpBoxRightButtonCallback() {
        
    }
    public override void PopUpBoxCenterButtonCallback() {

    }
    #endregion
    #region music control
    /// <summary>
    /// Applies the saved music setting by enabling or disabling the looping source, and restarts
    /// playback when it is enabled.
    /// </summary>
    private void SetMusicOn() {
        if(m_BackgroundMusic != null) {
            m_BackgroundMusic.enabled = DataManager.GetInstance().m_bMusicOn;
            if(m_BackgroundMusic.enabled) {
                m_BackgroundMusic.Play();
            }
        }
    }
    /// <summary>
    /// Disabling the click source makes StageItemOnClickMakeSound skip playback, since that method
    /// checks the enabled flag.
    /// </summary>
    private void SetSoundOn() {
        if(m_ButtonClickSound != null) {
            m_ButtonClickSound.enabled = DataManager.GetInstance().m_bSoundOn;
        }
    }
    #endregion
}
