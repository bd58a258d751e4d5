using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using Facebook;

public class SettingScript : ApiHandlerScene
{
    public UIButton ChineseTButton;
    public UIButton ChineseSButton;
    public UIButton EnglishButton;
    public UIButton JapaneseButton;
    public UILabel ChineseTLabel;
    public UILabel ChineseSLabel;
    public UILabel EnglishLabel;
    public UILabel JapaneseLabel;
    public UIButton MusicOnButton;
    public UILabel MusicOnLabel;
    public UIButton MusicOffButton;
    public UILabel MusicOffLabel;
    public UIButton SoundOnButton;
    public UILabel SoundOnLabel;
    public UIButton SoundOffButton;
    public UILabel SoundOffLabel;
    public UIButton FBButton;
    public UILabel FBLabel;
    public UIButton CopyRightButton;
    public UILabel CopyRightLabel;
    public GameObject FBBindButton;
    public AudioSource PopUpSound;
    public GoogleAnalyticsV3 GoogleAnalytics;

    /// <summary>
    /// Set before each Facebook step. It decides both whether Update reacts to a successful result
    /// and what the retry button re-runs.
    /// </summary>
    private ACTION_STATE m_eActionState;

    private enum ACTION_STATE
    {
        ACTION_FB_SDK_LOGIN,
        ACTION_FB_BIND,
    }

    /// <summary>
    /// base.Awake runs first, then the panel's opening sound plays only when sound is enabled and
    /// an AudioSource is assigned.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        if (DataManager.GetInstance().m_bSoundOn && PopUpSound != null)
        {
            PopUpSound.Play();
        }
    }

    private void Start()
    {
        SetLanguageControl(DataManager.GetInstance().m_UserData.m_eLanguage);

        SetMusicControl(DataManager.GetInstance().m_bMusicOn);

        SetSoundControl(DataManager.GetInstance().m_bSoundOn);

        // Accounts already logged in through Facebook have nothing to convert, so the bind button
        // is hidden.
        if(FBBindButton != null && "FB".Equals(DataManager.GetInstance().m_UserData.m_strLoginType))
        {
            FBBindButton.SetActive(false);
        }
    }

    private void SetMusicControl(bool on)
    {
        if(on)
        {
            SetHighlight(ref MusicOnButton, ref MusicOnLabel);
            SetUnHighlight(ref MusicOffButton, ref MusicOffLabel);
        }
        else
        {
            SetHighlight(ref MusicOffButton, ref MusicOffLabel);
            SetUnHighlight(ref MusicOnButton, ref MusicOnLabel);
        }
    }

    private void SetSoundControl(bool on)
    {
        if(on)
        {
            SetHighlight(ref SoundOnButton, ref SoundOnLabel);
            SetUnHighlight(ref SoundOffButton, ref SoundOffLabel);
        }
        else
        {
            SetHighlight(ref SoundOffButton, ref SoundOffLabel);
            SetUnHighlight(ref SoundOnButton, ref SoundOnLabel);
        }
    }

    /// <summary>
    /// All four buttons are reset before one is highlighted, which keeps exactly one selected. Any
    /// language other than the two Chinese variants and Japanese falls back to highlighting
    /// English.
    /// </summary>
    private void SetLanguageControl(Native.Language eLanguage)
    {
        SetUnHighlight(ref ChineseSButton, ref ChineseSLabel);

        SetUnHighlight(ref ChineseTButton, ref ChineseTLabel);

        SetUnHighlight(ref JapaneseButton, ref JapaneseLabel);

        SetUnHighlight(ref EnglishButton, ref EnglishLabel);

        if (Native.Language.Chinese_S.Equals(eLanguage))
        {
            SetHighlight(ref ChineseSButton, ref ChineseSLabel);
        }
        else if (Native.Language.Chinese_T.Equals(eLanguage))
        {
            SetHighlight(ref ChineseTButton, ref ChineseTLabel);
        }
        else if (Native.Language.Japanese.Equals(eLanguage))
        {
            SetHighlight(ref JapaneseButton, ref JapaneseLabel);
        }
        else
        {
            SetHighlight(ref EnglishButton, ref EnglishLabel);
        }
    }

    /// <summary>
    /// Disabling the button marks it as the current choice and stops it from being pressed again.
    /// The label turns brown, for example red 105/255 ≈ 0.41.
    /// </summary>
    private void SetHighlight(ref UIButton button, ref UILabel label)
    {
        button.isEnabled = false;

        label.color = new UnityEngine.Color(105f / 255f, 60f / 255f, 5f / 255f);
    }

    /// <summary>
    /// Re-enables the button and sets the label to a neutral gray of 60/255 ≈ 0.235 in every
    /// channel.
    /// </summary>
    private void SetUnHighlight(ref UIButton button, ref UILabel label)
    {
        button.isEnabled = true;

        label.color = new UnityEngine.Color(60f / 255f, 60f / 255f, 60f / 255f);
    }

    public void ButtonClose()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Saves immediately so the choice survives a restart, then updates the in-memory flag that
    /// other scripts read.
    /// </summary>
    public void MusicButtonOnOnClick()
    {
        PlayerPrefs.SetInt("MusicOn", 1);
        PlayerPrefs.Save();

        DataManager.GetInstance().m_bMusicOn = true;
        SetMusicControl(DataManager.GetInstance().m_bMusicOn);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            parent.BroadcastMessage("SetMusicOn", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void MusicButtonOffOnClick()
    {
        PlayerPrefs.SetInt("MusicOn", 0);
        PlayerPrefs.Save();

        DataManager.GetInstance().m_bMusicOn = false;
        SetMusicControl(DataManager.GetInstance().m_bMusicOn);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            // SetMusicOn carries no argument, so receivers only find the new state in
            // DataManager.m_bMusicOn. That is why the flag is set before this broadcast.
            parent.BroadcastMessage("SetMusicOn", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SoundButtonOnOnClick()
    {
        PlayerPrefs.SetInt("SoundOn", 1);
        PlayerPrefs.Save();

        DataManager.GetInstance().m_bSoundOn = true;
        SetSoundControl(DataManager.GetInstance().m_bSoundOn);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            parent.BroadcastMessage("SetSoundOn", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void SoundButtonOffOnClick()
    {
        PlayerPrefs.SetInt("SoundOn", 0);
        PlayerPrefs.Save();

        DataManager.GetInstance().m_bSoundOn = false;
        SetSoundControl(DataManager.GetInstance().m_bSoundOn);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            // The same SetSoundOn message is sent for both on and off. The value to apply is the
            // flag set just above.
            parent.BroadcastMessage("SetSoundOn", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// The PlayerPrefs value and Localization.language use the same name, "SimplifiedChinese". The
    /// broadcast OnLocalize then makes GameWorld objects refresh their text in the new language.
    /// </summary>
    public void ChineseSButtonOnClick()
    {
        PlayerPrefs.SetString("LocaleLanguage", "SimplifiedChinese");
        PlayerPrefs.Save();

        DataManager.GetInstance().m_UserData.m_eLanguage = Native.Language.Chinese_S;
        Localization.language = "SimplifiedChinese";
        SetLanguageControl(DataManager.GetInstance().m_UserData.m_eLanguage);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            parent.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void ChineseTButtonOnClick()
    {
        PlayerPrefs.SetString("LocaleLanguage", "TraditionalChinese");
        PlayerPrefs.Save();

        DataManager.GetInstance().m_UserData.m_eLanguage = Native.Language.Chinese_T;
        Localization.language = "TraditionalChinese";
        SetLanguageControl(DataManager.GetInstance().m_UserData.m_eLanguage);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            parent.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void JapaneseButtonOnClick()
    {
        PlayerPrefs.SetString("LocaleLanguage", "Japanese");
        PlayerPrefs.Save();

        DataManager.GetInstance().m_UserData.m_eLanguage = Native.Language.Japanese;
        Localization.language = "Japanese";
        SetLanguageControl(DataManager.GetInstance().m_UserData.m_eLanguage);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            parent.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void EnglishButtonOnClick()
    {
        PlayerPrefs.SetString("LocaleLanguage", "English");
        PlayerPrefs.Save();

        DataManager.GetInstance().m_UserData.m_eLanguage = Native.Language.English;
        Localization.language = "English";
        SetLanguageControl(DataManager.GetInstance().m_UserData.m_eLanguage);

        GameObject parent = GameObject.Find("GameWorld");
        if (parent != null)
        {
            parent.BroadcastMessage("OnLocalize", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Shows half progress while the prefab loads asynchronously in OpenCopyRightBox.
    /// </summary>
    public void CopyRightButtonOnClick()
    {
        LoadingProgress(0.5f);

        StartCoroutine(OpenCopyRightBox());
    }

    /// <summary>
    /// Waits for the async load, reports full progress and yields one more frame before adding the
    /// box under this panel. ShowLoading(false) runs even when the box or its script cannot be
    /// created.
    /// </summary>
    IEnumerator OpenCopyRightBox()
    {
        ResourceRequest rr = Resources.LoadAsync("BigPopUpBox", typeof(GameObject));
        yield return rr;

        LoadingProgress(1f);
        yield return null;

        if (rr != null)
        {
            GameObject box = NGUITools.AddChild(gameObject, (GameObject)rr.asset);
            if (box != null)
            {
                BigPopUpBoxScript script = box.GetComponent<BigPopUpBoxScript>();
                if (script != null)
                {
                    script.InitialType(BigPopUpBoxScript.BOXTYPE.BOXTYPE_COPYRIGHT, null);
                }
            }
        }

        ShowLoading(false);
    }

    public void FBSDKLogin()
    {
        StartCoroutine(FBInitialize());
    }

    /// <summary>
    /// The 0.2 s wait follows the progress call. The state is set before login so that a failed
    /// login's retry button calls FBSDKLogin again. FB.Init is called only once per session, and
    /// later calls go straight to login.
    /// </summary>
    IEnumerator FBInitialize()
    {
        LoadingProgress(0f);

        yield return new WaitForSeconds(0.2f);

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
    /// Handles at most one queued API message per frame. A success reached in the bind step makes
    /// the account's login type FB, both in memory and in PlayerPrefs. It then records a screen
    /// view with Google Analytics and reloads MenuScene. Any unsuccessful state hides the loading
    /// indicator.
    /// </summary>
    void Update()
    {
        if(m_MsgQueue != null && m_MsgQueue.Count > 0)
        {
            MessageData mData = m_MsgQueue.Dequeue();

            HandleApiUnSuccessState(ref mData);

            if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(mData.eApiState))
            {
                if (ACTION_STATE.ACTION_FB_BIND.Equals(m_eActionState))
                {
                    LoadingProgress(0.5f);

                    DataManager.GetInstance().m_UserData.m_strLoginType = "FB";
                    PlayerPrefs.SetString("LoginType", "FB");
                    PlayerPrefs.Save();
                    DataManager.GoogleAnalyticTrackScreens(ref GoogleAnalytics, "訪客帳號轉臉書帳號");
                    
                    StartCoroutine(RestartBigMap());
                }
            }
            else
            {
                ShowLoading(false);
            }
        }
    }

    /// <summary>
    /// Reports full progress once MenuScene has loaded, then frees assets that are no longer
    /// referenced.
    /// </summary>
    IEnumerator RestartBigMap()
    {
        AsyncOperation ar = Application.LoadLevelAsync("MenuScene");
        yield return ar;

        LoadingProgress(1f);

        ShowLoading(false);

        Resources.UnloadUnusedAssets();
    }

    private void doFBSDKLogin()
    {
        FB.Login("read_stream,publish_stream,user_checkins,friends_checkins,publish_checkins,email,user_friends", OnFBLoginCallback);
    }

    /// <summary>
    /// A result carrying an error and a result without a logged-in user both open a retry box with
    /// this object as its callback. Because m_eActionState is still the login step, retrying starts
    /// login again.
    /// </summary>
    private void OnFBLoginCallback(FBResult result)
    {
        if (result.Error != null)
        {
            print("fb has error occur " + result.Error);
            PopUpBoxHandler.OpenRetryMessageBox(true, gameObject, Localization.Get("UnknownErrorMsg"), this);
            ShowLoading(false);
        }
        else if (!FB.IsLoggedIn)
        {
            if (DataManager.IsDebugMode)
            {
                print("fb is not login");
            }
            PopUpBoxHandler.OpenRetryMessageBox(true, gameObject, Localization.Get("UnknownErrorMsg"), this);
            ShowLoading(false);
        }
        else
        {
            if (DataManager.IsDebugMode)
            {
                print("OnFBLoginCallback " + result.Text + " UserId " + FB.UserId);
            }

            // The user id and token are stored before binding, so a retried bind reuses them
            // without logging in again.
            DataManager.GetInstance().m_UserData.m_strFBUserId = FB.UserId;

            DataManager.GetInstance().m_UserData.m_strAccessToken = FB.AccessToken;

            DoFBBind();
        }
    }

    /// <summary>
    /// Switching the state here means that a retry from this point re-sends only the bind request
    /// with the saved access token.
    /// </summary>
    private void DoFBBind()
    {
        LoadingProgress(0.5f);

        m_eActionState = ACTION_STATE.ACTION_FB_BIND;

        doFBBindTask(onFBBindDone, DataManager.GetInstance().onFBBindDone, DataManager.GetInstance().m_strAppId, DataManager.GetInstance().m_strFENTATRAToken,
            "1", "fb", DataManager.GetInstance().m_UserData.m_strAccessToken);
    }

    /// <summary>
    /// Forwards the status tagged with the current step to the inherited API handler. strResult is
    /// not passed on.
    /// </summary>
    private void onFBBindDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        HandleApiCallback((int)m_eActionState, eApiStatus, null, null);
    }

    /// <summary>
    /// The left button is the retry action and repeats whichever Facebook step last ran.
    /// </summary>
    public override void PopUpBoxLeftButtonCallback()
    {
        if (ACTION_STATE.ACTION_FB_SDK_LOGIN.Equals(m_eActionState))
        {
            FBSDKLogin();
        }
        else if (ACTION_STATE.ACTION_FB_BIND.Equals(m_eActionState))
        {
            DoFBBind();
        }
    }

    /// <summary>
    /// The right and center buttons trigger nothing on this panel.
    /// </summary>
    public override void PopUpBoxRightButtonCallback()
    {

    }

    public override void PopUpBoxCenterButtonCallback()
    {

    }
}
