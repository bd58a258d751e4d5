/*
 * Fills one friend row in a ranking list. SetUpData stores the FriendData, draws the rank as
 * sprites, loads the picture and labels, and then ReSetButtonType picks the button and gift icon
 * from the friend's action code. A click plays the button and icon tweens once and, two seconds
 * later, reports the row to the PopUpStoreScript above it. m_bPlayAnim blocks further clicks until
 * then.
 */
using UnityEngine;

public class FriendObjScript : MonoBehaviour
{

	public GameObject RankPoint;
	public GameObject RankNum1;
	public GameObject RankNum2;
	
	public UrlImageLoader ImageLoader;

	public UILabel NameLabel;
	public UILabel StageLabel;
	public UIButton Button;

	public UISprite ButtonSprite;
	public UISprite InfoSprite;

	public GameObject ImageButtonObj;
	public GameObject InfoObj;

	private FriendData m_Data;

	public FriendData MyFriendData
	{
		get
		{
			return m_Data;
		}
	}

	/// <summary>
	/// Set on click and cleared in SendMessage, so each row triggers only once per animation.
	/// </summary>
	private bool m_bPlayAnim;

	public enum FRIEND_STATE
	{
		STATE_NONE = -1,
		STATE_REQUEST = 0,
		STATE_HELP = 1,
		STATE_SEND = 2,
		STATE_GET = 3,
		
	}


	public void SetUpData( int rank, FriendData data )
	{
		m_Data = data;

		//rank 有多少相同數字，就要長出相同數量的物件。

		if( rank < 10 )
		{
			// Ranks up to 5, zero included, use a single themed sprite such as place_03; ranks 6
			// to 9 use a plain digit sprite.
			if( rank <= 5 )
			{
				UISprite RankSprite = RankNum1.GetComponent<UISprite>();
				RankSprite.spriteName = "place_0" + rank;
				RankSprite.enabled = true;
			}

			else 
			{
				UISprite RankSprite = RankNum2.GetComponent<UISprite>();
				RankSprite.spriteName = "place_number_" + rank;
				RankSprite.enabled = true;
			}
		}
		else
		{
			// From 10 upward, each digit is cloned from RankNum2 under RankPoint.
			string num = rank.ToString(); //number barcode
			float interval = 0;
			float number = 0;

			UISprite sprite = RankNum2.GetComponent<UISprite>();
			if( sprite != null )
				interval = sprite.width * 3f / 4f;

			// The start offset centres the digits. Rank 123 with a sprite width of 40 gives an
			// interval of 30 and positions -30, 0 and 30.
			number = -( num.Length - 1 ) / 2f * interval;

			for( int i=0 ; i<num.Length ; i++ )
			{
				GameObject numObj = NGUITools.AddChild( RankPoint, RankNum2 );

				if( numObj != null )
				{
					numObj.transform.localPosition = new Vector3( number, 0f, 0f );

					UISprite numSprite = numObj.GetComponent<UISprite>();
					if( numSprite != null )
					{
						numSprite.spriteName = "place_number_" + num.Substring(i,1);
						numSprite.enabled = true;
					}

					 number += interval;
				}
			}
		}

		// The picture is only requested when m_strFbId is non-empty.
		if( ImageLoader != null && string.IsNullOrEmpty( data.m_strFbId ) == false )
		{
			ImageLoader.ImageLoad( data.m_strFbId, 180, 180 );
		}
		                      
		NameLabel.text = data.m_strNickName;
		StageLabel.text = "Stage " + data.m_iArea.ToString() + "-" + data.m_iStage.ToString();

		ReSetButtonType();

	}

	private void InitialDefault()
	{
		// Puts every tween back to disabled start settings and restores full alpha, rotation and
		// scale, so a reused row starts visible before the next click.
		if( ImageButtonObj != null )
		{
			TweenScale[] ButtonScale = ImageButtonObj.GetComponents<TweenScale>();
			
			// The scale tweens are only configured when exactly two exist. The first pops the
			// button in from 0.8, and the second shrinks it to zero after a 0.4 s delay.
			if( ButtonScale.Length == 2 )
			{
				ButtonScale[0].enabled = false;
				ButtonScale[0].from = new Vector3( 0.8f,0.8f,0.8f );
				ButtonScale[0].to = Vector3.one;
				ButtonScale[0].duration = 0.2f;
				
				ButtonScale[1].enabled = false;
				ButtonScale[1].from = Vector3.one;
				ButtonScale[1].to = Vector3.zero;
				ButtonScale[1].duration = 1.5f;
				ButtonScale[1].delay = 0.4f;
			}
			
			TweenRotation Rotation = ImageButtonObj.GetComponent<TweenRotation>();
			Rotation.enabled = false;
			Rotation.from = Vector3.zero;
			Rotation.to = new Vector3( 0f, 0f, 360f );
			Rotation.duration = 1.5f;
			Rotation.delay = 0.4f;
			
			TweenAlpha Alpha = ImageButtonObj.GetComponent<TweenAlpha>();
			Alpha.enabled = false;
			Alpha.from = 1.0f;
			Alpha.to = 0f;
			Alpha.duration = 1.5f;
			Alpha.delay = 0.4f;


			ButtonSprite.alpha = 1f;

			ImageButtonObj.transform.localEulerAngles =  Vector3.zero ;
			ImageButtonObj.transform.localScale = Vector3.one;
		}

		if( InfoObj != null )
		{
			TweenScale RectScale = InfoObj.GetComponent<TweenScale>();
			RectScale.enabled = false;
			RectScale.from = new Vector3( 0.8f,0.8f,0.8f );
			RectScale.to = Vector3.one;
			RectScale.duration = 0.2f;
			
			TweenAlpha RectAlpha = InfoObj.GetComponent<TweenAlpha>();
			RectAlpha.enabled = false;
			RectAlpha.from = 1.0f;
			RectAlpha.to = 0f;
			RectAlpha.duration = 0.5f;
			RectAlpha.delay = 0.4f;

			InfoSprite.alpha = 1f;

			InfoObj.transform.localEulerAngles = Vector3.zero ;
			InfoObj.transform.localScale = Vector3.one;
		}

	}


	public void ReSetButtonType()
	{
		InitialDefault();
	

		// m_iAction is cast to FRIEND_STATE. Any value outside 0 to 3, including STATE_NONE,
		// reaches the final branch, which disables the button and hides the gift icon.
		if( FRIEND_STATE.STATE_GET.Equals( (FRIEND_STATE)m_Data.m_iAction ) )
		{
			Button.normalSprite = "friendbox_red";
			ButtonSprite.enabled = true;
			Button.isEnabled = true;
			InfoSprite.spriteName = "gift_get";
			InfoSprite.enabled = true;
		}
		else if( FRIEND_STATE.STATE_HELP.Equals( (FRIEND_STATE)m_Data.m_iAction ) )
		{
			Button.normalSprite = "friendbox_letter";
			ButtonSprite.enabled = true;
			Button.isEnabled = true;
			InfoSprite.spriteName = "gift_help";
			InfoSprite.enabled = true;
		}
		else if( FRIEND_STATE.STATE_REQUEST.Equals( (FRIEND_STATE)m_Data.m_iAction ) )
		{
			Button.normalSprite = "friendbox_letter";
			ButtonSprite.enabled = true;
			Button.isEnabled = true;
			InfoSprite.spriteName = "gift_need";
			InfoSprite.enabled = true;
		}
		else if( FRIEND_STATE.STATE_SEND.Equals( (FRIEND_STATE)m_Data.m_iAction ) )
		{
			Button.normalSprite = "friendbox_blue";
			ButtonSprite.enabled = true;
			Button.isEnabled = true;
			InfoSprite.spriteName = "gift_send";
			InfoSprite.enabled = true;
		}
		else
		{
			Button.normalSprite = "friendbox_letter";
			ButtonSprite.enabled = true;
			Button.isEnabled = false;
			InfoSprite.enabled = false;
		}
	}

	public void ButtonOnClick()
	{
		if( m_bPlayAnim == false )
		{
			m_bPlayAnim = true;
			
			// Each tween is rewound before it plays, so a repeat click starts from the beginning.
			UITweener[] ImageButtonTween = ImageButtonObj.GetComponents<UITweener>();
			for( int i=0 ; i<ImageButtonTween.Length ; i++ )
			{
				ImageButtonTween[i].ResetToBeginning();
				ImageButtonTween[i].PlayForward();
			}
			
			UITweener[] RectTween = InfoObj.GetComponents<UITweener>();
			for( int i=0 ; i<RectTween.Length ; i++ )
			{
				RectTween[i].ResetToBeginning();
				RectTween[i].PlayForward();
			}
			
			// The longest tweens end at 0.4 + 1.5 = 1.9 s, so the row is reported after they
			// finish.
			Invoke("SendMessage",2.0f);
		}

	}

	private void SendMessage()
	{
		// Looks for the store popup among the parents. If none is found the click is dropped, but
		// m_bPlayAnim is still cleared.
		PopUpStoreScript script = GetComponentInParent<PopUpStoreScript>();
		
		if( script != null )
		{
			script.FriendCellOnClick( this );
		}
		
		m_bPlayAnim = false;
	}
}
