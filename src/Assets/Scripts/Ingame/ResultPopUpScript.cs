/*
 * Shows the stage result popup. SetUpData starts a coroutine that fills in the time, path,
 * mission, star and rating widgets and the collected-item icons, leaving them hidden. The popup
 * then reveals everything one step at a time through ShowObject, either right away for a failed
 * stage or after the score upload for a passed one. Server requests (save result, spend energy)
 * record which action is in flight in m_eActionState, and their callbacks pass a small integer
 * outcome to HandleApiCallback. Update reads one queued message per frame and branches on that
 * state, and the popup-box button callbacks retry or take the fallback path.
 */
using UnityEngine;
using System.Text;
using System.Collections;
using LitJson;
public class ResultPopUpScript : ApiHandlerScene 
{
	public UILabel TimeValueLabel;
	public GameObject TimeGoodSprite;
	public UILabel PathValueLabel;
	public GameObject PathGoodSprite;
	public GameObject[] Mission;
	public GameObject[] CollectItems;
	public GameObject MissionGoodSprite;
	
	public UITexture EvaluateTexture;
	public UISprite[] EvaluateStar;
	
	public GameObject BottomObj;
	public GameObject NextButton;
	public ExcellentEffectScript EEScript;
	public GameObject ExcellentLight;
	public GameObject GoodLight;
	
	public AudioSource PopUpSound;
	public AudioClip ExcellentClip;
	public AudioClip BadClip;
	public AudioClip StampClip;

	/// <summary>
	/// Current step of the ShowObject reveal sequence, from 0 to 13; reaching 14 ends it.
	/// </summary>
	int m_iState;
	/// <summary>
	/// Seconds between two reveal steps, passed to Invoke.
	/// </summary>
	public float DeltaTime = 0.5f;	
	bool m_bTimeGood;
	bool m_bPathGood;
	bool m_bMissionGood;
	/// <summary>
	/// Star count from SetUpData; it picks the coin reward, the rating texture and the step-12
	/// effect.
	/// </summary>
	int m_iStarCount;
	AudioSource m_AudioSource;
	StageData m_StageData;
	
	/// <summary>
	/// One flag per mission slot, so HandleMissionAnim acts at most once for each of the indexes 0
	/// to 2.
	/// </summary>
	bool[] m_HandleMissionDone = new bool[3];
	
	/// <summary>
	/// Which server request is outstanding; Update and the popup-box callbacks branch on it, so it
	/// must be set before each request is sent.
	/// </summary>
	ACTION_STATE m_eActionState;
	enum ACTION_STATE
	{
		ACTION_UPLOAD_SCORE,
		ACTION_CHECK_CAN_PLAY,
		ACTION_LESS_ENERGY
	}
	
	protected override void Awake()
	{
		base.Awake();
		m_iState = 0;
		m_bTimeGood = false;
		m_bPathGood = false;
		m_bMissionGood = false;
		m_AudioSource = GetComponent<AudioSource>();
		m_HandleMissionDone[0] = false;
		m_HandleMissionDone[1] = false;
		m_HandleMissionDone[2] = false;
		if (PopUpSound != null && DataManager.GetInstance().m_bSoundOn)
		{
			PopUpSound.Play();
		}
	}
	
	/// <summary>
	/// Handles at most one API message per frame, taken from m_MsgQueue.
	/// </summary>
	void Update()
	{
		if (m_MsgQueue != null)
		{
			if (m_MsgQueue.Count > 0)
			{
				ApiHandlerScene.MessageData oMsg = m_MsgQueue.Dequeue();
				HandleApiUnSuccessState(ref oMsg);
				
				if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(oMsg.eApiState) == true)
				{
					if (ACTION_STATE.ACTION_UPLOAD_SCORE.Equals(m_eActionState))
					{	
						LoadingProgress(1.0f);	
						if (oMsg.information != null)
						{
							// The value comes from onSaveGameResultDone: 1 only when status is
							// "ok" and is_first_3star is "Y", otherwise 0. In the normal case
							// coins scale with stars, e.g. 2 stars adds m_iGoodCoin, and 0 or 1
							// star adds m_iNormalCoin.
							if (((int)oMsg.information) == 0) //normal case
							{
								if (m_iStarCount >= 3)
								{
									DataManager.GetInstance ().m_UserData.m_iGoldCount += m_StageData.m_iExcellentCoin;
								}
								else if (m_iStarCount == 2)
								{
									DataManager.GetInstance ().m_UserData.m_iGoldCount += m_StageData.m_iGoodCoin;
								}
								else
								{
									DataManager.GetInstance ().m_UserData.m_iGoldCount += m_StageData.m_iNormalCoin;
								}
							}
							else if (((int)oMsg.information) == 1) // first pass
							{
								DataManager.GetInstance().m_UserData.m_iDiamondCount += m_StageData.m_iFirstPassDiamond;
								DataManager.GetInstance().m_UserData.m_iGoldCount += m_StageData.m_iFirstPassCoin;
							}
						}
						// For a passed stage the reveal sequence starts only here, after the
						// upload reply.
						ShowObject();
						ShowLoading(false);
					}
					else if (ACTION_STATE.ACTION_CHECK_CAN_PLAY.Equals(m_eActionState))
					{
						LoadingProgress(1.0f);	
						if (oMsg.information != null)
						{
							// onMinusEnergyDone yields 0 unless the reply had status "ok". The
							// state changes to ACTION_LESS_ENERGY so the decision box's left
							// button goes to EnergyNotEnoughToPlay instead of retrying.
							if (((int)oMsg.information) == 0) 										
							{
								m_eActionState = ACTION_STATE.ACTION_LESS_ENERGY;
								PopUpBoxHandler.OpenPopUpDecisionBox(true, gameObject, Localization.Get("MsgBoxLessEnergy"), this);
								ShowLoading(false);
							}
							else
							{
								// Time.timeScale is global and survives scene loads, so a paused
								// game is resumed before reloading.
								if (Time.timeScale == 0.0f)
								{
									Time.timeScale = 1.0f;
								}
								
								DataManager.GetInstance().m_SubStageName = string.Empty;						
								// Reloads the game scene for a retry; GoToMap sets this flag to
								// true instead.
								GameController.NeedCleanUp = false;
								Application.LoadLevel("InGameScene");	
							}
						}
					}
				}
				else
				{
					ShowLoading(false);	
				}
			}
		}
	}
	
	/// <summary>
	/// Coroutine behind SetUpData. It prepares all widgets hidden, loads item icons, and then
	/// uploads the score only when pass is true.
	/// </summary>
	IEnumerator SetUpLook(string timeE, string pathE, string missionE, int starCount, bool pass, bool showNext)
	{
		// Area and stage ids are 1-based, so both are reduced by one to index m_Stages.
		m_StageData = DataManager.GetInstance().m_Stages[DataManager.GetInstance().m_iAreaId-1][DataManager.GetInstance().m_iStageId-1];
		m_iStarCount = starCount;
		
		int totalTime = TimeController.iGameTime;		
		// Formats seconds as mm:ss, e.g. 125 becomes "02:05".
		TimeValueLabel.text = (totalTime / 60).ToString("00") + ":" + (totalTime % 60).ToString("00");
		TimeValueLabel.enabled = false;
		if ("Good".Equals(timeE))
		{
			m_bTimeGood = true;
		}
		TimeGoodSprite.SetActive(false);

		PathValueLabel.text = string.Empty + PathCounter.iPathCount;
		PathValueLabel.enabled = false;
		if ("Good".Equals(pathE))
		{
			m_bPathGood = true;
		}
		PathGoodSprite.SetActive(false);
		
		if ("Good".Equals(missionE))
		{
			m_bMissionGood = true;
		}
		MissionGoodSprite.SetActive(false);	
	
		// Stars at or past starCount get the empty sprite, e.g. starCount 2 changes only index 2.
		// All stars stay hidden until reveal steps 8 to 10, which show indexes 0 to 2.
		for (int i = 0; i < EvaluateStar.Length; ++i)
		{
			if (i >= starCount)
			{
				EvaluateStar[i].spriteName = "star2_no";
			}
			EvaluateStar[i].enabled = false;
		}
		
		Texture eTexture = null;
		// Rating texture by star count: 3 or more, 2, 1, otherwise the last one.
		if (m_iStarCount >= 3)
		{
			eTexture = Resources.Load("font01", typeof(Texture)) as Texture;		
		}
		else if (m_iStarCount == 2)
		{
			eTexture = Resources.Load("font02", typeof(Texture)) as Texture;		
		}
		else if (m_iStarCount == 1)
		{
			eTexture = Resources.Load("font03", typeof(Texture)) as Texture;		
		}
		else
		{
			eTexture = Resources.Load("font04", typeof(Texture)) as Texture;				
		}
		EvaluateTexture.mainTexture = eTexture;
		EvaluateTexture.MakePixelPerfect();
		ExcellentLight.SetActive(false);
		GoodLight.SetActive(false);
		
		BottomObj.SetActive(false);
		
		if (showNext == false)
		{			
			NextButton.SetActive(false);
		}
		// A failed stage uploads nothing and starts the reveal at once, while the icons below may
		// still be loading.
		if (pass == false)
		{
			ShowObject();
			ShowLoading(false);
		}
		
		// Both the shared bundle and the bundle for the current area are loaded before any icon
		// lookup.
		if (DataManager.GetInstance().m_CollectItems.Count > 0)
		{
			yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameShareImageBundle.unity3d"));
			yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "ImageBundle.unity3d"));

			AssetBundle assetShareImage = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "IngameShareImageBundle.unity3d");
			AssetBundle assetImage = AssetBundleManager.getAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + DataManager.GetInstance().m_iAreaId + "ImageBundle.unity3d");
			// CollectItems is indexed by the collected list, so it needs at least as many entries
			// as m_CollectItems.
			for (int i = 0; i < DataManager.GetInstance().m_CollectItems.Count; ++i)
			{
				UITexture texture = CollectItems[i].GetComponent<UITexture>();
				if (texture != null)
				{
					string itemName = DataManager.GetInstance().m_CollectItems[i];
					string itemImage = string.Empty;
					// If the item has no collection entry, itemImage stays empty.
					if (DataManager.GetInstance().m_CollectionData.ContainsKey(itemName))
					{
						CollectionData cData = DataManager.GetInstance().m_CollectionData[itemName];
						itemImage = cData.m_strImageName;
					}
					
					if (string.IsNullOrEmpty(itemName) == false)
					{
						Object iAsset = null;
						// First tries Resources. If that yields nothing, it falls back to the
						// shared bundle for CO001 to CO003 and to the area bundle for every other
						// item.
						ResourceRequest ir = Resources.LoadAsync(itemImage, typeof(Texture));
						yield return ir;
						if (ir != null && ir.asset != null)
						{
							iAsset = ir.asset;
						}
						else
						{
							AssetBundleRequest isr = null;
							if (itemName.Equals("CO001") ||
								itemName.Equals("CO002") ||
								itemName.Equals("CO003"))
							{
								if (assetShareImage != null)
								{
								    isr = assetShareImage.LoadAsync(itemImage, typeof(Texture));
								}
							}
							else if (assetImage != null)
							{
								isr = assetImage.LoadAsync(itemImage, typeof(Texture));									
							}									
							// When no bundle request was made, isr is null and this only waits one
							// frame.
							yield return isr;
							if (isr != null && isr.asset != null)
							{
								iAsset = isr.asset;
							}
						}
						
						if (iAsset != null)
						{						
							texture.mainTexture = iAsset as Texture;	
						}
					}
					
					// Kept hidden until HandleMissionAnim enables it.
					texture.enabled = false;
				}
			}
		}
		
		// The upload starts only after all icons are assigned; the reveal then begins when Update
		// handles the reply.
		if (pass)
		{
			doUpdateStageScore();
		}
	}
	
	public void SetUpData(string timeE, string pathE, string missionE, int starCount, bool pass, bool showNext)
	{
		StartCoroutine(SetUpLook(timeE, pathE, missionE, starCount, pass, showNext));
	}
	
	/// <summary>
	/// If at least idx+1 missions were done, shows the collected item icon and starts its scale
	/// tween. Otherwise it switches the hat to "hat02" and plays its tween in reverse. For example,
	/// with iMissionCount 2, slots 0 and 1 show items and slot 2 reverses its hat.
	/// </summary>
	void HandleMissionAnim(int idx)
	{		
		if (m_HandleMissionDone[idx] == false)
		{
			if (EventItemController.iMissionCount >= (idx+1))
			{
				UITexture itemSprite = CollectItems[idx].GetComponent<UITexture>();
				if (itemSprite != null)
				{
					itemSprite.enabled = true;
				}
				TweenScale itemTweenScale = CollectItems[idx].GetComponent<TweenScale>();
				if (itemTweenScale != null)
				{
					itemTweenScale.enabled = true;
				}
			}
			else
			{
				TweenScale hatTweenScale = Mission[idx].GetComponent<TweenScale>();
				if (hatTweenScale != null)
				{
					UISprite hatSprite = Mission[idx].GetComponent<UISprite>();
					if (hatSprite != null)
					{
						hatSprite.spriteName = "hat02";
					}
					hatTweenScale.PlayReverse();
				}
			}
			m_HandleMissionDone[idx] = true;
		}
	}

	public void HandleMission1()
	{
		HandleMissionAnim(0);
	}
	public void HandleMission2()
	{
		HandleMissionAnim(1);
	}
	public void HandleMission3()
	{
		HandleMissionAnim(2);
	}
	
	/// <summary>
	/// Runs one reveal step, advances m_iState and schedules itself again by name after DeltaTime.
	/// Steps 1, 3 and 7 play a stamp and are skipped when the result is not Good, through the extra
	/// increment. For example, if time is not Good, step 0 raises the state to 1, the final
	/// increment makes it 2, and the next call shows the path label.
	/// </summary>
	void ShowObject()
	{	
		switch(m_iState)
		{									
		case 0:
			TimeValueLabel.enabled = true;
			if (m_bTimeGood == false)
			{
				m_iState++;
			}
			break;
		case 1:
			if (m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
			{
				m_AudioSource.PlayOneShot(StampClip);
			}
			TimeGoodSprite.SetActive(true);			
			break;
		case 2:
			PathValueLabel.enabled = true;
			if (m_bPathGood == false)
			{
				m_iState++;
			}
			break;
		case 3:		
			if (m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
			{
				m_AudioSource.PlayOneShot(StampClip);
			}
			PathGoodSprite.SetActive(true);			
			break;
		case 4:
			TweenScale firstMission = Mission[0].GetComponent<TweenScale>();
			if (firstMission != null)
			{
				firstMission.enabled = true;
			}
			break;
		case 5:
			TweenScale secondMission = Mission[1].GetComponent<TweenScale>();		
			if (secondMission != null)
			{
				secondMission.enabled = true;
			}
			break;
		case 6:
			TweenScale thirdMission = Mission[2].GetComponent<TweenScale>();	
			if (thirdMission != null)
			{
				thirdMission.enabled = true;
			}
			if (m_bMissionGood == false)
			{
				m_iState++;
			}
			break;
		case 7:
			if (m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
			{
				m_AudioSource.PlayOneShot(StampClip);
			}
			MissionGoodSprite.SetActive(true);
			break;
		case 8:
			EvaluateStar[0].enabled = true;
			break;
		case 9:
			EvaluateStar[1].enabled = true;
			break;
		case 10:
			EvaluateStar[2].enabled = true;
			break;
		case 11:
			EvaluateTexture.enabled = true;			
			break;
		// 3 or more stars show the excellent light, blinking and clip. 2 stars show only the good
		// light. 1 star plays the bad clip, and 0 stars adds nothing.
		case 12:
			if (m_iStarCount >= 3)
			{
				ExcellentLight.SetActive(true);		
				EEScript.StartBlinging();				
				if (m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
				{
					m_AudioSource.clip = ExcellentClip;
					m_AudioSource.Play();
				}
			}
			else if (m_iStarCount == 2)
			{
				GoodLight.SetActive(true);
			}
			else if (m_iStarCount == 1 && m_AudioSource != null && DataManager.GetInstance().m_bSoundOn)
			{
				m_AudioSource.clip = BadClip;
				m_AudioSource.Play();
			}
			break;
		case 13:
			BottomObj.SetActive(true);
			break;	
		default:
			break;
		}
		
		m_iState++;
		// After step 13 runs, m_iState becomes 14 and no further call is scheduled.
		if (m_iState < 14)
		{
			Invoke("ShowObject", DeltaTime);
		}
	}
	
	public void CloseButton()
	{		
		Destroy(gameObject);
	}
		
	/// <summary>
	/// Destroys the shared audio manager and flags cleanup before returning to the menu scene.
	/// </summary>
	public void GoToMap()
	{		
		if (GameController.AudioManager != null)
		{
			Destroy(GameController.AudioManager);
			GameController.AudioManager = null;
		}
		GameController.NeedCleanUp = true;
		Application.LoadLevel("MenuScene");
	}	
	
	/// <summary>
	/// Opens the pass-condition popup for the stage after this one.
	/// </summary>
	public void GoToNextState()
	{
		LoadingProgress(0);
		StartCoroutine(ShowStageCondition());
	}

	IEnumerator ShowStageCondition()
	{
		ResourceRequest rr = Resources.LoadAsync("PassConditionPopUp", typeof(GameObject));
		yield return rr;
		if (rr != null)
		{
			GameObject parent = GameObject.Find("GameWorld");		
			GameObject obj = NGUITools.AddChild(parent, rr.asset as GameObject);		

			PassConditionPopUp script = obj.GetComponent<PassConditionPopUp>();
			if (script != null)
			{
				int AreaId = DataManager.GetInstance().m_iAreaId;
				int StageId = DataManager.GetInstance().m_iStageId;
				
				// Moves past the last stage of an area to stage 1 of the next area. For example,
				// stage 10 of a 10-stage area 1 becomes area 2, stage 1. This needs the next area
				// to exist in m_Stages.
				if (StageId+1 > DataManager.GetInstance().m_Stages[AreaId-1].Count)
				{
					StageId = 1;
					++AreaId;
				}
				else
				{
					++StageId;	
				}	
				StageData rData = DataManager.GetInstance().m_Stages[AreaId-1][StageId - 1];			
				script.SetUpData(AreaId, rData.m_iStage, rData.m_iEvaluate);
			}
		}
	}
	
	
	public void Retry()
	{
		CheckCanPlay();
	}
	
	/// <summary>
	/// Sets the action state before the energy request, so the reply and any popup-box retry go to
	/// the retry path.
	/// </summary>
	void CheckCanPlay()
	{		
		LoadingProgress(0);
		m_eActionState = ACTION_STATE.ACTION_CHECK_CAN_PLAY;
		doMinusEnergyTask(onMinusEnergyDone, DataManager.GetInstance().onMinusEnergyDone, DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
	}
	
	void onMinusEnergyDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		// Stays 0 unless the call succeeded and the JSON status is the string "ok"; Update reads 0
		// as not enough energy.
		object information = 0;
		if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
		{
			JsonData json = JsonMapper.ToObject<JsonData>(strResult);
			if (json != null && json.IsObject)
			{
				System.Collections.IDictionary json_dictionary = (System.Collections.IDictionary) json;
				if (json_dictionary != null && json_dictionary.Contains("status") && json["status"].IsString)
				{
					if ("ok".Equals(json["status"].ToString()))
					{
						information = 1;
					}					
				}
			}
		}
		HandleApiCallback((int)m_eActionState, eApiStatus, strResult, information);
	}
	
	/// <summary>
	/// Sends the stage result with the tools and collected items as comma-joined lists. For
	/// example, ["A","B"] becomes "A,B", and an empty list sends an empty string.
	/// </summary>
	void doUpdateStageScore()
	{
		LoadingProgress(0.5f);
		m_eActionState = ACTION_STATE.ACTION_UPLOAD_SCORE;
		StringBuilder sbUsedTools = new StringBuilder();
		for (int i = 0; i < DataManager.GetInstance().m_UseTools.Count; ++i)
		{
			sbUsedTools.Append(DataManager.GetInstance().m_UseTools[i]);
			if (i < DataManager.GetInstance().m_UseTools.Count-1)
			{
				sbUsedTools.Append(",");
			}
		}	
		
		StringBuilder sbCollectItems = new StringBuilder();
		for (int i = 0; i < DataManager.GetInstance().m_CollectItems.Count; ++i)
		{			
			sbCollectItems.Append(DataManager.GetInstance().m_CollectItems[i]);			
			if (i < DataManager.GetInstance().m_CollectItems.Count-1)
			{
				sbCollectItems.Append(",");
			}
		}

		doSaveGameResultTask(onSaveGameResultDone, DataManager.GetInstance().onSaveGameResultDone,
							DataManager.GetInstance().m_strRedirectURL,
		                     DataManager.GetInstance().m_strRedirectPort,
		                     DataManager.GetInstance().m_strFENTATRAToken,
		                     DataManager.GetInstance().m_iAreaId.ToString(),
		                     DataManager.GetInstance().m_iStageId.ToString(),
		                     m_iStarCount.ToString(),
		                     TimeController.iGameTime.ToString(),
		                     PathCounter.iPathCount.ToString(),
		                     sbCollectItems.ToString(),
		                     sbUsedTools.ToString());
	}
	
	void onSaveGameResultDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		// Becomes 1 only for an "ok" reply whose is_first_3star is the string "Y"; Update then
		// grants the first-pass diamonds and coins instead of star-based coins.
		object information = 0;
		if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
		{
			JsonData json = JsonMapper.ToObject<JsonData>(strResult);
			if (json != null && json.IsObject)
			{
				System.Collections.IDictionary json_dictionary = (System.Collections.IDictionary) json;
				if (json_dictionary != null && json_dictionary.Contains("status") && json["status"].IsString)					
				{
					if ("ok".Equals(json["status"].ToString()))
					{
						if (json_dictionary.Contains("is_first_3star") && json["is_first_3star"].IsString && "Y".Equals(json["is_first_3star"].ToString()))
						{
							information = 1; // first pass to get the diamonds				
						}
					}
				}
			}					
		}
		LoadingProgress(1.0f);		
		HandleApiCallback((int)m_eActionState, eApiStatus, strResult, information);		
	}
	
	/// <summary>
	/// Left button: resends the request that was in flight, or, after an energy shortage, hands
	/// over to the GameController on the "GameWorld" object.
	/// </summary>
	public override void PopUpBoxLeftButtonCallback ()
	{
		if (ACTION_STATE.ACTION_UPLOAD_SCORE.Equals(m_eActionState))
		{
			doUpdateStageScore();
		}
		else if (ACTION_STATE.ACTION_CHECK_CAN_PLAY.Equals(m_eActionState))
		{
			CheckCanPlay();
		}
		else if (ACTION_STATE.ACTION_LESS_ENERGY.Equals(m_eActionState))
		{			
			GameObject worldObject = GameObject.Find("GameWorld");		
			if (worldObject != null)
			{
				GameController gameController = worldObject.GetComponent<GameController>();
				if (gameController != null)
				{
					gameController.EnergyNotEnoughToPlay();
				}
			}	
		}
	}
	
	/// <summary>
	/// Right button after a failed upload: skips the upload and starts the reveal without any
	/// reward.
	/// </summary>
	public override void PopUpBoxRightButtonCallback ()
	{
		if (ACTION_STATE.ACTION_UPLOAD_SCORE.Equals(m_eActionState))
		{
			ShowObject();
			ShowLoading(false);
		}
	}
	
	/// <summary>
	/// The center button has no action here.
	/// </summary>
	public override void PopUpBoxCenterButtonCallback ()
	{		
	}
	
}
