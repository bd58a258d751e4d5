/*
 * Runs one in-game stage scene from loading to result. Awake resolves the area and stage ids and
 * caches scene objects, and Start launches PrepareScene, which loads asset bundles and sounds,
 * reads the stage JSON file and builds barriers, edges, enemies, props, items, decorations, traps,
 * triggers and tutorial tips on the path grid. Objects given an id are kept in GameObjRecord so
 * that later triggers and tip arrows can refer to them by that id. During play, Update turns a
 * held pointer into a drawn path and starts the walk on release; WalkOnFinished then moves the
 * walker brick by brick until GamePass runs, while GameOver, pause and tip callbacks change the
 * shared game state. Server replies come through the inherited message queue, which Update drains
 * one message per frame to handle first login, continue days and the energy check before a
 * restart.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;

/// <summary>
/// Scene controller for a stage; it receives tip box callbacks through ITipCallback and gets its
/// API request helpers, loading display and message queue from ApiHandlerScene.
/// </summary>
public class GameController : ApiHandlerScene, ITipCallback
{
    /// <summary>
    /// Static, so the value survives scene loads. BackToMenu sets it true, and every path that
    /// reloads InGameScene sets it false. OnDestroy reads it to decide whether to unload all asset
    /// bundles and unused assets, so a reload of the stage keeps the bundles loaded for the next
    /// instance.
    /// </summary>
    public static bool NeedCleanUp;

    /// <summary>
    /// Music object shared across scene loads. PrepareScene creates it once with a looping
    /// AudioSource and marks it DontDestroyOnLoad; later loads reuse it. GamePass deactivates it,
    /// and BackToMenu destroys it and resets the field to null so the next stage builds a fresh
    /// one.
    /// </summary>
    public static GameObject AudioManager = null;

    /// <summary>
    /// Passed by ref to the retention tracking calls in CheckRetention.
    /// </summary>
    public GoogleAnalyticsV3 GoogleAnalytics;

    // For Editor testing, read the json file directly (not from server)
    public bool TestMode;

    /// <summary>
    /// Stage name in the form "State" + area + "-" + stage, for example "State2-5" for area 2 stage
    /// 5, or a sub-stage name taken from DataManager. PrepareScene appends ".txt" to it to find the
    /// stage JSON, and it also keys the tip settings and the TipInGame PlayerPrefs flag.
    /// </summary>
    public string StageName;

    /// <summary>
    /// Read from the stage JSON. When it is non-empty, GamePass loads InGameScene again with this
    /// name instead of showing the clear sequence.
    /// </summary>
    public string SubStageName;

    private UITexture m_BGTexture;

    /// <summary>
    /// Set when a released path starts the walk; while it is true Update ignores drawing input.
    /// Only Update writes it, and nothing in this class clears it afterwards.
    /// </summary>
    private bool m_bIsMoving;

    /// <summary>
    /// Index into the path controller's OMIPathList of the brick the walker is heading to. Entry 0
    /// is the start brick, so it begins at 1. WalkOnFinished increments it after each brick and
    /// broadcasts GamePass once it passes the last entry.
    /// </summary>
    private int m_iWalkPathIdx;

    /// <summary>
    /// Path index where the current jump ends, or -1 when no jump is running. WalkOnFinished calls
    /// EndJump and resets it to -1 when the walk index reaches it.
    /// </summary>
    private int m_iJumpPathIdx;

    private PathController m_PathController;

    private OMIController m_OmiController;

    private PathCounter m_PathCounter;

    private GameObject m_SetControl;

    /// <summary>
    /// AudioSource on this object, reused for both the clear clip in GamePass and the game-over
    /// clip in GameOver; each plays only when sound is on.
    /// </summary>
    private AudioSource m_ClearSound;

    private UITexture m_GameOverBlock;

    /// <summary>
    /// Stage settings picked in Awake by the 1-based area and stage ids. Outside TestMode it
    /// supplies the game time, pass limits, evaluation thresholds and path bands.
    /// </summary>
    private StageData m_StageData;

    //為過關時Layer的音樂
    private AudioClip ClearSound;
    /// <summary>
    /// Filled in PrepareScene from the shared audio bundle or Resources; stays null if neither has
    /// the clip.
    /// </summary>
    private AudioClip GameOverSound;
    /// <summary>
    /// True while a first-login check request is outstanding, so a second call to doCheckFirstLogin
    /// sends nothing; onCheckFirstLoginDone clears it.
    /// </summary>
    private bool m_bGetContinueDaysBlock = false;
    /// <summary>
    /// Set by GameOver when no tip step is waiting for the game over; once set, TipNextState stops
    /// advancing tips.
    /// </summary>
    private bool m_bIsGameOver = false;

    //取值為「Tip」
    private GameObject m_TipPath;
    //取值為「PreLoadLabel」
    private UILabel PreLoadLabel;

    // Api Result
    private enum ACTION_STATE
    {
        /// <summary>
        /// ACTION_CHECK_CAN_PLAY and ACTION_ENERGY_LESS are kept in m_eActionState and decide what
        /// the popup's left button does. ACTION_GET_CONTINUE_DAYS and ACTION_CHECK_FIRST_LOGIN are
        /// sent as a message's iApiState, so Update can route those replies and skip the generic
        /// failure handling for them.
        /// </summary>
        ACTION_ENERGY_LESS,
        ACTION_CHECK_CAN_PLAY,
        ACTION_GET_CONTINUE_DAYS,
        ACTION_CHECK_FIRST_LOGIN
    };

    /// <summary>
    /// Current energy step: CheckCanPlay sets ACTION_CHECK_CAN_PLAY, a zero reply switches it to
    /// ACTION_ENERGY_LESS, and PopUpBoxLeftButtonCallback retries the check or opens the store
    /// depending on it.
    /// </summary>
    private ACTION_STATE m_eActionState;

    /// <summary>
    /// Flow of a round: GAME_NONE until the first valid path is drawn, GAME_START while playing,
    /// GAME_PAUSE while the settings layer is up, and GAME_END after GamePass or GameOver.
    /// </summary>
    public enum GameState 
    { 
        GAME_NONE, 
        GAME_START, 
        GAME_PAUSE,
        GAME_END
    };

    /// <summary>
    /// State saved when pausing, so that resuming restores GAME_NONE or GAME_START as it was.
    /// </summary>
    private GameState m_eLastGameState;

    /// <summary>
    /// Static, so other scripts can read it without a reference; Awake resets it to GAME_NONE for
    /// each new scene instance.
    /// </summary>
    public static GameState m_eGameState;

    [Serializable]
    public class EvaluateData
    {
        public int Time;

        public int PathCount;

        public int MissionCount;

        public EvaluateData()
        {
        }

        /// <summary>
        /// Stores all three limits at once; PrepareScene calls it once after choosing between JSON
        /// and stage data values.
        /// </summary>
        public void SetValue( int time , int path , int mission )
        {
            Time = time;
            PathCount = path;
            MissionCount = mission;
        }
    }
    /// <summary>
    /// Filled in PrepareScene. Outside TestMode, Time is the game time minus the stage pass time,
    /// for example 60 - 20 = 40.
    /// </summary>
    public EvaluateData PassSetting;
    /// <summary>
    /// Time star threshold: CheckEvaluate awards a star when TimeController.iGameTime is at most
    /// this value.
    /// </summary>
    public int TimeEvaluateGood;
    /// <summary>
    /// Mission star threshold: CheckEvaluate awards a star when EventItemController.iMissionCount
    /// is at least this value.
    /// </summary>
    public int MissionEvaluateGood;

    /// <summary>
    /// Gate for PauseResumeGame. It is cleared when a pause or resume fade starts and set again by
    /// BlockLayerOnFinished, so presses during the fade are ignored. It starts true so the first
    /// press is accepted.
    /// </summary>
    private bool m_bFinished;

    public EventItemController EventScript;

    private GameObject m_RestartButton;

    private GameObject m_MenuButton;

    /// <summary>
    /// Map from JSON id to the created object. It is built while PrepareScene reads Barrier, Edge,
    /// Enemy, Prop, Item, ImageDecorate and Trap entries, and read later by Trigger entries and tip
    /// arrows. Dictionary.Add throws on a repeated id, which ends the loading coroutine at that
    /// entry.
    /// </summary>
    private Dictionary<string , GameObject> GameObjRecord;

    /// <summary>
    /// Tutorial steps parsed from TipStateInside. It stays empty when the stage has no in-game tip
    /// or the tip was already passed, and Update, GamePass and GameOver check Count before
    /// consulting it.
    /// </summary>
    private List<TipData> m_TipState;

    /// <summary>
    /// Index of the active tip step. Only TipNextState advances it; the other callers compare it
    /// with m_TipState.Count before indexing.
    /// </summary>
    private int m_iTipStateIdx;

    /// <summary>
    /// Advances the tutorial by one step and shows the new step in the TipMsgBox found by tag. It
    /// is ignored after a plain game over or while paused. The step being left is read before the
    /// increment, so the index must still be within the list on entry.
    /// </summary>
    void ITipCallback.TipNextState()
    {
        //已經過關，不需再執行Tip的下一步Action
        if (m_bIsGameOver || GameState.GAME_PAUSE.Equals(m_eGameState))
        {
            return;
        }

        GameObject tObj = GameObject.FindGameObjectWithTag("TipMsgBox");
        if (tObj != null)
        {
            TipMsgBoxScript script = tObj.GetComponent<TipMsgBoxScript>();
            if (script != null)
            {
                // In stage State1-1 the Tip path object, hidden during loading, is shown again
                // when the step being left has m_iTipHandNextState equal to 0.
                if (m_TipState[m_iTipStateIdx].m_iTipHandNextState == 0 && "State1-1".Equals(StageName) && m_TipPath != null)
                {
                    m_TipPath.SetActive(true);
                }
                // If this moves past the last step, TipSetData does nothing and the box keeps its
                // last content.
                m_iTipStateIdx++;
                TipSetData(ref script);
            }
        }
    }

    /// <summary>
    /// Exposes the walk index read-only, for scripts that need to know which path entry the walker
    /// is heading to.
    /// </summary>
    public int OMIPathListIdx
    {
        get
        {
            return m_iWalkPathIdx;
        }
    }

    /// <summary>
    /// Resolves which stage to play and caches every scene object the controller needs.
    /// GameObject.Find only returns active objects, so the buttons, SetControl, PathCollector, Omi,
    /// PathCountBar and PreLoadLabel must be active in the scene when Awake runs; a missing
    /// PreLoadLabel, PathCollector, Omi or PathCountBar throws here.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (!DataManager.IsInitDone)
        {
            DataManager.GetInstance();
        }
        // EditorInital runs on every Awake, after the DataManager instance has been created.
        DataManager.GetInstance().EditorInital();

        m_bIsGameOver = false;
        StageName = string.Empty;
        SubStageName = string.Empty;

        TestMode = false;

        // The tip list is created empty here so Update can read its Count before PrepareScene
        // fills it.
        m_TipState = new List<TipData>();
        m_iTipStateIdx = 0;

        PreLoadLabel = GameObject.Find("PreLoadLabel").GetComponent<UILabel>();

        m_bGetContinueDaysBlock = false;

        if (string.IsNullOrEmpty(StageName))
        {
            // With no sub-stage pending, the name is built from the ids, for example area 2 stage
            // 5 gives "State2-5", and the used tools and collected items are cleared for a fresh
            // run. With a sub-stage pending, the name is that sub-stage and both lists carry over
            // from the previous part.
            if (string.IsNullOrEmpty(DataManager.GetInstance().m_SubStageName))
            {
                StageName = "State" + DataManager.GetInstance().m_iAreaId + "-" + DataManager.GetInstance().m_iStageId;
                DataManager.GetInstance().m_UseTools.Clear();
                DataManager.GetInstance().m_CollectItems.Clear();
            }
            else
            {
                StageName = DataManager.GetInstance().m_SubStageName;
            }
        }
        else
        {
            int.TryParse(StageName.Substring(5, 1), out DataManager.GetInstance().m_iAreaId);

            int fIdx = StageName.IndexOf("-");
            int lIdx = StageName.LastIndexOf("-");
            if (lIdx - fIdx > 0)
            {
                int.TryParse(StageName.Substring(fIdx + 1, lIdx - fIdx - 1), out DataManager.GetInstance().m_iStageId);
            }
            else
            {
                int.TryParse(StageName.Substring(fIdx + 1), out DataManager.GetInstance().m_iStageId);
            }

            if (string.IsNullOrEmpty(DataManager.GetInstance().m_SubStageName))
            {
                DataManager.GetInstance().m_UseTools.Clear();
                DataManager.GetInstance().m_CollectItems.Clear();
            }
        }

        // Both ids are 1-based, hence the minus one: area 2 stage 5 reads m_Stages[1][4]. Ids
        // outside the loaded stage table throw here.
        m_StageData = DataManager.GetInstance().m_Stages[DataManager.GetInstance().m_iAreaId - 1][DataManager.GetInstance().m_iStageId - 1];

        m_eGameState = GameState.GAME_NONE;
        m_eLastGameState = GameState.GAME_NONE;

        // Starts true so the first pause press is accepted.
        m_bFinished = true;

        m_bIsMoving = false;

        // Entry 0 of the path list is the start brick, so the first target is entry 1.
        m_iWalkPathIdx = 1;
        m_ClearSound = GetComponent<AudioSource>();
        m_BGTexture = GetComponent<UITexture>();

        // Cached while still active, because Start hides these objects and Find cannot see
        // inactive ones afterwards.
        m_RestartButton = GameObject.Find("RestartButton");
        m_MenuButton = GameObject.Find("MenuButton");

        m_PathController = GameObject.Find("PathCollector").GetComponent<PathController>();
        m_OmiController = GameObject.Find("Omi").GetComponent<OMIController>();
        m_PathCounter = GameObject.Find("PathCountBar").GetComponent<PathCounter>();
        m_iJumpPathIdx = -1;
        m_SetControl = GameObject.Find("SetControl");

        // The settings and game-over layers are moved to the origin at load, so they sit over the
        // play area when they are shown.
        GameObject Setting = GameObject.Find("SettingLayer");
        if (Setting != null)
        {
            Setting.transform.localPosition = Vector3.zero;
        }
        GameObject GameOver = GameObject.Find("GameOverLayer");
        if (GameOver != null)
        {
            GameOver.transform.localPosition = Vector3.zero;
        }

        // Optional dim layer; GameOver sets its alpha to 0.6 and ShowResult sets it back to 0.
        GameObject GameOverBlock = GameObject.Find("GameOverBlockLayer");
        if( GameOverBlock != null )
        {
            m_GameOverBlock = GameOverBlock.GetComponent<UITexture>();
        }

        // Cached here, because PrepareScene may deactivate it in State1-1 and Find would not see
        // it again.
        m_TipPath = GameObject.Find("Tip");
    }

    /// <summary>
    /// Hides the game-over buttons and the settings control, then starts loading. Play cannot begin
    /// before loading ends, because input is only read once objects exist on the grid.
    /// </summary>
    void Start()
    {
        m_RestartButton.SetActive(false);
        m_MenuButton.SetActive(false);
        m_SetControl.SetActive(false);

        // The retention check runs before loading starts and does not depend on it.
        CheckRetention();
        
        // The scene is built over many frames in PrepareScene; Update runs meanwhile, but
        // CheckPath has nothing to match until the grid is ready.
        StartCoroutine(PrepareScene());
    }

    /// <summary>
    /// Sends each retention analytics event at most once per install, based on the first-use time
    /// string in PlayerPrefs. Hours are truncated, so 35.9 hours counts as 35. Example: first use
    /// 30 hours ago gives hour 30, which falls in [24, 36), so the day event is sent with value 30
    /// and RetentionDay becomes 1 to block repeats. Nothing happens when the string is missing or
    /// does not parse.
    /// </summary>
    private void CheckRetention()
    {
        string time = PlayerPrefs.GetString("FirstTimeUseApp", string.Empty);
        DateTime d;
        if (!string.IsNullOrEmpty(time) && DateTime.TryParse(time, out d))
        {
            DateTime now = DateTime.Now;
            TimeSpan diff = now.Subtract(d);
            long hour = (long)diff.TotalHours;
            int tDay = PlayerPrefs.GetInt("RetentionDay", 0);
            int tWeek = PlayerPrefs.GetInt("RetentionWeek", 0);
            if (tDay == 0 && hour >= 24 && hour < 36)
            {
                DataManager.GoogleAnalyticTrackEvents(ref GoogleAnalytics, "留存率", "次日留存", string.Empty, hour);
                PlayerPrefs.SetInt("RetentionDay", 1);
            }
            // The week event uses [168, 336) hours, the second week after first use. Outside
            // either window nothing is sent and the flag stays 0, so a later launch inside the
            // window can still send it.
            if (tWeek == 0 && hour >= 168 && hour < 336)
            {
                DataManager.GoogleAnalyticTrackEvents(ref GoogleAnalytics, "留存率", "週留存", string.Empty, hour);
                PlayerPrefs.SetInt("RetentionWeek", 1);
            }

            // Saves the flags at once, so a crash right after sending does not lead to a repeat
            // event on the next launch.
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Builds the stage over many frames and reports progress from 0 to 1 in fixed steps. Order
    /// matters: bundles are read before assets are taken from them, and every section that
    /// registers ids runs before the Trigger entries that look them up. When the stage file cannot
    /// be read, all stage content is skipped, but the path controller is still initialized, loading
    /// is hidden and the first-login check is sent.
    /// </summary>
    IEnumerator PrepareScene()
    {
        LoadingProgress(0.0f);
        GameObject Stage = GameObject.Find("Stage");
        if (Stage != null)
        {
            StageNameScript script = Stage.GetComponent<StageNameScript>();
            if (script != null)
            {
                script.SetStageName(DataManager.GetInstance().m_iAreaId, DataManager.GetInstance().m_iStageId);
            }
        }

        // Three shared bundles and three area bundles are read, each awaited before the next; for
        // area 2 the area audio bundle is "Ingame2AudioBundle.unity3d".
        yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameShareAudioBundle.unity3d"));
        LoadingProgress(0.03f);
        
        yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameShareImageBundle.unity3d"));
        LoadingProgress(0.06f);

        yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameSharePrefabBundle.unity3d"));
        LoadingProgress(0.12f);

        yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "AudioBundle.unity3d"));
        LoadingProgress(0.15f);
        
        yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "ImageBundle.unity3d"));
        LoadingProgress(0.18f);
        
        yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "PrefabBundle.unity3d"));
        LoadingProgress(0.21f);

        // Any of these handles may be null; the loads below then fall back to Resources.
        AssetBundle assetAudio = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "AudioBundle.unity3d");
        AssetBundle assetShareAudio = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameShareAudioBundle.unity3d");
        AssetBundle assetShareImage = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameShareImageBundle.unity3d");
        AssetBundle assetSharePrefab = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameSharePrefabBundle.unity3d");
        AssetBundle assetImage = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "ImageBundle.unity3d");
        AssetBundle assetPrefab = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "PrefabBundle.unity3d");

        // The first stage creates the persistent music object; later stages reuse it.
        if(AudioManager == null)
        {
            AudioManager = new GameObject("AudioManager");
            AudioSource source = AudioManager.AddComponent<AudioSource>();
            source.loop = true;
            DontDestroyOnLoad(AudioManager);
        }
        else
        {
            // A music object deactivated by GamePass is switched back on only when music is
            // enabled; otherwise it stays off and no music is loaded.
            if(!AudioManager.activeSelf && DataManager.GetInstance().m_bMusicOn)
            {
                AudioManager.SetActive(true);
            }
        }

        if (AudioManager.activeSelf)
        {
            string musicId = "ingame_audio_" + DataManager.GetInstance().m_iAreaId;
            AudioSource source = AudioManager.GetComponent<AudioSource>();
            if (source != null)
            {
                // The clip is reloaded only when its name differs from this area's, for example
                // "ingame_audio_2" for area 2, so music keeps playing without a restart when the
                // same area is loaded again.
                if (source.clip == null || (source.clip != null && !musicId.Equals(source.clip.name)))
                {
                    UnityEngine.Object arAsset = null;
                    if (assetAudio != null)
                    {
                        AssetBundleRequest aar = assetAudio.LoadAsync(musicId, typeof(AudioClip));
                        yield return aar;
                        if( aar != null && aar.asset != null )
                        {
                            arAsset = aar.asset;
                        }
                    }
                    // Resources is the fallback when the area bundle is missing or lacks the clip.
                    if (arAsset == null)
                    {
                        ResourceRequest arr = Resources.LoadAsync(musicId, typeof(AudioClip));
                        yield return arr;
                        if (arr != null && arr.asset != null)
                        {
                            arAsset = arr.asset;
                        }
                    }
                    if (arAsset != null)
                    {
                        source.clip = arAsset as AudioClip;
                        if (DataManager.GetInstance().m_bMusicOn)
                        {
                            source.Play();
                        }
                    }
                    else
                    {
                        // Clears the clip so a previous area's music does not keep playing under
                        // the new area.
                        source.clip = null;
                    }
                }
            }
        }

        UnityEngine.Object csAsset = null;
        // Unlike the other sounds, the clear clip is looked up in Resources only when the shared
        // audio bundle is absent, not when the bundle lacks the clip.
        if (assetShareAudio != null)
        {
            AssetBundleRequest csar = assetShareAudio.LoadAsync("clear", typeof(AudioClip));
            yield return csar;
            if (csar != null && csar.asset != null)
            {
                csAsset = csar.asset;
            }
        }
        else
        {
            ResourceRequest csr = Resources.LoadAsync("clear", typeof(AudioClip));
            yield return csr;
            if (csr != null && csr.asset != null)
            {
                csAsset = csr.asset;
            }
        }
        if (csAsset != null)
        {
            ClearSound = csAsset as AudioClip;
        }

        UnityEngine.Object gosAsset = null;
        if (assetShareAudio != null)
        {
            AssetBundleRequest gosar = assetShareAudio.LoadAsync("gameover", typeof(AudioClip));
            yield return gosar;
            if (gosar != null && gosar.asset != null)
            {
                gosAsset = gosar.asset;
            }
        }
        // For the game-over clip, Resources is tried whenever the bundle did not supply it.
        if (gosAsset == null)
        {
            ResourceRequest gosr = Resources.LoadAsync("gameover", typeof(AudioClip));
            yield return gosr;
            if (gosr != null && gosr.asset != null)
            {
                gosAsset = gosr.asset;
            }
        }
        if (gosAsset != null)
        {
            GameOverSound = gosAsset as AudioClip;
        }

        // The three item sounds load in parallel coroutines that are not awaited, so they may
        // arrive after the stage is playable; the last argument selects the slot.
        if (EventScript != null)
        {
            StartCoroutine(SetGetEventSound("get_item_1", assetShareAudio, 0));
            StartCoroutine(SetGetEventSound("get_item_2", assetShareAudio, 1));
            StartCoroutine(SetGetEventSound("get_item_3", assetShareAudio, 2));
        }

        // The walker's death clip follows the usual order: shared audio bundle first, then
        // Resources.
        if (m_OmiController != null)
        {
            UnityEngine.Object dsAsset = null;
            if (assetShareAudio != null)
            {
                AssetBundleRequest dsar = assetShareAudio.LoadAsync("PlayeOmi_die", typeof(AudioClip));
                yield return dsar;
                if (dsar != null && dsar.asset != null)
                {
                    dsAsset = dsar.asset;
                }
            }
            if (dsAsset == null)
            {
                ResourceRequest dsr = Resources.LoadAsync("PlayeOmi_die", typeof(AudioClip));
                yield return dsr;
                if (dsr != null && dsr.asset != null)
                {
                    dsAsset = dsr.asset;
                }
            }
            if (dsAsset != null)
            {
                m_OmiController.SetDieClip(dsAsset as AudioClip);
            }
        }

        string fileUrl = null;
        if (TestMode || !System.IO.File.Exists(DataManager.GetInstance().m_strAssetsDataPath + StageName + ".txt" ))
        {
            fileUrl = DataManager.GetInstance().m_strStreamingAssetsPath + "/" + StageName + ".txt";
        }
        else
        {
            fileUrl = "file:///" + DataManager.GetInstance().m_strAssetsDataPath + StageName + ".txt";
        }

        if (DataManager.IsDebugMode)
        {
            print("fileUrl is " + fileUrl);
        }
        WWW load = new WWW(fileUrl);

        yield return load;
        LoadingProgress(0.28f);

        // On a read error only a message is printed, and the whole stage body below is skipped.
        if (!string.IsNullOrEmpty(load.error))
        {
            print("file can't read " + load.error);
        }
        else
        {
            // Every section below is optional: each key is checked with Contains and a JSON type
            // test before use, so a missing or mistyped value keeps its default and never throws
            // at that check.
            JsonData jsonData = JsonMapper.ToObject(load.text);
            if (jsonData != null)
            {
                GameObjRecord = new Dictionary<string, GameObject>();
                IDictionary jsonDict = jsonData as IDictionary;
                // 20 is used only when TestMode finds no integer GameTime in the file.
                int iGameTime = 20;
                if ( TestMode )
                {
                    if (jsonDict.Contains("GameTime") && jsonData["GameTime"].IsInt)
                    {
                        iGameTime = (int)jsonData[ "GameTime" ];
                    }
                }
                else
                {
                    iGameTime = m_StageData.m_iGTime;
                }
                GameObject timeBar = GameObject.Find("TimeBar");
                if (timeBar != null)
                {
                    TimeController tc = timeBar.GetComponent<TimeController>();
                    if (tc != null)
                    {
                        tc.GameTime = iGameTime;
                        // A fresh stage starts the timer from the game time, while a sub-stage
                        // continues the running time through Accumulate.
                        if ( string.IsNullOrEmpty(DataManager.GetInstance().m_SubStageName) )
                        {
                            tc.Initialized();
                        }
                        else
                        {
                            tc.Accumulate();
                        }
                    }
                }

                int iPassTime = 0;
                int iPathCount = 0;
                int iMissionCount = 0;
                if ( TestMode )
                {
                    if (jsonDict.Contains("PassSetting") && jsonData["PassSetting"].IsObject)
                    {
                        IDictionary eDict = jsonData["PassSetting"] as IDictionary;
                        if (eDict.Contains("Time") && jsonData["PassSetting"]["Time"].IsInt)
                        {
                            iPassTime = (int)jsonData["PassSetting"]["Time"];
                        }
                        if (eDict.Contains("PathCount") && jsonData["PassSetting"]["PathCount"].IsInt)
                        {
                            iPathCount = (int)jsonData["PassSetting"]["PathCount"];
                        }
                        if (eDict.Contains("MissionCount") && jsonData["PassSetting"]["MissionCount"].IsInt)
                        {
                            iMissionCount = (int)jsonData["PassSetting"]["MissionCount"];
                        }
                    }

                    if (jsonDict.Contains("TimeEvaluateGood") && jsonData["TimeEvaluateGood"].IsInt)
                    {
                        TimeEvaluateGood = (int)jsonData["TimeEvaluateGood"];
                    }
                    if (jsonDict.Contains("MissionEvaluateGood") && jsonData["MissionEvaluateGood"].IsInt)
                    {
                        MissionEvaluateGood = (int)jsonData["MissionEvaluateGood"];
                    }
                }
                else
                {
                    // Stage data mode derives the pass time from the game time, for example 60 -
                    // 20 = 40; when both are equal the result is 0, which CheckEvaluate treats as
                    // no time limit.
                    iPassTime = m_StageData.m_iGTime - m_StageData.m_iPassTime;
                    iPathCount = m_StageData.m_iPathCount;
                    iMissionCount = m_StageData.m_iMissionCount;
                    TimeEvaluateGood = m_StageData.m_iTimeEGood;
                    MissionEvaluateGood = m_StageData.m_iMissionEGood;
                }
                PassSetting.SetValue( iPassTime , iPathCount , iMissionCount );

                // Good.PathCount gets the good bound and Normal.PathCount the width of the normal
                // band, while the labels show the raw bounds. For example, good 8 and normal 12
                // give counts 8 and 4 and labels "8" and "12". Bad only gets a label.
                if (m_PathCounter != null)
                {
                    int iGoodPath = 0 , iNormalPath = 0 , iBadPath = 0;
                    if ( TestMode )
                    {
                        if (jsonDict.Contains("Path") && jsonData["Path"].IsObject)
                        {
                            IDictionary tDict = jsonData["Path"] as IDictionary;
                            if (tDict.Contains("GoodPath") && jsonData["Path"]["GoodPath"].IsObject)
                            {
                                IDictionary pDict = jsonData["Path"]["GoodPath"] as IDictionary;
                                if (pDict.Contains("LabelText") && jsonData["Path"]["GoodPath"]["LabelText"].IsString)
                                {
                                    string PathText = jsonData["Path"]["GoodPath"]["LabelText"].ToString();
                                    // TryParse leaves 0 when the label text is not a whole number,
                                    // and the same holds for the two labels below.
                                    int.TryParse(PathText, out iGoodPath);
                                }
                            }
                            if (tDict.Contains("NormalPath") && jsonData["Path"]["NormalPath"].IsObject)
                            {
                                IDictionary pDict = jsonData["Path"]["NormalPath"] as IDictionary;
                                if (pDict.Contains("LabelText") && jsonData["Path"]["NormalPath"]["LabelText"].IsString)
                                {
                                    string PathText = jsonData["Path"]["NormalPath"]["LabelText"].ToString();
                                    int.TryParse(PathText, out iNormalPath);
                                }
                            }
                            if (tDict.Contains("BadPath") && jsonData["Path"]["BadPath"].IsObject)
                            {
                                IDictionary pDict = jsonData["Path"]["BadPath"] as IDictionary;
                                if (pDict.Contains("LabelText") && jsonData["Path"]["BadPath"]["LabelText"].IsString)
                                {
                                    string PathText = jsonData["Path"]["BadPath"]["LabelText"].ToString();
                                    int.TryParse(PathText, out iBadPath);
                                }
                            }
                        }
                    }
                    else
                    {
                        iGoodPath = m_StageData.m_iPathEGood;
                        iNormalPath = m_StageData.m_iPathENormal;
                        iBadPath = m_StageData.m_iPathEBad;
                    }

                    m_PathCounter.Good.PathCount = iGoodPath;
                    m_PathCounter.Good.LabelText = iGoodPath.ToString();

                    m_PathCounter.Normal.PathCount = iNormalPath - iGoodPath;
                    m_PathCounter.Normal.LabelText = iNormalPath.ToString();

                    m_PathCounter.Bad.LabelText = iBadPath.ToString();

                    m_PathCounter.Initialized();
                }

                // The background texture is taken from the area image bundle, then Resources; if
                // neither has it, the current background stays.
                if ( jsonDict.Contains( "SceneBg" ) && jsonData["SceneBg"].IsString )
                {
                    string SceneBgName = jsonData[ "SceneBg" ].ToString();

                    UnityEngine.Object sbAsset = null;
                    if (assetImage != null)
                    {
                        AssetBundleRequest sbar = assetImage.LoadAsync(SceneBgName, typeof(Texture));
                        yield return sbar;
                        if (sbar != null && sbar.asset != null)
                        {
                            sbAsset = sbar.asset;
                        }
                    }
                    if (sbAsset == null)
                    {
                        ResourceRequest sbr = Resources.LoadAsync(SceneBgName, typeof(Texture));
                        yield return sbr;
                        if (sbr != null && sbr.asset != null)
                        {
                            sbAsset = sbr.asset;
                        }
                    }
                    if (m_BGTexture != null && sbAsset != null)
                    {
                        m_BGTexture.mainTexture = sbAsset as Texture;
                    }
                }
                LoadingProgress(0.35f);

                // A non-empty sub-stage name here makes GamePass load that sub-stage instead of
                // ending the stage.
                if ( jsonDict.Contains( "SubStageName" ) && jsonData["SubStageName"].IsString )
                {
                    SubStageName = jsonData[ "SubStageName" ].ToString();
                }

                // Barriers sit in grid cells named "Path" + x + y, for example x 1 and y 3 give
                // "Path13"; entries whose cell is not found are skipped. Each entry loads the
                // Barrier prefab from Resources and adds it under its cell.
                if ( jsonDict.Contains( "Barrier" ) && jsonData["Barrier"].IsArray )
                {
                    for( int i = 0 ; i < jsonData[ "Barrier" ].Count ; i++ )
                    {
                        IDictionary bDict = jsonData[ "Barrier" ][ i ] as IDictionary;
                        if (bDict.Contains("x") && jsonData["Barrier"][i]["x"].IsInt
                            && bDict.Contains("y") && jsonData["Barrier"][i]["y"].IsInt)
                        {
                            int x = (int)jsonData["Barrier"][i]["x"];
                            int y = (int)jsonData["Barrier"][i]["y"];
                            GameObject parent = GameObject.Find("Path" + x + y);
                            if (parent != null)
                            {
                                ResourceRequest br = Resources.LoadAsync("Barrier" , typeof(GameObject));
                                yield return br;
                                if( br != null && br.asset != null )
                                {
                                    GameObject bObj = NGUITools.AddChild( parent , br.asset as GameObject );
                                    if( bObj && bDict.Contains( "bg" ) && jsonData["Barrier"][i]["bg"].IsString )
                                    {
                                        UITexture bgTexture = bObj.GetComponent<UITexture>();
                                        if (bgTexture != null)
                                        {
                                            string bgName = jsonData["Barrier"][i]["bg"].ToString();

                                            // Barrier textures are looked up in the area image
                                            // bundle first, then in Resources; if neither has the
                                            // name, the prefab's own texture stays.
                                            UnityEngine.Object bAsset = null;
                                            if (assetImage != null)
                                            {
                                                AssetBundleRequest bar = assetImage.LoadAsync(bgName, typeof(Texture));
                                                yield return bar;
                                                if (bar != null && bar.asset != null)
                                                {
                                                    bAsset = bar.asset;
                                                }
                                            }
                                            if (bAsset == null)
                                            {
                                                ResourceRequest brr = Resources.LoadAsync(bgName, typeof(Texture));
                                                yield return brr;
                                                if (brr != null && brr.asset != null)
                                                {
                                                    bAsset = brr.asset;
                                                }
                                            }
                                            if (bAsset != null)
                                            {
                                                bgTexture.mainTexture = bAsset as Texture;
                                            }
                                        }
                                    }
                                    // Only objects with a GenerateIdScript and a string id are
                                    // registered for later lookup by triggers and tips.
                                    GenerateIdScript gScript = bObj.GetComponent<GenerateIdScript>();
                                    if( gScript != null )
                                    {
                                        if( bDict.Contains( "id" ) && jsonData[ "Barrier" ][ i ][ "id" ].IsString )
                                        {
                                            gScript.ID = jsonData[ "Barrier" ][ i ][ "id" ].ToString();
                                            GameObjRecord.Add( gScript.ID , bObj );
                                        }
                                    }
                                    // Entrance and Exit flags are set per side only when given as
                                    // JSON booleans; sides not listed keep the prefab's values.
                                    BarrierScript script = bObj.GetComponent<BarrierScript>();
                                    if (script != null)
                                    {
                                        if ( bDict.Contains("Entrance") && jsonData["Barrier"][i]["Entrance"].IsObject )
                                        {
                                            IDictionary eDict = jsonData["Barrier"][i]["Entrance"] as IDictionary;
                                            if (eDict.Contains("Left") && jsonData["Barrier"][i]["Entrance"]["Left"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Entrance.Left = (bool)jsonData["Barrier"][i]["Entrance"]["Left"];
                                                //OutPut : script.Entrace.Left = true
                                            }

                                            if (eDict.Contains("Right") && jsonData["Barrier"][i]["Entrance"]["Right"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Entrance.Right = (bool)jsonData["Barrier"][i]["Entrance"]["Right"];
                                                //OutPut : script.Entrace.Right = true
                                            }

                                            if (eDict.Contains("Up") && jsonData["Barrier"][i]["Entrance"]["Up"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Entrance.Up = (bool)jsonData["Barrier"][i]["Entrance"]["Up"];
                                                //OutPut : script.Entrace.Up = true
                                            }

                                            if (eDict.Contains("Down") && jsonData["Barrier"][i]["Entrance"]["Down"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Entrance.Down = (bool)jsonData["Barrier"][i]["Entrance"]["Down"];
                                                //OutPut : script.Entrace.Down = true
                                            }
                                        }

                                        if ( bDict.Contains("Exit") && jsonData["Barrier"][i]["Exit"].IsObject )
                                        {
                                            IDictionary eDict = jsonData["Barrier"][i]["Exit"] as IDictionary;
                                            if (eDict.Contains("Left") && jsonData["Barrier"][i]["Exit"]["Left"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Exit.Left = (bool)jsonData["Barrier"][i]["Exit"]["Left"];
                                                //OutPut : script.Exit.Left = true
                                            }

                                            if (eDict.Contains("Right") && jsonData["Barrier"][i]["Exit"]["Right"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Exit.Right = (bool)jsonData["Barrier"][i]["Exit"]["Right"];
                                                //OutPut : script.Exit.Right = true
                                            }

                                            if (eDict.Contains("Up") && jsonData["Barrier"][i]["Exit"]["Up"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Exit.Up = (bool)jsonData["Barrier"][i]["Exit"]["Up"];
                                                //OutPut : script.Exit.Up = true
                                            }

                                            if (eDict.Contains("Down") && jsonData["Barrier"][i]["Exit"]["Down"].IsBoolean)
                                            {
                                                //Input : JsonBool = true
                                                script.Exit.Down = (bool)jsonData["Barrier"][i]["Exit"]["Down"];
                                                //OutPut : script.Exit.Down = true
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LoadingProgress(0.42f);

                // Edges follow the same cell naming and texture order as barriers; an ImageName
                // replaces the texture, and IsTarget stays as in the prefab when absent.
                if ( jsonDict.Contains( "Edge" ) && jsonData["Edge"].IsArray )
                {
                    for (int i = 0; i < jsonData["Edge"].Count; i++)
                    {
                        IDictionary tDictE = jsonData["Edge"][i] as IDictionary;
                        if (tDictE.Contains("x") && jsonData["Edge"][i]["x"].IsInt 
                            && tDictE.Contains("y") && jsonData["Edge"][i]["y"].IsInt)
                        {
                            int x = (int)jsonData["Edge"][i]["x"];
                            int y = (int)jsonData["Edge"][i]["y"];
                            GameObject parent = GameObject.Find("Path" + x + y);
                            if (parent != null)
                            {
                                ResourceRequest er = Resources.LoadAsync("Edge" , typeof(GameObject));
                                yield return er;
                                if( er != null && er.asset != null )
                                {
                                    GameObject eObj = NGUITools.AddChild( parent , er.asset as GameObject );
                                    if( eObj ) 
                                    {
                                        if ( tDictE.Contains("ImageName") && jsonData["Edge"][i]["ImageName"].IsString )
                                        {
                                            UITexture bgTexture = eObj.GetComponent<UITexture>();
                                            if (bgTexture != null)
                                            {
                                                string bgName = jsonData["Edge"][i]["ImageName"].ToString();

                                                UnityEngine.Object bAsset = null;
                                                if (assetImage != null)
                                                {
                                                    AssetBundleRequest bar = assetImage.LoadAsync(bgName, typeof(Texture));
                                                    yield return bar;
                                                    if (bar != null && bar.asset != null)
                                                    {
                                                        bAsset = bar.asset;
                                                    }
                                                }
                                                if (bAsset == null)
                                                {
                                                    ResourceRequest brr = Resources.LoadAsync(bgName, typeof(Texture));
                                                    yield return brr;
                                                    if (brr != null && brr.asset != null)
                                                    {
                                                        bAsset = brr.asset;
                                                    }
                                                }
                                                if (bAsset != null)
                                                {
                                                    bgTexture.mainTexture = bAsset as Texture;
                                                }
                                            }
                                        }
                                        GenerateIdScript gScript = eObj.GetComponent<GenerateIdScript>();
                                        if (gScript != null)
                                        {
                                            if (tDictE.Contains("id") && jsonData["Edge"][i]["id"].IsString)
                                            {
                                                gScript.ID = jsonData["Edge"][i]["id"].ToString();
                                                GameObjRecord.Add(gScript.ID, eObj);
                                            }
                                        }
                                        EdgeScript script = eObj.GetComponent<EdgeScript>();
                                        if (script != null)
                                        {
                                            if ( tDictE.Contains("IsTarget") && jsonData["Edge"][i]["IsTarget"].IsBoolean )
                                            {
                                                //Input : JsonBool = true
                                                script.IsTarget = (bool)jsonData["Edge"][i]["IsTarget"];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LoadingProgress(0.49f);

                // Enemies are placed under PathCollector rather than a cell. An entry needs a
                // Route array and a non-empty name, which is the prefab loaded from the area
                // prefab bundle or, failing that, from Resources.
                if ( jsonDict.Contains( "Enemy" ) && jsonData["Enemy"].IsArray )
                {
                    GameObject parent = GameObject.Find("PathCollector");
                    for (int i = 0; i < jsonData["Enemy"].Count; i++)
                    {
                        IDictionary tDictE = jsonData["Enemy"][i] as IDictionary;
                        if (tDictE.Contains("Route") && jsonData["Enemy"][i]["Route"].IsArray && parent != null)
                        {
                            string eName = null;
                            if (tDictE.Contains("name") && jsonData["Enemy"][i]["name"].IsString)
                            {
                                eName = jsonData["Enemy"][i]["name"].ToString();
                            }
                            if (!string.IsNullOrEmpty(eName))
                            {
                                UnityEngine.Object eAsset = null;
                                if (assetPrefab != null)
                                {
                                    AssetBundleRequest ear = assetPrefab.LoadAsync(eName, typeof(GameObject));
                                    yield return ear;
                                    if (ear != null && ear.asset != null)
                                    {
                                        eAsset = ear.asset;
                                    }
                                }
                                if (eAsset == null)
                                {
                                    ResourceRequest er = Resources.LoadAsync(eName, typeof(GameObject));
                                    yield return er;
                                    if (er != null && er.asset != null)
                                    {
                                        eAsset = er.asset;
                                    }
                                }

                                if (eAsset != null)
                                {
                                    GameObject eObj = NGUITools.AddChild(parent, eAsset as GameObject);
                                    if (eObj != null)
                                    {
                                        GenerateIdScript gScript = eObj.GetComponent<GenerateIdScript>();
                                        if (gScript != null)
                                        {
                                            if (tDictE.Contains("id") && jsonData["Enemy"][i]["id"].IsString)
                                            {
                                                gScript.ID = jsonData["Enemy"][i]["id"].ToString();
                                                GameObjRecord.Add(gScript.ID, eObj);
                                            }
                                        }
                                        EnemyScript script = eObj.GetComponent<EnemyScript>();
                                        if (script != null)
                                        {
                                            if (tDictE.Contains("Route") && jsonData["Enemy"][i]["Route"].IsArray)
                                            {
                                                // Routes gets one slot per JSON route entry. An
                                                // entry without posName keeps a null Position, and
                                                // waitTime is used only when it is a JSON double,
                                                // otherwise 0.
                                                script.Routes = new EnemyScript.RouteData[jsonData["Enemy"][i]["Route"].Count];
                                                for (int j = 0; j < jsonData["Enemy"][i]["Route"].Count; j++)
                                                {
                                                    IDictionary rDict = jsonData["Enemy"][i]["Route"][j] as IDictionary;
                                                    EnemyScript.RouteData route = new EnemyScript.RouteData();
                                                    double waitTimeDouble = 0.0;

                                                    //Check type: string
                                                    if (rDict.Contains("posName") && jsonData["Enemy"][i]["Route"][j]["posName"].IsString)
                                                    {
                                                        //Input: JsonString : "pos1"
                                                        string posName = jsonData["Enemy"][i]["Route"][j]["posName"].ToString();
                                                        route.Position = GameObject.Find(posName);

                                                        // The first waypoint also places the enemy, so it
                                                        // starts at the beginning of its route.
                                                        if (j == 0 && route.Position != null)
                                                        {
                                                            eObj.transform.localPosition = route.Position.transform.localPosition;
                                                        }
                                                    }

                                                    //Chck type: number
                                                    if (rDict.Contains("waitTime") && jsonData["Enemy"][i]["Route"][j]["waitTime"].IsDouble)
                                                    {
                                                        //Input: JsonNumber : 5 {"waitTime" : 5}
                                                        waitTimeDouble = (double)jsonData["Enemy"][i]["Route"][j]["waitTime"];
                                                    }

                                                    route.WaitTime = (float)waitTimeDouble;
                                                    script.Routes[j] = route;
                                                }
                                            }

                                            //Check type: number
                                            if (tDictE.Contains("speed") && jsonData["Enemy"][i]["speed"].IsDouble)
                                            {
                                                //Input: JsonNumber : 5
                                                double speed = (double)jsonData["Enemy"][i]["speed"];
                                                // Speed and frequency keep the prefab's values when
                                                // absent or of another JSON type.
                                                script.Speed = (float)speed;
                                            }

                                            //Check type: number
                                            if (tDictE.Contains("frequency") && jsonData["Enemy"][i]["frequency"].IsInt)
                                            {
                                                //Input: JsonNumber : 5
                                                script.Frequency = (int)jsonData["Enemy"][i]["frequency"];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LoadingProgress(0.56f);

                // ToolId must hold at least two entries, because its first two are passed to
                // SetUpData. Outside TestMode, m_BringTools must not be longer than ToolId, and
                // only non-empty tool names overwrite a slot, so empty ones keep the prefab's
                // defaults.
                GameObject EffectTool = GameObject.Find("EffectToolController");
                if (EffectTool != null)
                {
                    EffectToolController script = EffectTool.GetComponent<EffectToolController>();
                    if (script != null && script.ToolId != null)
                    {
                        if (TestMode)
                        {
                            if (jsonDict.Contains("Prop") && jsonData["Prop"].IsObject)
                            {
                                IDictionary tDict = jsonData["Prop"] as IDictionary;
                                if (tDict.Contains("Tool") && jsonData["Prop"]["Tool"].IsArray)
                                {
                                    for (int i = 0; i < jsonData["Prop"]["Tool"].Count; i++)
                                    {
                                        // In TestMode, JSON tools beyond ToolId's length and
                                        // non-string entries are ignored.
                                        if (jsonData["Prop"]["Tool"][i].IsString && i < script.ToolId.Length)
                                        {
                                            script.ToolId[i] = jsonData["Prop"]["Tool"][i].ToString();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < DataManager.GetInstance().m_BringTools.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(DataManager.GetInstance().m_BringTools[i]))
                                {
                                    script.ToolId[i] = DataManager.GetInstance().m_BringTools[i];
                                }
                            }
                        }
                        script.SetUpData(script.ToolId[0], true, script.ToolId[1], true);
                    }
                }

                // Path props go into grid cells; the type string is both the prefab name, looked
                // up in the shared prefab bundle and then Resources, and the value passed to the
                // prop's EffectScript.
                if ( jsonDict.Contains( "Prop" ) && jsonData["Prop"].IsObject )
                {
                    IDictionary tDict = jsonData[ "Prop" ] as IDictionary;
                    if( tDict.Contains( "Path" ) && jsonData[ "Prop" ][ "Path" ].IsArray )
                    {
                        for (int i = 0; i < jsonData["Prop"]["Path"].Count; i++)
                        {
                            IDictionary pDict = jsonData["Prop"]["Path"][i] as IDictionary;
                            if( pDict.Contains( "x" ) && jsonData[ "Prop" ][ "Path" ][ i ][ "x" ].IsInt
                                && pDict.Contains("y") && jsonData["Prop"]["Path"][i]["y"].IsInt)
                            {

                                int x = (int)jsonData["Prop"]["Path"][i]["x"];
                                int y = (int)jsonData["Prop"]["Path"][i]["y"];
                                GameObject parent = GameObject.Find("Path" + x + y);
                                if (parent != null && pDict.Contains("type") && jsonData["Prop"]["Path"][i]["type"].IsString)
                                {
                                    string toolId = jsonData["Prop"]["Path"][i]["type"].ToString();
                                    if (!string.IsNullOrEmpty(toolId))
                                    {
                                        UnityEngine.Object pAsset = null;
                                        if (assetSharePrefab != null)
                                        {
                                            AssetBundleRequest par = assetSharePrefab.LoadAsync(toolId, typeof(GameObject));
                                            yield return par;
                                            if (par != null && par.asset != null)
                                            {
                                                pAsset = par.asset;
                                            }
                                        }
                                        if (pAsset == null)
                                        {
                                            ResourceRequest pr = Resources.LoadAsync(toolId, typeof(GameObject));
                                            yield return pr;
                                            if (pr != null && pr.asset != null)
                                            {
                                                pAsset = pr.asset;
                                            }
                                        }

                                        if (pAsset != null)
                                        {
                                            GameObject pObj = NGUITools.AddChild(parent, pAsset as GameObject);
                                            if (pObj != null)
                                            {
                                                GenerateIdScript gScript = pObj.GetComponent<GenerateIdScript>();
                                                if (gScript != null)
                                                {
                                                    if (pDict.Contains("id") && jsonData["Prop"]["Path"][i]["id"].IsString)
                                                    {
                                                        gScript.ID = jsonData["Prop"]["Path"][i]["id"].ToString();
                                                        GameObjRecord.Add(gScript.ID, pObj);
                                                    }
                                                }
                                                // Assumes every prop prefab carries an EffectScript;
                                                // it receives the same type string used to load it.
                                                EffectScript eScript = pObj.GetComponent<EffectScript>();
                                                eScript.SetUpData(jsonData["Prop"]["Path"][i]["type"].ToString(), true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LoadingProgress(0.63f);

                // Items with type "friend" use the ItemFriend prefab and all others the Item
                // prefab; the prefab's ItemObject child gets the texture named by the type.
                if ( jsonDict.Contains( "Item" ) && jsonData["Item"].IsArray )
                {
                    for( int i = 0 ; i < jsonData[ "Item" ].Count ; i++ )
                    {
                        IDictionary tDict = jsonData[ "Item" ][ i ] as IDictionary;
                        if( tDict.Contains( "x" ) && jsonData[ "Item" ][ i ][ "x" ].IsInt 
                            && tDict.Contains( "y" ) && jsonData[ "Item" ][ i ][ "y" ].IsInt )
                        {
                            int x = (int)jsonData[ "Item" ][ i ][ "x" ];
                            int y = (int)jsonData[ "Item" ][ i ][ "y" ];
                            GameObject parent = GameObject.Find("Path" + x + y);
                            if( parent != null  && tDict.Contains( "type" ) && jsonData[ "Item" ][ i ][ "type" ].IsString )
                            {
                                ResourceRequest pr = Resources.LoadAsync("friend".Equals(jsonData[ "Item" ][ i ][ "type" ].ToString()) ? "ItemFriend" : "Item" , typeof(GameObject));
                                yield return pr;
                                if( pr != null && pr.asset != null )
                                {
                                    GameObject pObj = NGUITools.AddChild(parent, pr.asset as GameObject);
                                    if (pObj != null && pObj.transform.FindChild("ItemObject") != null)
                                    {
                                        GameObject itemObj = pObj.transform.FindChild("ItemObject").gameObject;
                                        if( itemObj != null )
                                        {
                                            ItemScript script = itemObj.GetComponent<ItemScript>();
                                            if (script != null && script.Article != null)
                                            {
                                                string type = jsonData["Item"][i]["type"].ToString();
                                                string ImageId = string.Empty;
                                                // The collection mapper only chooses the bundle: ids
                                                // CO001 to CO003 come from the shared image bundle
                                                // and other ids from the area bundle. With no
                                                // mapping no bundle request is made.
                                                if (DataManager.GetInstance().m_CollectionImageMapper.ContainsKey(type))
                                                {
                                                    ImageId = DataManager.GetInstance().m_CollectionImageMapper[type];
                                                }
                                                UnityEngine.Object iAsset = null;
                                                AssetBundleRequest isr = null;
                                                if (!string.IsNullOrEmpty(ImageId))
                                                {
                                                    if (ImageId.Equals("CO001") || ImageId.Equals("CO002") || ImageId.Equals("CO003"))
                                                    {
                                                        if (assetShareImage != null)
                                                        {
                                                            isr = assetShareImage.LoadAsync(type, typeof(Texture));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (assetImage != null)
                                                        {
                                                            isr = assetImage.LoadAsync(type, typeof(Texture));
                                                        }
                                                    }
                                                }
                                                // Yielding a null request just waits one frame;
                                                // Resources is tried next if no bundle gave the
                                                // texture.
                                                yield return isr;
                                                if (isr != null && isr.asset != null)
                                                {
                                                    iAsset = isr.asset;
                                                }
                                                if (iAsset == null)
                                                {
                                                    ResourceRequest ir = Resources.LoadAsync(type, typeof(Texture));
                                                    yield return ir;
                                                    if (ir != null && ir.asset != null)
                                                    {
                                                        iAsset = ir.asset;
                                                    }
                                                }
                                                if (iAsset != null)
                                                {
                                                    script.Article.mainTexture = iAsset as Texture;
                                                }

                                                // Width and height override the texture's widget
                                                // size only when given as integers.
                                                if (tDict.Contains("width") && jsonData["Item"][i]["width"].IsInt)
                                                {
                                                    script.Article.width = (int)jsonData["Item"][i]["width"];
                                                }

                                                if (tDict.Contains("height") && jsonData["Item"][i]["height"].IsInt)
                                                {
                                                    script.Article.height = (int)jsonData["Item"][i]["height"];
                                                }
                                            }
                                            GenerateIdScript gScript = pObj.GetComponent<GenerateIdScript>();
                                            if (gScript != null)
                                            {
                                                // Item ids map to the inner ItemObject, not the
                                                // wrapper, because the wrapper of a friend item is
                                                // destroyed just below.
                                                if (tDict.Contains("id") && jsonData["Item"][i]["id"].IsString)
                                                {
                                                    gScript.ID = jsonData["Item"][i]["id"].ToString();
                                                    GameObjRecord.Add(gScript.ID, itemObj);
                                                }
                                            }

                                            //如果itemObj是friend,必須依附在PathCollector底下
                                            //因為下方的ParentNode會Destroy,如果依附在ParentNode
                                            //會造成Animation的兩個BugCase如下
                                            //1. Animation進行到一半replay,Animation會不正常
                                            //2. Animation進行到一半過關後再重玩，Animation會卡住
                                            if(itemObj.CompareTag("ItemFriend"))
                                            {
                                                // The ItemObject takes the cell's local position as
                                                // it moves to PathCollector, and then the wrapper is
                                                // destroyed.
                                                GameObject p = GameObject.Find("PathCollector");
                                                itemObj.transform.parent = p.transform;
                                                itemObj.transform.localPosition = parent.transform.localPosition;
                                                Destroy(pObj);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LoadingProgress(0.7f);

                // Decorations are placed under PathCollector at a world position taken from x and
                // y, which must both be JSON doubles or the entry is skipped.
                if ( jsonDict.Contains( "ImageDecorate" ) && jsonData["ImageDecorate"].IsArray )
                {
                    GameObject parent = GameObject.Find("PathCollector");
                    for (int i = 0; i < jsonData["ImageDecorate"].Count; i++)
                    {
                        IDictionary tDict = jsonData["ImageDecorate"][i] as IDictionary;
                        if (tDict.Contains("x") && jsonData["ImageDecorate"][i]["x"].IsDouble && 
                            tDict.Contains("y") && jsonData["ImageDecorate"][i]["y"].IsDouble)
                        {
                            double x2 = (double)jsonData["ImageDecorate"][i]["x"];
                            double y2 = (double)jsonData["ImageDecorate"][i]["y"];
                            ResourceRequest pr = Resources.LoadAsync("ImageDecorate" , typeof(GameObject));
                            yield return pr;
                            if( pr != null )
                            {
                                GameObject bObj = NGUITools.AddChild(parent, pr.asset as GameObject);
                                if (bObj)
                                {
                                    bObj.transform.position = new Vector3((float)x2, (float)y2, 0.0f);
                                    GenerateIdScript gScript = bObj.GetComponent<GenerateIdScript>();
                                    if (gScript != null)
                                    {
                                        if (tDict.Contains("id") && jsonData["ImageDecorate"][i]["id"].IsString)
                                        {
                                            gScript.ID = jsonData["ImageDecorate"][i]["id"].ToString();
                                            GameObjRecord.Add(gScript.ID, bObj);
                                        }
                                    }
                                    UITexture texture = bObj.GetComponent<UITexture>();
                                    if (texture != null)
                                    {
                                        if (tDict.Contains("Texture") && jsonData["ImageDecorate"][i]["Texture"].IsString)
                                        {
                                            string imgName = jsonData["ImageDecorate"][i]["Texture"].ToString();
                                            if (!string.IsNullOrEmpty(imgName))
                                            {
                                                UnityEngine.Object iAsset = null;
                                                AssetBundleRequest isr = null;
                                                // Decoration textures are tried in the shared image
                                                // bundle, then the area bundle, then Resources.
                                                if (assetShareImage != null)
                                                {
                                                    isr = assetShareImage.LoadAsync(imgName, typeof(Texture));
                                                    yield return isr;
                                                }
                                                if (isr == null || isr.asset == null)
                                                {
                                                    if (assetImage != null)
                                                    {
                                                        isr = assetImage.LoadAsync(imgName, typeof(Texture));
                                                        yield return isr;
                                                    }
                                                }
                                                if (isr != null && isr.asset != null)
                                                {
                                                    iAsset = isr.asset;
                                                }
                                                if (iAsset == null)
                                                {
                                                    ResourceRequest ir = Resources.LoadAsync(imgName, typeof(Texture));
                                                    yield return ir;
                                                    if (ir != null && ir.asset != null)
                                                    {
                                                        iAsset = ir.asset;
                                                    }
                                                }
                                                if (iAsset != null)
                                                {
                                                    texture.mainTexture = iAsset as Texture;
                                                }

                                                if (tDict.Contains("width") && jsonData["ImageDecorate"][i]["width"].IsInt)
                                                {
                                                    texture.width = (int)jsonData["ImageDecorate"][i]["width"];
                                                }

                                                if (tDict.Contains("height") && jsonData["ImageDecorate"][i]["height"].IsInt)
                                                {
                                                    texture.height = (int)jsonData["ImageDecorate"][i]["height"];
                                                }

                                                // The goal image bobs between 10 units above and 10
                                                // units below its position, 0.5 seconds each way,
                                                // ping-ponging without end.
                                                if ("ingame_goal".Equals(imgName))
                                                {
                                                    TweenPosition tp = bObj.AddComponent<TweenPosition>();
                                                    tp.from = new Vector3(bObj.transform.localPosition.x , bObj.transform.localPosition.y + 10.0f , bObj.transform.localPosition.z);
                                                    tp.to = new Vector3( bObj.transform.localPosition.x , bObj.transform.localPosition.y - 10.0f , bObj.transform.localPosition.z );
                                                    tp.duration = 0.5f;
                                                    tp.style = UITweener.Style.PingPong;
                                                    tp.PlayForward();
                                                }
                                            }
                                        }

                                        // Depth and alpha apply even when no texture name is
                                        // given.
                                        if (tDict.Contains("depth") && jsonData["ImageDecorate"][i]["depth"].IsInt)
                                        {
                                            texture.depth = (int)jsonData["ImageDecorate"][i]["depth"];
                                        }

                                        if (tDict.Contains("alpha") && jsonData["ImageDecorate"][i]["alpha"].IsDouble)
                                        {
                                            double alpha = (double)jsonData["ImageDecorate"][i]["alpha"];
                                            texture.alpha = (float)alpha;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LoadingProgress(0.8f);

                // Traps are placed by world position under PathCollector, like decorations.
                if ( jsonDict.Contains( "Trap" ) && jsonData["Trap"].IsArray )
                {
                    GameObject parent = GameObject.Find("PathCollector");
                    for (int i = 0; i < jsonData["Trap"].Count; i++)
                    {
                        IDictionary tDictT = jsonData["Trap"][i] as IDictionary;
                        if (tDictT.Contains("x") && jsonData["Trap"][i]["x"].IsDouble 
                            && tDictT.Contains("y") && jsonData["Trap"][i]["y"].IsDouble)
                        {
                            double x2 = (double)jsonData["Trap"][i]["x"];
                            double y2 = (double)jsonData["Trap"][i]["y"];
                            ResourceRequest br = Resources.LoadAsync("Trap" , typeof(GameObject));
                            yield return br;
                            if( br != null )
                            {
                                GameObject bObj = NGUITools.AddChild(parent, br.asset as GameObject);
                                if (bObj)
                                {
                                    bObj.transform.position = new Vector3((float)x2, (float)y2, 0.0f);
                                    GenerateIdScript gScript = bObj.GetComponent<GenerateIdScript>();
                                    if (gScript != null)
                                    {
                                        if (tDictT.Contains("id") && jsonData["Trap"][i]["id"].IsString)
                                        {
                                            gScript.ID = jsonData["Trap"][i]["id"].ToString();
                                            GameObjRecord.Add(gScript.ID, bObj);
                                        }
                                    }
                                    BoxCollider collider = bObj.GetComponent<BoxCollider>();
                                    if (collider != null)
                                    {
                                        // Missing box values default to 0. For example, boxWidth
                                        // 40, boxHeight 20 and boxX 5 give size (40, 20, 0) and
                                        // center (5, 0, 0).
                                        double bwidth = 0, bheight = 0, bx = 0, by = 0;
                                        if (tDictT.Contains("boxWidth") && jsonData["Trap"][i]["boxWidth"].IsDouble)
                                        {
                                            bwidth = (double)jsonData["Trap"][i]["boxWidth"];
                                        }
                                        if (tDictT.Contains("boxHeight") && jsonData["Trap"][i]["boxHeight"].IsDouble)
                                        {
                                            bheight = (double)jsonData["Trap"][i]["boxHeight"];
                                        }
                                        if (tDictT.Contains("boxX") && jsonData["Trap"][i]["boxX"].IsDouble)
                                        {
                                            bx = (double)jsonData["Trap"][i]["boxX"];
                                        }
                                        if (tDictT.Contains("boxY") && jsonData["Trap"][i]["boxY"].IsDouble)
                                        {
                                            by = (double)jsonData["Trap"][i]["boxY"];
                                        }
                                        Vector3 Size = new Vector3((float)bwidth, (float)bheight, 0.0f);
                                        Vector3 Center = new Vector3((float)bx, (float)by, 0.0f);
                                        collider.center = Center;
                                        collider.size = Size;
                                    }

                                    TrapScript script = bObj.GetComponent<TrapScript>();
                                    if (script != null)
                                    {
                                        // The activate texture is only stored on the script, not
                                        // shown yet.
                                        if (tDictT.Contains("activateTexture") && jsonData["Trap"][i]["activateTexture"].IsString)
                                        {
                                            string imgName = jsonData["Trap"][i]["activateTexture"].ToString();
                                            if (!string.IsNullOrEmpty(imgName))
                                            {
                                                UnityEngine.Object iAsset = null;
                                                AssetBundleRequest isr = null;
                                                if (assetShareImage != null)
                                                {
                                                    isr = assetShareImage.LoadAsync(imgName, typeof(Texture));
                                                    yield return isr;
                                                }
                                                if (isr == null || isr.asset == null)
                                                {
                                                    if (assetImage != null)
                                                    {
                                                        isr = assetImage.LoadAsync(imgName, typeof(Texture));
                                                        yield return isr;
                                                    }
                                                }
                                                if (isr != null && isr.asset != null)
                                                {
                                                    iAsset = isr.asset;
                                                }
                                                if (iAsset == null)
                                                {
                                                    ResourceRequest ir = Resources.LoadAsync(imgName, typeof(Texture));
                                                    yield return ir;
                                                    if (ir != null && ir.asset != null)
                                                    {
                                                        iAsset = ir.asset;
                                                    }
                                                }
                                                if (iAsset != null)
                                                {
                                                    script.ActivateTexture = iAsset as Texture;
                                                }
                                            }
                                        }
                                        if (tDictT.Contains("speed") && jsonData["Trap"][i]["speed"].IsDouble)
                                        {
                                            double speed = (double)jsonData["Trap"][i]["speed"];
                                            script.Speed = (float)speed;
                                        }
                                        if (tDictT.Contains("isActivateFirst") && jsonData["Trap"][i]["isActivateFirst"].IsBoolean)
                                        {
                                            script.IsActivateFirst = (bool)jsonData["Trap"][i]["isActivateFirst"];
                                        }

                                        // The deactivate texture is both shown now and stored, so
                                        // a trap starts with its deactivated look.
                                        UITexture texture = bObj.GetComponent<UITexture>();
                                        if (texture != null)
                                        {
                                            if (tDictT.Contains("deactivateTexture") && jsonData["Trap"][i]["deactivateTexture"].IsString)
                                            {
                                                string imgName = jsonData["Trap"][i]["deactivateTexture"].ToString();
                                                if (!string.IsNullOrEmpty(imgName))
                                                {
                                                    UnityEngine.Object iAsset = null;
                                                    AssetBundleRequest isr = null;
                                                    if (assetShareImage != null)
                                                    {
                                                        isr = assetShareImage.LoadAsync(imgName, typeof(Texture));
                                                        yield return isr;
                                                    }
                                                    if (isr == null || isr.asset == null)
                                                    {
                                                        if (assetImage != null)
                                                        {
                                                            isr = assetImage.LoadAsync(imgName, typeof(Texture));
                                                            yield return isr;
                                                        }
                                                    }
                                                    if (isr != null && isr.asset != null)
                                                    {
                                                        iAsset = isr.asset;
                                                    }
                                                    if (iAsset == null)
                                                    {
                                                        ResourceRequest ir = Resources.LoadAsync(imgName, typeof(Texture));
                                                        yield return ir;
                                                        if (ir != null && ir.asset != null)
                                                        {
                                                            iAsset = ir.asset;
                                                        }
                                                    }
                                                    if (iAsset != null)
                                                    {
                                                        texture.mainTexture = iAsset as Texture;
                                                        script.DeactivateTexture = iAsset as Texture;
                                                    }
                                                }
                                            }
                                            if (tDictT.Contains("width") && jsonData["Trap"][i]["width"].IsInt)
                                            {
                                                texture.width = (int)jsonData["Trap"][i]["width"];
                                            }
                                            if (tDictT.Contains("height") && jsonData["Trap"][i]["height"].IsInt)
                                            {
                                                texture.height = (int)jsonData["Trap"][i]["height"];
                                            }
                                        }
                                        // Initialized runs only after all trap fields above have
                                        // been set.
                                        script.Initialized();
                                    }
                                }
                            }
                        }
                    }
                }
                LoadingProgress(0.9f);

                // Parsed last because the TriggerHide, TriggerShow and BumpInto lists look up ids
                // registered by the sections above.
                if ( jsonDict.Contains( "Trigger" ) && jsonData["Trigger"].IsArray )
                {
                    for( int i = 0 ; i < jsonData[ "Trigger" ].Count ; i++ )
                    {
                        IDictionary bDictT = jsonData[ "Trigger" ][ i ] as IDictionary;
                        if( bDictT.Contains( "x" ) && jsonData[ "Trigger" ][ i ][ "x" ].IsInt 
                            && bDictT.Contains( "y" ) && jsonData[ "Trigger" ][ i ][ "y" ].IsInt)
                        {
                            int x = (int)jsonData[ "Trigger" ][ i ][ "x" ];
                            int y = (int)jsonData[ "Trigger" ][ i ][ "y" ];
                            GameObject parent = GameObject.Find("Path" + x + y);
                            if( parent != null )
                            {
                                ResourceRequest pr = Resources.LoadAsync("Trigger" , typeof(GameObject));
                                yield return pr;
                                if( pr != null )
                                {
                                    GameObject bObj = NGUITools.AddChild( parent , pr.asset as GameObject );
                                    if( bObj )
                                    {
                                        TriggerScript script = bObj.GetComponent<TriggerScript>();
                                        if (script != null)
                                        {
                                            UITexture texture = bObj.GetComponent<UITexture>();
                                            if (texture != null)
                                            {
                                                if (bDictT.Contains("texture") && jsonData["Trigger"][i]["texture"].IsString)
                                                {
                                                    string imgName = jsonData["Trigger"][i]["texture"].ToString();
                                                    if (!string.IsNullOrEmpty(imgName))
                                                    {
                                                        UnityEngine.Object iAsset = null;
                                                        AssetBundleRequest isr = null;
                                                        if (assetShareImage != null)
                                                        {
                                                            isr = assetShareImage.LoadAsync(imgName, typeof(Texture));
                                                            yield return isr;
                                                        }
                                                        if (isr == null || isr.asset == null)
                                                        {
                                                            if (assetImage != null)
                                                            {
                                                                isr = assetImage.LoadAsync(imgName, typeof(Texture));
                                                                yield return isr;
                                                            }
                                                        }
                                                        if (isr != null && isr.asset != null)
                                                        {
                                                            iAsset = isr.asset;
                                                        }
                                                        if (iAsset == null)
                                                        {
                                                            ResourceRequest ir = Resources.LoadAsync(imgName, typeof(Texture));
                                                            yield return ir;
                                                            if (ir != null && ir.asset != null)
                                                            {
                                                                iAsset = ir.asset;
                                                            }
                                                        }
                                                        // The default texture is also stored on the script,
                                                        // and the widget is resized to the texture's pixel
                                                        // size.
                                                        if (iAsset != null)
                                                        {
                                                            texture.mainTexture = iAsset as Texture;
                                                            script.DefaultTexture = iAsset as Texture;
                                                            texture.MakePixelPerfect();
                                                        }
                                                    }
                                                }

                                                if (bDictT.Contains("Alpha") && jsonData["Trigger"][i]["Alpha"].IsDouble)
                                                {
                                                    double alpha = (double)jsonData["Trigger"][i]["Alpha"];
                                                    texture.alpha = (float)alpha;
                                                }

                                                if (bDictT.Contains("Depth") && jsonData["Trigger"][i]["Depth"].IsInt)
                                                {
                                                    texture.depth = (int)jsonData["Trigger"][i]["Depth"];
                                                }
                                            }

                                            // The trigger sound is looked up again for each
                                            // trigger, shared audio bundle first, then Resources.
                                            UnityEngine.Object tAsset = null;
                                            if (assetShareAudio != null)
                                            {
                                                AssetBundleRequest tar = assetShareAudio.LoadAsync("trigger", typeof(AudioClip));
                                                yield return tar;
                                                if (tar != null && tar.asset != null)
                                                {
                                                    tAsset = tar.asset;
                                                }
                                            }
                                            if (tAsset == null)
                                            {
                                                ResourceRequest tr = Resources.LoadAsync("trigger", typeof(AudioClip));
                                                yield return tr;
                                                if (tr != null && tr.asset != null)
                                                {
                                                    tAsset = tr.asset;
                                                }
                                            }
                                            if (bDictT.Contains("triggerTexture") && jsonData["Trigger"][i]["triggerTexture"].IsString)
                                            {
                                                string tImageName = jsonData["Trigger"][i]["triggerTexture"].ToString();
                                                if (!string.IsNullOrEmpty(tImageName))
                                                {
                                                    UnityEngine.Object iAsset = null;
                                                    AssetBundleRequest isr = null;
                                                    if (assetShareImage != null)
                                                    {
                                                        isr = assetShareImage.LoadAsync(tImageName, typeof(Texture));
                                                        yield return isr;
                                                    }
                                                    if (isr == null || isr.asset == null)
                                                    {
                                                        if (assetImage != null)
                                                        {
                                                            isr = assetImage.LoadAsync(tImageName, typeof(Texture));
                                                            yield return isr;
                                                        }
                                                    }
                                                    if (isr != null && isr.asset != null)
                                                    {
                                                        iAsset = isr.asset;
                                                    }
                                                    if (iAsset == null)
                                                    {
                                                        ResourceRequest ir = Resources.LoadAsync(tImageName, typeof(Texture));
                                                        yield return ir;
                                                        if (ir != null && ir.asset != null)
                                                        {
                                                            iAsset = ir.asset;
                                                        }
                                                    }
                                                    if (iAsset != null)
                                                    {
                                                        script.TriggerTexture = iAsset as Texture;
                                                    }
                                                }
                                            }
                                            if( tAsset != null )
                                            {
                                                script.SetSoundClip(tAsset as AudioClip);
                                            }

                                            //Check type : Array{ } 
                                            if (jsonData["Trigger"][i].Keys.Contains("TriggerHide") && jsonData["Trigger"][i]["TriggerHide"].IsArray)
                                            {
                                                // The array length follows the JSON list, so entries
                                                // with unknown ids leave null slots.
                                                script.GameObjectsTriggerHide = new GameObject[jsonData["Trigger"][i]["TriggerHide"].Count];
                                                for (int j = 0; j < jsonData["Trigger"][i]["TriggerHide"].Count; j++)
                                                {
                                                    IDictionary tDict = jsonData["Trigger"][i]["TriggerHide"][j] as IDictionary;

                                                    /// Check type : Objdect{ }
                                                    if (tDict != null && tDict.Contains("id") && jsonData["Trigger"][i]["TriggerHide"][j]["id"].IsString
                                                        && GameObjRecord.ContainsKey(jsonData["Trigger"][i]["TriggerHide"][j]["id"].ToString()))
                                                    {
                                                        script.GameObjectsTriggerHide[j] = GameObjRecord[jsonData["Trigger"][i]["TriggerHide"][j]["id"].ToString()];
                                                    }
                                                }
                                            }

                                            //Check type : Array{ } 
                                            if (jsonData["Trigger"][i].Keys.Contains("TriggerShow") && jsonData["Trigger"][i]["TriggerShow"].IsArray)
                                            {
                                                script.GameObjectsTriggerShow = new GameObject[jsonData["Trigger"][i]["TriggerShow"].Count];
                                                for (int j = 0; j < jsonData["Trigger"][i]["TriggerShow"].Count; j++)
                                                {
                                                    IDictionary tDict = jsonData["Trigger"][i]["TriggerShow"][j] as IDictionary;

                                                    /// Check type : Objdect{ }
                                                    if (tDict != null && tDict.Contains("id") && jsonData["Trigger"][i]["TriggerShow"][j]["id"].IsString
                                                        && GameObjRecord.ContainsKey(jsonData["Trigger"][i]["TriggerShow"][j]["id"].ToString()))
                                                    {
                                                        // Show targets are hidden at load so that the
                                                        // trigger can reveal them later.
                                                        script.GameObjectsTriggerShow[j] = GameObjRecord[jsonData["Trigger"][i]["TriggerShow"][j]["id"].ToString()];
                                                        script.GameObjectsTriggerShow[j].SetActive(false);
                                                    }
                                                }
                                            }

                                            //Check type : Array{ } 
                                            if (jsonData["Trigger"][i].Keys.Contains("BumpInto") && jsonData["Trigger"][i]["BumpInto"].IsArray)
                                            {
                                                // Each entry starts as a fresh BumpIntoData, so
                                                // fields missing from the JSON keep that type's
                                                // defaults.
                                                script.BumpIntoDatas = new TriggerScript.BumpIntoData[jsonData["Trigger"][i]["BumpInto"].Count];
                                                for (int j = 0; j < jsonData["Trigger"][i]["BumpInto"].Count; j++)
                                                {
                                                    script.BumpIntoDatas[j] = new TriggerScript.BumpIntoData();
                                                    IDictionary tDict = jsonData["Trigger"][i]["BumpInto"][j] as IDictionary;

                                                    //Check type : Number
                                                    if (tDict != null && tDict.Contains("type") && jsonData["Trigger"][i]["BumpInto"][j]["type"].IsInt)
                                                    {
                                                        script.BumpIntoDatas[j].Type = (int)jsonData["Trigger"][i]["BumpInto"][j]["type"];
                                                    }

                                                    //Check type : Bool
                                                    if (tDict != null && tDict.Contains("show") && jsonData["Trigger"][i]["BumpInto"][j]["show"].IsBoolean)
                                                    {
                                                        script.BumpIntoDatas[j].ShowOrActivate = (bool)jsonData["Trigger"][i]["BumpInto"][j]["show"];
                                                    }

                                                    //Check type : String
                                                    if (tDict != null && tDict.Contains("position") && jsonData["Trigger"][i]["BumpInto"][j]["position"].IsString)
                                                    {
                                                        // The position names a scene object first and
                                                        // otherwise an id in GameObjRecord; a name found in
                                                        // neither throws KeyNotFoundException.
                                                        GameObject PosObj = GameObject.Find(jsonData["Trigger"][i]["BumpInto"][j]["position"].ToString());
                                                        if (PosObj != null)
                                                        {
                                                            script.BumpIntoDatas[j].Position = PosObj.transform;
                                                        }
                                                        else
                                                        {
                                                            script.BumpIntoDatas[j].Position = GameObjRecord[jsonData["Trigger"][i]["BumpInto"][j]["position"].ToString()].transform;
                                                        }
                                                    }

                                                    //Check type : Number
                                                    if (tDict != null && tDict.Contains("duration") && jsonData["Trigger"][i]["BumpInto"][j]["duration"].IsInt)
                                                    {
                                                        script.BumpIntoDatas[j].Duration = (int)jsonData["Trigger"][i]["BumpInto"][j]["duration"];
                                                    }

                                                    //Check type : Objdect{ }
                                                    if (tDict != null && tDict.Contains("id") && jsonData["Trigger"][i]["BumpInto"][j]["id"].IsString
                                                        && GameObjRecord.ContainsKey(jsonData["Trigger"][i]["BumpInto"][j]["id"].ToString()))
                                                    {
                                                        script.BumpIntoDatas[j].GameObj = GameObjRecord[jsonData["Trigger"][i]["BumpInto"][j]["id"].ToString()];
                                                        // Some types also preset their target at load: type
                                                        // 1 with show hides the object, type 3 stops its
                                                        // AnimCanPlayStart from starting, and type 4 with
                                                        // show calls Deaceivate on its trap.
                                                        if (script.BumpIntoDatas[j].Type == 1 && script.BumpIntoDatas[j].ShowOrActivate)
                                                        {
                                                            script.BumpIntoDatas[j].GameObj.SetActive(false);
                                                        }

                                                        if( script.BumpIntoDatas[j].Type == 3 )
                                                        {
                                                            AnimCanPlayStart aScript = script.BumpIntoDatas[j].GameObj.GetComponent<AnimCanPlayStart>();
                                                            if( aScript != null )
                                                            {
                                                                aScript.CanPlayStart = false;
                                                            }
                                                        }

                                                        if (script.BumpIntoDatas[j].Type == 4 && script.BumpIntoDatas[j].ShowOrActivate)
                                                        {
                                                            TrapScript tScript = script.BumpIntoDatas[j].GameObj.GetComponent<TrapScript>();
                                                            if (tScript != null)
                                                            {
                                                                tScript.Deaceivate();
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // SetStars runs only when HaveStars is given, right
                                            // after the flag is set.
                                            if (bDictT.Contains("HaveStars") && jsonData["Trigger"][i]["HaveStars"].IsBoolean)
                                            {
                                                script.HaveStars = (bool)jsonData["Trigger"][i]["HaveStars"];
                                                script.SetStars();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Tips run only for stages flagged for in-game tips, and only until the player
                // passes once with them, which ShowResult records by setting TipInGame + StageName
                // to 1.
                if( DataManager.GetInstance().m_TipStages.ContainsKey( StageName ) 
                    && DataManager.GetInstance().m_TipStages[ StageName ].m_bInGame )
                {
                    int haveUse = PlayerPrefs.GetInt("TipInGame" + StageName , 0);
                    if (haveUse == 0)
                    {
                        if (jsonDict.Contains("TipStateInside") && jsonData["TipStateInside"].IsArray)
                        {
                            m_TipState.Clear();
                            // All step descriptions are joined into one string and placed on
                            // PreLoadLabel.
                            StringBuilder sb = new StringBuilder();
                            for (int k = 0; k < jsonData["TipStateInside"].Count; k++)
                            {
                                TipData tData = new TipData();
                                tData.SetData(jsonData["TipStateInside"][k]);
                                sb.Append(tData.m_strMsgDesp);
                                m_TipState.Add(tData);
                            }
                            if (PreLoadLabel != null)
                            {
                                PreLoadLabel.text = sb.ToString();
                            }
                        }

                        if (m_TipState.Count > 0)
                        {
                            // In State1-1 the Tip path object starts hidden at the origin;
                            // TipNextState shows it again later.
                            if ("State1-1".Equals(StageName) && m_TipPath != null)
                            {
                                m_TipPath.SetActive(false);
                                m_TipPath.transform.localPosition = Vector3.zero;
                            }
                            ResourceRequest mr = Resources.LoadAsync("TipMsgBox", typeof(GameObject));
                            yield return mr;
                            if (mr != null && mr.asset != null)
                            {
                                // The box is made a child of this object, calls back through
                                // ITipCallback, and shows the first step right away.
                                GameObject tMB = NGUITools.AddChild(gameObject, mr.asset as GameObject);
                                if (tMB != null)
                                {
                                    TipMsgBoxScript script = tMB.GetComponent<TipMsgBoxScript>();
                                    if (script != null)
                                    {
                                        script.TipCallback = this;
                                        this.TipSetData(ref script);
                                    }
                                }
                            }
                        }
                    }
                }

                LoadingProgress(1.0f);
                // Waits one frame after full progress before finishing the scene setup.
                yield return null;
            }
        }
        // These steps run whether or not the stage file loaded.
        m_PathController.Initialized();

        GameObject Splash = GameObject.Find( "Splash" );
        if (Splash != null)
        {
            Destroy( Splash );
        }
        ShowLoading(false);

        // The first-login check is sent only after loading has finished.
        doCheckFirstLogin();
    }

    /// <summary>
    /// Gives the explicit interface method an ordinary name, so Invoke by string and in-class
    /// callers can reach it.
    /// </summary>
    private void GoToTipNextState()
    {
        (this as ITipCallback).TipNextState();
    }

    /// <summary>
    /// Prepares and shows the step at m_iTipStateIdx and does nothing past the last step. Arrow
    /// targets named "self" resolve to the Omi object and other names to ids in GameObjRecord; an
    /// unknown name leaves the target unchanged. A step whose recover function is CheckEvaluate
    /// shows the result popup before the box refreshes.
    /// </summary>
    void TipSetData(ref TipMsgBoxScript script)
    {
        if (m_iTipStateIdx < m_TipState.Count)
        {
            if (m_TipState[m_iTipStateIdx].m_Arrows != null)
            {
                for (int i = 0; i < m_TipState[m_iTipStateIdx].m_Arrows.Count; i++)
                {
                    if (!string.IsNullOrEmpty(m_TipState[m_iTipStateIdx].m_Arrows[i].m_strYArrowFollowTarget))
                    {
                        if ("self".Equals(m_TipState[m_iTipStateIdx].m_Arrows[i].m_strYArrowFollowTarget))
                        {
                            m_TipState[m_iTipStateIdx].m_Arrows[i].m_YArrowFollowTarget = GameObject.Find("Omi");
                        }
                        else if (GameObjRecord != null && GameObjRecord.ContainsKey(m_TipState[m_iTipStateIdx].m_Arrows[i].m_strYArrowFollowTarget))
                        {
                            m_TipState[m_iTipStateIdx].m_Arrows[i].m_YArrowFollowTarget = GameObjRecord[m_TipState[m_iTipStateIdx].m_Arrows[i].m_strYArrowFollowTarget];
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(m_TipState[m_iTipStateIdx].m_strRecoverFunction) && "CheckEvaluate".Equals(m_TipState[m_iTipStateIdx].m_strRecoverFunction))
            {
                CheckEvaluate();
            }

            script.RefreshData(m_TipState[m_iTipStateIdx]);
        }
    }

    /// <summary>
    /// Fills one of the three item sound slots on EventScript: idx 0 and 1 pick the first two, and
    /// any other value fills the third. The bundle is tried first, then Resources; if neither has
    /// the clip the slot is left unchanged.
    /// </summary>
    IEnumerator SetGetEventSound( string soundName , AssetBundle audioBundle , int idx )
    {
        UnityEngine.Object rAsset = null;
        if (audioBundle != null)
        {
            AssetBundleRequest arr = audioBundle.LoadAsync(soundName, typeof(AudioClip));
            yield return arr;
            if (arr != null && arr.asset != null)
            {
                rAsset = arr.asset;
            }
        }
        if (rAsset == null)
        {
            ResourceRequest rr = Resources.LoadAsync(soundName, typeof(AudioClip));
            yield return rr;
            if (rr != null && rr.asset != null)
            {
                rAsset = rr.asset;
            }
        }
        if (rAsset != null)
        {
            if (idx == 0)
            {
                EventScript.AudioClipGetItem1 = rAsset as AudioClip;
            }
            else if (idx == 1)
            {
                EventScript.AudioClipGetItem2 = rAsset as AudioClip;
            }
            else
            {
                EventScript.AudioClipGetItem3 = rAsset as AudioClip;
            }
        }
    }

    /// <summary>
    /// Replaces any box tagged ContinueDaysBox with a freshly loaded AdditiveLoginContent popup
    /// under this object.
    /// </summary>
    private IEnumerator ShowAdditiveLoginContent()
    {
        GameObject box = GameObject.FindGameObjectWithTag("ContinueDaysBox");
        if ( box != null )
        {
            Destroy(box);
        }

        ResourceRequest rr = Resources.LoadAsync("AdditiveLoginContent", typeof(GameObject));
        yield return rr;
        if (rr != null)
        {
            GameObject obj = NGUITools.AddChild(gameObject, rr.asset as GameObject);
            if (obj != null)
            {
                AdditiveLoginContentScript script = obj.GetComponent<AdditiveLoginContentScript>();
                if (script != null)
                {
                    script.SetUpContentData(null);
                }
            }
        }
    }

    /// <summary>
    /// Reads drawing input only before a walk has started, and handles at most one queued API
    /// message per frame.
    /// </summary>
    void Update()
    {
        if (!m_bIsMoving)
        {
            // Holding Fire1 feeds the pointer position to CheckPath while play is neither ended
            // nor paused and, during a tutorial, only when the current tip lets the player
            // operate.
            if (Input.GetButton("Fire1") && !GameState.GAME_END.Equals(m_eGameState) && !GameState.GAME_PAUSE.Equals(m_eGameState)
                && ( m_TipState.Count == 0 ||
                    ( m_TipState.Count > 0 && TipData.TipStateCanOperate ) ))
            {
                Vector3 fromWorld = UICamera.currentCamera.ScreenToWorldPoint(Input.mousePosition);
                int idx = m_PathController.CheckPath(fromWorld);
                // A result above 1 means the drawn path has grown past the start and is passed to
                // ResetCount; the first such drag also starts the game and broadcasts GameStart to
                // this object and its children.
                if (idx > 1)
                {
                    m_PathCounter.ResetCount(idx);
                    if (GameState.GAME_NONE.Equals(m_eGameState))
                    {
                        m_eGameState = GameState.GAME_START;
                        gameObject.BroadcastMessage("GameStart");
                    }
                }
            }
            else if (m_PathController.ReleaseMouse() && !GameState.GAME_END.Equals(m_eGameState) && !GameState.GAME_NONE.Equals(m_eGameState))
            {
                // On release after the game has started, the walk begins from entry 0 to entry
                // m_iWalkPathIdx, and each arrival then leads to WalkOnFinished for the next step.
                m_bIsMoving = true;
                BrickScript fromBrick = m_PathController.OMIBrickScript[m_PathController.OMIPathList[0]];
                BrickScript toBrick = m_PathController.OMIBrickScript[m_PathController.OMIPathList[m_iWalkPathIdx]];

                m_OmiController.MoveFrom( fromBrick.GetLocalPosition() , toBrick.GetLocalPosition(), true );

                // A tip waiting for a Move advances after that step's delay.
                if (m_TipState.Count > 0 && m_iTipStateIdx < m_TipState.Count
                    && "Move".Equals(m_TipState[m_iTipStateIdx].m_strNext))
                {
                    Invoke("GoToTipNextState", m_TipState[m_iTipStateIdx].m_fTimeDelayNextState);
                }
            }
            else if( Input.GetButtonUp( "Fire1" ) )
            {
                // Releasing without starting a walk clears the counter.
                m_PathCounter.Reset();
            }
        }

        if (m_MsgQueue != null && m_MsgQueue.Count > 0)
        {
            MessageData tMessage = m_MsgQueue.Dequeue();
            // Continue-days and first-login replies skip the generic failure handling; any other
            // reply goes through it first.
            if (!ACTION_STATE.ACTION_GET_CONTINUE_DAYS.Equals((ACTION_STATE)tMessage.iApiState) &&
                !ACTION_STATE.ACTION_CHECK_FIRST_LOGIN.Equals((ACTION_STATE)tMessage.iApiState))
            {
                HandleApiUnSuccessState(ref tMessage);
            }
            if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(tMessage.eApiState))
            {
                if (ACTION_STATE.ACTION_GET_CONTINUE_DAYS.Equals((ACTION_STATE)tMessage.iApiState))
                {
                    StartCoroutine(ShowAdditiveLoginContent());
                }
                else if (ACTION_STATE.ACTION_CHECK_FIRST_LOGIN.Equals((ACTION_STATE)tMessage.iApiState))
                {
                    // A successful first-login reply asks for the continue days only when the user
                    // data marks this as a first login; that reply then shows the login content
                    // popup.
                    if (DataManager.GetInstance().m_UserData.m_bFirstLogin)
                    {
                        doGetContinueDays();
                    }
                }
                else if (ACTION_STATE.ACTION_CHECK_CAN_PLAY.Equals(m_eActionState))
                {
                    // The can-play branch checks the stored action state, not the message tag.
                    // Information 0, set by onMinusEnergyDone when the status is not "ok", opens
                    // the low-energy popup; any other value reloads the stage; null information
                    // does nothing.
                    LoadingProgress(1.0f);
                    if (tMessage.information != null)
                    {
                        if ((int)tMessage.information == 0)
                        {
                            m_eActionState = ACTION_STATE.ACTION_ENERGY_LESS;
                            PopUpBoxHandler.OpenPopUpDecisionBox(true, gameObject, Localization.Get("MsgBoxLessEnergy"), this);
                            ShowLoading(false);
                        }
                        else
                        {
                            // Time scale is restored because a pause sets it to 0, and a reload
                            // would otherwise start frozen.
                            if (Time.timeScale == 0.0f)
                            {
                                Time.timeScale = 1.0f;
                            }
                            DataManager.GetInstance().m_SubStageName = string.Empty;
                            NeedCleanUp = false;
                            Application.LoadLevel("InGameScene");
                        }
                    }
                }		
            }
            else
            {
                // A failed reply hides the loading display.
                ShowLoading(false);
            }
        }
    }

    //Effect到最後會把TimeScale設成0的
    public void EffectStopTime()
    {
        // Restores normal time and advances the tip only when the current step waits for TimeStop;
        // otherwise time stays as the effect left it.
        if (m_TipState.Count > 0 && m_iTipStateIdx < m_TipState.Count && "TimeStop".Equals(m_TipState[m_iTipStateIdx].m_strNext))
        {
            Time.timeScale = 1.0f;
            GoToTipNextState();
        }
    }

    /// <summary>
    /// TriggerEnterDetect is a tip related method.
    /// </summary>
    public void TriggerEnterDetect()
    {
        // Advances the tip only when the current step waits for TriggerEnter.
        if(m_TipState.Count > 0 && m_iTipStateIdx < m_TipState.Count && "TriggerEnter".Equals(m_TipState[m_iTipStateIdx].m_strNext))
        {
            GoToTipNextState();
        }
    }

    /// <summary>
    /// Sends the first-login check unless one is already pending; the block flag is cleared in
    /// onCheckFirstLoginDone whatever the result.
    /// </summary>
    private void doCheckFirstLogin()
    {
        if (!m_bGetContinueDaysBlock)
        {
            m_bGetContinueDaysBlock = true;
            doCheckFirstLoginTask(new ApiTaskHelper.CallbackDelegate(onCheckFirstLoginDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onCheckFirstLoginDone), DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
        }
    }

    /// <summary>
    /// Queues the result tagged ACTION_CHECK_FIRST_LOGIN for Update, then lets a new check be sent.
    /// </summary>
    private void onCheckFirstLoginDone( ApiTaskHelper.APISTATE eApiStatus , string strResult )
    {
        HandleApiCallback((int)ACTION_STATE.ACTION_CHECK_FIRST_LOGIN, eApiStatus, strResult, null);
        m_bGetContinueDaysBlock = false;
    }

    private void doGetContinueDays()
    {
        // Sends the continue-days request; its result is queued with the ACTION_GET_CONTINUE_DAYS
        // tag, and on success Update shows the login content popup.
        doGetContinueDaysTask(new ApiTaskHelper.CallbackDelegate(onContinueDaysDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onContinueDaysDone), DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
    }

    private void onContinueDaysDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        HandleApiCallback((int)ACTION_STATE.ACTION_GET_CONTINUE_DAYS, eApiStatus, strResult, null);
    }

    /// <summary>
    /// Called with false when the app returns to the foreground, which rechecks the first login.
    /// </summary>
    void OnApplicationPause(bool pauseState)
    {
        if (!pauseState)
        {
            doCheckFirstLogin();
        }
    }

    /// <summary>
    /// Skips the walker idx bricks ahead, clamped to the last entry. The skipped bricks are
    /// recolored, then WalkOnFinished colors the brick before the target and moves on to the
    /// target. Example: walk index 3, idx 2 and 10 entries give target 5; the index becomes 4, the
    /// loop colors entry 3, and WalkOnFinished colors entry 4 and walks to entry 5.
    /// </summary>
    public void TransPort( int idx )
    {
        m_OmiController.StopMove();

        int fromPath = m_iWalkPathIdx;
        int toPath = m_iWalkPathIdx + idx;
        if (toPath >= m_PathController.OMIPathList.Count)
        {
            toPath =  m_PathController.OMIPathList.Count - 1;
        }
        
        m_iWalkPathIdx = toPath - 1;
        for ( int i = fromPath ; i < m_iWalkPathIdx ; i++ )
        {
            if ( m_PathController.OMIBrickScript.ContainsKey(m_PathController.OMIPathList[i]))
            {
                BrickScript tBrick = m_PathController.OMIBrickScript[m_PathController.OMIPathList[i]];
                tBrick.ChangeColor();
            }
        }
        WalkOnFinished();
        m_OmiController.ResumeMove();
    }

    /// <summary>
    /// Records where a jump lands, idx entries ahead and clamped to the last entry, and starts the
    /// jump animation; WalkOnFinished ends it on arrival. Example: walk index 2 and idx 3 give 5,
    /// so the jump ends after three more bricks.
    /// </summary>
    public void Jump( int idx )
    {	
        int toPath = m_iWalkPathIdx + idx;
        if (toPath >= m_PathController.OMIPathList.Count)
        {
            toPath = m_PathController.OMIPathList.Count - 1;
        }

        m_iJumpPathIdx = toPath;
        m_OmiController.StartJump();
    }

    /// <summary>
    /// Pushes the walker up to idx cells further along the direction of its last step, stopping at
    /// the grid edge. Cell x is compared with MaxRow and y with MaxColumn. Example: current (2,4)
    /// and previous (2,3) give RIGHT; with MaxColumn 6 and idx 3, 4 + 3 = 7 is out of range, so the
    /// target is (2,5) and the objects "Path25" and "Path24" are used.
    /// </summary>
    public void Poison( int idx )
    {
        Vector2 cPath = m_PathController.OMIPathList[ m_iWalkPathIdx ];
        Vector2 rPath = m_PathController.OMIPathList[ m_iWalkPathIdx - 1 ];
        Vector3 diffPath = (Vector3)(cPath - rPath);

        PathController.DIRECTION eDir;
        // A zero y difference means the step changed x: positive maps to DOWN and otherwise to UP;
        // a nonzero y difference maps to RIGHT or LEFT by its sign.
        if( diffPath.y == 0.0f )
        {
            if( diffPath.x > 0.0f )
            {
                eDir = PathController.DIRECTION.DOWN;
            }
            else
            {
                eDir = PathController.DIRECTION.UP;
            }
        }
        else if( diffPath.y > 0.0f )
        {
            eDir = PathController.DIRECTION.RIGHT;
        }
        else
        {
            eDir = PathController.DIRECTION.LEFT;
        }

        Vector2 pPath = new Vector2( -5000.0f , 0.0f );
        Vector3 pDir;
        if( eDir.Equals( PathController.DIRECTION.RIGHT ) )
        {
            if( cPath.y + idx < m_PathController.MaxColumn )
            {
                pPath = new Vector2( cPath.x , cPath.y + idx );
            }
            else if( cPath.y != ( m_PathController.MaxColumn - 1 ) )
            {
                pPath = new Vector2( cPath.x , m_PathController.MaxColumn - 1 );
            }
            pDir = Vector3.right * 1.5f;
        }
        else if( eDir.Equals( PathController.DIRECTION.LEFT ) )
        {
            if ( cPath.y - idx >= 0.0f )
            {
                pPath = new Vector2(cPath.x, cPath.y - idx);
            }
            else if( cPath.y != 0.0f )
            {
                pPath = new Vector2(cPath.x, 0.0f);
            }
            pDir = Vector3.left * 1.5f;
        }
        else if( eDir.Equals( PathController.DIRECTION.UP ) )
        {
            if (cPath.x - idx >= 0.0f)
            {
                pPath = new Vector2(cPath.x - idx, cPath.y);
            }
            else if( cPath.x != 0.0f )
            {
                pPath = new Vector2( 0.0f , cPath.y );
            }
            pDir = Vector3.up * 1.5f;
        }
        else
        {
            if (cPath.x + idx < m_PathController.MaxRow)
            {
                pPath = new Vector2(cPath.x + idx, cPath.y);
            }
            else if( cPath.x != ( m_PathController.MaxRow - 1 ) )
            {
                pPath = new Vector2( m_PathController.MaxRow - 1 , cPath.y );
            }
            pDir = Vector3.down * 1.5f;
        }

        // -5000 marks no target: the walker is already on the edge it would be pushed toward, so
        // nothing happens.
        if( !pPath.x.Equals( -5000.0f ) )
        {
            GameObject t1 = GameObject.Find( "Path" + pPath.x + pPath.y );
            GameObject t2 = GameObject.Find( "Path" + cPath.x + cPath.y );
            if( t1 != null && t2 != null )
            {
                m_OmiController.Poison( t1.transform.position , t2.transform.position , pDir);
            }
        }
    }

    /// <summary>
    /// Called after each brick is reached: it colors that brick, advances the index, ends a jump
    /// whose landing index is reached, and walks to the next entry, or broadcasts GamePass when the
    /// index passes the last entry.
    /// </summary>
    public void WalkOnFinished()
    {
        BrickScript tBrick = m_PathController.OMIBrickScript[ m_PathController.OMIPathList[ m_iWalkPathIdx ] ];
        tBrick.ChangeColor();

        m_iWalkPathIdx++;
        if ( m_iWalkPathIdx == m_iJumpPathIdx )
        {
            m_iJumpPathIdx = -1;
            m_OmiController.EndJump();
        }
        if ( m_iWalkPathIdx < m_PathController.OMIPathList.Count )
        {
            BrickScript nextBrick = m_PathController.OMIBrickScript[m_PathController.OMIPathList[m_iWalkPathIdx]];

            m_OmiController.MoveFrom(tBrick.GetLocalPosition(), nextBrick.GetLocalPosition(), false);
        }
        else
        {
            gameObject.BroadcastMessage("GamePass");
        }
    }

    /// <summary>
    /// Toggles pause by time scale: a scale of 0 means paused, so it resumes and restores the saved
    /// state; otherwise it freezes time, saves the state and sets GAME_PAUSE. Both ways play the
    /// BlockLayer fade and switch SetControl. Presses are ignored until BlockLayerOnFinished
    /// reopens the gate.
    /// </summary>
    public void PauseResumeGame()
    {
        if (m_bFinished)
        {
            m_bFinished = false;
            TweenAlpha block = GameObject.Find("BlockLayer").GetComponent<TweenAlpha>();
            if (Time.timeScale == 0.0f)
            {
                Time.timeScale = 1.0f;
                block.PlayReverse();
                m_eGameState = m_eLastGameState;
                m_SetControl.SetActive(false);
            }
            else
            {
                Time.timeScale = 0.0f;
                block.PlayForward();
                m_eLastGameState = m_eGameState;
                m_eGameState = GameState.GAME_PAUSE;
                m_SetControl.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reopens the pause gate once the fade has ended.
    /// </summary>
    public void BlockLayerOnFinished()
    {
        m_bFinished = true;
    }

    /// <summary>
    /// Ends the round. A pending sub-stage is loaded at once with bundles kept. Otherwise music
    /// stops, the clear clip plays if sound is on, and either a tip waiting for GamePass advances
    /// or the screen fades to black after one second.
    /// </summary>
    void GamePass()
    {
        m_eGameState = GameState.GAME_END;
        if (!string.IsNullOrEmpty(SubStageName))
        {
            DataManager.GetInstance().m_SubStageName = SubStageName;
            NeedCleanUp = false;
            Application.LoadLevel("InGameScene");
        }
        else
        {
            if (AudioManager != null)
            {
                AudioManager.SetActive(false);
            }
            if (m_ClearSound != null && DataManager.GetInstance().m_bSoundOn)
            {
                m_ClearSound.clip = ClearSound;
                m_ClearSound.Play();
            }
            DataManager.GetInstance().m_SubStageName = string.Empty;

            if (m_TipState.Count > 0 && m_iTipStateIdx < m_TipState.Count && "GamePass".Equals(m_TipState[m_iTipStateIdx].m_strNext))
            {
                GoToTipNextState();
            }
            else
            {
                Invoke("GamePassLayerTurnBlack", 1.0f);
            }
        }
    }

    /// <summary>
    /// Fades the game-over block layer to full opacity by enabling its tween toward alpha 1.
    /// </summary>
    void GamePassLayerTurnBlack()
    {
        GameObject GameOverBlockObj = GameObject.Find("GameOverBlockLayer");
        if (GameOverBlockObj != null)
        {
            TweenAlpha tAlpha = GameOverBlockObj.GetComponent<TweenAlpha>();
            if (tAlpha != null)
            {
                tAlpha.to = 1.0f;
                tAlpha.enabled = true;
            }
        }
    }

    /// <summary>
    /// Builds the result from three checks, each worth one star, so the total is 0 to 3. Path uses
    /// the counter's rating, time needs iGameTime at most TimeEvaluateGood, and mission needs
    /// iMissionCount at least MissionEvaluateGood.
    /// </summary>
    public void CheckEvaluate()
    {
        PathCounter.PathEvaluate eEvaluate = m_PathCounter.GetPathEvaluate();
        string time = string.Empty, path = string.Empty, mission = string.Empty;
        int star = 0;
        if( eEvaluate.Equals( PathCounter.PathEvaluate.GOOD ) )
        {
            path = "Good";
            star++;
        }
        else if( eEvaluate.Equals( PathCounter.PathEvaluate.NORMAL ) )
        {
            path = "Normal";
        }
        else
        {
            path = "Bad";
        }

        if (TimeController.iGameTime <= TimeEvaluateGood)
        {
            time = "Good";
            star++;
        }

        if (EventItemController.iMissionCount >= MissionEvaluateGood)
        {
            mission = "Good";
            star++;
        }

        // Passing needs all three limits met, with a zero limit meaning none. Example: limits Time
        // 40, PathCount 0, MissionCount 2 with time 35 and 3 missions give true, true and true, so
        // the stage passes.
        bool bTimePass = ( PassSetting.Time == 0 || ( TimeController.iGameTime <= PassSetting.Time ) );
        bool bPathPass = ( PassSetting.PathCount == 0 || ( PathCounter.iPathCount <= PassSetting.PathCount ) );
        bool bMissionPass = ( PassSetting.MissionCount == 0 || ( EventItemController.iMissionCount >= PassSetting.MissionCount ) );

        StartCoroutine(ShowResult(time, path, mission, star, ( bTimePass && bPathPass && bMissionPass )));

        if (DataManager.IsDebugMode)
        {
            print("TimePass " + bTimePass + " PathPass " + bPathPass + " MissionPass " + bMissionPass);
            print("Time " + TimeController.iGameTime + " Path " + PathCounter.iPathCount + " Mission " + EventItemController.iMissionCount);
        }
    }

    /// <summary>
    /// Loads and shows the result popup. A pass with tips active marks the in-game tip as done for
    /// this stage so it does not show again.
    /// </summary>
    IEnumerator ShowResult( string time , string path , string mission , int star , bool pass )
    {
        LoadingProgress(0.0f);
        ResourceRequest rr = Resources.LoadAsync("ResultPopUp" , typeof(GameObject));
        yield return rr;
        if (m_TipState.Count > 0 && pass)
        {
            PlayerPrefs.SetInt("TipInGame" + StageName, 1);
            PlayerPrefs.Save();
        }
        if (rr != null)
        {
            GameObject obj = NGUITools.AddChild(gameObject, rr.asset as GameObject);
            ResultPopUpScript script = obj.GetComponent<ResultPopUpScript>();
            bool showNext = pass;
            // No next button after the last stage of the last area: with 3 areas and 10 stages in
            // area 3, stage 10 gives 11 > 10 and 4 > 3, so showNext is false.
            if (DataManager.GetInstance().m_iStageId + 1 > DataManager.GetInstance().m_Stages[DataManager.GetInstance().m_iAreaId - 1].Count &&
                DataManager.GetInstance().m_iAreaId + 1 > DataManager.GetInstance().m_Stages.Count)
            {
                showNext = false;
            }
            script.SetUpData(time, path, mission, star, pass, showNext);
            if (m_GameOverBlock != null)
            {
                m_GameOverBlock.alpha = 0.0f;
            }
        }
    }

    /// <summary>
    /// Ends the round as lost. A tip waiting for GameOver gets its box depth changed, with other
    /// values in State2-8, and advances; otherwise the game-over flag stops further tip steps.
    /// Either way the screen dims, the GameOver-tagged objects animate and the game-over clip plays
    /// if sound is on.
    /// </summary>
    void GameOver()
    {
        m_eGameState = GameState.GAME_END;
        if (m_TipState.Count > 0 && m_iTipStateIdx < m_TipState.Count && "GameOver".Equals(m_TipState[m_iTipStateIdx].m_strNext))
        {
            GameObject tObj = GameObject.FindGameObjectWithTag("TipMsgBox");
            if (tObj != null)
            {
                TipMsgBoxScript script = tObj.GetComponent<TipMsgBoxScript>();
                if (script != null)
                {
                    if (!"State2-8".Equals(StageName))
                    {
                        script.ChagneDepth(1, 5);
                    }
                    else
                    {
                        script.ChagneDepth(3, 5);
                    }
                }
            }
            GoToTipNextState();
        }
        else
        {
            m_bIsGameOver = true;
        }
        
        if (m_GameOverBlock != null)
        {
            m_GameOverBlock.alpha = 0.6f;
        }
        GameOverPlayAnim();
        if (m_ClearSound != null && DataManager.GetInstance().m_bSoundOn)
        {
            m_ClearSound.clip = GameOverSound;
            m_ClearSound.Play();
        }
    }

    /// <summary>
    /// Starts the alpha and position tweens on every object tagged GameOver; objects without them
    /// are passed over.
    /// </summary>
    void GameOverPlayAnim()
    {
        GameObject[] gGos = GameObject.FindGameObjectsWithTag("GameOver");
        foreach (GameObject g in gGos)
        {
            if (g != null)
            {
                TweenAlpha tAlpha = g.GetComponent<TweenAlpha>();
                if (tAlpha != null)
                {
                    tAlpha.enabled = true;
                }
                TweenPosition tPosition = g.GetComponent<TweenPosition>();
                if (tPosition != null)
                {
                    tPosition.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Shows the restart and menu buttons that Start hid.
    /// </summary>
    public void GameOverShowButton()
    {
        m_RestartButton.SetActive(true);
        m_MenuButton.SetActive(true);
    }

    /// <summary>
    /// Restarting goes through the energy check rather than reloading directly.
    /// </summary>
    public void RestartGame()
    {
        CheckCanPlay();
    }

    /// <summary>
    /// Reloads the stage at once, without the energy check, after restoring normal time and
    /// clearing any sub-stage; bundles stay loaded.
    /// </summary>
    public void GameOverRestartGame()
    {
        if (Time.timeScale == 0.0f)
        {
            Time.timeScale = 1.0f;
        }
        DataManager.GetInstance().m_SubStageName = string.Empty;
        NeedCleanUp = false;
        Application.LoadLevel("InGameScene");
    }

    /// <summary>
    /// Marks the can-play step and asks the server to take energy; onMinusEnergyDone turns the
    /// reply into 1 or 0 for Update.
    /// </summary>
    void CheckCanPlay()
    {
        LoadingProgress(0.0f);
        m_eActionState = ACTION_STATE.ACTION_CHECK_CAN_PLAY;
        doMinusEnergyTask(new ApiTaskHelper.CallbackDelegate(onMinusEnergyDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onMinusEnergyDone), DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
    }

    /// <summary>
    /// Only a successful request whose JSON object has status "ok" yields 1; a failure, a
    /// non-object reply or any other status yields 0.
    /// </summary>
    private void onMinusEnergyDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        object recive = 0;
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            JsonData jsonData = JsonMapper.ToObject(strResult);
            if (jsonData != null && jsonData.IsObject)
            {
                IDictionary jsonDict = jsonData as IDictionary;
                if (jsonDict != null && jsonDict.Contains("status") && jsonData["status"].IsString && "ok".Equals(jsonData["status"].ToString()))
                {
                    recive = 1;
                }
            }
        }
        HandleApiCallback((int)m_eActionState, eApiStatus, strResult, recive);
    }

    /// <summary>
    /// The left button retries the energy check while in the can-play step and opens the energy
    /// store after a low-energy reply.
    /// </summary>
    public override void PopUpBoxLeftButtonCallback()
    {
        if (ACTION_STATE.ACTION_CHECK_CAN_PLAY.Equals(m_eActionState))
        {
            CheckCanPlay();
        }
        else if (ACTION_STATE.ACTION_ENERGY_LESS.Equals(m_eActionState))
        {
            EnergyNotEnoughToPlay();
        }
    }

    /// <summary>
    /// Shows half progress while the store popup loads.
    /// </summary>
    public void EnergyNotEnoughToPlay()
    {
        LoadingProgress(0.5f);
        StartCoroutine(OpenEnergyStore());
    }

    /// <summary>
    /// Adds the energy store popup under this object and sends it the user's current energy count
    /// through ResetEnergy before hiding the loading display.
    /// </summary>
    IEnumerator OpenEnergyStore()
    {
        ResourceRequest rr = Resources.LoadAsync("EnergyStore", typeof(GameObject));
        yield return rr;

        LoadingProgress(1.0f);
        yield return null;

        if (rr != null)
        {
            GameObject GameObj = NGUITools.AddChild(gameObject, rr.asset as GameObject);
            GameObj.SendMessage("ResetEnergy", DataManager.GetInstance().m_UserData.m_iEnergyCount);
        }

        ShowLoading(false);
    }

    /// <summary>
    /// Leaves for the menu: it restores time, destroys the shared music object and sets NeedCleanUp
    /// so OnDestroy unloads all bundles and unused assets.
    /// </summary>
    public void BackToMenu()
    {
        if (Time.timeScale == 0.0f)
        {
            Time.timeScale = 1.0f;
        }
        if (AudioManager != null)
        {
            Destroy( AudioManager );
            AudioManager = null;
        }
        DataManager.GetInstance().m_SubStageName = string.Empty;
        NeedCleanUp = true;
        Application.LoadLevel("MenuScene");
    }

    /// <summary>
    /// Unloads bundles only when leaving for the menu; stage reloads keep them for the next scene
    /// instance.
    /// </summary>
    void OnDestroy()
    {
        if (NeedCleanUp)
        {
            AssetBundleManager.UnloadAllTrue();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// The right and center popup buttons do nothing in this scene.
    /// </summary>
    public override void PopUpBoxRightButtonCallback()
    {
    }
    public override void PopUpBoxCenterButtonCallback()
    {
    }
}
