/*
 * Runs the login scene: it checks the app version and asset list, downloads and unzips asset
 * archives, and logs the player in as a guest, with saved credentials or through Facebook. It then
 * fetches stage, tool, collection and tip data before showing the start button. Each network step
 * sets m_eActionState and calls a task method from ApiHandlerScene. Its callback either enqueues a
 * MessageData itself or passes the result to HandleApiCallback. Update takes one message per frame
 * and, by the current state, starts the next step. Pop-up button callbacks read the same state to
 * retry a failed step or to advance the guest and service-agreement dialogs, while tween callbacks
 * keep the light and background animations looping.
 */
#define DEBUG
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook;


public class LoginScript : ApiHandlerScene {
    /// <summary>
    /// Waypoints the light tween travels between in order, wrapping from the last back to the
    /// first; ResetLightPathAnim indexes it without checking, so it needs at least one element.
    /// </summary>
    public Transform[] LightPaths;
    public TweenTransform m_LightTweenTransform;
	public TweenAlpha mBlackAlpha;
    /// <summary>
    /// Index in LightPaths of the current leg's start point.
    /// </summary>
    private int m_iLightPathIdx;

    /// <summary>
    /// Values are cast to int and stored as MessageData.iApiState; the last three values mark
    /// dialog steps rather than server calls.
    /// </summary>
    private enum ACTION_STATE
    {
        ACTION_GET_ASSETS = 0,
        ACTION_DOWNLOAD_ZIP,
        ACTION_UNZIP_BUNDLE,
        ACTION_GUEST_LOGIN,
        ACTION_FB_SDK_LOGIN,
        ACTION_FB_LOGIN,
		ACTION_ACCOUNT_LOGIN,
        ACTION_GET_PRESENT,
        ACTION_GET_STAGES,
        ACTION_GET_TOOLS_DATA,
        ACTION_GET_COLLECTIONS_DATA,
		ACTION_GUEST_LOGIN_1,
		ACTION_GUEST_LOGIN_2,
		ACTION_SHOW_SERVICE_AGREEMENT,
    }

    /// <summary>
    /// The one step in progress, shared by Update, the API callbacks and the pop-up callbacks,
    /// which use it both to route a success and to pick what a retry reruns.
    /// </summary>
    private ACTION_STATE m_eActionState;
    private GameObject m_LoginUI;
	private GameObject m_ServiceAgreementBox;
    /// <summary>
    /// Number of download callbacks received so far; it is both the index of the next archive to
    /// fetch and the numerator of the download progress.
    /// </summary>
    private int m_iDownloadAssetsCount;
	/// <summary>
	/// Set from the version check in onAssetsDone; when true, Update opens the store pop-up and the
	/// login chain stops there.
	/// </summary>
	private bool m_bNeedUpdate;
	/// <summary>
	/// Highest N among files named "Map&lt;N&gt;..." in the assets folder, found after unzipping;
	/// stays 0 when nothing was unzipped, so only area 1 is fetched.
	/// </summary>
	private int m_iTotalAreaIdx;
	/// <summary>
	/// 1-based area passed to the stage request; raised by one after each successful stage fetch.
	/// </summary>
	private int m_iAreaIdx;
	/// <summary>
	/// True only for logins the player starts with a button; a successful Facebook SDK login then
	/// shows the service agreement before the server login. Automatic login through doLogin leaves
	/// it false.
	/// </summary>
	private bool m_bNeedServiceAgreement;
	/// <summary>
	/// Decides, when the agreement is accepted, whether doFBLogin or doGuestLogin runs.
	/// </summary>
	private bool m_bFBLoginProcess;
    /// <summary>
    /// Asset urls in the order the server listed them, so downloads can go by index; m_Assets maps
    /// the same urls to their versions, and Dictionary.Add throws on a url listed twice.
    /// </summary>
    private List<string> m_AssetsKey;
    private Dictionary<string, string> m_Assets;
    /// <summary>
    /// Url to local archive path; each entry is added with null before its download and filled in
    /// by the download callback.
    /// </summary>
    private Dictionary<string, string> m_ZipFiles;

    private GameObject m_BG1;
    private GameObject m_BG2;
    /// <summary>
    /// Counts finished background scrolls, cycling through 0 to 5.
    /// </summary>
    private int m_iBGScrollCount;
    private GameObject m_BGComponent;

    private GameObject m_StartButton;

	// Use this for initialization
	protected override void Awake () {
        base.Awake();

        // GameObject.Find returns null when no object has the name, which is why later code
        // null-checks m_LoginUI and m_StartButton.
        m_LoginUI = GameObject.Find("LoginUI");
        
    
        m_iDownloadAssetsCount = 0;
        m_ZipFiles = new Dictionary<string, string>();
        m_AssetsKey = new List<string>();
        m_Assets = new Dictionary<string, string>();

		m_iTotalAreaIdx = 0;
		// Areas are numbered from 1.
		m_iAreaIdx = 1;
		m_bFBLoginProcess = false;
		m_bNeedServiceAgreement = false;

        m_BG1 = GameObject.Find("bg1");
        m_BG2 = GameObject.Find("bg2");
        m_iBGScrollCount = 0;
        m_BGComponent = GameObject.Find("BG");

        m_StartButton = GameObject.Find("Start");

        m_iLightPathIdx = 0;
	}

    void Start()
    {
        // GetInstance is called here only for its effect, so the singleton exists before
        // EditorInitalDone runs.
        if (!DataManager.IsInitDone)
        {
            DataManager.GetInstance();
        }

        DataManager.GetInstance().EditorInitalDone();

        // The login UI and start button stay hidden until the asset and login steps decide what to
        // show.
        if (m_LoginUI != null)
        {
            m_LoginUI.SetActive(false);
        }

        if (m_StartButton != null)
        {
            m_StartButton.SetActive(false);
        }

		// Starts the endless light loop, then the asset check that begins the whole login chain.
		ResetLightPathAnim();
        doGetAssets();
    }

    /// <summary>
    /// Points the tween from the current waypoint to the next one and replays it; with 3 waypoints
    /// and index 2, it goes from LightPaths[2] to LightPaths[0].
    /// </summary>
    private void ResetLightPathAnim()
    {
        if (m_iLightPathIdx + 1 < LightPaths.Length)
        {
            m_LightTweenTransform.from = LightPaths[m_iLightPathIdx];
            m_LightTweenTransform.to = LightPaths[m_iLightPathIdx + 1];
        }
        else
        {
            m_LightTweenTransform.from = LightPaths[m_iLightPathIdx];
            m_LightTweenTransform.to = LightPaths[0];
        }
        m_LightTweenTransform.ResetToBeginning();
        m_LightTweenTransform.PlayForward();
    }

    /// <summary>
    /// Advances to the next leg, wrapping past the end back to 0, and restarts the tween, so
    /// calling this at the end of each leg keeps the light moving forever.
    /// </summary>
    public void LightAnimOnFinish()
    {
        m_iLightPathIdx++;

        if (m_iLightPathIdx >= LightPaths.Length)
        {
            m_iLightPathIdx = 0;
        }

        ResetLightPathAnim();
    }

    /// <summary>
    /// Marks the data manager as able to make purchases.
    /// </summary>
    private void billingSupportedEvent()
    {
        if (DataManager.IsDebugMode)
        {
            Debug.Log("billingSupportedEvent");
        }
        DataManager.GetInstance().m_bCanMakePurchase = true;
    }

    void OnDestroy()
    {
    }
   
    // Update is called once per frame
    void Update () {

        // Escape is also the Android back key, so back quits the app from this scene.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }

        // Messages are handled one per frame here, in the main loop, rather than inside the API
        // callbacks.
        if (m_MsgQueue != null && m_MsgQueue.Count > 0)
        {
            ApiHandlerScene.MessageData msgData = m_MsgQueue.Dequeue();
            HandleApiUnSuccessState(ref msgData);

            if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(msgData.eApiState))
            {
                if (ACTION_STATE.ACTION_GET_ASSETS.Equals(m_eActionState))
                {
					// A required update takes priority over downloads and login; only the store
					// pop-up is shown.
					if(m_bNeedUpdate)
					{
						 PopUpBoxHandler.OpenGoToStore(true, this.gameObject, this);
						 ShowLoading(false);
					}
					else if(m_Assets.Count > 0)
                    {
                        doDownloadAssetsZip();
                    }
                    else
                    {
                        doLogin();
                    }
                }
                else if (ACTION_STATE.ACTION_DOWNLOAD_ZIP.Equals(m_eActionState))
                {
                    // Downloads fill the first half of the bar: with 4 assets, after 2 callbacks
                    // the value is 2 / 8 = 0.25. Unzipping fills the second half.
                    LoadingProgress((float)m_iDownloadAssetsCount / (m_Assets.Count * 2.0f));

                    // The callback count doubles as the next index; once every archive has
                    // reported, unzipping begins.
                    if (m_iDownloadAssetsCount < m_Assets.Count)
                    {
                        DownloadZipByIndex(m_iDownloadAssetsCount);
                    }
                    else
                    {
                        StartCoroutine(DecompressFileLZMA());
                    }
                }
                else if (ACTION_STATE.ACTION_GUEST_LOGIN.Equals(m_eActionState) || ACTION_STATE.ACTION_FB_LOGIN.Equals(m_eActionState))
               	{
                    // Stores the account and password now in m_UserData, plus the login type,
                    // under these PlayerPrefs keys; the account-login branch below does not write
                    // them again.
                    PlayerPrefs.SetString("FENTATRAAccount", DataManager.GetInstance().m_UserData.m_strAccount);
                    PlayerPrefs.SetString("FENTATRAPassword", DataManager.GetInstance().m_UserData.m_strPassword);
                    string strLoginType = (ACTION_STATE.ACTION_FB_LOGIN.Equals(m_eActionState)) ? "FB" : "Guest";
                    DataManager.GetInstance().m_UserData.m_strLoginType = strLoginType;
                    PlayerPrefs.SetString("LoginType", strLoginType);
                    PlayerPrefs.Save();
                    LoadingProgress(0.3f);

                    // When m_bFirstLogin is set, the present step runs first, and its content box
                    // later continues with GetStagesData.
                    if (DataManager.GetInstance().m_UserData.m_bFirstLogin)
                    {
                        doGetContinueDays();
                    }
                    else
                    {
                        GetStagesData();
                    }
                }
				else if (ACTION_STATE.ACTION_ACCOUNT_LOGIN.Equals(m_eActionState))
               	{

                    LoadingProgress(0.3f);

                    if (DataManager.GetInstance().m_UserData.m_bFirstLogin)
                    {
                        doGetContinueDays();
                    }
                    else
                    {
                        GetStagesData();
                    }
                }
                else if (ACTION_STATE.ACTION_GET_STAGES.Equals(m_eActionState))
                {
					// Areas are fetched one after another: with m_iTotalAreaIdx 3, successes at
					// areas 1 and 2 request 2 and 3, and the success at 3 moves on to tools.
					if(m_iAreaIdx + 1 <= m_iTotalAreaIdx)
					{
						m_iAreaIdx += 1;
						GetStagesData();
					}
					else 
					{
                    	LoadingProgress(0.6f);
                        GetToolsData();
					}
                }
                else if (ACTION_STATE.ACTION_GET_TOOLS_DATA.Equals(m_eActionState))
                {
                    LoadingProgress(0.8f);
                    GetCollectionData();
                }
                else if (ACTION_STATE.ACTION_GET_COLLECTIONS_DATA.Equals(m_eActionState))
                {
                    LoadingProgress(0.9f);
					// Collections are the last server step; the tip file is read locally.
					StartCoroutine(GetTipSceneData());
                }
                else if (ACTION_STATE.ACTION_GET_PRESENT.Equals(m_eActionState))
                {
                    // A successful present request opens the additive login content.
                    StartCoroutine(ShowAdditiveLoginContent());
                }
            }
            else
            {
                // Any failure only hides the loading screen here; the state is kept, so a pop-up
                // retry reruns the same step.
                ShowLoading(false);
            }
        }
	}

	/// <summary>
	/// Reads TipStages.txt from the assets folder through a file URL when it exists. A missing file
	/// or a read error is skipped, and the start button is still shown.
	/// </summary>
	IEnumerator GetTipSceneData()
	{
		if(System.IO.File.Exists(DataManager.GetInstance().m_strAssetsDataPath + "TipStages.txt"))
		{
			string filePath = "file:///" + DataManager.GetInstance().m_strAssetsDataPath + "TipStages.txt";
			WWW load = new WWW(filePath);
			yield return load;
			 
			if(string.IsNullOrEmpty(load.error))
			{
				DataManager.GetInstance().LoadTipStageData(load.text);
			}
		}

        LoadingProgress(1.0f);
        ShowLoading(false);

        if (m_StartButton != null)
        {
            m_StartButton.SetActive(true);
        }
	}

    /// <summary>
    /// With a stored account and password, logs in without showing the UI, through the Facebook SDK
    /// when the stored type is "FB" and with the account otherwise; without them, the loading
    /// screen is hidden and the login UI shown.
    /// </summary>
    private void doLogin()
    {
        if (!string.IsNullOrEmpty(DataManager.GetInstance().m_UserData.m_strAccount)
            && !string.IsNullOrEmpty(DataManager.GetInstance().m_UserData.m_strPassword))
        {
            if (m_LoginUI != null)
            {
                m_LoginUI.SetActive(false);
            }

            if ("FB".Equals(DataManager.GetInstance().m_UserData.m_strLoginType))
            {
                StartCoroutine(FBSDKLogin());
            }
            else
            {
                doAccountLogin();
            }

        }
        else
        {
        	m_LoadingScript.SetVisibility(false);
            if (m_LoginUI != null)
            {
                m_LoginUI.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Swaps which background sits ahead and loads the next map texture into it. (count + 2) % 3,
    /// with 0 mapped to 3, makes the sequence run 3, 1, 2, 3, 1, 2 for counts 1 to 5 and then 0.
    /// </summary>
    public void BGScrollFinish()
    { 
        m_iBGScrollCount++;

        if (m_iBGScrollCount == 6)
        {
            m_iBGScrollCount = 0;
        }

        int iBgIndex = (m_iBGScrollCount + 2) % 3;

        if (iBgIndex == 0)
        {
            iBgIndex = 3;
        }
        
        // The parent is reset to the origin and its position tween replayed, so each scroll starts
        // from the same place.
        m_BGComponent.transform.localPosition = Vector3.zero;
        TweenPosition bgTw = m_BGComponent.GetComponent<TweenPosition>();

        // Odd counts put bg1 at the far position and give it the new texture, and even counts do
        // the same for bg2, so the two backgrounds alternate.
        if (m_iBGScrollCount % 2  == 1)
        {
            m_BG1.transform.localPosition = new Vector3(5040.0f, 0.0f, 0.0f);
            m_BG2.transform.localPosition = new Vector3(-720.0f, 0.0f, 0.0f);
            bgTw.ResetToBeginning();
            bgTw.PlayForward();
            StartCoroutine(ChangeBGTexture(m_BG1, iBgIndex));
        }
        else 
        {
            m_BG1.transform.localPosition = new Vector3(-720.0f, 0.0f, 0.0f);
            m_BG2.transform.localPosition = new Vector3(5040.0f, 0.0f, 0.0f);
            bgTw.ResetToBeginning();
            bgTw.PlayForward();
            StartCoroutine(ChangeBGTexture(m_BG2, iBgIndex));
        }

		// When map_1 comes up, a fade to black is queued 12 seconds later.
		if(iBgIndex == 1)
		{
			StartCoroutine(ChangeMagAnim());
		}
    }
	
	/// <summary>
	/// Waits 12 seconds, then fades the black overlay from transparent to opaque.
	/// </summary>
	IEnumerator ChangeMagAnim()
	{
		yield return new WaitForSeconds(12);
		
		mBlackAlpha.from = 0.0f;
		mBlackAlpha.to = 1.0f;
		mBlackAlpha.ResetToBeginning();
		mBlackAlpha.PlayForward();
	}
	
	/// <summary>
	/// Acts only when the fade has reached full opacity: it switches the background while the
	/// screen is covered, then fades back out. The fade-out finishing at 0 does nothing, so one
	/// cycle ends there.
	/// </summary>
	public void ChangeMapBGAlphaOnFinish(TweenAlpha ta)
	{
		if(ta.value == 1.0f)
		{
			BGScrollFinish();
			ta.from = 1.0f;
			ta.to = 0.0f;
			ta.ResetToBeginning();
			ta.PlayForward();
		}
	}

    /// <summary>
    /// Loads the Resources asset "map_&lt;idx&gt;" asynchronously; if it is not found, the texture
    /// is left unchanged.
    /// </summary>
    IEnumerator ChangeBGTexture(GameObject obj, int idx)
    {
        UITexture texture = obj.GetComponent<UITexture>();
        ResourceRequest rr = Resources.LoadAsync("map_" + idx);

        yield return rr;

        if (rr != null && rr.asset != null)
        {
            texture.mainTexture = rr.asset as Texture;
        }
    }

    /// <summary>
    /// First step of the chain: it asks the server about this app id, platform and version.
    /// </summary>
    public void doGetAssets()
    {
        m_eActionState = ACTION_STATE.ACTION_GET_ASSETS;
        LoadingProgress(0.0f);

        doGetAssetsTask(
            new ApiTaskHelper.CallbackDelegate(onAssetsDone),
            new DataManager.DataCallbackDelegate(DataManager.GetInstance().onAssetsDone),
            DataManager.GetInstance().m_strAppId,
            DataManager.GetInstance().m_strPlatform,
            DataManager.GetInstance().m_strVersion);
    }

    /// <summary>
    /// Unlike the other callbacks, this one builds and enqueues its own message, after parsing
    /// "appver" and the "assets" array into m_bNeedUpdate, m_AssetsKey and m_Assets.
    /// </summary>
    private void onAssetsDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        ApiHandlerScene.MessageData msgData = new ApiHandlerScene.MessageData();
        msgData.iApiState = (int)m_eActionState;
        msgData.eApiState = eApiStatus;

        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            LitJson.JsonData jd = LitJson.JsonMapper.ToObject<LitJson.JsonData>(strResult);
            System.Collections.IDictionary dic = jd as System.Collections.IDictionary;
            // CheckVersion compares the local version with the server's, and its result decides
            // m_bNeedUpdate.
            if (dic.Contains("appver") && jd["appver"].IsString)
            {
				m_bNeedUpdate = DataManager.CheckVersion(DataManager.GetInstance().m_strVersion, jd["appver"].ToString());
            }

            if (dic.Contains("assets") && jd["assets"].IsArray && jd["assets"].Count > 0)
            {
                for (int i = 0; i < jd["assets"].Count; ++i)
                {
                    object obj = jd["assets"][i];
                    System.Collections.IDictionary dicObj = obj as System.Collections.IDictionary;
                    string url = string.Empty;
                    string version = string.Empty;
                    // Entries without a string url are dropped; a missing version becomes an empty
                    // string.
                    if (dicObj.Contains("url") && jd["assets"][i]["url"].IsString)
                    {
                        url = jd["assets"][i]["url"].ToString();
                        url = url.Trim();
                    }

                    if (dicObj.Contains("version") && jd["assets"][i]["version"].IsString)
                    {
                        version = jd["assets"][i]["version"].ToString();
                        version = version.Trim();
                    }
					
					if(!string.IsNullOrEmpty(url))
					{
						m_AssetsKey.Add(url);
						m_Assets.Add(url,version);
					}
                }
            }
        }
        else if (ApiTaskHelper.APISTATE.API_STATE_TIMEOUT.Equals(eApiStatus))
        {
            msgData.strMessage = Localization.Get("UnknownErrorMsg");
        }
        else
        {
            msgData.strMessage = Localization.Get("UnknownErrorMsg");
        }

        m_MsgQueue.Enqueue(msgData);
    }

    public void doDownloadAssetsZip()
    {
        // A retry starts over from the first archive, with an empty file map and a zero counter.
        m_ZipFiles.Clear();
        m_iDownloadAssetsCount = 0;
        m_eActionState = ACTION_STATE.ACTION_DOWNLOAD_ZIP;
        DownloadZipByIndex(m_iDownloadAssetsCount);
    }

    /// <summary>
    /// Does nothing when idx is past the url list.
    /// </summary>
    private void DownloadZipByIndex(int idx)
    {
       
        if (idx < m_AssetsKey.Count)
        {
            string url = m_AssetsKey[idx];
            // The null placeholder keeps the url in m_ZipFiles even if no file path is ever
            // reported for it.
            if (!m_ZipFiles.ContainsKey(url))
            {
                m_ZipFiles.Add(url, null);
            }

            doDownloadAssetsZipTask(
                new ApiTaskHelper.CallbackDelegate(onDownloadAssetsZipDone),
                new DataManager.DataCallbackDelegate(DataManager.GetInstance().onDownloadAssetsZipDone),
                url,
                m_Assets[url]);
        }
    }

    private void onDownloadAssetsZipDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {

        // Every callback is counted, success or not, before the result is parsed.
        m_iDownloadAssetsCount++;

        // The result is expected to be a JSON object with "url" and "filePath" strings.
        LitJson.JsonData jd = LitJson.JsonMapper.ToObject<LitJson.JsonData>(strResult);

        if (jd != null && jd.IsObject)
        {
            string url = string.Empty;
            string filePath = string.Empty;

            System.Collections.IDictionary dic = jd as System.Collections.IDictionary;

            if (dic.Contains("url") && jd["url"].IsString)
            {
                url = jd["url"].ToString();
            }

            if (dic.Contains("filePath") && jd["filePath"].IsString)
            {
                filePath = jd["filePath"].ToString();

            }

            // Only urls registered before the download get a path; any other url in the result is
            // ignored.
            if (m_ZipFiles.ContainsKey(url))
            {
                m_ZipFiles[url] = filePath;
            }
        }

        HandleApiCallback((int)m_eActionState, eApiStatus, strResult);
    }

    /// <summary>
    /// Switches to MenuScene and frees assets no longer referenced.
    /// </summary>
    public void GoToMenuScene()
    {
        Application.LoadLevel("MenuScene");
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Removes any object tagged ContinueDaysBox, adds the AdditiveLoginContent prefab as a child
    /// and hands GetStagesData to its SetUpContentData, so the stage step continues from that
    /// content.
    /// </summary>
    IEnumerator ShowAdditiveLoginContent()
    {
        GameObject shadowBg = GameObject.FindGameObjectWithTag("ContinueDaysBox");

        if (shadowBg != null)
        {
            Destroy(shadowBg);
        }

        ResourceRequest rr = Resources.LoadAsync("AdditiveLoginContent",typeof(GameObject));
        yield return rr;
        LoadingProgress(0.4f);

        if (rr != null)
        {
            GameObject obj = NGUITools.AddChild(this.gameObject, (GameObject)rr.asset);

            if (obj != null)
            {
                AdditiveLoginContentScript script = obj.GetComponent<AdditiveLoginContentScript>();

                if (script != null)
                {
                    script.SetUpContentData(GetStagesData);
                }
            }
        }

        ShowLoading(false);
    }
    
    /// <summary>
    /// Starts the guest path at its first pop-up: the left button there switches to Facebook, and
    /// the right button opens the second guest pop-up, whose right button opens the service
    /// agreement.
    /// </summary>
    public void GuestLogin()
    {
		m_bFBLoginProcess = false;
        m_bNeedServiceAgreement = true;
		m_eActionState=ACTION_STATE.ACTION_GUEST_LOGIN_1;
        PopUpBoxHandler.OpenPopUpTypeBox(true, PopUpBoxHandler.PopUpType.TYPE_GUEST_LOGIN_1, this.gameObject, this);
    }

    /// <summary>
    /// Button-started Facebook login, so the agreement box is shown after the SDK login succeeds.
    /// </summary>
    public void FBButtonLogin()
    {
		m_bFBLoginProcess = true;
        m_bNeedServiceAgreement = true;
        StartCoroutine(FBSDKLogin());
    }

    /// <summary>
    /// Waits 0.2 s, hides the login UI and runs the SDK login, initializing the SDK first with
    /// doFBSDKLogin as its completion callback when needed.
    /// </summary>
    IEnumerator FBSDKLogin()
    {
        LoadingProgress(0.0f);

        yield return new WaitForSeconds(0.2f);

        if (m_LoginUI != null)
        {
            m_LoginUI.SetActive(false);
        }

        // Set before the SDK call so that a retry after a failed SDK login reruns this coroutine.
        m_eActionState = ACTION_STATE.ACTION_FB_SDK_LOGIN;

        if (!FB.IsInitialized)
        {
            FB.Init(doFBSDKLogin);
        }
        else
        {
            doFBSDKLogin();
        }
    }

    /// <summary>
    /// Reached from the accepted service agreement and from a retry of a failed guest login.
    /// </summary>
    private void doGuestLogin()
    {
        LoadingProgress(0.0f);

        if (m_LoginUI != null)
        {
            m_LoginUI.SetActive(false);
        }
        m_eActionState = ACTION_STATE.ACTION_GUEST_LOGIN;
        doGuestLoginTask(
            new ApiTaskHelper.CallbackDelegate(onLoginDone),
            new DataManager.DataCallbackDelegate(DataManager.GetInstance().onLoginDone),
            DataManager.GetInstance().m_strAppId,
            DataManager.GetInstance().m_strPlatform,
            DataManager.GetInstance().m_strLanguage);
    }
	
	/// <summary>
	/// Logs in with the account and password held in m_UserData.
	/// </summary>
	private void doAccountLogin()
    {
        LoadingProgress(0.0f);
        m_eActionState = ACTION_STATE.ACTION_ACCOUNT_LOGIN;
        doAccountLoginTask(
            new ApiTaskHelper.CallbackDelegate(onLoginDone),
            new DataManager.DataCallbackDelegate(DataManager.GetInstance().onLoginDone),
            DataManager.GetInstance().m_strAppId,
			DataManager.GetInstance().m_UserData.m_strAccount,
			DataManager.GetInstance().m_UserData.m_strPassword,
            DataManager.GetInstance().m_strPlatform,
            DataManager.GetInstance().m_strLanguage);
    }

    /// <summary>
    /// Requests these Facebook permissions; the result goes to OnFBLoginCallback.
    /// </summary>
    private void doFBSDKLogin()
    {
        FB.Login("read_stream,publish_stream,user_checkins,friends_checkins,publish_checkins,email,user_friends", OnFBLoginCallback);
    }

    /// <summary>
    /// On an SDK error or when the SDK reports no login, it shows a retry box and the login UI, and
    /// the state stays ACTION_FB_SDK_LOGIN. On success, it keeps the Facebook user id and access
    /// token for the server login.
    /// </summary>
    private void OnFBLoginCallback(FBResult result)
    {
        if (result.Error != null)
        {
            print("fb has error occur " + result.Error);
            PopUpBoxHandler.OpenRetryMessageBox(true, this.gameObject, Localization.Get("UnknownErrorMsg"), this);
            ShowLoading(false);

            if (m_LoginUI != null)
            {
                m_LoginUI.SetActive(true);
            }
        }
        else if (!FB.IsLoggedIn)
        {
            if (DataManager.IsDebugMode)
            {
                print("fb is not login");
            }

            PopUpBoxHandler.OpenRetryMessageBox(true, this.gameObject, Localization.Get("UnknownErrorMsg"), this);
            ShowLoading(false);

            if (m_LoginUI != null)
            {
                m_LoginUI.SetActive(true);
            }
        }
        else
        {
            if (DataManager.IsDebugMode)
            {
                print("OnFBLoginCallback " + result.Text + "userId " + FB.UserId);
            }
            DataManager.GetInstance().m_UserData.m_strFBUserId = FB.UserId;
            DataManager.GetInstance().m_UserData.m_strAccessToken = FB.AccessToken;

            // Button-started logins show the agreement first; automatic logins go straight to the
            // server.
            if(m_bNeedServiceAgreement)
            {
                ShowLoading(false);
                StartCoroutine(OpenServiceAgreementBox());
            }
            else
            {
                doFBLogin();
            }
        }
    }

	/// <summary>
	/// Shows the service agreement in a BigPopUpBox and sets the state the pop-up callbacks check:
	/// the left button closes it and shows the login UI again, and the right button goes on to
	/// doFBLogin or doGuestLogin depending on m_bFBLoginProcess.
	/// </summary>
	IEnumerator OpenServiceAgreementBox()
	{
		LoadingProgress(0.6f);
		m_eActionState = ACTION_STATE.ACTION_SHOW_SERVICE_AGREEMENT;
        ResourceRequest rr = Resources.LoadAsync("BigPopUpBox",typeof(GameObject));
        yield return rr;

        if (rr != null)
        {
            m_ServiceAgreementBox = NGUITools.AddChild(this.gameObject, (GameObject)rr.asset);

            if (m_ServiceAgreementBox != null)
            {
                BigPopUpBoxScript script = m_ServiceAgreementBox.GetComponent<BigPopUpBoxScript>();

                if (script != null)
                {
                    script.InitialType(BigPopUpBoxScript.BOXTYPE.BOXTYPE_SERVICE, this);
                }
            }
        }

		LoadingProgress(1.0f);
		ShowLoading(false);
	}

    /// <summary>
    /// Sends the stored Facebook access token to the server for the game login.
    /// </summary>
    private void doFBLogin()
    {
        m_eActionState = ACTION_STATE.ACTION_FB_LOGIN;
        LoadingProgress(0.0f);

        if (m_LoginUI != null)
        {
            m_LoginUI.SetActive(false);
        }

        doFacebookLoginTask(
            new ApiTaskHelper.CallbackDelegate(onLoginDone),
            new DataManager.DataCallbackDelegate(DataManager.GetInstance().onLoginDone),
            DataManager.GetInstance().m_strAppId,
            DataManager.GetInstance().m_UserData.m_strAccessToken,
            DataManager.GetInstance().m_strPlatform,
            DataManager.GetInstance().m_strLanguage);
    }

    /// <summary>
    /// Shared by the guest, account and Facebook logins; m_eActionState tells Update which one
    /// finished.
    /// </summary>
    private void onLoginDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        HandleApiCallback((int)m_eActionState, eApiStatus, strResult);
    }

    /// <summary>
    /// Requests the stages of area m_iAreaIdx using the redirect URL, port and token held by
    /// DataManager.
    /// </summary>
    private void GetStagesData()
    {
        LoadingProgress(0.5f);
        m_eActionState = ACTION_STATE.ACTION_GET_STAGES;
        doGetStagesTask(
            new ApiTaskHelper.CallbackDelegate(onStagesDataDone),
            new DataManager.DataCallbackDelegate(DataManager.GetInstance().onGetStagesDataDone),
            DataManager.GetInstance().m_strRedirectURL,
            DataManager.GetInstance().m_strRedirectPort,
            DataManager.GetInstance().m_strFENTATRAToken,
            m_iAreaIdx);
    }

    private void onStagesDataDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        HandleApiCallback((int)m_eActionState, eApiStatus, strResult);
    }

    private void GetToolsData()
    {
        m_eActionState = ACTION_STATE.ACTION_GET_TOOLS_DATA;
        doGetToolsTask(
            new ApiTaskHelper.CallbackDelegate(onToolsDataDone),
            new DataManager.DataCallbackDelegate(DataManager.GetInstance().onToolsDataDone),
            DataManager.GetInstance().m_strRedirectURL,
            DataManager.GetInstance().m_strRedirectPort,
            DataManager.GetInstance().m_strFENTATRAToken);
    }

    private void onToolsDataDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        HandleApiCallback((int)m_eActionState, eApiStatus, strResult);
    }

    private void GetCollectionData()
    {
        m_eActionState = ACTION_STATE.ACTION_GET_COLLECTIONS_DATA;
        doGetCollectionsTask(
           new ApiTaskHelper.CallbackDelegate(onCollectionDataDone),
           new DataManager.DataCallbackDelegate(DataManager.GetInstance().onCollectionsDone),
           DataManager.GetInstance().m_strRedirectURL,
           DataManager.GetInstance().m_strRedirectPort,
           DataManager.GetInstance().m_strFENTATRAToken);
    }

    private void onCollectionDataDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        HandleApiCallback((int)m_eActionState, eApiStatus, strResult);
    }

    private void doGetContinueDays()
    {
        m_eActionState = ACTION_STATE.ACTION_GET_PRESENT;
        doGetContinueDaysTask(
            new ApiTaskHelper.CallbackDelegate(onContinueDaysDone),
            new DataManager.DataCallbackDelegate(DataManager.GetInstance().onContinueDaysDone),
            DataManager.GetInstance().m_strRedirectURL,
            DataManager.GetInstance().m_strRedirectPort,
            DataManager.GetInstance().m_strFENTATRAToken);
    }

    private void onContinueDaysDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        HandleApiCallback((int)m_eActionState, eApiStatus, strResult);
    }

    /// <summary>
    /// Unzips each downloaded archive into the assets folder and deletes it, writes a "url version"
    /// line per entry to DownloadAssetsMapper.txt, counts the Map areas and then logs in. On an
    /// exception it shows a retry box and stops, and the state is left at ACTION_UNZIP_BUNDLE so
    /// the retry reruns this coroutine.
    /// </summary>
    IEnumerator DecompressFileLZMA()
    {
        LoadingProgress(0.5f);
        yield return null;

        m_eActionState = ACTION_STATE.ACTION_UNZIP_BUNDLE;
        int idx = 1;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        bool success = true;
        foreach (KeyValuePair<string, string> data in m_ZipFiles)
        {
            // Entries with no path, or whose file is gone, are not unzipped but are still listed
            // in the mapper file.
            if (!string.IsNullOrEmpty(data.Value) && System.IO.File.Exists(data.Value))
            {
                try
                {
                    ZipUtil.Unzip(data.Value, DataManager.GetInstance().m_strAssetsDataPath);
                    System.IO.File.Delete(data.Value);
                }
                catch (System.Exception e)
                {
                    if (DataManager.IsDebugMode)
                    {
                        Debug.Log("DecompressFile error " + e.ToString());
                    }

                    PopUpBoxHandler.OpenRetryMessageBox(true, this.gameObject, Localization.Get("UnknownErrorMsg"), this);
                    ShowLoading(false);
                    success = false;
                    break;
                }

                
            }

            sb.Append(data.Key + " " + m_Assets[data.Key]);

            // Lines are separated by newlines, with none after the last one.
            if(idx < m_ZipFiles.Count)
            {
                sb.Append("\n");
            }

            // The second half of the bar: with 2 archives, the values are 0.75 and then 1.0.
            LoadingProgress(0.5f + (float)idx / (m_ZipFiles.Count * 2.0f));

            yield return null;
            idx++;
        }

        if (success)
        {
            //記錄版號的檔案
            System.IO.File.WriteAllText(DataManager.GetInstance().m_strAssetsDataPath + "DownloadAssetsMapper.txt", sb.ToString());

			//統計總共有幾個地圖區域
            string[] fileEntries = System.IO.Directory.GetFiles(DataManager.GetInstance().m_strAssetsDataPath);

            for (int i = 0; i < fileEntries.Length; i++)
            {
                string fileName = System.IO.Path.GetFileName(fileEntries[i]);
                if (!string.IsNullOrEmpty(fileName) && fileName.IndexOf("Map") == 0)
                {
                    // "Map12_a" gives 12. If no digits follow "Map", TryParse fails and sets iNum
                    // to 0, so that file does not raise the total.
                    string strNum = System.Text.RegularExpressions.Regex.Match(fileName, "^Map(\\d+)").Groups[1].Value;
                    int iNum = 1;
                    int.TryParse(strNum, out iNum);
                    
                    if (iNum > m_iTotalAreaIdx)
                    {
                        m_iTotalAreaIdx = iNum;
                    }
                }
            }
            doLogin();
        }
    }

    /// <summary>
    /// Its meaning depends on the state: it declines the agreement, switches the first guest pop-up
    /// to Facebook, does nothing on the second guest pop-up, and otherwise retries the step that
    /// failed and restores its progress value.
    /// </summary>
    public override void PopUpBoxLeftButtonCallback()
    {
        float fProgress = 0;

        if (ACTION_STATE.ACTION_SHOW_SERVICE_AGREEMENT.Equals(m_eActionState) )
        {
            Destroy(m_ServiceAgreementBox);

            if (m_LoginUI != null)
            {
                m_LoginUI.SetActive(true);
            }
        }
        else if(ACTION_STATE.ACTION_GUEST_LOGIN_1.Equals(m_eActionState))
        {
			m_bFBLoginProcess = true;
            StartCoroutine(FBSDKLogin());
        }
        else if (ACTION_STATE.ACTION_GUEST_LOGIN_2.Equals(m_eActionState))
        {
            //do nothing
        }
        else
        {
            // This check stands outside the else-if chain below, but doGetAssets keeps the state
            // at ACTION_GET_ASSETS, which none of those branches match, so fProgress stays 0.
            if (ACTION_STATE.ACTION_GET_ASSETS.Equals(m_eActionState))
            {
                doGetAssets();
            }

            if (ACTION_STATE.ACTION_DOWNLOAD_ZIP.Equals(m_eActionState))
            {
                doDownloadAssetsZip();
            }
            else if (ACTION_STATE.ACTION_UNZIP_BUNDLE.Equals(m_eActionState))
            {
                fProgress = 0.5f;
                StartCoroutine(DecompressFileLZMA());
            }
            else if (ACTION_STATE.ACTION_GUEST_LOGIN.Equals(m_eActionState))
            {
                doGuestLogin();
            }
            else if (ACTION_STATE.ACTION_FB_SDK_LOGIN.Equals(m_eActionState))
            {
                StartCoroutine(FBSDKLogin());
            }
            else if (ACTION_STATE.ACTION_FB_LOGIN.Equals(m_eActionState))
            {
                doFBLogin();
            }
			else if (ACTION_STATE.ACTION_ACCOUNT_LOGIN.Equals(m_eActionState))
            {
                doAccountLogin();
            }
            else if (ACTION_STATE.ACTION_GET_STAGES.Equals(m_eActionState))
            {
                fProgress = 0.5f;
                GetStagesData();
            }
            else if (ACTION_STATE.ACTION_GET_TOOLS_DATA.Equals(m_eActionState))
            {
                fProgress = 0.6f;
                GetToolsData();
            }
            else if (ACTION_STATE.ACTION_GET_COLLECTIONS_DATA.Equals(m_eActionState))
            {
                fProgress = 0.8f;
                GetCollectionData();
            }
            else if (ACTION_STATE.ACTION_GET_PRESENT.Equals(m_eActionState))
            {
                fProgress = 0.3f;
                doGetContinueDays();
            }

            LoadingProgress(fProgress);
        }

    }

    /// <summary>
    /// Accepts the agreement, advances from the first guest pop-up to the second, opens the
    /// agreement from the second, or skips the present step to the stages; in any other state it
    /// quits the application.
    /// </summary>
    public override void PopUpBoxRightButtonCallback()
    {
        if (ACTION_STATE.ACTION_SHOW_SERVICE_AGREEMENT.Equals(m_eActionState))
        {
            Destroy(m_ServiceAgreementBox);

            if (m_bFBLoginProcess)
            {
                doFBLogin();
            }
            else
            {
                doGuestLogin();
            }  
            
        }
        else if (ACTION_STATE.ACTION_GUEST_LOGIN_1.Equals(m_eActionState))
        {
			 m_eActionState = ACTION_STATE.ACTION_GUEST_LOGIN_2;
             PopUpBoxHandler.OpenPopUpTypeBox(true, PopUpBoxHandler.PopUpType.TYPE_GUEST_LOGIN_2, this.gameObject, this);
        }
        else if (ACTION_STATE.ACTION_GUEST_LOGIN_2.Equals(m_eActionState))
        {
            StartCoroutine(OpenServiceAgreementBox());
        }
        else if (ACTION_STATE.ACTION_GET_PRESENT.Equals(m_eActionState))
        {
            GetStagesData();
        }
        else
        {
            Application.Quit();
        }
    }
    
    public override void PopUpBoxCenterButtonCallback()
    {
        
    }
}
