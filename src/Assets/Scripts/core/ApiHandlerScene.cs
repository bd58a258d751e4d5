/*
 * Sends requests to a login server and a game server, and downloads asset zip files, for Unity
 * scenes that derive from this class. Each do…Task method builds a URL and a set of form fields,
 * then starts a coroutine: HandlePost for API calls, DownloadZip for files. The coroutine waits
 * for the WWW request and sorts the outcome into success, timeout or error by matching text in the
 * error message. It then calls the optional data callback, and passes that callback's returned
 * status on to the optional API callback. HandleApiCallback turns such results into MessageData
 * records in m_MsgQueue, and HandleApiUnSuccessState opens a retry popup whose buttons call back
 * into the abstract IPopUpBoxCallback methods. Awake must run before HandleApiCallback is used,
 * because Awake creates the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;

/*
 * 處理ApiTaskHelper收到的回報，接受回報後要做的一些處理
*/
public abstract class ApiHandlerScene : MonoBehaviour, IPopUpBoxCallback
{
    /// <summary>
    /// One queued API result. iApiState is a caller-supplied integer stored unchanged. strMessage
    /// is chosen by HandleApiCallback from the state, and information carries any payload object as
    /// given.
    /// </summary>
    protected class MessageData
    {
        public int iApiState;
        public ApiTaskHelper.APISTATE eApiState;
        public string strMessage;
        public System.Object information;
    }

    /// <summary>
    /// FIFO of results filled by HandleApiCallback. It is created in Awake, and nothing in this
    /// class dequeues from it.
    /// </summary>
    protected Queue<MessageData> m_MsgQueue;
    /// <summary>
    /// Stays null when no object tagged "Loading" exists at Awake time, so every use of it is
    /// null-checked.
    /// </summary>
    protected LoadingScript m_LoadingScript;

    /// <summary>
    /// Subclasses that override Awake must call base.Awake(). Otherwise m_MsgQueue stays null and
    /// the first HandleApiCallback throws a NullReferenceException.
    /// </summary>
    protected virtual void Awake()
    {
        m_MsgQueue = new Queue<MessageData>();

        // Looked up once. A loading object created after Awake is never picked up, and the loading
        // helpers then do nothing.
        GameObject loadingObj = GameObject.FindGameObjectWithTag("Loading");
        if (loadingObj != null)
        {
            m_LoadingScript = loadingObj.GetComponent<LoadingScript>();
        }
    }

    /*
     * IPopUpBoxCallback
    */
    public abstract void PopUpBoxLeftButtonCallback();
    /// <summary>
    /// These popup callbacks are reached because HandleApiUnSuccessState passes this object to
    /// OpenRetryMessageBox, so each subclass decides what its retry and cancel buttons do.
    /// </summary>
    public abstract void PopUpBoxRightButtonCallback();
    public abstract void PopUpBoxCenterButtonCallback();

    /// <summary>
    /// Does nothing when no loading script was found, so scenes without a loading overlay can call
    /// it freely.
    /// </summary>
    protected void ShowLoading(bool show)
    {
        if (m_LoadingScript != null)
        {
            m_LoadingScript.SetVisibility(show);
        }
    }

    /// <summary>
    /// Also forces the overlay visible, so reporting progress while it is hidden makes it appear.
    /// The progress value is passed through without any range check here.
    /// </summary>
    protected void LoadingProgress(float progress)
    {
        if (m_LoadingScript != null)
        {
            m_LoadingScript.UpdateProgressBar(progress);
            m_LoadingScript.SetVisibility(true);
        }
    }

    /// <summary>
    /// Unity calls this when the application exits. It only tells ApiTaskHelper to abort its
    /// threads; the coroutines started by this class are not referenced here.
    /// </summary>
    protected void OnApplicationQuit()
    {
        ApiTaskHelper.AbortAllThread();
    }

    /// <summary>
    /// Records a result for later handling instead of acting on it at once. The message depends
    /// only on the state, plus the message for SUCCESS. SUCCESS with "ok" stores "ok". SUCCESS with
    /// null or "" stores the localized unknown-error text. TIMEOUT always stores the
    /// network-failure text and ignores message. ERROR, or any other state, stores the
    /// unknown-error text, discarding any server message.
    /// </summary>
    protected void HandleApiCallback(int iState, ApiTaskHelper.APISTATE eState, string message = null, System.Object info = null)
    {
        MessageData data = new MessageData();
        data.iApiState = iState;
        data.eApiState = eState;
        // Enum Equals compares by value. A successful call with an empty message falls through to
        // the final else and is shown as an unknown error.
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eState) && !String.IsNullOrEmpty(message))
        {
            data.strMessage = message;
        }
        else if (ApiTaskHelper.APISTATE.API_STATE_TIMEOUT.Equals(eState))
        {
            data.strMessage = Localization.Get("NetworkConnectFailedMsg");
        }
        else
        {
            data.strMessage = Localization.Get("UnknownErrorMsg");
        }
        // info is stored as given, including null, whatever the state.
        data.information = info;
        m_MsgQueue.Enqueue(data);
    }

    /// <summary>
    /// Reads only data.eApiState; the ref is never reassigned. TIMEOUT and ERROR each open a retry
    /// box with a localized text. SUCCESS and any other state open nothing, so it is safe to call
    /// this on every record.
    /// </summary>
    protected void HandleApiUnSuccessState(ref MessageData data)
    {
        if (ApiTaskHelper.APISTATE.API_STATE_TIMEOUT.Equals(data.eApiState))
        {
            // This object is passed as the callback, so the box's buttons land in the abstract
            // PopUpBox…Callback methods of the subclass.
            PopUpBoxHandler.OpenRetryMessageBox(true, gameObject, Localization.Get("NetworkConnectFailedMsg"), this);
        }
        else if (ApiTaskHelper.APISTATE.API_STATE_ERROR.Equals(data.eApiState))
        {
            PopUpBoxHandler.OpenRetryMessageBox(true, gameObject, Localization.Get("UnknownErrorMsg"), this);
        }
    }

    /// <summary>
    /// Asks the login server for asset information for an app, OS and version. The platform
    /// argument is sent under the key "os", not "platform" as the login calls use.
    /// </summary>
    protected void doGetAssetsTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc,
                        string appid, string platform, string version)
    {
        // "{0}{1}" joins the host and the endpoint name directly, so any slash between them must
        // already be part of one of the two constants.
        string strUrl = string.Format("{0}{1}", ApiTaskHelper.THE_LOGIN_HOST, ApiTaskHelper.ASSETS_NAME); ;
        // Dictionary.Add throws on a duplicate key. Every key here is a distinct literal, so that
        // cannot happen. The same holds in all the task methods below.
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("app_id", appid);
        param.Add("os", platform);
        param.Add("version", version);
        // The request is only started here; the result arrives later through calFunc and
        // dataCalFunc, after the debug log below has already printed.
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                // Each pair is prefixed with "&", so the log reads "url?&app_id=…&os=…". This
                // string is for logging only; the fields actually go out as a POST form.
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetAssets " + strUrl + "?" + sb.ToString());
        }
    }

    //===================================
    // Handle Login Server task
    //===================================
    protected void doGuestLoginTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc,
                        string appId, string platform, string language)
    {
        // Guest login sends only app, platform and language, so no credential is needed and none
        // is masked in the log.
        string strUrl = string.Format("{0}{1}", ApiTaskHelper.THE_LOGIN_HOST, ApiTaskHelper.GUEST_LOGIN_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("app_id", appId);
        param.Add("platform", platform);
        param.Add("language", language);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGuestLogin " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doFacebookLoginTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc,
                        string appId, string accessToken, string platform, string language)
    {
        // Facebook login fixes "social" to "fb" and forwards the access token.
        string strUrl = string.Format("{0}{1}", ApiTaskHelper.THE_LOGIN_HOST, ApiTaskHelper.FB_LOGIN_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("app_id", appId);
        param.Add("social", "fb");
        param.Add("access_token", accessToken);
        param.Add("platform", platform);
        param.Add("language", language);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                // The access token is masked as "***" in the debug log only; the server still
                // receives the real value from param.
                sb.Append("&" + pair.Key + "=" + (pair.Key == "access_token" ? "***" : pair.Value));
            }
            print("doFacebookLogin " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doFBBindTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc,
                        string appId, string token, string mode, string social, string accessToken)
    {
        // Binds a social account to an existing session token. The mode and social values come
        // from the caller rather than being fixed as in doFacebookLoginTask.
        string strUrl = string.Format("{0}{1}", ApiTaskHelper.THE_LOGIN_HOST, ApiTaskHelper.FB_BIND_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("app_id", appId);
        param.Add("token", token);
        param.Add("mode", mode);
        param.Add("social", social);
        param.Add("access_token", accessToken);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                // Only access_token is masked; the session token is printed as is.
                sb.Append("&" + pair.Key + "=" + (pair.Key == "access_token" ? "***" : pair.Value));
            }
            print("doFBBind " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doAccountLoginTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc,
                                        string appId, string account, string password, string platform, string language)
    {
        // Logs in with an account name and password sent as POST form fields.
        string strUrl = string.Format("{0}{1}", ApiTaskHelper.THE_LOGIN_HOST, ApiTaskHelper.ACCOUNT_LOGIN_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("app_id", appId);
        param.Add("account", account);
        param.Add("password", password);
        param.Add("platform", platform);
        param.Add("language", language);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                // The password is shown as "***" in the debug output; every other field is printed
                // in full.
                sb.Append("&" + pair.Key + "=" + (pair.Key == "password" ? "***" : pair.Value));
            }
            print("doAccountLogin " + strUrl + "?" + sb.ToString());
        }
    }

    //=====================================
    // Handle Game Server task
    //=====================================
    protected void doSaveGameResultTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc,
                        string host, string port, string token,
                        string area, string stage, string evaluation, string gTime, string gSteps, string collections, string tools)
    {
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.SAVE_GAMERESULT_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        param.Add("area", area);
        param.Add("stage", stage);
        param.Add("evaluation", evaluation);
        param.Add("gtime", gTime);
        param.Add("gsteps", gSteps);
        param.Add("collections", collections);
        // collections and tools are forwarded as opaque strings; any encoding of lists inside them
        // is up to the caller and the server.
        param.Add("tools", tools);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doSaveGameResult " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetBigMapInfoTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Like most game server calls, this one sends only the session token, so the server must
        // identify the player from it.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.BIGMAP_INFO_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetBigMapInfoTask " + strUrl + "?" + sb.ToString());
        }
    }

    /// <summary>
    /// area is an int here and is turned into text with ToString, so area 3 is sent as "3". Other
    /// methods take area as a string instead.
    /// </summary>
    protected void doGetStagesTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, int area)
    {
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_STAGES_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        param.Add("area", area.ToString());
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetStages " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetUserInfoTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Fetches the user's info using only the session token; the response is handled entirely
        // by the two callbacks.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.USERINFO_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetUserInfo " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetToolsTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Same one-field request shape as doGetUserInfoTask, aimed at the tools endpoint.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_TOOLS_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetTools " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doMinusEnergyTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Sends only the token. The amount of energy taken is decided by the server, since no
        // count is sent.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.MINUS_ENERGY_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doMinusEnergy " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetUserCollectionsTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string area, string lang)
    {
        // Adds area and lang to the token. Both are passed through as the caller's strings without
        // validation.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_USER_COLLECTIONS_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        param.Add("area", area);
        param.Add("lang", lang);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetUserCollections " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetCollectionsTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Unlike doGetUserCollectionsTask, this sends no area or language, only the token.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_COLLECTIONS_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetCollections " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetAwardTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string area, string stage)
    {
        // Identifies the award by area and stage strings alongside the token.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_AWARD_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        param.Add("area", area);
        param.Add("stage", stage);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetAward " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetContinueDaysTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Token-only request to the continue-login endpoint; any day count comes back in the
        // response text.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_CONTINUE_LOGIN_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetContinueDays " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doCheckFirstLoginTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Token-only request; whether this is the first login is read from the response by the
        // callbacks.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.CHECK_FIRST_LOGIN_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doCheckFirstLogin " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetFriendsListTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string fromType)
    {
        // from_type is added before token. This only changes the field order in the debug log, not
        // the content sent.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_FRIENDS_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("from_type", fromType);
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetFriendsList " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doAskHelpTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string fromType, string toId)
    {
        // The same three fields as the help and energy calls below (from_type, token, to_id); only
        // the endpoint differs.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.ASK_HELP_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("from_type", fromType);
        param.Add("token", token);
        param.Add("to_id", toId);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doAskHelp " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doHelpAskTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string fromType, string toId)
    {
        // Identical field set to doAskHelpTask, sent to the HELP_ASK_NAME endpoint.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.HELP_ASK_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("from_type", fromType);
        param.Add("token", token);
        param.Add("to_id", toId);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doHelpAsk " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doSendEnergyTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string fromType, string toId)
    {
        // Sends energy toward to_id, with from_type passed through unchanged.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.SEND_ENERGY_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("from_type", fromType);
        param.Add("token", token);
        param.Add("to_id", toId);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doSendEnergy " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGainEnergyTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string fromType, string toId)
    {
        // Same shape as doSendEnergyTask, aimed at the gain-energy endpoint.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GAIN_ENERGY_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("from_type", fromType);
        param.Add("token", token);
        param.Add("to_id", toId);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGainEnergy " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetGoldProductsTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Requests the gold store listing with just the token.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GOLD_STORE_INFO_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetGoldProducts " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doBuyGoldTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string productName)
    {
        // The product is named by p_name; any price or balance checks happen on the server.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.BUY_GOLD_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        param.Add("p_name", productName);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doBuyGold " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doBuyToolTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token, string toolId)
    {
        // The tool is identified by t_id as given by the caller.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.BUY_TOOL_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        param.Add("t_id", toolId);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doBuyTool " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doBuyEnergyTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Token-only purchase request; the server determines the cost and the amount.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.BUY_ENERGY_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doBuyEnergy " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doGetIAPProductsTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token)
    {
        // Lists in-app purchase products from the game server using only the token.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.GET_IAP_PRODUCT_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doGetIAPProducts " + strUrl + "?" + sb.ToString());
        }
    }

    protected void doBuyDiamondTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc, string host, string port, string token,
                                    string sku, string store, string receiptData, string transactionId, string platform)
    {
        // Forwards store purchase details (sku, store, receipt data, transaction id, platform) to
        // the game server, which receives them as form fields.
        string strUrl = string.Format("http://{0}:{1}/{2}", host, port, ApiTaskHelper.BUY_DIAMOND_NAME);
        Dictionary<string, string> param = new Dictionary<string, string>();
        param.Add("token", token);
        param.Add("sku", sku);
        param.Add("store", store);
        param.Add("receipt_data", receiptData);
        param.Add("transaction_id", transactionId);
        param.Add("platform", platform);
        StartCoroutine(HandlePost(strUrl, param, calFunc, dataCalFunc));
        if (DataManager.IsDebugMode)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in param)
            {
                sb.Append("&" + pair.Key + "=" + pair.Value);
            }
            print("doBuyDiamond " + strUrl + "?" + sb.ToString());
        }
    }

    //===================================
    // Handle download zip file task
    //===================================
    protected void doDownloadAssetsZipTask(ApiTaskHelper.CallbackDelegate calFunc, DataManager.DataCallbackDelegate dataCalFunc,
                                string url, string version)
    {
        // Only the URL is logged; the version is used inside DownloadZip to decide whether to
        // download at all.
        if (DataManager.IsDebugMode)
        {
            Debug.Log("doDownloadAssetsZip " + url);
        }
        StartCoroutine(DownloadZip(url, version, calFunc, dataCalFunc));
    }

    //===================================
    // Use Post to get callback data
    //===================================
    protected IEnumerator HandlePost(string strUrl, Dictionary<string, string> param, ApiTaskHelper.CallbackDelegate callback1, DataManager.DataCallbackDelegate callback2)
    {
        // Every parameter becomes a form field. Passing a form to WWW makes the request a POST.
        WWWForm form = new WWWForm();
        foreach (KeyValuePair<string, string> data in param)
        {
            form.AddField(data.Key, data.Value);
        }
        // The using block disposes the request only after both callbacks have run, so url.text is
        // still readable when they receive it.
        using (WWW url = new WWW(strUrl, form))
        {
            // Suspends the coroutine until the request finishes or fails, so the code below runs
            // on a later frame.
            yield return url;
            // Stays SUCCESS unless error text is present. HTTP responses that WWW does not report
            // as errors are passed on as successes with their body.
            ApiTaskHelper.APISTATE state = ApiTaskHelper.APISTATE.API_STATE_SUCCESS;
            if (!String.IsNullOrEmpty(url.error))
            {
                string errorMsg = url.error;
                // Lower-cased so the substring checks below match regardless of letter case.
                errorMsg = errorMsg.ToLower();
                print("PostData error " + url.error);
                if (DataManager.IsDebugMode)
                {
                    // Header dump runs in debug mode only, and only when the request failed.
                    foreach (KeyValuePair<string, string> data in url.responseHeaders)
                    {
                        print(" " + data.Key + " " + data.Value);
                    }
                }
                // Classification is done by matching text. "Request timed out" becomes "request
                // timed out", which contains "timed out", so the result is TIMEOUT. "404 Not
                // Found" matches nothing, so the result is ERROR. Both "timed out" and "timeout"
                // are checked because either wording can appear.
                if (errorMsg.IndexOf("network is unreachable") >= 0
                    || errorMsg.IndexOf("could not connect to the server") >= 0
                    || errorMsg.IndexOf("timed out") >= 0
                    || errorMsg.IndexOf("timeout") >= 0)
                {
                    state = ApiTaskHelper.APISTATE.API_STATE_TIMEOUT;
                }
                else
                {
                    state = ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            // With a data callback, its returned status replaces the network status for callback1.
            // For example, a network SUCCESS with a body the data callback rejects as ERROR
            // reaches callback1 as ERROR. The response text is passed even on failure.
            if (callback2 != null)
            {
                ApiTaskHelper.APISTATE eStatus = callback2(state, url.text);
                if (callback1 != null)
                {
                    callback1(eStatus, url.text);
                }
            }
            else
            {
                // Without a data callback, callback1 sees the raw network state. If both callbacks
                // are null, the result is dropped.
                if (callback1 != null)
                {
                    callback1(state, url.text);
                }
            }
        }
    }

    protected IEnumerator DownloadZip(string url, string version, ApiTaskHelper.CallbackDelegate callback1, DataManager.DataCallbackDelegate callback2)
    {
        // Stays SUCCESS when the download is skipped or succeeds; it changes only when WWW reports
        // an error.
        ApiTaskHelper.APISTATE state = ApiTaskHelper.APISTATE.API_STATE_SUCCESS;
        // The file name is everything after the last separator in the URL, and it is appended to
        // m_strAssetsDataPath without adding a separator, so that path must end with one. For
        // example, ".../pack/a.zip" is saved as m_strAssetsDataPath + "a.zip".
        string filePath = DataManager.GetInstance().m_strAssetsDataPath + Path.GetFileName(url);
        // Downloads when the URL has no recorded version, or when CheckVersion(recorded, version)
        // returns true. Otherwise the request is skipped, and the callbacks get SUCCESS with the
        // computed path.
        if (!DataManager.GetInstance().m_lDownloadAssetsInfo.ContainsKey(url) ||
            DataManager.CheckVersion(DataManager.GetInstance().m_lDownloadAssetsInfo[url], version))
        {
            using (WWW load = new WWW(url))
            {
                // Waits for the whole file to arrive in memory; load.bytes holds all of it before
                // the write below.
                yield return load;
                if (!String.IsNullOrEmpty(load.error))
                {
                    string errorMsg = load.error;
                    errorMsg = errorMsg.ToLower();
                    print("DownloadZip error " + load.error);
                    if (DataManager.IsDebugMode)
                    {
                        foreach (KeyValuePair<string, string> data in load.responseHeaders)
                        {
                            print(" " + data.Key + " " + data.Value);
                        }
                    }
                    // Uses the same text classification as HandlePost, so a zip download failure
                    // leads to the same retry popups through HandleApiUnSuccessState.
                    if (errorMsg.IndexOf("network is unreachable") >= 0
                        || errorMsg.IndexOf("could not connect to the server") >= 0
                        || errorMsg.IndexOf("timed out") >= 0
                        || errorMsg.IndexOf("timeout") >= 0)
                    {
                        state = ApiTaskHelper.APISTATE.API_STATE_TIMEOUT;
                    }
                    else
                    {
                        state = ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    // Overwrites any existing file at filePath. If the write throws, the exception
                    // ends the coroutine and neither callback runs.
                    File.WriteAllBytes(filePath, load.bytes);
                }
            }
        }
        // The result is the JSON text {"url":…,"filePath":…}. It is built whatever the state, so
        // on failure the callbacks still receive a path, and only the state shows that nothing was
        // written.
        JsonData js = new JsonData();
        js["url"] = url;
        js["filePath"] = filePath;
        if (callback2 != null)
        {
            // Same chaining as HandlePost: the data callback's returned status is what callback1
            // receives. ToJson is called again for callback1 and yields the same text.
            ApiTaskHelper.APISTATE eStatus = callback2(state, js.ToJson());
            if (callback1 != null)
            {
                callback1(eStatus, js.ToJson());
            }
        }
        else
        {
            if (callback1 != null)
            {
                callback1(state, js.ToJson());
            }
        }
    }
}
