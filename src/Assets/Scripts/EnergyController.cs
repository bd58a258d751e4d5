/*
 * Keeps a five-slot energy display in step with the energy count held in DataManager. A countdown
 * runs down the seconds until the next point, and when it runs out the controller asks for fresh
 * user info through doGetUserInfoTask. The callback reads the new remaining time, and Update then
 * takes the queued reply on the main thread to redraw the icons, the timer and the gold and
 * diamond counts, or opens a retry box instead. The countdown starts only after ResetEnergySetting
 * is called with setByMenu true, and it stops while the app is paused.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class EnergyController : ApiHandlerScene {
	public ItemCountController GoldController;
	public ItemCountController DiamondController;
	public UIButton StoreButton;

	/// <summary>
	/// Seconds until the next energy point. It is set by ResetEnergySetting or from the reply's
	/// timeleft_to_add_energy, and FixedUpdate lowers it.
	/// </summary>
	private float m_fRemainSeconds;
	private UISprite[] m_ESprite;
	/// <summary>
	/// Found on the same Energy1 to Energy5 objects as m_ESprite, so both arrays share one slot
	/// index.
	/// </summary>
	private EnergyRecoverScript[] RecoverScript;
	private UILabel m_TimeLabel;

	private GameObject m_GameWorld;
	private bool m_bStartCountDown;
	/// <summary>
	/// Blocks a second request until Update has handled the reply to the first.
	/// </summary>
	private bool m_bRefreshing;

	// Use this for initialization
	protected override void Awake () {
		base.Awake();
		m_GameWorld = GameObject.Find("GameWorld");

		m_ESprite = new UISprite[5];
		m_ESprite[0] = GameObject.Find("Energy1").GetComponent<UISprite>();
		m_ESprite[1] = GameObject.Find("Energy2").GetComponent<UISprite>();
		m_ESprite[2] = GameObject.Find("Energy3").GetComponent<UISprite>();
		m_ESprite[3] = GameObject.Find("Energy4").GetComponent<UISprite>();
		m_ESprite[4] = GameObject.Find("Energy5").GetComponent<UISprite>();

		RecoverScript = new EnergyRecoverScript[5];
		RecoverScript[0] = GameObject.Find("Energy1").GetComponent<EnergyRecoverScript>();
		RecoverScript[1] = GameObject.Find("Energy2").GetComponent<EnergyRecoverScript>();
		RecoverScript[2] = GameObject.Find("Energy3").GetComponent<EnergyRecoverScript>();
		RecoverScript[3] = GameObject.Find("Energy4").GetComponent<EnergyRecoverScript>();
		RecoverScript[4] = GameObject.Find("Energy5").GetComponent<EnergyRecoverScript>();

		m_TimeLabel = GameObject.Find("TimeLabel").GetComponent<UILabel>();

		m_bStartCountDown = false;
		m_bRefreshing = false;
	}

	void FixedUpdate()
	{
		// When the next step would bring the timer to zero or below, the step asks for a refresh
		// instead of subtracting. The label then keeps its last value until the reply arrives, and
		// m_bRefreshing turns the repeated calls into one request.
		if(DataManager.GetInstance().m_UserData.m_iEnergyCount < 5 && m_bStartCountDown)
		{
			if(m_fRemainSeconds - Time.deltaTime <= 0f)
			{
				RefreshEnergyCount();
			}
			else
			{
				m_fRemainSeconds -= Time.deltaTime;
				ParseSecondToString();
			}
		}
	}

	void Update()
	{
		// Handles at most one queued reply per frame.
		if(m_MsgQueue != null && m_MsgQueue.Count > 0)
		{
			MessageData info = m_MsgQueue.Dequeue();
			if(ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(info.eApiState))
			{
				// Redraws from the count already stored in DataManager and from the seconds set in
				// onGetUserInfoDone. Passing false leaves the countdown flag as it is.
				ResetEnergySetting(DataManager.GetInstance().m_UserData.m_iEnergyCount, m_fRemainSeconds, false);
				
				if(GoldController != null)
				{
					GoldController.ResetCount(DataManager.GetInstance().m_UserData.m_iGoldCount);
				}
				
				if(DiamondController != null)
				{
					DiamondController.ResetCount(DataManager.GetInstance().m_UserData.m_iDiamondCount);
				}
			}
			else if(ApiTaskHelper.APISTATE.API_STATE_TIMEOUT.Equals(info.eApiState))
			{
				PopUpBoxHandler.OpenRetryMessageBox(true, m_GameWorld, Localization.Get("NetworkConnectFailedMsg"), this);
			}
			else if(ApiTaskHelper.APISTATE.API_STATE_ERROR.Equals(info.eApiState))
			{
				PopUpBoxHandler.OpenRetryMessageBox(true, m_GameWorld, Localization.Get("UnknownErrorMsg"), this);
			}
			// Cleared after every outcome, so the next expiry or a retry can send a new request.
			m_bRefreshing = false;
		}
	}

	private void RefreshEnergyCount()
	{
		if(!m_bRefreshing)
		{
			m_bRefreshing = true;
			doGetUserInfoTask(onGetUserInfoDone, DataManager.GetInstance().onUserInfoDone, DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken);
		}
	}

	private void onGetUserInfoDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		// The timer changes only for a success whose JSON has status "ok" and an integer
		// user.timeleft_to_add_energy. Any other shape leaves m_fRemainSeconds unchanged, yet the
		// result still reaches HandleApiCallback.
		if(ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
		{
			JsonData result = JsonMapper.ToObject(strResult);
			if(result != null && result.IsObject)
			{
				IDictionary resultDict = result as IDictionary;
				if(resultDict != null && resultDict.Contains("status") && result["status"].IsString && "ok".Equals(result["status"].ToString()))
				{
					if(resultDict.Contains("user") && result["user"].IsObject)
					{
						IDictionary userResultDict = result["user"] as IDictionary;
						if(userResultDict != null && userResultDict.Contains("timeleft_to_add_energy") && result["user"]["timeleft_to_add_energy"].IsInt)
						{
							int times = (int)result["user"]["timeleft_to_add_energy"];
							m_fRemainSeconds = times;
						}
					}
				}
			}
		}
		HandleApiCallback(DIALOGTYPE.NORMALDIALOG, eApiStatus, strResult);
	}

	public void ResetEnergySetting(int energyCount, float Seconds, bool setByMenu = false)
	{
		// setByMenu can only start the countdown, never stop it.
		if(setByMenu)
		{
			m_bStartCountDown = true;
		}

		DataManager.GetInstance().m_UserData.m_iEnergyCount = energyCount;
		// Counts above 5 are clamped to 5, and the store button is disabled only when the count is
		// full.
		if(DataManager.GetInstance().m_UserData.m_iEnergyCount >= 5)
		{
			DataManager.GetInstance().m_UserData.m_iEnergyCount = 5;
			StoreButton.isEnabled = false;
		}
		else
		{
			StoreButton.isEnabled = true;
		}
		m_fRemainSeconds = Seconds;
		ResetEnergyInfo();
	}

	public void EnergyFill()
	{
		if(DataManager.GetInstance().m_UserData.m_iEnergyCount < 5)
		{
			StartCoroutine(PlayRecoverAnim());
		}
	}

	private IEnumerator PlayRecoverAnim()
	{
		// idx is the first empty slot. For example, with a count of 2, slots 2, 3 and 4 light one
		// every 1.5 s. The stored count and the label become full at once, before the animation
		// ends. A slot with no recover script is skipped without a wait.
		int idx = DataManager.GetInstance().m_UserData.m_iEnergyCount;
		DataManager.GetInstance().m_UserData.m_iEnergyCount = 5;
		StoreButton.isEnabled = false;
		
		if(m_TimeLabel != null)
		{
			m_TimeLabel.text = "Full";
		}

		GameObject EnergyStore = GameObject.FindGameObjectWithTag("EnergyStore");
		if(EnergyStore != null)
		{
			EnergyStore.SendMessage("ResetEnergy", DataManager.GetInstance().m_UserData.m_iEnergyCount);
		}

		for(int i = idx;i < 5;i++)
		{
			if(RecoverScript[i] != null)
			{
				if(m_ESprite[i] != null)
				{
					m_ESprite[i].spriteName = "energy_icon_on";
				}
				RecoverScript[i].StartRecover();
				yield return new WaitForSeconds(1.5f);
			}
		}
	}

	public void ResetEnergyInfo()
	{
		SetEnergyCount();
		ParseSecondToString();
	}

	private void SetEnergyCount()
	{
		// Slots below the count show on and the rest show off, so a count of 3 lights slots 0 to
		// 2.
		for(int i = 0;i < 5;i++)
		{
			if(m_ESprite[i] != null)
			{
				if(i < DataManager.GetInstance().m_UserData.m_iEnergyCount)
				{
					m_ESprite[i].spriteName = "energy_icon_on";
				}
				else
				{
					m_ESprite[i].spriteName = "energy_icon_off";
				}
			}
		}
		
		GameObject EnergyStore = GameObject.FindGameObjectWithTag("EnergyStore");
		if(EnergyStore != null)
		{
			EnergyStore.SendMessage("ResetEnergy", DataManager.GetInstance().m_UserData.m_iEnergyCount);
		}
	}

	private void ParseSecondToString()
	{
		if(m_TimeLabel != null)
		{
			if(DataManager.GetInstance().m_UserData.m_iEnergyCount < 5)
			{
				// The cast happens before the division. For example, 125.7 s becomes 125, which
				// shows as 02:05.
				int min = (int)m_fRemainSeconds / 60;
				int sec = (int)m_fRemainSeconds % 60;
				m_TimeLabel.text = min.ToString("00") + ":" + sec.ToString("00");
				
				GameObject EnergyStore = GameObject.FindGameObjectWithTag("EnergyStore");
				if(EnergyStore != null)
				{
					EnergyStoreScript EnergyStoreScript = EnergyStore.GetComponent<EnergyStoreScript>();
					if(EnergyStoreScript != null)
					{
						EnergyStoreScript.SetTimeString(min, sec);
					}
				}
			}
			else
			{
				m_TimeLabel.text = "Full";
			}
		}
	}

	public void GoToEnergyStore()
	{
		// Loads a store only when no object tagged EnergyStore is present.
		GameObject EnergyStore = GameObject.FindGameObjectWithTag("EnergyStore");
		if( EnergyStore == null )
		{
			LoadingProgress(0.5f);
			StartCoroutine(OpenEnergyStore());
		}
	}

	IEnumerator OpenEnergyStore()
	{
		// Progress shows 0.5 during the async load and 1 after it. One frame passes before the
		// prefab is added under GameWorld and the loading display is hidden.
		ResourceRequest rr = Resources.LoadAsync("EnergyStore", typeof(GameObject));
		yield return rr;
		LoadingProgress(1f);
		yield return null;
		
		if(rr != null)
		{
			NGUITools.AddChild(m_GameWorld, rr.asset as GameObject);
		}
		ShowLoading(false);
	}

	void OnApplicationPause(bool pauseState)
	{
		// On resume, fresh data is requested because the countdown did not tick while the app was
		// paused.
		if(!pauseState)
		{
			RefreshEnergyCount();
		}
		m_bStartCountDown = !pauseState;
	}

	public override void PopUpBoxLeftButtonCallback()
	{
		// The retry box's left button sends the user info request again.
		RefreshEnergyCount();
	}
	
	public override void PopUpBoxRightButtonCallback()
	{
		
	}
	
	public override void PopUpBoxCenterButtonCallback()
	{
		
	}
}
