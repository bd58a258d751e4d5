/*
 * Lists one area's stages as rows that show their three collectibles, and lets the player claim
 * each stage's reward. Awake picks the area, and Start loads its image bundle and then requests
 * the user's collections. Both request callbacks parse the reply and pass the result to
 * HandleApiCallback, tagged with an ACTION_STATE value. Update takes one message per frame from
 * m_MsgQueue and either builds the rows or marks a reward claimed. m_eActionState and m_iAwardIdx
 * remember the last request for the retry button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// 圖鑑 (prefab "BookPopUp", tag "BookBox")：一關一列，顯示各關的收集品與領取獎勵
/// </summary>
public class BookPopUpScript : ApiHandlerScene
{
	public GameObject	ScrollViewGrid;
	public GameObject	BookObj;
	public UILabel		DispLabel;
	public AudioSource	PopUpSound;

	/// <summary>
	/// Each value is also the int state passed to HandleApiCallback, and Update casts
	/// MsgData.iApiState back to one of these to choose the handler.
	/// </summary>
	private enum ACTION_STATE
	{
		ACTION_GET_USER_COLLECTIONS = 0,
		ACTION_GET_AWARD = 1,
	}

	/// <summary>
	/// 一關的收集狀況
	/// </summary>
	private class BookStageData
	{
		public int m_iArea;
		public int m_iStage;
		public string[] m_strItems = new string[3];
		public bool[] m_bCollects = new bool[3];
		/// <summary>
		/// The stage's int "award" is cast straight to PRESENT_STATE, so the server's values must
		/// match the enum; without that key the row stays PRESENT_CANT_GET.
		/// </summary>
		public BookObjScript.PRESENT_STATE m_eState;
	}

	private ACTION_STATE			m_eActionState;
	private int						m_iArea;
	/// <summary>
	/// Holds -1 until a reward is requested, then the m_StageData index that was claimed, which is
	/// used to mark that row and to retry.
	/// </summary>
	private int						m_iAwardIdx;
	private List<BookStageData>		m_StageData;
	/// <summary>
	/// Filled alongside m_StageData in SetUpBookObjs, with one entry for each created row that has
	/// a BookObjScript.
	/// </summary>
	private List<BookObjScript>		m_BookObjs;

	protected override void Awake()
	{
		base.Awake();
		m_StageData = new List<BookStageData>();
		m_BookObjs = new List<BookObjScript>();
		m_iAwardIdx = -1;

		// Clamped into the range 1 to the number of loaded areas: m_iCurArea 7 with 5 entries in
		// m_Stages gives 5, and 0 gives 1; when m_Stages is null only the lower bound applies.
		m_iArea = DataManager.GetInstance().m_UserData.m_iCurArea;
		if (DataManager.GetInstance().m_Stages != null && m_iArea > DataManager.GetInstance().m_Stages.Count)
		{
			m_iArea = DataManager.GetInstance().m_Stages.Count;
		}
		if (m_iArea < 1)
		{
			m_iArea = 1;
		}

		if (DispLabel != null)
		{
			DispLabel.text = string.Empty;
		}
		if (PopUpSound != null && DataManager.GetInstance().m_bSoundOn)
		{
			PopUpSound.Play();
		}
	}

	IEnumerator Start()
	{
		//BookObjScript 從這個bundle讀收集品圖片
		yield return StartCoroutine(AssetBundleManager.readAssetBundle(DataManager.GetInstance().m_strAssetsDataPath + "Ingame" + m_iArea + "ImageBundle.unity3d"));
		// Runs only after readAssetBundle has finished or failed, so the bundle is settled before
		// any row is built; area 3 reads m_strAssetsDataPath + "Ingame3ImageBundle.unity3d".
		doGetUserCollections();
	}

	void Update()
	{
		if (m_MsgQueue != null && m_MsgQueue.Count > 0)
		{
			MessageData MsgData = m_MsgQueue.Dequeue();

			HandleApiUnSuccessState(ref MsgData);

			if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(MsgData.eApiState))
			{
				if (ACTION_STATE.ACTION_GET_USER_COLLECTIONS.Equals((ACTION_STATE)MsgData.iApiState))
				{
					LoadingProgress(0.5f);
					// Half progress marks the data as received; the rows are built over the next
					// frames, and a null list becomes an empty one there.
					StartCoroutine(SetUpBookObjs(MsgData.information as List<BookStageData>));
				}
				else if (ACTION_STATE.ACTION_GET_AWARD.Equals((ACTION_STATE)MsgData.iApiState))
				{
					LoadingProgress(1f);
					// A null message means the reply had no string error_msg, so the claim counts
					// as done, and GameWorld's MenuScript, when found, is given DataManager's gold
					// and diamond counts.
					if (MsgData.information == null)
					{
						GameObject gameWorld = GameObject.Find("GameWorld");
						MenuScript script = (gameWorld != null) ? gameWorld.GetComponent<MenuScript>() : null;
						if (script != null)
						{
							script.IncreaseCoin(DataManager.GetInstance().m_UserData.m_iGoldCount, DataManager.GetInstance().m_UserData.m_iDiamondCount);
						}
					}
					else
					{
						//已領取
						PopUpBoxHandler.OpenPopUpConfirm(true, gameObject, MsgData.information.ToString(), this);
					}
					// Runs after both branches, so a row that the server reports as already
					// claimed is also switched to received.
					SetAwardReceived(m_iAwardIdx);
					ShowLoading(false);
				}
			}
			else
			{
				ShowLoading(false);
			}
		}
	}

	private void doGetUserCollections()
	{
		LoadingProgress(0f);
		m_eActionState = ACTION_STATE.ACTION_GET_USER_COLLECTIONS;
		doGetUserCollectionsTask(new ApiTaskHelper.CallbackDelegate(onUserCollectionsDone),
		                         new DataManager.DataCallbackDelegate(DataManager.GetInstance().onUserCollectionsDone),
		                         DataManager.GetInstance().m_strRedirectURL,
		                         DataManager.GetInstance().m_strRedirectPort,
		                         DataManager.GetInstance().m_strFENTATRAToken,
		                         m_iArea.ToString(),
		                         DataManager.GetInstance().m_strLanguage);
	}

	private void onUserCollectionsDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		List<BookStageData> stages = new List<BookStageData>();
		if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
		{
			JsonData jsonData = JsonMapper.ToObject(strResult);
			IDictionary dictionary = jsonData;
			// A reply whose status is not the string "ok" is turned into an error, so Update takes
			// its failure branch even though the call itself succeeded.
			if (dictionary != null && dictionary.Contains("status") && jsonData["status"].IsString &&
			    "ok".Equals(jsonData["status"].ToString()))
			{
				if (dictionary.Contains("stages") && jsonData["stages"].IsArray)
				{
					for (int i = 0; i < jsonData["stages"].Count; i++)
					{
						JsonData stageJson = jsonData["stages"][i];
						IDictionary stageDict = stageJson;
						BookStageData data = new BookStageData();
						data.m_iArea = m_iArea;
						// These defaults are used when the entry lacks area or stage: the popup's
						// area, and the 1-based array position, so the third entry becomes stage
						// 3.
						data.m_iStage = i + 1;
						data.m_eState = BookObjScript.PRESENT_STATE.PRESENT_CANT_GET;
						if (stageDict.Contains("area") && stageJson["area"].IsInt)
						{
							data.m_iArea = (int)stageJson["area"];
						}
						if (stageDict.Contains("stage") && stageJson["stage"].IsInt)
						{
							data.m_iStage = (int)stageJson["stage"];
						}
						for (int k = 0; k < 3; k++)
						{
							string strItem = "collection" + (k + 1);
							string strCollect = "is_collect" + (k + 1);
							data.m_strItems[k] = (stageDict.Contains(strItem) && stageJson[strItem].IsString) ? stageJson[strItem].ToString() : string.Empty;
							// Only the int 1 counts as collected; true, "1" or 2 all give false.
							data.m_bCollects[k] = stageDict.Contains(strCollect) && stageJson[strCollect].IsInt && (int)stageJson[strCollect] == 1;
						}
						if (stageDict.Contains("award") && stageJson["award"].IsInt)
						{
							data.m_eState = (BookObjScript.PRESENT_STATE)(int)stageJson["award"];
						}
						stages.Add(data);
					}
				}
			}
			else
			{
				eApiStatus = ApiTaskHelper.APISTATE.API_STATE_ERROR;
			}
		}
		HandleApiCallback((int)ACTION_STATE.ACTION_GET_USER_COLLECTIONS, eApiStatus, strResult, stages);
	}

	IEnumerator SetUpBookObjs(List<BookStageData> stages)
	{
		for (int i = 0; i < m_BookObjs.Count; i++)
		{
			Destroy(m_BookObjs[i].gameObject);
		}
		m_BookObjs.Clear();
		m_StageData = (stages != null) ? stages : new List<BookStageData>();
		// Destroy takes effect only at the end of the frame, so this yield lets the old rows go
		// before new ones join the grid.
		yield return null;

		for (int i = 0; i < m_StageData.Count; i++)
		{
			BookStageData data = m_StageData[i];
			GameObject obj = NGUITools.AddChild(ScrollViewGrid, BookObj);
			if (obj != null)
			{
				obj.name = BookObj.name + (i + 1);
				BookObjScript script = obj.GetComponent<BookObjScript>();
				if (script != null)
				{
					// i is the m_StageData index that CellGetButtonOnClick expects to receive.
					script.SetUpData(i, data.m_iArea, data.m_iStage,
					                 data.m_strItems[0], data.m_bCollects[0],
					                 data.m_strItems[1], data.m_bCollects[1],
					                 data.m_strItems[2], data.m_bCollects[2],
					                 data.m_eState, this);
					m_BookObjs.Add(script);
				}
			}
		}

		UIGrid grid = (ScrollViewGrid != null) ? ScrollViewGrid.GetComponent<UIGrid>() : null;
		if (grid != null)
		{
			grid.Reposition();
		}
		LoadingProgress(1f);
		ShowLoading(false);
	}

	/// <summary>
	/// BookObjScript的領取按鈕 (收集未完成的不送出；已領取的由伺服器回答"已領取")
	/// </summary>
	public void CellGetButtonOnClick(int idx)
	{
		if (idx >= 0 && idx < m_StageData.Count && !BookObjScript.PRESENT_STATE.PRESENT_CANT_GET.Equals(m_StageData[idx].m_eState))
		{
			doGetAward(idx);
		}
	}

	private void doGetAward(int idx)
	{
		LoadingProgress(0f);
		// Stored before the request, so that Update can mark the row and a retry can resend it.
		m_iAwardIdx = idx;
		m_eActionState = ACTION_STATE.ACTION_GET_AWARD;
		doGetAwardTask(new ApiTaskHelper.CallbackDelegate(onAwardDone),
		               new DataManager.DataCallbackDelegate(DataManager.GetInstance().onAwardDone),
		               DataManager.GetInstance().m_strRedirectURL,
		               DataManager.GetInstance().m_strRedirectPort,
		               DataManager.GetInstance().m_strFENTATRAToken,
		               m_StageData[idx].m_iArea.ToString(),
		               m_StageData[idx].m_iStage.ToString());
	}

	private void onAwardDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		string errorMsg = null;
		if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
		{
			JsonData jsonData = JsonMapper.ToObject(strResult);
			IDictionary dictionary = jsonData;
			if (dictionary != null && dictionary.Contains("error_msg") && jsonData["error_msg"].IsString)
			{
				errorMsg = jsonData["error_msg"].ToString();
			}
		}
		HandleApiCallback((int)ACTION_STATE.ACTION_GET_AWARD, eApiStatus, strResult, errorMsg);
	}

	private void SetAwardReceived(int idx)
	{
		if (idx >= 0 && idx < m_StageData.Count)
		{
			m_StageData[idx].m_eState = BookObjScript.PRESENT_STATE.PRESENT_RECEIVE;
			if (idx < m_BookObjs.Count && m_BookObjs[idx] != null)
			{
				m_BookObjs[idx].SetButtonStatus(BookObjScript.PRESENT_STATE.PRESENT_RECEIVE);
			}
		}
	}

	/// <summary>
	/// 顯示收集品的名稱與說明
	/// </summary>
	public void ShowDisp(string collectionId)
	{
		if (DispLabel == null)
		{
			return;
		}
		CollectionData data = null;
		// An empty or unknown id clears the label; a known id shows the name, a line break, then
		// the description.
		if (!string.IsNullOrEmpty(collectionId) && DataManager.GetInstance().m_CollectionData.TryGetValue(collectionId, out data))
		{
			DispLabel.text = data.m_strName + "\n" + data.m_strDesp;
		}
		else
		{
			DispLabel.text = string.Empty;
		}
	}

	public void CloseButton()
	{
		Destroy(gameObject);
	}

	public override void PopUpBoxLeftButtonCallback()
	{
		//重試
		if (ACTION_STATE.ACTION_GET_USER_COLLECTIONS.Equals(m_eActionState))
		{
			doGetUserCollections();
		}
		else if (ACTION_STATE.ACTION_GET_AWARD.Equals(m_eActionState) && m_iAwardIdx >= 0)
		{
			doGetAward(m_iAwardIdx);
		}
	}

	public override void PopUpBoxRightButtonCallback()
	{
		// Closes the popup only when loading the collections failed before any row existed; in
		// every other case the right button does nothing here.
		if (ACTION_STATE.ACTION_GET_USER_COLLECTIONS.Equals(m_eActionState) && m_BookObjs.Count == 0)
		{
			CloseButton();
		}
	}

	public override void PopUpBoxCenterButtonCallback()
	{
	}
}
