/*
 * Drives an energy popup: it fetches the user's energy and refill timer from the server, lights
 * one sprite per energy point, shows the diamond price of a full refill, and lets the player buy
 * that refill or ask friends. Requests are sent by doGetEnergyCount, Buy and doRecoverEnergy, and
 * each sets m_eActionState first. Their callbacks pass the status on through HandleApiCallback.
 * Update takes one message per frame from m_MsgQueue and acts according to that state.
 * Decision-box buttons come back through the PopUpBoxCallback overrides, which branch on
 * m_eActionState again to chain the next request or open the store.
 */
using UnityEngine;
using System.Collections;

public class EnergyStoreScript : ApiHandlerScene 
{
	/// <summary>
	/// One sprite per energy slot; ResetEnergy switches slot i on when i is below the current
	/// count.
	/// </summary>
	public UISprite[] m_ESprite;

	public AudioSource PopUpSound;

	/// <summary>
	/// Number is the digit template that is cloned under NumberParent to spell out the refill
	/// price.
	/// </summary>
	public GameObject NumberParent;
	public GameObject Number;

	public GoogleAnalyticsV3 GoogleAnalytics;

	private enum ACTION_STATE
	{
		ACTION_GET_ENERGY_NEED,
		ACTION_REFRESH_ENERGY_NEED,
		ACTION_RECOVER_ENERGY_SHOW,
		ACTION_RECOVER_ENERGY,
		ACTION_LESS_DIAMOND,
		ACTION_GET_PRESENT,
	};

	private GameObject m_GameWorld;
	/// <summary>
	/// Records which request is in flight or which prompt is open. Update and the popup button
	/// callbacks both branch on it, so it must be set before each request is sent.
	/// </summary>
	private ACTION_STATE m_eActionState;

	public UILabel TimeLabel;

	/// <summary>
	/// True only when no EnergyController object exists in the scene; then this popup runs its own
	/// refill countdown and reads the timer from the server reply.
	/// </summary>
	private bool m_bNeedSelfRefresh;
	private bool m_bStartCountDown;
	private float m_fRemainSeconds;
	/// <summary>
	/// Stops doGetEnergyCount from sending a second request before onGetEnergyCountDone clears it.
	/// </summary>
	private bool m_bRefreshing;
	protected override void Awake()
	{
		base.Awake();


		m_GameWorld = GameObject.Find( "GameWorld" );

		if( PopUpSound != null && DataManager.GetInstance().m_bSoundOn == true )
		{
			PopUpSound.Play();
		}

		GameObject energyObj = GameObject.Find( "EnergyController" );

		if( energyObj != null )
		{
			m_bNeedSelfRefresh = false;
		}
		else
		{
			m_bNeedSelfRefresh = true;
		}


		m_bStartCountDown = false;
		m_bRefreshing = false;
	}

	private void ParseSecondToString()
	{
		// The timer is only shown while energy is below the full count of 5.
		if( TimeLabel != null && DataManager.GetInstance().m_UserData.m_iEnergyCount < 5 )
		{
			// The float is truncated before dividing: 125.7 seconds becomes 125, which gives 2
			// minutes and 5 seconds, shown as 02  :  05.
			int minute = (int)m_fRemainSeconds / 60;
			int seconds = (int)m_fRemainSeconds % 60;

			SetTimeString( minute, seconds );
		}

	}

	public void SetTimeString( int minute, int seconds )
	{
		if( TimeLabel != null )
		{
			TimeLabel.text = minute.ToString("00") + "  :  " + seconds.ToString("00");
		}
	}

	void Start()
	{
		doGetEnergyCount();
	}

	void Update()
	{
		if( m_bNeedSelfRefresh == true )
		{
			if( DataManager.GetInstance().m_UserData.m_iEnergyCount < 5 && m_bStartCountDown == true )
			{
				// The timer is never allowed to go negative; a fresh fetch is made instead.
				// doGetEnergyCount clears m_bStartCountDown, so this branch fires once until the
				// reply restarts the countdown.
				if( m_fRemainSeconds - RealTime.deltaTime <= 0f )
				{
					doGetEnergyCount();
				}
				else
				{
					m_fRemainSeconds -= RealTime.deltaTime;
					ParseSecondToString();
				}
			}
		}

		//Check Message
		if( m_MsgQueue != null && m_MsgQueue.Count > 0 )
		{
			// Only one queued message is handled per frame.
			MessageData MsgData = m_MsgQueue.Dequeue();

			HandleApiUnSuccessState( ref MsgData );
			
			if( ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals( MsgData.eApiState ) )
			{
				if( ACTION_STATE.ACTION_GET_ENERGY_NEED.Equals( m_eActionState ) )
				{
					LoadingProgress( 1f );
					ResetEnergy( DataManager.GetInstance().m_UserData.m_iEnergyCount );
					ShowLoading( false );
				}
				else if( ACTION_STATE.ACTION_REFRESH_ENERGY_NEED.Equals( m_eActionState ) )
				{
					LoadingProgress( 1f );
					ResetEnergy( DataManager.GetInstance().m_UserData.m_iEnergyCount );
					ShowLoading( false );
					// The countdown is paused while the purchase prompt is open. The left button
					// then calls doRecoverEnergy, and the right button resumes the countdown.
					m_eActionState = ACTION_STATE.ACTION_RECOVER_ENERGY_SHOW;
					m_bStartCountDown = false;
					string msg = Localization.Get( "MsgBoxRecoverEnergy" );
					msg = string.Format(msg, DataManager.GetInstance().m_UserData.m_iFullEnergyDiamondNeed);
					PopUpBoxHandler.OpenPopUpDecisionBox( true, this.gameObject, msg , this );
				}
				else if( ACTION_STATE.ACTION_RECOVER_ENERGY.Equals( m_eActionState ) )
				{
					LoadingProgress( 1f );
					if( MsgData.information != null )
					{
						// onBuyEnergyDone sets -1 when the server's error_msg matches the text it
						// checks. The left button in the resulting state opens the diamond store.
						if( (int)MsgData.information == -1 )
						{
							m_eActionState = ACTION_STATE.ACTION_LESS_DIAMOND;
							PopUpBoxHandler.OpenPopUpDecisionBox( true, this.gameObject, Localization.Get( "MsgBoxLessDiamond" ), this );
							ShowLoading( false );
						}
						else
						{
							DataManager.GoogleAnalyticTrackEvents(ref GoogleAnalytics, "購買", "能量恢復", string.Empty, 0 );
							
							MenuScript menuscrip = m_GameWorld.GetComponent<MenuScript>();
							if( menuscrip != null )
							{
								// Hands the updated diamond count to MenuScript on GameWorld
								// before this popup destroys itself.
								menuscrip.EnergyRecovery( DataManager.GetInstance().m_UserData.m_iDiamondCount );
							}
							
							Destroy( this.gameObject );
							
							ShowLoading( false );
						}
					}
				}
				else
				{
					ShowLoading( false );
				}
			}
			else
			{
				ShowLoading( false );
			}
		}
	}

	private void doGetEnergyCount()
	{
		if( m_bRefreshing == false )
		{
			m_bRefreshing = true;
			m_bStartCountDown = false;

			m_eActionState = ACTION_STATE.ACTION_GET_ENERGY_NEED;
			
			LoadingProgress( 0f );

			//GetEnergy
			doGetUserInfoTask( onGetEnergyCountDone, DataManager.GetInstance().onUserInfoDone,
			                  DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,DataManager.GetInstance().m_strFENTATRAToken
			                 );
		}
	}

	private void onGetEnergyCountDone( ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		if( m_bNeedSelfRefresh == true )
		{
			if( ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals( eApiStatus ) )
			{
				LitJson.JsonData mJson = LitJson.JsonMapper.ToObject<LitJson.JsonData>( strResult );
				
				if( mJson != null && mJson.IsObject == true )
				{
					IDictionary mIDictionary = mJson;
					
					// Every key and type is checked before it is read, so a malformed or failed
					// reply leaves m_fRemainSeconds unchanged.
					if( mIDictionary != null && mIDictionary.Contains( "status" ) == true && mJson[ "status" ].IsString == true && "ok".Equals( mJson["status"].ToString() ) == true 
					   && mIDictionary.Contains( "user" ) == true && mJson[ "user" ].IsObject == true) 
					{
						IDictionary mIDictionary_Data = mJson[ "user" ];
						
						if( mIDictionary_Data != null && mIDictionary_Data.Contains( "timeleft_to_add_energy" ) == true && mJson[ "user" ][ "timeleft_to_add_energy" ].IsInt == true )
						{
							int time = (int)(mJson[ "user" ][ "timeleft_to_add_energy" ]);
							m_fRemainSeconds = time;

						}
					}
				}
				
			}
		}

		// These run whatever the status, so the countdown restarts even after a failed request.
		m_bRefreshing = false;
		m_bStartCountDown = true;

		// No payload is passed; Update reads the count again from DataManager's user data.
		HandleApiCallback( (int)m_eActionState, eApiStatus, null, null );
	}

	private void ResetEnergy( int count )
	{
		if( m_ESprite != null && m_ESprite.Length > 0 )
		{
			for( int i=0 ; i<m_ESprite.Length ; i++ )
			{
				// With 5 sprites and a count of 3, slots 0 to 2 are on and slots 3 and 4 are off.
				if( i < count )
					m_ESprite[i].spriteName = "energy_letter_on";
				else
					m_ESprite[i].spriteName = "energy_letter_no";
			}
		}

		// A full count leaves nothing to buy, so the popup closes.
		if( count >= 5 )
		{
			ShowLoading( false );
			Close();
		}
		else
		{
			int buyNum = DataManager.GetInstance().m_UserData.m_iFullEnergyDiamondNeed;

			string num = buyNum.ToString(); //number barcode

			for( int i=0 ; i<NumberParent.transform.childCount ; i++ )
			{
				Destroy( NumberParent.transform.GetChild(i).gameObject );
			}

			// Destroy only takes effect at the end of the frame, so the old digits are detached at
			// once. This leaves NumberParent holding just the new ones.
			NumberParent.transform.DetachChildren();
			
			float interval = 0;
			
			UISprite sprite = Number.GetComponent<UISprite>();
			interval = sprite.width;
			float posX = 0;

			for( int i=0 ; i<num.Length ; i++ )
			{
				string temNumber = num.Substring(i,1);
				
				GameObject numObj = NGUITools.AddChild( NumberParent, Number );
				
				if( numObj != null )
				{
					numObj.transform.localPosition = new Vector3( posX, 0f, 0f );
					
					UISprite numSprite = numObj.GetComponent<UISprite>();
					if( numSprite != null )
					{
						numSprite.spriteName = "buy_number_" + temNumber;
						numSprite.enabled = true;
					}
					
					// Digits overlap by a quarter of the template width. With a width of 40, a
					// price of 30 puts the 3 at x 0 and the 0 at x 30.
					posX += interval * 3 / 4;
				}
			}
		}	
	}

	public void Close()
	{
		Destroy(this.gameObject);
	}

	// Buy erergy
	public void Buy()
	{
		m_eActionState = ACTION_STATE.ACTION_REFRESH_ENERGY_NEED;
		
		LoadingProgress( 0f );
		
		//GetEnergy
		doGetUserInfoTask( onGetEnergyCountDone, DataManager.GetInstance().onUserInfoDone,
		                  DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,DataManager.GetInstance().m_strFENTATRAToken
		                  );
	}

	private void doRecoverEnergy()
	{
		LoadingProgress( 0f );

		m_eActionState = ACTION_STATE.ACTION_RECOVER_ENERGY;

		doBuyEnergyTask( onBuyEnergyDone, DataManager.GetInstance().onBuyEnergyDone,
		                DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,DataManager.GetInstance().m_strFENTATRAToken
		               );
	}

	private void onBuyEnergyDone( ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		// Boxed int so that Update can unbox it with (int). It stays 0 unless the call succeeded
		// and error_msg matched the checked text, which gives -1.
		object Disposal = (int)0;

		if( ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals( eApiStatus ) )
		{
			LitJson.JsonData mJson = LitJson.JsonMapper.ToObject<LitJson.JsonData>( strResult );

			IDictionary mIDictionary = mJson;
			if( mIDictionary != null && mIDictionary.Contains("error_msg") == true && mJson["error_msg"].IsString == true )
			{
				if( "鑽石不足".Equals( mJson["error_msg"].ToString() ) == true )
				{
					Disposal = (int)-1;
				}	
			}
		}

		HandleApiCallback( (int)m_eActionState, eApiStatus, strResult, Disposal );
	}

	private void onRecoverEnergyDone( ApiTaskHelper.APISTATE eApiStatus, string strResult)
	{
		object Disposal = null;
		
		if( ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals( eApiStatus ) )
		{

		}
		
		HandleApiCallback( (int)m_eActionState, eApiStatus, strResult, Disposal );
	}

	// Request energy from my friends
	public void RequestFromFriend()
	{
		StartCoroutine( ShowRequestFromFriendPopUp() );
	}

	private IEnumerator ShowRequestFromFriendPopUp()
	{
		// Loads the PopUpStore prefab asynchronously, attaches it under GameWorld as a friend-type
		// store with value 1, and then closes this popup.
		ResourceRequest rr = Resources.LoadAsync( "PopUpStore",
		                                          typeof(GameObject));
		
		yield return rr;
		
		if (rr != null)
		{        
			GameObject GameObj = NGUITools.AddChild(m_GameWorld,
			                                        rr.asset as GameObject);
		
			PopUpStoreScript Store_Script = GameObj.GetComponent<PopUpStoreScript>();

			if( Store_Script != null )
			{
				Store_Script.SetInformation( PopUpStoreScript.POPUPTYPE.TYPE_FRIEND,1 );
			}

			Close();
		}


	}

	private IEnumerator GoToDiamondStore()
	{
		LoadingProgress( 0.5f );

		ResourceRequest rr = Resources.LoadAsync( "PopUpStore",
		                                typeof(GameObject));
		
		yield return rr;
		
		if (rr != null)
		{        

			GameObject parent = GameObject.Find("GameWorld");

			GameObject GameObj = NGUITools.AddChild(parent,
			                                        rr.asset as GameObject);

			PopUpStoreScript Store_Script = GameObj.GetComponent<PopUpStoreScript>();

			if( Store_Script != null )
			{
				Store_Script.SetInformation( PopUpStoreScript.POPUPTYPE.TYPE_STORE_DIAMOND,-1 );
			}

		}


		// Runs even when the load yields nothing, so this popup closes after every store attempt.
		Close();

	}
	#region impl PopUpBoxCallback
	public override void PopUpBoxLeftButtonCallback()
	{

		if( ACTION_STATE.ACTION_REFRESH_ENERGY_NEED.Equals( m_eActionState ) == true )
		{
			Buy();
		}
		else if( ACTION_STATE.ACTION_RECOVER_ENERGY_SHOW.Equals( m_eActionState ) == true )
		{
			doRecoverEnergy();
		}
		else if( ACTION_STATE.ACTION_RECOVER_ENERGY.Equals( m_eActionState ) == true )
		{
			doRecoverEnergy();
		}
		else if( ACTION_STATE.ACTION_LESS_DIAMOND.Equals( m_eActionState ) == true )
		{
			StartCoroutine( GoToDiamondStore() );
		}
		else if( ACTION_STATE.ACTION_GET_ENERGY_NEED.Equals( m_eActionState ) == true )
		{
			doGetEnergyCount();
		}
	}

	public override void PopUpBoxRightButtonCallback()
	{
		// Every right-button press resumes the countdown; in the plain fetch state it also closes
		// the popup.
		m_bStartCountDown = true;
		if( ACTION_STATE.ACTION_GET_ENERGY_NEED.Equals( m_eActionState ) == true )
		{
			Destroy( this.gameObject );
		}
	}


	public override void PopUpBoxCenterButtonCallback()
	{
		
	}
	#endregion 

	private void OnApplicationPause(bool pauseState) 
	{
		if( m_bNeedSelfRefresh == true )
		{
			if( pauseState == false )
			{
				// The countdown is stopped while the app is paused, so on resume the timer is
				// fetched again from the server.
				doGetEnergyCount();
			}

			m_bStartCountDown = !pauseState;
		}
    }
}
