/*
 * Shows the pre-stage popup: the stage number drawn as sprites, the star rating, the time, path
 * and collect limits, a localized title and description, and the tools that can be brought. When
 * the player starts, an energy-deduction request is sent, then each chosen tool is bought in turn,
 * then InGameScene is loaded. The API callbacks pass results to HandleApiCallback, and Update
 * takes queued messages from m_MsgQueue and branches on m_eActionState to pick the next step. A
 * one-time tip sequence read from a per-stage file can drive the same flow; while it is loaded,
 * the close and start buttons do nothing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class PassConditionPopUp : ApiHandlerScene, ITipCallback
{
	public GameObject	StageNumber;
	public UISprite[]	StageEvaluate;
	public UILabel		StageTitleLabel;
	public UILabel		StageDescription;
	public BuyToolScript[]	ToolScript;
	public UILabel		TimeLabel;
	public UILabel		PathLabel;
	public UILabel		CollectsLabel;
	public GameObject	BlockLayer;

	public AudioSource	PopUpSound;
	
	/// <summary>
	/// Step of the start flow. Update reads each dequeued message according to this value, so it
	/// must be set before each request is sent.
	/// </summary>
	enum ACTION_STATE
	{
		ACTION_CHECK_CAN_PLAY = 0,
		ACTION_ENERGY_LESS = 1,
		ACTION_BUY_TOOL = 2,
	}

	/// <summary>
	/// Built as "State{area}-{stage}"; it is the key into m_TipStages and part of the PlayerPrefs
	/// key that marks the tips as seen.
	/// </summary>
	string				m_strStageName;
	private int 		m_iAreaIdx;
	private int 		m_iStageIdx;
	private StageData 	m_StageData;
	private AsyncOperation m_Async = null;
	/// <summary>
	/// Local gold balance for this popup. It is lowered when a tool is confirmed and raised again
	/// on cancel; user data is only read, in Awake.
	/// </summary>
	private int			m_iGoldCount;
	/// <summary>
	/// Tool ids chosen to bring. BuyToolOnClick checks Contains before adding, so an id is never
	/// listed twice.
	/// </summary>
	private List<string>	m_BringToolBuffer;
	/// <summary>
	/// Index of the next tool to buy. onBuyToolDone advances it, and Update checks it against the
	/// buffer count.
	/// </summary>
	private int				m_iBringToolIdx;
	
	private ACTION_STATE		m_eActionState;
	/// <summary>
	/// Tip steps loaded from the stage's tip file; while this list is non-empty, CloseButton and
	/// StartButtonOnClick are ignored.
	/// </summary>
	private List<TipData>		m_TipState;
	private int					m_iTipStateIdx;
	/// <summary>
	/// Moves the tip box to the next step. If no object tagged TipMsgBox exists, the index stays
	/// where it is.
	/// </summary>
	void ITipCallback.TipNextState()
	{
		GameObject go = GameObject.FindGameObjectWithTag("TipMsgBox");
		if (go != null)
		{
			TipMsgBoxScript TBScript = go.GetComponent<TipMsgBoxScript>();
			if (TBScript != null)
			{
				m_iTipStateIdx++;
				TipSetData(ref TBScript);
			}
		}
	}
	
	public int GoldCount
	{
		get { return m_iGoldCount; }
	}
	
	public int BuyToolCount
	{
		get { return m_BringToolBuffer.Count; }
	}
	
	/// <summary>
	/// The gold count is copied once here, so later changes to the user's gold are not seen by this
	/// popup.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		m_BringToolBuffer = new List<string>();
		m_iGoldCount = DataManager.GetInstance().m_UserData.m_iGoldCount;

		if (PopUpSound != null && DataManager.GetInstance().m_bSoundOn)
		{
			PopUpSound.Play();
		}

		m_TipState = new List<TipData>();
		m_iTipStateIdx = 0;
	}
	
	/// <summary>
	/// Draws "map-idx" as sprites. The first digit reuses StageNumber itself, and every later glyph
	/// is a clone placed 0.75 sprite widths to the right. Example: map 12 and idx 5 give the glyphs
	/// 1, 2, "-" and 5.
	/// </summary>
	void SetStageNumber(int map, int idx)
	{
		float fPosX = StageNumber.transform.localPosition.x;
		int iNumberWidth = 0;
		UISprite NumberSprite = StageNumber.GetComponent<UISprite>();
		if (NumberSprite != null)
		{
			iNumberWidth = NumberSprite.width;
		}
		
		// The digit count comes from the decimal string, so iDev starts at the place value of the
		// leading digit, e.g. 100 for a map of 345.
		int iNumberCount = map.ToString().Length;
		int iDev = (int)Mathf.Pow(10f, iNumberCount - 1);
		for (int i = 0; i < iNumberCount; ++i)
		{
			// Takes the leading digit, then the remainder and a tenfold smaller divisor (lines
			// below) expose the next one: 345 gives 3, then 45/10 = 4, then 5/1 = 5.
			int iCurNum = map / iDev;
			if (i == 0)
			{
				NumberSprite.spriteName = "top_number_" + iCurNum;
			}
			else
			{
				GameObject insObj = (GameObject)Instantiate(StageNumber);
				insObj.transform.parent = StageNumber.transform.parent;
				insObj.transform.localScale = Vector3.one;
				fPosX += iNumberWidth*0.75f;
				insObj.transform.localPosition = new Vector3(fPosX, StageNumber.transform.localPosition.y, 0f);
				UISprite insSprite = insObj.GetComponent<UISprite>();
				if (insSprite != null)
				{
					insSprite.spriteName = "top_number_" + iCurNum;
				}
			}
			map = map % iDev;
			iDev = iDev / 10;
		}
		
		GameObject lineObj = (GameObject)Instantiate(StageNumber);
		lineObj.transform.parent = StageNumber.transform.parent;
		lineObj.transform.localScale = Vector3.one;
		fPosX += iNumberWidth*0.75f;
		lineObj.transform.localPosition = new Vector3(fPosX, StageNumber.transform.localPosition.y, 0f);
		UISprite lineSprite = lineObj.GetComponent<UISprite>();
		if (lineSprite != null)
		{
			lineSprite.spriteName = "top_number_-";
		}

		// idx is split into tens and ones so that a single-digit stage shows no leading zero: 7
		// draws only "7", while 15 draws "1" and "5".
		int iFirstNum = idx / 10;
		int iSecondNum = idx % 10;
		if (iFirstNum == 0)
		{
			GameObject secondObj = (GameObject)Instantiate(StageNumber);
			secondObj.transform.parent = StageNumber.transform.parent;
			secondObj.transform.localScale = Vector3.one;
			fPosX += iNumberWidth*0.75f;
			secondObj.transform.localPosition = new Vector3(fPosX, StageNumber.transform.localPosition.y, 0f);
			UISprite secondSprite = secondObj.GetComponent<UISprite>();
			if (secondSprite != null)
			{
				secondSprite.spriteName = "top_number_" + iSecondNum;
			}
		}
		else
		{
			GameObject firstObj = (GameObject)Instantiate(StageNumber);
			firstObj.transform.parent = StageNumber.transform.parent;
			firstObj.transform.localScale = Vector3.one;
			fPosX += iNumberWidth*0.75f;
			firstObj.transform.localPosition = new Vector3(fPosX, StageNumber.transform.localPosition.y, 0f);
			UISprite firstSprite = firstObj.GetComponent<UISprite>();
			if (firstSprite != null)
			{
				firstSprite.spriteName = "top_number_" + iFirstNum;
			}
			
			GameObject secondObj = (GameObject)Instantiate(StageNumber);
			secondObj.transform.parent = StageNumber.transform.parent;
			secondObj.transform.localScale = Vector3.one;
			fPosX += iNumberWidth*0.75f;
			secondObj.transform.localPosition = new Vector3(fPosX, StageNumber.transform.localPosition.y, 0f);
			UISprite secondSprite = secondObj.GetComponent<UISprite>();
			if (secondSprite != null)
			{
				secondSprite.spriteName = "top_number_" + iSecondNum;
			}
		}
	}
	
	/// <summary>
	/// area and stage are 1-based; they are turned into 0-based indexes into m_Stages. BlockLayer
	/// is switched off here and back on at the end of ShowStageData.
	/// </summary>
	public void SetUpData(int area, int stage, int evaluate)
	{
		
		BlockLayer.SetActive(false);
		m_iAreaIdx = area;
		m_iStageIdx = stage;
		m_StageData = DataManager.GetInstance().m_Stages[m_iAreaIdx - 1][m_iStageIdx - 1];

		// Stars at positions from evaluate upward are greyed: with 3 sprites and evaluate 2, only
		// the third shows star2_no.
		for (int i = 0; i < StageEvaluate.Length; ++i)
		{
			if (i >= evaluate)
			{
				StageEvaluate[i].spriteName = "star2_no";
			}
		}
		
		SetStageNumber(m_iAreaIdx, m_iStageIdx);
		StartCoroutine(ShowStageData());
	}
	
	/// <summary>
	/// Handles at most one queued API message per frame.
	/// </summary>
	void Update()
	{
		if (m_MsgQueue != null && m_MsgQueue.Count > 0)
		{
			MessageData _msgData = m_MsgQueue.Dequeue();
			HandleApiUnSuccessState(ref _msgData);
			// While buying tools, every message moves the chain on, because onBuyToolDone has
			// already advanced the index and reports success even when a purchase failed.
			if (m_eActionState == ACTION_STATE.ACTION_BUY_TOOL)
			{
				if (m_iBringToolIdx < m_BringToolBuffer.Count)
				{
					// Progress rises by 0.1 per tool after the 0.3 of the first purchase: the
					// third tool (index 2) shows 0.5.
					LoadingProgress(0.3f + (m_iBringToolIdx * 0.1f));
					doBuyTool(m_BringToolBuffer[m_iBringToolIdx]);
				}
				else
				{
					StartCoroutine(GoToStage());
				}
			}
			else if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(_msgData.eApiState))
			{
				if (m_eActionState == ACTION_STATE.ACTION_CHECK_CAN_PLAY)
				{
					LoadingProgress(0.2f);
					// information carries iCanPlay from onMinusEnergyDone; 0 means the server did
					// not answer with status "ok".
					if (_msgData.information != null)
					{
						// 體力不夠 出現購買體力視窗
						if (0 == (int)_msgData.information)
						{
							// This state makes the decision box's left button open the energy
							// store instead of retrying.
							m_eActionState = ACTION_STATE.ACTION_ENERGY_LESS;
							PopUpBoxHandler.OpenPopUpDecisionBox(true, gameObject, Localization.Get("MsgBoxLessEnergy"), this);
							ShowLoading(false);
						}
						else
						{
							// Clears the shared bring list so that it holds only tools bought in
							// this run; onBuyToolDone refills it.
							DataManager.GetInstance().m_BringTools.Clear();
							if (m_BringToolBuffer.Count > 0)
							{
								m_iBringToolIdx = 0;
								LoadingProgress(0.3f);
								doBuyTool(m_BringToolBuffer[m_iBringToolIdx]);
							}
							else
							{
								StartCoroutine(GoToStage());
							}
						}
					}
				}
			}
			else
			{
				// A failed energy request leaves the state at ACTION_CHECK_CAN_PLAY, so
				// PopUpBoxLeftButtonCallback would call CheckCanPlay again.
				ShowLoading(false);
			}
		}
	}

	// 送出購買要帶上關卡的道具動作
	void doBuyTool(string toolId)
	{
		// The state is set before the request so that Update routes the reply into the purchase
		// chain.
		m_eActionState = ACTION_STATE.ACTION_BUY_TOOL;
		doBuyToolTask(new ApiTaskHelper.CallbackDelegate(onBuyToolDone),
		              new DataManager.DataCallbackDelegate(DataManager.GetInstance().onBuyToolDone),
		              DataManager.GetInstance().m_strRedirectURL,
		              DataManager.GetInstance().m_strRedirectPort,
		              DataManager.GetInstance().m_strFENTATRAToken,
		              toolId);
	}

	// 購買道具返回
	void onBuyToolDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		// Only a string "tool" field in a successful reply is added, after trimming. A failure
		// still advances the index and reports success, so the remaining tools are still tried.
		if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
		{
			JsonData jsonData = JsonMapper.ToObject<JsonData>(strResult);
			IDictionary jsonDict = jsonData;
			if (jsonDict != null && jsonDict.Contains("tool") && jsonData["tool"].IsString)
			{
				string strTool = jsonData["tool"].ToString();
				strTool = strTool.Trim();
				DataManager.GetInstance().m_BringTools.Add(strTool);
			}
		}
		
		m_iBringToolIdx++;
		HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, null, null);
	}

	/// <summary>
	/// The shared in-game bundles are loaded only when the stage lists tools, and they are loaded
	/// before the tool slots are filled.
	/// </summary>
	IEnumerator ShowStageData()
	{
		if (m_StageData.m_Tools.Length > 0)
		{
			yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameShareImageBundle.unity3d"));
			LoadingProgress(0.5f);
			
			yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameSharePrefabBundle.unity3d"));
		}
		LoadingProgress(1f);
		yield return null;

		// The remaining time is GTime minus PassTime, shown as mm:ss: 125 seconds shows "02:05".
		// Zero or less shows the Unlimit text, and the same rule applies to the path and collect
		// counts.
		int time = m_StageData.m_iGTime - m_StageData.m_iPassTime;
		int pathCount = m_StageData.m_iPathCount;
		int missionCount = m_StageData.m_iMissionCount;
		
		if (time > 0)
		{
			int m1 = time / 60;
			int m2 = time % 60;
			TimeLabel.text = m1.ToString("00") + ":" + m2.ToString("00");
		}
		else
		{
			TimeLabel.text = Localization.Get("Unlimit");
		}
		
		if (pathCount > 0)
		{
			PathLabel.text = pathCount.ToString();
		}
		else
		{
			PathLabel.text = Localization.Get("Unlimit");
		}
		
		if (missionCount > 0)
		{
			CollectsLabel.text = missionCount.ToString();
		}
		else
		{
			CollectsLabel.text = Localization.Get("Unlimit");
		}
		
		string propId = string.Empty;
		// Slots beyond the stage's tool count get an empty id. Any id missing from m_ToolData gets
		// a price of 0.
		for (int i = 0; i < ToolScript.Length; ++i)
		{
			propId = string.Empty;
			if (m_StageData.m_Tools != null && i < m_StageData.m_Tools.Length)
			{
				propId = m_StageData.m_Tools[i];
			}
			int price = 0;
			if (DataManager.GetInstance().m_ToolData.ContainsKey(propId))
			{
				price = DataManager.GetInstance().m_ToolData[propId].m_iFee;
			}
			ToolScript[i].SetUpData(propId, price);
		}
		
		string stageDesp = string.Empty;
		// Picks the description for the current language, falling back to English.
		if ("SimplifiedChinese".Equals(Localization.language))
		{
			stageDesp =  m_StageData.m_strCnDesp;
		}
		else if ("TraditionalChinese".Equals(Localization.language))
		{
			stageDesp =  m_StageData.m_strTwDesp;
		}
		else if ("Japanese".Equals(Localization.language))
		{
			stageDesp =  m_StageData.m_strJpDesp;
		}
		else
		{
			stageDesp =  m_StageData.m_strEnDesp;
		}

		// The first line is the title and the rest is the description. Text without a newline
		// leaves both labels unchanged.
		int idx = stageDesp.IndexOf("\n");
		if (idx != -1)
		{
			string title = stageDesp.Substring(0,idx);
			StageTitleLabel.text = title;
			StageDescription.text = stageDesp.Substring(idx + 1);
		}

		m_strStageName = "State" + m_iAreaIdx + "-" + m_iStageIdx;
		if (DataManager.GetInstance().m_TipStages.ContainsKey(m_strStageName) &&
		    DataManager.GetInstance().m_TipStages[m_strStageName].m_bPassPopUp)
		{
			// The PlayerPrefs flag shows the tips only once per stage; GoToStage sets it to 1.
			int haveUse = PlayerPrefs.GetInt("TipPassPopUp"+m_strStageName, 0);
			if (haveUse == 0)
			{
				string fileUrl = string.Empty;
				fileUrl = "file:///" + DataManager.GetInstance().m_strAssetsDataPath + "State" + m_iAreaIdx + "-" + m_iStageIdx + ".txt";
				WWW load = new WWW(fileUrl);
				yield return load;
				
				JsonData jsonData = JsonMapper.ToObject<JsonData>(load.text);
				if (jsonData != null)
				{
					IDictionary jsonDict = jsonData;
					if (jsonDict != null && jsonData.IsObject && 
					    jsonDict.Contains("TipStateOutside") && jsonData["TipStateOutside"].IsArray)
					{
						// The list is rebuilt from the "TipStateOutside" array. Without it,
						// m_TipState stays empty and no box is shown.
						m_TipState.Clear();
						for (int k = 0; k < jsonData["TipStateOutside"].Count; ++k)
						{
							TipData tData = new TipData();
							tData.SetData(jsonData["TipStateOutside"][k]);
							m_TipState.Add(tData);
						}
					}
					
					if (m_TipState.Count > 0)
					{
						// The tip box is loaded from Resources and added under this popup. It
						// calls back through ITipCallback, and the first step is applied right
						// away.
						ResourceRequest mr = Resources.LoadAsync("TipMsgBox", typeof(GameObject));
						yield return mr;
						if (mr != null && mr.asset != null)
						{
							GameObject TMBoxObj = NGUITools.AddChild(gameObject, mr.asset as GameObject);
							if (TMBoxObj != null)
							{
								TipMsgBoxScript TMBoxScript = TMBoxObj.GetComponent<TipMsgBoxScript>();
								if (TMBoxScript != null)
								{
									TMBoxScript.ChagneDepth(52, 12);
									TMBoxScript.TipCallback = this;
									TipSetData(ref TMBoxScript);
								}
							}
						}
					}
				}
			}
		}
		// Reached on every path, including when no tips are shown, so loading always ends here.
		ShowLoading(false);
		BlockLayer.SetActive(true);
	}
	
	/// <summary>
	/// Applies the current tip step, and does nothing once the index passes the end. A step whose
	/// recover function is "StartButtonOnClick" calls CheckCanPlay directly, because
	/// StartButtonOnClick itself is ignored while tips exist.
	/// </summary>
	void TipSetData(ref TipMsgBoxScript script)
	{
		if (m_iTipStateIdx < m_TipState.Count)
		{
			if (!string.IsNullOrEmpty(m_TipState[m_iTipStateIdx].m_strRecoverFunction) &&
			    "StartButtonOnClick".Equals(m_TipState[m_iTipStateIdx].m_strRecoverFunction))
			{
				CheckCanPlay();
			}
			script.RefreshData(m_TipState[m_iTipStateIdx]);
		}
	}
	
	public void CloseButton()
	{
		if (m_TipState.Count == 0)
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Acts on the state the tool button reports: too little gold or too many tools opens a confirm
	/// box; confirm or cancel updates the buffer and the local gold.
	/// </summary>
	public void BuyToolOnClick(BuyToolScript script)
	{
		if (script != null && !string.IsNullOrEmpty(script.ToolId))
		{
			if (script.BuyState.Equals(BuyToolScript.BUY_STATE.BUY_MONEY_NOT_ENOUGH))
			{
				PopUpBoxHandler.OpenPopUpConfirm(true, gameObject, Localization.Get("CoinLess"), this);
			}
			else if (script.BuyState.Equals(BuyToolScript.BUY_STATE.BUY_NUMBER_LIMIT))
			{
				PopUpBoxHandler.OpenPopUpConfirm(true, gameObject, Localization.Get("BringToolOver"), this);
			}
			else if (script.BuyState.Equals(BuyToolScript.BUY_STATE.BUY_CONFIRM) &&
			         !m_BringToolBuffer.Contains(script.ToolId))
			{
				m_BringToolBuffer.Add(script.ToolId);
				if (DataManager.GetInstance().m_ToolData.ContainsKey(script.ToolId))
				{
					m_iGoldCount -= DataManager.GetInstance().m_ToolData[script.ToolId].m_iFee;
				}
				
				// If the current tip step waits for a tap, the tool's cancel button is disabled
				// and the tip advances, so the guided purchase cannot be undone.
				if (m_TipState.Count > 0 && m_iTipStateIdx < m_TipState.Count &&
				    m_TipState[m_iTipStateIdx].m_iTipHandNextState == TipMsgBoxScript.TIPHAND_WAIT_TAP)
				{
					UIButton btn = script.CancelButton.GetComponent<UIButton>();
					if (btn != null)
					{
						btn.isEnabled = false;
					}
					((ITipCallback)this).TipNextState();
				}
			}
			else if (script.BuyState.Equals(BuyToolScript.BUY_STATE.BUY_CANCEL))
			{
				m_BringToolBuffer.Remove(script.ToolId);
				if (DataManager.GetInstance().m_ToolData.ContainsKey(script.ToolId))
				{
					// Cancel gives the tool's fee back to the local gold count.
					m_iGoldCount += DataManager.GetInstance().m_ToolData[script.ToolId].m_iFee;
				}
			}
		}
	}
	
	public void StartButtonOnClick()
	{
		if (m_TipState.Count == 0)
		{
			CheckCanPlay();
		}
	}

	/// <summary>
	/// Starts the flow with the energy deduction; Update handles the reply under
	/// ACTION_CHECK_CAN_PLAY.
	/// </summary>
	void CheckCanPlay()
	{
		LoadingProgress(0f);
		m_eActionState = ACTION_STATE.ACTION_CHECK_CAN_PLAY;
		doMinusEnergyTask(new ApiTaskHelper.CallbackDelegate(onMinusEnergyDone),
		                  new DataManager.DataCallbackDelegate(DataManager.GetInstance().onMinusEnergyDone),
		                  DataManager.GetInstance().m_strRedirectURL,
		                  DataManager.GetInstance().m_strRedirectPort,
		                  DataManager.GetInstance().m_strFENTATRAToken);
	}

	void onMinusEnergyDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		// iCanPlay becomes 1 only for a successful call whose JSON object has status "ok". The
		// original API state is passed on, so a failed call reaches the failure branch in Update.
		int iCanPlay = 0;
		if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
		{
			JsonData jsonData = JsonMapper.ToObject<JsonData>(strResult);
			if (jsonData != null && jsonData.IsObject)
			{
				IDictionary jsonDict = jsonData;
				if (jsonDict != null && jsonDict.Contains("status") &&
				    jsonData["status"].IsString && "ok".Equals(jsonData["status"].ToString()))
				{
					iCanPlay = 1;
				}
			}
		}
		HandleApiCallback((int)m_eActionState, eApiStatus, strResult, iCanPlay);
	}
	
	IEnumerator GoToStage()
	{
		// When the area changes, the previous area's audio, image and prefab bundles are unloaded:
		// moving from area 1 to 2 unloads the three Ingame1 bundles.
		if (DataManager.GetInstance().m_iAreaId != m_iAreaIdx)
		{
			AssetBundleManager.Unload(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "AudioBundle.unity3d", true);
			AssetBundleManager.Unload(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "ImageBundle.unity3d", true);
			AssetBundleManager.Unload(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "PrefabBundle.unity3d", true);
		}

		DataManager.GetInstance().m_iAreaId = m_iAreaIdx;
		DataManager.GetInstance().m_iStageId = m_iStageIdx;
		// Marks the tips as seen only when they were shown, so they are not repeated on the next
		// visit.
		if (m_TipState.Count > 0)
		{
			PlayerPrefs.SetInt("TipPassPopUp"+m_strStageName, 1);
			PlayerPrefs.Save();
		}
		m_Async = Application.LoadLevelAsync("InGameScene");
		LoadingProgress(1f);
		yield return m_Async;
		ShowLoading(false);
	}
	
	/// <summary>
	/// With too little energy, the left button goes to the store through EnergyController if one is
	/// found, otherwise through GameController. In the check state it retries the energy request.
	/// </summary>
	public override void PopUpBoxLeftButtonCallback()
	{
		if (m_eActionState == ACTION_STATE.ACTION_ENERGY_LESS)
		{
			GameObject energyController = GameObject.Find("EnergyController");
			if (energyController != null)
			{
				EnergyController ec = energyController.GetComponent<EnergyController>();
				if (ec != null)
				{
					ec.GoToEnergyStore();
				}
			}
			else
			{
				GameObject gameWorld = GameObject.Find("GameWorld");
				if (gameWorld != null)
				{
					GameController gc = gameWorld.GetComponent<GameController>();
					if (gc != null)
					{
						gc.EnergyNotEnoughToPlay();
					}
				}
			}
		}
		else if (m_eActionState == ACTION_STATE.ACTION_CHECK_CAN_PLAY)
		{
			CheckCanPlay();
		}
	}
	
	/// <summary>
	/// The right and center buttons do nothing for this popup.
	/// </summary>
	public override void PopUpBoxRightButtonCallback()
	{
	}
	
	public override void PopUpBoxCenterButtonCallback()
	{
	}
}
