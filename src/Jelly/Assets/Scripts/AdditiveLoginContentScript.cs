/*
 * Shows the consecutive-login reward popup. SetUpContentData pairs award slots with DataManager's
 * ContinueDaysData entries by index and lets each AwardInfoScript draw its slot. For the entry
 * whose day id equals the current streak, it moves the shine over that slot, adds the amount to
 * the user's gold or diamonds, and builds the large reward display. ConfirmOnClick destroys the
 * popup and then runs the callback that SetUpContentData stored.
 */
using UnityEngine;

public class AdditiveLoginContentScript : MonoBehaviour {
	
	public AwardInfoScript[] AwardScript;
	public UILabel AdditionLabel;
	public GameObject Shine;
	public AudioSource PopUpSound;
	public GameObject AlertWindow;
	
	public UISprite GetItem;
	public UITexture GetWord;
	public GameObject GetPoint;
	public GameObject GetNumber;
	
	private ConfirmCallback m_ConfirmCallback;
	
	// Use this for initialization
	void Awake () {
		
		if(PopUpSound!=null && DataManager.GetInstance().m_bSoundOn) {
			PopUpSound.Play();
		}
		
	}
	
	/// <summary>
	/// Slots whose index is past the end of the data list are left untouched. The current day's
	/// reward is added to user data on every call, so calling this twice credits it twice.
	/// </summary>
	public void SetUpContentData (ConfirmCallback callback) {
		m_ConfirmCallback = callback;
		for(int i=0;i<AwardScript.Length;i++) {
			if(i<DataManager.GetInstance().m_ContinueDaysData.Count) {
				ContinueDaysData data=DataManager.GetInstance().m_ContinueDaysData[i];
				// A day counts as finished when its id is below the streak. With a 5-day streak,
				// day 3 is finished, while day 5 is the current day and is not.
				AwardScript[i].SetUpData(data.m_strType,data.m_iAmount,data.m_iDayId,(data.m_iDayId<DataManager.GetInstance().m_iContinueLoginDays));
				if(DataManager.GetInstance().m_iContinueLoginDays==data.m_iDayId && Shine!=null) {
					Shine.transform.position=AwardScript[i].GetObjectPosition();
					UITexture shineTexture=Shine.GetComponent<UITexture>();
					if(shineTexture!=null) {
						shineTexture.enabled=true;
					}
					
					// Any type other than "C" is credited as diamonds.
					if("C".Equals(data.m_strType)) {
						DataManager.GetInstance().m_UserData.m_iGoldCount+=data.m_iAmount;
						
						// get the resource path
						string asset="login_gold";
						// The suffix picks the texture for the current NGUI language, and any
						// other language falls back to "_en".
						if(Localization.language.Equals("TraditionalChinese")) {
							asset+="_tw";
						} else if(Localization.language.Equals("SimplifiedChinese")) {
							asset+="_cn";
						} else if(Localization.language.Equals("Japanese")) {
							asset+="_jp";
						} else {
							asset+="_en";
						}
						
						Texture tex=Resources.Load(asset,typeof(Texture)) as Texture;
						GetWord.mainTexture=tex;
						GetWord.MakePixelPerfect();
						GetItem.spriteName="top_icon_coin";
						
					} else {
						DataManager.GetInstance().m_UserData.m_iDiamondCount+=data.m_iAmount;
						
						// get the resource path
						string asset="login_diamond";
						if(Localization.language.Equals("TraditionalChinese")) {
							asset+="_tw";
						} else if(Localization.language.Equals("SimplifiedChinese")) {
							asset+="_cn";
						} else if(Localization.language.Equals("Japanese")) {
							asset+="_jp";
						} else {
							asset+="_en";
						}
						
						Texture tex=Resources.Load(asset,typeof(Texture)) as Texture;
						GetWord.mainTexture=tex;
						GetWord.MakePixelPerfect();
						GetItem.spriteName="top_icon_diamond";						
						
					}
					
					string points=data.m_iAmount.ToString();
					UISprite getNumberSprite=GetNumber.GetComponent<UISprite>();
					float fWidth=getNumberSprite.width;
					float distance=0f;
					// Digits are placed right to left starting from the last one, each 4/5 of a
					// sprite width (w) further left. For 120, "0" goes at 0, "2" at -0.8w and "1"
					// at -1.6w, so it reads 120.
					for(int j=1;j<=points.Length;j++) {
						string number=points.Substring(points.Length-j,1); 
						GameObject pointObject=NGUITools.AddChild(GetPoint,GetNumber);
						if(pointObject!=null) {
							pointObject.transform.localPosition=new Vector3(distance,0f,0f);
							UISprite pointSprite=pointObject.GetComponent<UISprite>();
							if(pointSprite!=null) {
								pointSprite.spriteName="singin_number_"+number;
								pointSprite.enabled=true;
							}						
							distance-=fWidth*4/5;
						}
					}
					
				}
			}
		}
		
		// The localized message is a format string whose first placeholder receives the streak
		// length.
		string strAddition=Localization.Get("AdditionMsg");
		strAddition=string.Format(strAddition,DataManager.GetInstance().m_iContinueLoginDays);
		AdditionLabel.text=strAddition;
	}
	
	/// <summary>
	/// Unity defers the actual destruction to the end of the frame, so the callback below still
	/// runs.
	/// </summary>
	public void ConfirmOnClick() {
		Destroy(gameObject);
		
		if(m_ConfirmCallback != null) {
			m_ConfirmCallback();
		}
	}
	
	public void CloseAlertWindow() {
		Destroy(AlertWindow);
	}	
	
	public delegate void ConfirmCallback();
}
