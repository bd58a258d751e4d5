/*
 * Builds and runs a pop-up dialog. The caller sets it up either as a two-button decision box or as
 * a one-button confirm box; either setup stores a pop-up type and a callback, hides the unused
 * buttons, sets the message and loads button word textures named for the current language. Each
 * click handler passes the click to the stored callback and then destroys the dialog, except a
 * center click on a store-type box, which leaves it open and opens the platform's store page.
 */
using UnityEngine;
using Facebook;
using Facebook.MiniJSON;

public class PopUpBoxScript : MonoBehaviour
{

	public UILabel MessageLabel;

	public GameObject RightButton;
	public GameObject LeftButton;
	public GameObject CenterButton;

	public AudioSource PopUpSound;

	public UITexture		m_RightWord;	//右按鈕
	public UITexture		m_LeftWord;		//左按鈕
	public UITexture		m_CenterWord;	//中間那顆按鈕

	/// <summary>
	/// May be null; clicks then only close the box.
	/// </summary>
	private IPopUpBoxCallback				m_CalFunc;			//Callback			
	/// <summary>
	/// Read only in CenterButtonOnClick, to choose the store behaviour.
	/// </summary>
	private PopUpBoxHandler.PopUpType			m_ePopUpType;		//PopUpType

	void Awake()
	{
		// Awake runs before either setup call, so the sound depends only on the global sound
		// setting.
		if( PopUpSound != null && DataManager.GetInstance().m_bSoundOn == true )
		{
			PopUpSound.Play();
		}
	}

	public void SetUpDecisionBox( PopUpBoxHandler.PopUpType eType ,string message, string left, string right, IPopUpBoxCallback calFunc )
	{
		m_ePopUpType = eType;
		m_CalFunc = calFunc;

		CenterButton.SetActive( false );
		
		MessageLabel.text = message;

		// Text no taller than one font size fits on one line and is centered; taller text is
		// left-aligned. Example: font size 30 with printed height 30 gives center, and height 60
		// gives left.
		if( MessageLabel.printedSize.y <= MessageLabel.fontSize )
			MessageLabel.alignment = NGUIText.Alignment.Center;
		else
			MessageLabel.alignment = NGUIText.Alignment.Left;

		string strLeft = left;
		string strRight = right;

		// The language suffix turns a name such as "ok" into "ok_jp" under Japanese; any unlisted
		// language falls back to "_en".
		if( Localization.language.Equals("TraditionalChinese") == true)
		{
			strLeft = strLeft + "_tw";
			strRight = strRight + "_tw";
		}
		else if( Localization.language.Equals("SimplifiedChinese") == true)
		{
			strLeft = strLeft + "_cn";
			strRight = strRight + "_cn";
		}
		else if( Localization.language.Equals("Japanese") == true)
		{
			strLeft = strLeft + "_jp";
			strRight = strRight + "_jp";
		}
		else
		{
			strLeft = strLeft + "_en";
			strRight = strRight + "_en";
		}

		// If no texture has that name, Resources.Load gives null and the button shows no word.
		Texture tLeft = Resources.Load( strLeft, typeof(Texture) ) as Texture;
		m_LeftWord.mainTexture = tLeft;
		m_LeftWord.MakePixelPerfect();
		Texture tRight = Resources.Load( strRight, typeof(Texture) ) as Texture;
		m_RightWord.mainTexture = tRight;
		m_RightWord.MakePixelPerfect();
	}

	public void SetUpConfirmBox( PopUpBoxHandler.PopUpType eType ,string message, string center, IPopUpBoxCallback calFunc )
	{
		m_ePopUpType = eType;
		m_CalFunc = calFunc;

		LeftButton.SetActive( false );
		RightButton.SetActive( false );
		
		MessageLabel.text = message;

		if( MessageLabel.printedSize.y <= MessageLabel.fontSize )
			MessageLabel.alignment = NGUIText.Alignment.Center;
		else
			MessageLabel.alignment = NGUIText.Alignment.Left;

		string strCenter = center;
		
		if( Localization.language.Equals("TraditionalChinese") == true)
		{
			strCenter = strCenter + "_tw";
		}
		else if( Localization.language.Equals("SimplifiedChinese") == true)
		{
			strCenter = strCenter + "_cn";
		}
		else if( Localization.language.Equals("Japanese") == true)
		{
			strCenter = strCenter + "_jp";
		}
		else
		{
			strCenter = strCenter + "_en";
		}
		
		Texture tCenter = Resources.Load( strCenter, typeof(Texture) ) as Texture;
		m_CenterWord.mainTexture = tCenter;
		m_CenterWord.MakePixelPerfect();
	}
	
	public void LeftButtonOnClick()
	{
		if( m_CalFunc !=null )
			m_CalFunc.PopUpBoxLeftButtonCallback();
		
		// The callback runs first, while the box still exists.
		Destroy( this.gameObject );
	}

	public void CenterButtonOnClick()
	{
		if( m_CalFunc !=null )
			m_CalFunc.PopUpBoxCenterButtonCallback();
		
		// A store-type box stays open after its callback; on platforms other than Android and
		// iPhone nothing more happens.
		if( PopUpBoxHandler.PopUpType.TYPE_STORE.Equals( m_ePopUpType ) == false )
			Destroy( this.gameObject );
		else
		{
			if( Application.platform == RuntimePlatform.Android )
				Application.OpenURL( "market://details?id=com.example.game" );
			else if( Application.platform == RuntimePlatform.IPhonePlayer )
				Application.OpenURL( "itms-apps://itunes.apple.com/app/id000000000" );
		}
		
	}
	
	public void RightButtonOnClick()
	{
		if( m_CalFunc !=null )
			m_CalFunc.PopUpBoxRightButtonCallback();
		
		Destroy( this.gameObject );
	}
}
