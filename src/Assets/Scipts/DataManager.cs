/*
 * Holds the game's shared client state in one lazily created instance and turns server JSON
 * replies into that state. The private constructor reads saved preferences, picks the UI language,
 * prepares the local assets folder and loads the record of downloaded asset packs. Each on...Done
 * handler matches DataCallbackDelegate: it receives a transport status and the raw reply, writes
 * any fields it recognises into m_UserData or a shared collection, and returns the status the
 * caller should act on. A transport success whose body is malformed or not "ok" becomes
 * API_STATE_ERROR. Some handlers depend on earlier ones, since onBigMapInfoDone only records stage
 * ratings for areas that onGetStagesDataDone has already appended to m_Stages.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DataManager
{
    /// <summary>
    /// Signature that every on...Done handler below matches. The returned status is the outcome the
    /// caller should act on. It can differ from eApiStatus when a handler rejects the reply body or
    /// accepts a known server error message.
    /// </summary>
    public delegate ApiTaskHelper.APISTATE DataCallbackDelegate(ApiTaskHelper.APISTATE eApiStatus, string strResult);

    /// <summary>
    /// The single shared instance. GetInstance creates it on the first call and never replaces it
    /// afterwards.
    /// </summary>
    private static DataManager m_Instance;

    /// <summary>
    /// Gates every Debug.Log call in this class. It starts true, so raw reply bodies are logged
    /// unless other code sets it false.
    /// </summary>
    public static bool IsDebugMode = true;

    /// <summary>
    /// Set true as the last step of the constructor. It reads false until GetInstance has built the
    /// instance once.
    /// </summary>
    public static bool IsInitDone;

    /// <summary>
    /// Client version compared against the asset record. The constructor keeps only
    /// DownloadAssetsMapper.txt entries whose version token equals this exact string.
    /// </summary>
    public string m_strVersion = "1.0.0.1";

    public string m_strStreamingAssetsPath;

    public readonly string m_strAppId = "3";

    /// <summary>
    /// Field initializers run before the constructor body, so this path is ready when the
    /// constructor checks for the folder. It ends with a slash so that file names such as
    /// DownloadAssetsMapper.txt can be appended directly.
    /// </summary>
    public string m_strAssetsDataPath = Application.persistentDataPath + "/AssetsData/";

    /// <summary>
    /// Starts at 0 in the constructor.
    /// </summary>
    public int m_iStateIdx;

    /// <summary>
    /// Filled in the constructor with twenty fixed names, "State1-1" through "State1-20".
    /// </summary>
    public string[] m_StagesName;

    public string m_SubStageName;

    /// <summary>
    /// The outer index is area minus one and the inner index is stage minus one.
    /// onGetStagesDataDone appends one inner list per successful call, so area numbering follows
    /// the order of those calls.
    /// </summary>
    public List<List<StageData>> m_Stages;

    /// <summary>
    /// Keyed by "area-stage"; for example, area 2 stage 3 gives "2-3". Each list holds every friend
    /// entry reported at that stage. onBigMapInfoDone rebuilds it on every call.
    /// </summary>
    public Dictionary<string, List<FriendProgressData>> m_FriendProgress;

    /// <summary>
    /// Starts at 1 in the constructor, like m_iStageId.
    /// </summary>
    public int m_iAreaId;

    public int m_iStageId;

    /// <summary>
    /// Loaded from PlayerPrefs "MusicOn". A missing key reads as 1 and therefore counts as on.
    /// </summary>
    public bool m_bMusicOn;

    /// <summary>
    /// Loaded from PlayerPrefs "SoundOn" with the same default of on.
    /// </summary>
    public bool m_bSoundOn;

    public List<string> m_BringTools = new List<string>();

    public List<string> m_UseTools = new List<string>();

    /// <summary>
    /// Keyed by tool id. onToolsDataDone clears and rebuilds it on every call.
    /// </summary>
    public Dictionary<string, ToolData> m_ToolData;

    /// <summary>
    /// Filled by onLoginDone only when the login reply carries a string "redirect_url".
    /// </summary>
    public string m_strRedirectURL;

    /// <summary>
    /// Filled by onLoginDone from an integer "redirect_http". It is kept as that integer's text, so
    /// 8080 is stored as "8080".
    /// </summary>
    public string m_strRedirectPort;

    /// <summary>
    /// Read from PlayerPrefs "HaveSendLogin" at construction. Any non-zero stored value counts as
    /// true.
    /// </summary>
    public bool m_bHaveSendLogin;

    /// <summary>
    /// Created empty in the constructor. The handlers then overwrite individual fields as replies
    /// arrive.
    /// </summary>
    public UserData m_UserData;

    /// <summary>
    /// Taken from the string "token" field of a successful login reply. It keeps its previous value
    /// when the reply lacks that field.
    /// </summary>
    public string m_strFENTATRAToken;

    /// <summary>
    /// Readonly and assigned only for Android and iPhone players. On any other platform it stays
    /// null.
    /// </summary>
    public readonly string m_strPlatform;

    /// <summary>
    /// Looked up through Localization after the language has been chosen. It therefore holds the
    /// chosen language's "Language" entry.
    /// </summary>
    public string m_strLanguage;

    /// <summary>
    /// Replaced by onContinueDaysDone whenever a reply contains an "award" array.
    /// </summary>
    public List<ContinueDaysData> m_ContinueDaysData = new List<ContinueDaysData>();

    public readonly string m_strIABKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";

    /// <summary>
    /// Set by either editor method. Once it is true, EditorInital returns at once.
    /// </summary>
    private bool m_bEditorInitalDone;

    /// <summary>
    /// Set to -1 in the constructor and left for other code to change.
    /// </summary>
    public float m_fMenuOffset;

    /// <summary>
    /// Maps an asset URL to its version. At startup only entries matching m_strVersion are loaded
    /// from DownloadAssetsMapper.txt.
    /// </summary>
    public Dictionary<string, string> m_lDownloadAssetsInfo;

    /// <summary>
    /// Keyed by collection id. onCollectionsDone clears and refills it.
    /// </summary>
    public Dictionary<string, CollectionData> m_CollectionData = new Dictionary<string, CollectionData>();

	/// <summary>
	/// Reverse lookup from image name to collection id. When two collections in one reply share an
	/// image name, the later one wins.
	/// </summary>
	public Dictionary<string, string> m_CollectionImageMapper = new Dictionary<string, string>();

    public List<string> m_CollectItems = new List<string>();

    /// <summary>
    /// The value -1 means no login-day count has been received yet. onContinueDaysDone overwrites
    /// it when a reply carries an integer "days".
    /// </summary>
    public int m_iContinueLoginDays;

    /// <summary>
    /// Cleared at the start of every onGetFriendListDone call, then refilled in reply order.
    /// </summary>
    public List<FriendData> m_FriendData;

    /// <summary>
    /// Cleared at the start of every onGetGoldProductsDone call. Entries are appended in reply
    /// order with no de-duplication.
    /// </summary>
    public List<GoldProduct> m_GoldProducts;

    /// <summary>
    /// Cleared at the start of every onGetIAPProductDone call, then refilled in reply order.
    /// </summary>
    public List<DiamondProduct> m_IAPProducts;

    public bool m_bCanMakePurchase;

    /// <summary>
    /// Keyed by stage name and filled by LoadTipStageData. It is never cleared, so repeated loads
    /// merge.
    /// </summary>
    public Dictionary<string, TipStageData> m_TipStages = new Dictionary<string, TipStageData>();

    /// <summary>
    /// Private, so GetInstance is the only way to build it. It touches the file system,
    /// PlayerPrefs, Device and Localization, so it must run where Unity's Application APIs are
    /// available.
    /// </summary>
    private DataManager()
    {
        // Android gets a plain data path; other platforms get the same folder as a file URL.
        if (Application.platform == RuntimePlatform.Android)
        {
            m_strStreamingAssetsPath = Application.dataPath + "/EditorAsset/File";
        }
        else
        {
            m_strStreamingAssetsPath = "file://" + Application.dataPath + "/EditorAsset/File";
        }
        // Creates the assets folder if it is absent. Later reads of DownloadAssetsMapper.txt and
        // unpacking into this folder need it to exist.
        if (!Directory.Exists(m_strAssetsDataPath))
        {
            Directory.CreateDirectory(m_strAssetsDataPath);
        }
        m_StagesName = new[]
        {
            "State1-1", "State1-2", "State1-3", "State1-4", "State1-5", "State1-6", "State1-7", "State1-8", "State1-9",
            "State1-10",
            "State1-11", "State1-12", "State1-13", "State1-14", "State1-15", "State1-16", "State1-17", "State1-18",
            "State1-19",
            "State1-20"
        };
        // Field defaults follow: the stage index starts at 0, and the login-sent flag is read from
        // preferences.
        m_iStateIdx = 0;
        // PlayerPrefs.GetInt returns the default 0 when the key is missing, so a first run reads
        // false.
        m_bHaveSendLogin = PlayerPrefs.GetInt("HaveSendLogin", 0) != 0;
        m_UserData = new UserData();
        // An empty value means no saved language choice. The branch below then falls back to the
        // device language.
        string localeLanguage = PlayerPrefs.GetString("LocaleLanguage", string.Empty);
        // Device.Init runs before GetDeviceLanguage is called in the branch below.
        Device.Init();
        // With no saved choice, the device language is mapped onto one of four Localization names.
        // Any language other than the two Chinese variants and Japanese falls back to English.
        if (string.IsNullOrEmpty(localeLanguage))
        {
            m_UserData.m_eLanguage = Device.GetDeviceLanguage();
            if (Native.Language.Chinese_S.Equals(m_UserData.m_eLanguage))
            {
                Localization.language = "SimplifiedChinese";
            }
            else if (Native.Language.Chinese_T.Equals(m_UserData.m_eLanguage))
            {
                Localization.language = "TraditionalChinese";
            }
            else if (Native.Language.Japanese.Equals(m_UserData.m_eLanguage))
            {
                Localization.language = "Japanese";
            }
            else
            {
                Localization.language = "English";
            }
        }
        else
        {
            // With a saved choice, the stored name is mapped back to the enum. An unrecognised
            // name sets m_eLanguage to English, yet Localization.language still receives the
            // stored string unchanged.
            if ("SimplifiedChinese".Equals(localeLanguage))
            {
                m_UserData.m_eLanguage = Native.Language.Chinese_S;
            }
            else if ("TraditionalChinese".Equals(localeLanguage))
            {
                m_UserData.m_eLanguage = Native.Language.Chinese_T;
            }
            else if ("Japanese".Equals(localeLanguage))
            {
                m_UserData.m_eLanguage = Native.Language.Japanese;
            }
            else
            {
                m_UserData.m_eLanguage = Native.Language.English;
            }
            Localization.language = localeLanguage;
        }
        // Must come after Localization.language is set, so that the lookup reads the chosen
        // language's table.
        m_strLanguage = Localization.Get("Language");
        // Empty containers are created here; the stage list stays empty until onGetStagesDataDone
        // adds areas to it.
        m_Stages = new List<List<StageData>>();
        m_FriendProgress = new Dictionary<string, List<FriendProgressData>>();
        m_iAreaId = 1;
        m_iStageId = 1;
        m_ToolData = new Dictionary<string, ToolData>();
        m_FriendData = new List<FriendData>();
        m_GoldProducts = new List<GoldProduct>();
        m_IAPProducts = new List<DiamondProduct>();
        m_lDownloadAssetsInfo = new Dictionary<string, string>();
        if (File.Exists(m_strAssetsDataPath + "DownloadAssetsMapper.txt"))
        {
            string[] lines = File.ReadAllLines(m_strAssetsDataPath + "DownloadAssetsMapper.txt");
            for (int i = 0; i < lines.Length; i++)
            {
                string[] urlAndVersion = lines[i].Split(' ');
                if (urlAndVersion.Length > 1 && m_strVersion.Equals(urlAndVersion[1]))
                {
                    m_lDownloadAssetsInfo.Add(urlAndVersion[0], urlAndVersion[1]);
                }
            }
        }
        // A missing key defaults to 1, so music and sound start on for a new install.
        m_bMusicOn = PlayerPrefs.GetInt("MusicOn", 1) == 1;
        m_bSoundOn = PlayerPrefs.GetInt("SoundOn", 1) == 1;
        // Both sentinels start at -1 until a reply or other code supplies real values.
        m_iContinueLoginDays = -1;
        m_fMenuOffset = -1f;
        // Only Android and iPhone are given a platform string, which the readonly field permits
        // only here in the constructor.
        if (Application.platform == RuntimePlatform.Android)
        {
            m_strPlatform = "android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            m_strPlatform = "ios";
        }
        // Set last, so IsInitDone becomes true only after every earlier step has completed without
        // throwing.
        IsInitDone = true;
    }

    /// <summary>
    /// Runs its body only once. After the first call, or after EditorInitalDone, later calls return
    /// immediately. The body itself only sets the flag.
    /// </summary>
    public void EditorInital()
    {
        if (m_bEditorInitalDone)
        {
            return;
        }
        m_bEditorInitalDone = true;
    }

    /// <summary>
    /// Marks editor initialisation complete without going through EditorInital. Any later
    /// EditorInital call then returns at once.
    /// </summary>
    public void EditorInitalDone()
    {
        m_bEditorInitalDone = true;
    }

    public static bool CheckVersion(string currentVersion, string updateVersion)
    {
        string[] currentParts = currentVersion.Split('.');
        string[] updateParts = updateVersion.Split('.');
        if (currentParts.Length == updateParts.Length)
        {
            for (int i = 0; i < currentParts.Length; i++)
            {
                int iCurrent = 0;
                int iUpdate = 0;
                // A part that fails to parse on either side is skipped rather than deciding the
                // result. Comparing "1.a.2" with "1.b.3" is therefore decided by the last part.
                if (int.TryParse(currentParts[i], out iCurrent) && int.TryParse(updateParts[i], out iUpdate))
                {
                    if (iUpdate > iCurrent)
                    {
                        return true;
                    }
                    if (iUpdate < iCurrent)
                    {
                        return false;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Lazily creates the single instance. The first call pays for the constructor's disk,
    /// PlayerPrefs and localisation work.
    /// </summary>
    public static DataManager GetInstance()
    {
        if (m_Instance == null)
        {
            m_Instance = new DataManager();
        }
        return m_Instance;
    }

    /// <summary>
    /// XORs every UTF-16 character with 25 and returns the resulting text. XOR is its own inverse,
    /// so running the output through again gives back the input. Example: 'A' (65) becomes 'X'
    /// (88), and 'X' becomes 'A'. The input must not be null because ToCharArray is called on it.
    /// </summary>
    public static string XORMethod(string data)
    {
        int iCode = 25;
        char[] array = data.ToCharArray();
        var stringBuilder = new System.Text.StringBuilder();
        for (int i = 0; i < array.Length; i++)
        {
            stringBuilder.Append((char)(array[i] ^ iCode));
        }
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Validation only, with no state changes. On transport success the body must be a JSON object
    /// whose string "status" is "ok", or ERROR is returned. Non-success statuses pass through
    /// unchanged without the body being read.
    /// </summary>
    public ApiTaskHelper.APISTATE onAssetsDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onAssetsDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                // JsonMapper.ToObject throws JsonException on malformed text. The catch below
                // reports that as ERROR instead of letting it escape.
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    // JsonData implements IDictionary. Contains can then test for a key before the
                    // indexer is used on it.
                    IDictionary dictionary = jsonData;
                    if (!dictionary.Contains("status") || !jsonData["status"].IsString ||
                        !"ok".Equals(jsonData["status"].ToString()))
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onAssetsDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// On an "ok" reply, copies optional login fields into this instance and m_UserData. Each field
    /// is copied only when present with the expected JSON type, so absent fields keep their
    /// previous values. A transport success with an empty body is ERROR, and so is any reply whose
    /// status is not "ok".
    /// </summary>
    public ApiTaskHelper.APISTATE onLoginDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onLoginDone " + eApiStatus);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            // An empty body is rejected before parsing, in the else branch at the end of this
            // block.
            if (!string.IsNullOrEmpty(strResult))
            {
                try
                {
                    JsonData jsonData = JsonMapper.ToObject(strResult);
                    if (jsonData != null && jsonData.IsObject)
                    {
                        IDictionary dictionary = jsonData;
                        // Every copy below happens only inside this "ok" branch. A non-"ok" reply
                        // changes nothing and returns ERROR.
                        if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                            "ok".Equals(jsonData["status"].ToString()))
                        {
                            if (dictionary.Contains("redirect_url") && jsonData["redirect_url"].IsString)
                            {
                                m_strRedirectURL = jsonData["redirect_url"].ToString();
                            }
                            // The port must be a JSON integer and is stored as its text.
                            if (dictionary.Contains("redirect_http") && jsonData["redirect_http"].IsInt)
                            {
                                m_strRedirectPort = jsonData["redirect_http"].ToString();
                            }
                            if (dictionary.Contains("token") && jsonData["token"].IsString)
                            {
                                m_strFENTATRAToken = jsonData["token"].ToString();
                            }
                            if (dictionary.Contains("account") && jsonData["account"].IsString)
                            {
                                m_UserData.m_strAccount = jsonData["account"].ToString();
                            }
                            if (dictionary.Contains("password") && jsonData["password"].IsString)
                            {
                                m_UserData.m_strPassword = jsonData["password"].ToString();
                            }
                            // A first_login value of 1 sets the flag; any other integer clears it.
                            // A missing or non-integer value leaves the flag as it was.
                            if (dictionary.Contains("first_login") && jsonData["first_login"].IsInt)
                            {
                                m_UserData.m_bFirstLogin = (int)jsonData["first_login"] == 1;
                            }
                        }
                        else
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                catch (JsonException ex)
                {
                    if (IsDebugMode)
                    {
                        Debug.Log("onLoginDone json error " + ex);
                    }
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            else
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Validation only, with no state changes. A transport success needs an object body with string
    /// "status" equal to "ok". Anything else returns ERROR, and a parse failure is logged in debug
    /// mode.
    /// </summary>
    public ApiTaskHelper.APISTATE onFBBindDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onFBBindDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary == null || !dictionary.Contains("status") || !jsonData["status"].IsString ||
                        !"ok".Equals(jsonData["status"].ToString()))
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onFBBindDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Validation only. On transport success, an empty body is rejected before parsing, and a body
    /// without "status":"ok" also returns ERROR. Nothing in this instance is changed.
    /// </summary>
    public ApiTaskHelper.APISTATE onSaveGameResultDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onSaveGameResultDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            if (string.IsNullOrEmpty(strResult))
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary == null || !dictionary.Contains("status") || !jsonData["status"].IsString ||
                        !"ok".Equals(jsonData["status"].ToString()))
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onSaveGameResultDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Refreshes the player summary, the per-stage ratings and the friends' positions from one
    /// reply. Stage ratings only land in areas and stages already present in m_Stages, so
    /// onGetStagesDataDone must have run for those areas first. The friend map is rebuilt from this
    /// reply alone.
    /// </summary>
    public ApiTaskHelper.APISTATE onBigMapInfoDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onBigmapInfoDone " + eApiStatus + " " + strResult);
        }
        // Cleared before any status check. A failed or rejected reply therefore leaves the map
        // empty rather than holding stale entries.
        m_FriendProgress.Clear();
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            if (!string.IsNullOrEmpty(strResult))
            {
                try
                {
                    JsonData jsonData = JsonMapper.ToObject(strResult);
                    if (jsonData != null && jsonData.IsObject)
                    {
                        IDictionary dictionary = jsonData;
                        if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                            "ok".Equals(jsonData["status"].ToString()))
                        {
                            // Copies the same user fields as onUserInfoDone plus cur_area. Each is
                            // taken only when it is a JSON integer, so missing keys keep their old
                            // values.
                            if (dictionary.Contains("user") && jsonData["user"].IsObject)
                            {
                                IDictionary userDict = jsonData["user"];
                                if (userDict != null)
                                {
                                    if (userDict.Contains("user_id") && jsonData["user"]["user_id"].IsInt)
                                    {
                                        m_UserData.m_iUserId = (int)jsonData["user"]["user_id"];
                                    }
                                    if (userDict.Contains("energy") && jsonData["user"]["energy"].IsInt)
                                    {
                                        m_UserData.m_iEnergyCount = (int)jsonData["user"]["energy"];
                                    }
                                    if (userDict.Contains("balance") && jsonData["user"]["balance"].IsInt)
                                    {
                                        m_UserData.m_iGoldCount = (int)jsonData["user"]["balance"];
                                    }
                                    if (userDict.Contains("diamond") && jsonData["user"]["diamond"].IsInt)
                                    {
                                        m_UserData.m_iDiamondCount = (int)jsonData["user"]["diamond"];
                                    }
                                    if (userDict.Contains("cur_stage") && jsonData["user"]["cur_stage"].IsInt)
                                    {
                                        m_UserData.m_iCurStage = (int)jsonData["user"]["cur_stage"];
                                    }
                                    if (userDict.Contains("cur_area") && jsonData["user"]["cur_area"].IsInt)
                                    {
                                        m_UserData.m_iCurArea = (int)jsonData["user"]["cur_area"];
                                    }
                                    if (userDict.Contains("full_energy_diamond_need") &&
                                        jsonData["user"]["full_energy_diamond_need"].IsInt)
                                    {
                                        m_UserData.m_iFullEnergyDiamondNeed =
                                            (int)jsonData["user"]["full_energy_diamond_need"];
                                    }
                                }
                            }
                            // Each "stages" entry carries area, stage and an "evalue" rating.
                            // Non-object entries are skipped.
                            if (dictionary.Contains("stages") && jsonData["stages"].IsArray)
                            {
                                for (int i = 0; i < jsonData["stages"].Count; i++)
                                {
                                    if (jsonData["stages"][i].IsObject)
                                    {
                                        IDictionary stageDict = jsonData["stages"][i];
                                        // The zero defaults make an entry without integer area or
                                        // stage fail the range check below, so it is skipped. A
                                        // missing evalue writes a rating of 0.
                                        int iArea = 0;
                                        int iStage = 0;
                                        int iEvaluate = 0;
                                        if (stageDict.Contains("area") && jsonData["stages"][i]["area"].IsInt)
                                        {
                                            iArea = (int)jsonData["stages"][i]["area"];
                                        }
                                        if (stageDict.Contains("stage") && jsonData["stages"][i]["stage"].IsInt)
                                        {
                                            iStage = (int)jsonData["stages"][i]["stage"];
                                        }
                                        if (stageDict.Contains("evalue") && jsonData["stages"][i]["evalue"].IsInt)
                                        {
                                            iEvaluate = (int)jsonData["stages"][i]["evalue"];
                                        }
                                        // Bounds-checked against the lists built by
                                        // onGetStagesDataDone. Example: area 2 stage 3 writes
                                        // m_Stages[1][2] only if at least two areas are loaded and
                                        // the second holds at least three stages; otherwise the
                                        // entry is ignored.
                                        if (iArea > 0 && iArea <= m_Stages.Count && iStage > 0 && iStage <= m_Stages[iArea - 1].Count)
                                        {
                                            m_Stages[iArea - 1][iStage - 1].m_iEvaluate = iEvaluate;
                                        }
                                    }
                                }
                            }
                            // Each entry is parsed by FriendProgressData.SetData. Only entries
                            // with positive area and stage are kept.
                            if (dictionary.Contains("friends_stage") && jsonData["friends_stage"].IsArray)
                            {
                                for (int j = 0; j < jsonData["friends_stage"].Count; j++)
                                {
                                    var friendProgressData = new FriendProgressData();
                                    friendProgressData.SetData(jsonData["friends_stage"][j]);
                                    if (friendProgressData.m_iArea > 0 && friendProgressData.m_iStage > 0)
                                    {
                                        // Builds a key such as "2-3" for area 2 stage 3. Several
                                        // friends on the same stage share one list.
                                        string key = friendProgressData.m_iArea + "-" + friendProgressData.m_iStage;
                                        if (m_FriendProgress.ContainsKey(key))
                                        {
                                            m_FriendProgress[key].Add(friendProgressData);
                                        }
                                        else
                                        {
                                            var list = new List<FriendProgressData>();
                                            list.Add(friendProgressData);
                                            m_FriendProgress.Add(key, list);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                catch (JsonException ex)
                {
                    if (IsDebugMode)
                    {
                        Debug.Log("onBigMapInfoDone json error " + ex);
                    }
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            else
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Copies the player's id, energy, gold, diamonds, current stage and full-energy cost from an
    /// "ok" reply. Unlike onBigMapInfoDone it does not read cur_area and clears nothing. Absent or
    /// non-integer fields keep their previous values.
    /// </summary>
    public ApiTaskHelper.APISTATE onUserInfoDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onUserInfoDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            // An empty body on transport success is rejected in the else branch at the end of this
            // block.
            if (!string.IsNullOrEmpty(strResult))
            {
                try
                {
                    JsonData jsonData = JsonMapper.ToObject(strResult);
                    if (jsonData != null && jsonData.IsObject)
                    {
                        IDictionary dictionary = jsonData;
                        if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                            "ok".Equals(jsonData["status"].ToString()))
                        {
                            if (dictionary.Contains("user") && jsonData["user"].IsObject)
                            {
                                IDictionary userDict = jsonData["user"];
                                if (userDict != null)
                                {
                                    if (userDict.Contains("user_id") && jsonData["user"]["user_id"].IsInt)
                                    {
                                        m_UserData.m_iUserId = (int)jsonData["user"]["user_id"];
                                    }
                                    if (userDict.Contains("energy") && jsonData["user"]["energy"].IsInt)
                                    {
                                        m_UserData.m_iEnergyCount = (int)jsonData["user"]["energy"];
                                    }
                                    if (userDict.Contains("balance") && jsonData["user"]["balance"].IsInt)
                                    {
                                        m_UserData.m_iGoldCount = (int)jsonData["user"]["balance"];
                                    }
                                    if (userDict.Contains("diamond") && jsonData["user"]["diamond"].IsInt)
                                    {
                                        m_UserData.m_iDiamondCount = (int)jsonData["user"]["diamond"];
                                    }
                                    if (userDict.Contains("cur_stage") && jsonData["user"]["cur_stage"].IsInt)
                                    {
                                        m_UserData.m_iCurStage = (int)jsonData["user"]["cur_stage"];
                                    }
                                    if (userDict.Contains("full_energy_diamond_need") &&
                                        jsonData["user"]["full_energy_diamond_need"].IsInt)
                                    {
                                        m_UserData.m_iFullEnergyDiamondNeed =
                                            (int)jsonData["user"]["full_energy_diamond_need"];
                                    }
                                }
                            }
                        }
                        else
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                catch (JsonException ex)
                {
                    if (IsDebugMode)
                    {
                        Debug.Log("onUserInfoDone json error " + ex);
                    }
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            else
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Appends one area's stage list to m_Stages per successful call and never clears it. Calling
    /// it again adds another area rather than replacing one. Non-object entries are skipped, which
    /// shifts later stages down one index.
    /// </summary>
    public ApiTaskHelper.APISTATE onGetStagesDataDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onGetStagesDataDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                // There is no empty-body check here; the body goes straight to the parser.
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("stages") && jsonData["stages"].IsArray)
                        {
                            var list = new List<StageData>();
                            for (int i = 0; i < jsonData["stages"].Count; i++)
                            {
                                if (jsonData["stages"][i].IsObject)
                                {
                                    var stageData = new StageData();
                                    stageData.SetData(jsonData["stages"][i]);
                                    list.Add(stageData);
                                }
                            }
                            // Even an empty "stages" array adds an empty list, which still takes
                            // up an area slot. A reply without a "stages" array adds nothing.
                            m_Stages.Add(list);
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onGetStagesDataDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Validation only. On transport success, an empty body or a body without "status":"ok" returns
    /// ERROR. Nothing is stored.
    /// </summary>
    public ApiTaskHelper.APISTATE onGetStageDataDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onGetStageDataDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            if (!string.IsNullOrEmpty(strResult))
            {
                try
                {
                    JsonData jsonData = JsonMapper.ToObject(strResult);
                    if (jsonData != null && jsonData.IsObject)
                    {
                        IDictionary dictionary = jsonData;
                        if (dictionary == null || !dictionary.Contains("status") || !jsonData["status"].IsString ||
                            !"ok".Equals(jsonData["status"].ToString()))
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                catch (JsonException ex)
                {
                    if (IsDebugMode)
                    {
                        Debug.Log("onGetStageDataDone json error " + ex);
                    }
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            else
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Rebuilds m_ToolData from the "tools" array of an "ok" reply. The map is cleared first, so a
    /// failed reply leaves it empty.
    /// </summary>
    public ApiTaskHelper.APISTATE onToolsDataDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onToolsDataDone " + eApiStatus + " " + strResult);
        }
        m_ToolData.Clear();
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            if (!string.IsNullOrEmpty(strResult))
            {
                try
                {
                    JsonData jsonData = JsonMapper.ToObject(strResult);
                    if (jsonData != null && jsonData.IsObject)
                    {
                        IDictionary dictionary = jsonData;
                        if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                            "ok".Equals(jsonData["status"].ToString()))
                        {
                            if (dictionary.Contains("tools") && jsonData["tools"].IsArray)
                            {
                                for (int i = 0; i < jsonData["tools"].Count; i++)
                                {
                                    var toolData = new ToolData();
                                    toolData.SetData(jsonData["tools"][i]);
                                    // Keyed by ToolData.m_strToolId. A later entry with the same
                                    // id replaces the earlier one instead of throwing.
                                    if (!m_ToolData.ContainsKey(toolData.m_strToolId))
                                    {
                                        m_ToolData.Add(toolData.m_strToolId, toolData);
                                    }
                                    else
                                    {
                                        m_ToolData[toolData.m_strToolId] = toolData;
                                    }
                                }
                            }
                        }
                        else
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                catch (JsonException ex)
                {
                    if (IsDebugMode)
                    {
                        Debug.Log("onToolsDataDone json error " + ex);
                    }
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            else
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Accepts two reply shapes. An "ok" status with integer "enery" updates the energy count. A
    /// "fail" status with err_msg "No Energy" is accepted without changes, and the incoming status
    /// is returned. Any other combination, including "ok" without "enery", returns ERROR.
    /// </summary>
    public ApiTaskHelper.APISTATE onMinusEnergyDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onMinusEnergyDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            if (!string.IsNullOrEmpty(strResult))
            {
                try
                {
                    JsonData jsonData = JsonMapper.ToObject(strResult);
                    if (jsonData != null && jsonData.IsObject)
                    {
                        IDictionary dictionary = jsonData;
                        if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString)
                        {
                            if ("ok".Equals(jsonData["status"].ToString()) && dictionary.Contains("enery") &&
                                jsonData["enery"].IsInt)
                            {
                                m_UserData.m_iEnergyCount = (int)jsonData["enery"];
                            }
                            else if ("fail".Equals(jsonData["status"].ToString()) && dictionary.Contains("err_msg") &&
                                     jsonData["err_msg"].IsString &&
                                     "No Energy".Equals(jsonData["err_msg"].ToString()))
                            {
                            }
                            else
                            {
                                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                            }
                        }
                        else
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                catch (JsonException ex)
                {
                    if (IsDebugMode)
                    {
                        Debug.Log("onMinusEnergyDone json error " + ex);
                    }
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            else
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Checks only that the body is an object with non-empty string "url" and "filePath"; it does
    /// not look at "status". The values are read but not stored anywhere.
    /// </summary>
    public ApiTaskHelper.APISTATE onDownloadAssetsZipDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onDownloadAssetsZipDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    string url = string.Empty;
                    string filePath = string.Empty;
                    IDictionary dictionary = jsonData;
                    if (dictionary.Contains("url") && jsonData["url"].IsString)
                    {
                        url = jsonData["url"].ToString();
                    }
                    if (dictionary.Contains("filePath") && jsonData["filePath"].IsString)
                    {
                        filePath = jsonData["filePath"].ToString();
                    }
                    // Either value being missing, non-string or empty turns a transport success
                    // into ERROR.
                    if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(filePath))
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onDownAssetsZipDone Json Error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// When docPath exists, it hands the archive to ZipUtil.Unzip with the assets folder as target,
    /// deletes the archive, then appends the URL as a new line of DownloadAssetsMapper.txt. When
    /// the file is missing it returns SUCCESS without doing anything. Any exception is logged in
    /// debug mode and returns ERROR, and steps already done are not undone.
    /// </summary>
    private ApiTaskHelper.APISTATE DecompressFileLZMA(string url, string docPath)
    {
        if (File.Exists(docPath))
        {
            try
            {
                ZipUtil.Unzip(docPath, m_strAssetsDataPath);
                File.Delete(docPath);
                // File.AppendText creates the mapper file if it does not exist yet. The using
                // block flushes and closes it before the method returns.
                using (StreamWriter streamWriter = File.AppendText(m_strAssetsDataPath + "DownloadAssetsMapper.txt"))
                {
                    streamWriter.WriteLine(url);
                }
            }
            catch (Exception ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("DecompressFile error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return ApiTaskHelper.APISTATE.API_STATE_SUCCESS;
    }

    /// <summary>
    /// Checks only that a transport-success body is non-empty and parses to a JSON object. There is
    /// no "status" check and nothing is stored.
    /// </summary>
    public ApiTaskHelper.APISTATE onUserCollectionsDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onUserCollectionsDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            if (string.IsNullOrEmpty(strResult))
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData == null || !jsonData.IsObject)
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onUserCollectionsDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Rebuilds both collection maps from the "collections" array of an "ok" reply. Both are
    /// cleared first, so a failed reply leaves them empty.
    /// </summary>
    public ApiTaskHelper.APISTATE onCollectionsDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onCollectionsDone " + eApiStatus + " " + strResult);
        }
        m_CollectionData.Clear();
		m_CollectionImageMapper.Clear();
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            if (!string.IsNullOrEmpty(strResult))
            {
                try
                {
                    JsonData jsonData = JsonMapper.ToObject(strResult);
                    if (jsonData != null && jsonData.IsObject)
                    {
                        IDictionary dictionary = jsonData;
                        if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                            "ok".Equals(jsonData["status"].ToString()))
                        {
                            if (dictionary.Contains("collections") && jsonData["collections"].IsArray)
                            {
                                for (int i = 0; i < jsonData["collections"].Count; i++)
                                {
                                    var collectionData = new CollectionData();
                                    collectionData.SetData(jsonData["collections"][i]);
                                    // Entries with an empty id are skipped entirely, including
                                    // their image names. A repeated id replaces the earlier entry.
                                    if (!string.IsNullOrEmpty(collectionData.m_strId))
                                    {
                                        if (m_CollectionData.ContainsKey(collectionData.m_strId))
                                        {
                                            m_CollectionData[collectionData.m_strId] = collectionData;
                                        }
                                        else
                                        {
                                            m_CollectionData.Add(collectionData.m_strId, collectionData);
                                        }
										// Only collections with a non-empty image name enter the
										// reverse map. If two collections share an image name, the
										// later one in the array is kept.
										if (!string.IsNullOrEmpty(collectionData.m_strImageName))
										{
											if (m_CollectionImageMapper.ContainsKey(collectionData.m_strImageName))
											{
												m_CollectionImageMapper[collectionData.m_strImageName] = collectionData.m_strId;
											}
											else
											{
												m_CollectionImageMapper.Add(collectionData.m_strImageName, collectionData.m_strId);
											}
										}
                                    }
                                }
                            }
                        }
                        else
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                catch (JsonException ex)
                {
                    if (IsDebugMode)
                    {
                        Debug.Log("onCollectionsDone json error " + ex);
                    }
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            else
            {
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// On "ok", copies integer "coin" and "diamond" into the player's balances. A "fail" status
    /// whose error_msg equals one specific text is accepted with no change, and the incoming status
    /// is returned. Any other status returns ERROR.
    /// </summary>
    public ApiTaskHelper.APISTATE onAwardDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onAwardDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                // Unlike most handlers here, only null is checked before the body is used as a
                // dictionary.
                if (jsonData != null)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString)
                    {
                        if ("ok".Equals(jsonData["status"].ToString()))
                        {
                            if (dictionary.Contains("coin") && jsonData["coin"].IsInt)
                            {
                                m_UserData.m_iGoldCount = (int)jsonData["coin"];
                            }
                            if (dictionary.Contains("diamond") && jsonData["diamond"].IsInt)
                            {
                                m_UserData.m_iDiamondCount = (int)jsonData["diamond"];
                            }
                        }
                        else if ("fail".Equals(jsonData["status"].ToString()) && dictionary.Contains("error_msg") &&
                                 jsonData["error_msg"].IsString && "已領取".Equals(jsonData["error_msg"].ToString()))
                        {
                        }
                        else
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onAwardDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// On "ok", takes the login-day count from integer "days" and rebuilds m_ContinueDaysData from
    /// an "award" array. A reply without "award" leaves the previous award list in place.
    /// </summary>
    public ApiTaskHelper.APISTATE onContinueDaysDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onContinueDaysDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                // A null or non-object parse result is rejected before the status is read.
                if (jsonData == null || !jsonData.IsObject)
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
                IDictionary dictionary = jsonData;
                if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                    "ok".Equals(jsonData["status"].ToString()))
                {
                    if (dictionary.Contains("days") && jsonData["days"].IsInt)
                    {
                        m_iContinueLoginDays = (int)jsonData["days"];
                    }
                    if (dictionary.Contains("award") && jsonData["award"].IsArray)
                    {
                        // Cleared only once an "award" array is present, then refilled one entry
                        // per element in reply order.
                        m_ContinueDaysData.Clear();
                        for (int i = 0; i < jsonData["award"].Count; i++)
                        {
                            var continueDaysData = new ContinueDaysData();
                            continueDaysData.SetData(jsonData["award"][i]);
                            m_ContinueDaysData.Add(continueDaysData);
                        }
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onContinueDaysDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Clears the first-login flag before anything else. It stays false unless an "ok" reply
    /// carries first_login equal to 1, so failures, rejections and a missing field all leave it
    /// false.
    /// </summary>
    public ApiTaskHelper.APISTATE onCheckFirstLoginDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onCheckFirstLoginDone " + eApiStatus + " " + strResult);
        }
        m_UserData.m_bFirstLogin = false;
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("first_login") && jsonData["first_login"].IsInt)
                        {
                            m_UserData.m_bFirstLogin = (int)jsonData["first_login"] == 1;
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onCheckFirstLoginDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Rebuilds m_FriendData from the "friends" array of an "ok" reply. The list is cleared first,
    /// so a failed reply leaves it empty.
    /// </summary>
    public ApiTaskHelper.APISTATE onGetFriendListDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onGetFriendListDone " + eApiStatus + " " + strResult);
        }
        m_FriendData.Clear();
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("friends") && jsonData["friends"].IsArray)
                        {
                            // Every element is parsed by FriendData.SetData and appended without
                            // filtering or de-duplication.
                            for (int i = 0; i < jsonData["friends"].Count; i++)
                            {
                                var friendData = new FriendData();
                                friendData.SetData(jsonData["friends"][i]);
                                m_FriendData.Add(friendData);
                            }
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onGetFriendListDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Any string "status", "ok" or not, goes on to copy integer "coin", "diamond" and "energy"
    /// into the player data. Only a missing or non-string status returns ERROR, so a failed action
    /// can still update balances.
    /// </summary>
    public ApiTaskHelper.APISTATE onFriendActionDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onFriendActionDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString)
                    {
                        if (dictionary.Contains("coin") && jsonData["coin"].IsInt)
                        {
                            m_UserData.m_iGoldCount = (int)jsonData["coin"];
                        }
                        if (dictionary.Contains("diamond") && jsonData["diamond"].IsInt)
                        {
                            m_UserData.m_iDiamondCount = (int)jsonData["diamond"];
                        }
                        if (dictionary.Contains("energy") && jsonData["energy"].IsInt)
                        {
                            m_UserData.m_iEnergyCount = (int)jsonData["energy"];
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onFriendActionDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Rebuilds m_GoldProducts from the "products" array of an "ok" reply. The list is cleared
    /// first, so a failed reply leaves it empty.
    /// </summary>
    public ApiTaskHelper.APISTATE onGetGoldProductsDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onGetGoldProductsDone " + eApiStatus + " " + strResult);
        }
        m_GoldProducts.Clear();
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("products") && jsonData["products"].IsArray)
                        {
                            for (int i = 0; i < jsonData["products"].Count; i++)
                            {
                                GoldProduct goldProduct = new GoldProduct();
                                goldProduct.SetData(jsonData["products"][i]);
                                m_GoldProducts.Add(goldProduct);
                            }
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onGetGoldProductsDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// On "ok", copies integer "coin" and "diamond". A non-"ok" reply whose error_msg equals one
    /// specific text is accepted with no change, and the incoming status is returned. Every other
    /// reply returns ERROR.
    /// </summary>
    public ApiTaskHelper.APISTATE onBuyCoinDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onBuyCoinDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("coin") && jsonData["coin"].IsInt)
                        {
                            m_UserData.m_iGoldCount = (int)jsonData["coin"];
                        }
                        if (dictionary.Contains("diamond") && jsonData["diamond"].IsInt)
                        {
                            m_UserData.m_iDiamondCount = (int)jsonData["diamond"];
                        }
                    }
                    else if (dictionary != null && dictionary.Contains("error_msg") && jsonData["error_msg"].IsString &&
                             "鑽石不足".Equals(jsonData["error_msg"].ToString()))
                    {
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onBuyCoinDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// The integer "coin left" is copied before the status is checked. A non-"ok" reply that still
    /// carries it updates the gold count and then returns ERROR.
    /// </summary>
    public ApiTaskHelper.APISTATE onBuyToolDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onBuyToolDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("coin left") && jsonData["coin left"].IsInt)
                    {
                        m_UserData.m_iGoldCount = (int)jsonData["coin left"];
                    }
                    // Empty "ok" branch: a successful purchase needs no further copying here.
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onBuyToolDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// On "ok", copies integer "diamond left" into the diamond count. A non-"ok" reply with the
    /// same accepted error_msg text as onBuyCoinDone passes through unchanged. Anything else
    /// returns ERROR.
    /// </summary>
    public ApiTaskHelper.APISTATE onBuyEnergyDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onBuyEnergyDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("diamond left") && jsonData["diamond left"].IsInt)
                        {
                            m_UserData.m_iDiamondCount = (int)jsonData["diamond left"];
                        }
                    }
                    else if (dictionary != null && dictionary.Contains("error_msg") && jsonData["error_msg"].IsString &&
                             "鑽石不足".Equals(jsonData["error_msg"].ToString()))
                    {
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onBuyEnergyDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Rebuilds m_IAPProducts from the "products" array of an "ok" reply. The list is cleared
    /// first, so a failed reply leaves it empty.
    /// </summary>
    public ApiTaskHelper.APISTATE onGetIAPProductDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onGetIAPProductDone " + eApiStatus + " " + strResult);
        }
        m_IAPProducts.Clear();
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("products") && jsonData["products"].IsArray)
                        {
                            for (int i = 0; i < jsonData["products"].Count; i++)
                            {
                                DiamondProduct diamondProduct = new DiamondProduct();
                                diamondProduct.SetData(jsonData["products"][i]);
                                m_IAPProducts.Add(diamondProduct);
                            }
                        }
                    }
                    else
                    {
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onGetIAPProductDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// On "ok", copies integer "diamond" into the diamond count. A non-"ok" reply whose error_msg
    /// equals one specific text returns SUCCESS explicitly, without touching the count. Any other
    /// non-"ok" reply returns ERROR.
    /// </summary>
    public ApiTaskHelper.APISTATE onBuyDiamondDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        if (IsDebugMode)
        {
            Debug.Log("onBuyDiamondDone " + eApiStatus + " " + strResult);
        }
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            try
            {
                JsonData jsonData = JsonMapper.ToObject(strResult);
                if (jsonData != null && jsonData.IsObject)
                {
                    IDictionary dictionary = jsonData;
                    if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
                        "ok".Equals(jsonData["status"].ToString()))
                    {
                        if (dictionary.Contains("diamond") && jsonData["diamond"].IsInt)
                        {
                            m_UserData.m_iDiamondCount = (int)jsonData["diamond"];
                        }
                    }
                    else
                    {
                        // This is the only handler that turns a non-"ok" reply into an explicit
                        // API_STATE_SUCCESS rather than passing the incoming status through.
                        if (dictionary != null && dictionary.Contains("error_msg") && jsonData["error_msg"].IsString &&
                            "重複的購買要求".Equals(jsonData["error_msg"].ToString()))
                        {
                            return ApiTaskHelper.APISTATE.API_STATE_SUCCESS;
                        }
                        return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                    }
                }
                else
                {
                    return ApiTaskHelper.APISTATE.API_STATE_ERROR;
                }
            }
            catch (JsonException ex)
            {
                if (IsDebugMode)
                {
                    Debug.Log("onBuyDiamondDone json error " + ex);
                }
                return ApiTaskHelper.APISTATE.API_STATE_ERROR;
            }
        }
        return eApiStatus;
    }

    /// <summary>
    /// Expects a JSON array of tip entries, each parsed by TipStageData.SetUpData. Entries with an
    /// empty stage name are skipped, and a later entry with the same name replaces an earlier one.
    /// The map is never cleared, so each load merges into earlier ones. Text that fails in ToObject
    /// is logged in debug mode and adds nothing.
    /// </summary>
    public void LoadTipStageData(string text)
    {
        try
        {
            JsonData jsonData = JsonMapper.ToObject(text);
            // A top-level object or any other non-array value is silently ignored.
            if (jsonData != null && jsonData.IsArray)
            {
                for (int i = 0; i < jsonData.Count; i++)
                {
                    var tipStageData = new TipStageData();
                    tipStageData.SetUpData(jsonData[i]);
                    if (!string.IsNullOrEmpty(tipStageData.m_strStageName))
                    {
                        if (m_TipStages.ContainsKey(tipStageData.m_strStageName))
                        {
                            m_TipStages[tipStageData.m_strStageName] = tipStageData;
                        }
                        else
                        {
                            m_TipStages.Add(tipStageData.m_strStageName, tipStageData);
                        }
                    }
                }
            }
        }
        catch (JsonException ex)
        {
            if (IsDebugMode)
            {
                Debug.Log("TipStageData Load error " + ex);
            }
        }
    }

    /// <summary>
    /// The ref parameter stores any GoogleAnalyticsV3 found in the caller's variable, so the scene
    /// search runs only while that variable is null. If no instance exists in the scene, the event
    /// is dropped without error.
    /// </summary>
    public static void GoogleAnalyticTrackEvents(ref GoogleAnalyticsV3 ga, string category, string action, string label, long value)
    {
        if (ga == null)
        {
            ga = UnityEngine.Object.FindObjectOfType(typeof(GoogleAnalyticsV3)) as GoogleAnalyticsV3;
        }
        if (ga != null)
        {
            ga.LogEvent(category, action, label, value);
        }
    }

    /// <summary>
    /// Works like GoogleAnalyticTrackEvents: it finds and caches the component through the ref
    /// parameter, then logs the screen name. If no component is found, nothing is logged.
    /// </summary>
    public static void GoogleAnalyticTrackScreens(ref GoogleAnalyticsV3 ga, string screen)
    {
        if (ga == null)
        {
            ga = UnityEngine.Object.FindObjectOfType(typeof(GoogleAnalyticsV3)) as GoogleAnalyticsV3;
        }
        if (ga != null)
        {
            ga.LogScreen(screen);
        }
    }
}
