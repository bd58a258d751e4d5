/*
 * Moves the player character along a path by replaying a TweenPosition between two points for each
 * step, and picks the Spine walk animation and facing from that step's direction. While it moves,
 * a self-rescheduling Invoke loop drops fading light markers every third of a step's duration, and
 * the loop ends once the tween is disabled. An Enemy contact (unless disguised) or a Trap contact
 * plays the death animation and broadcasts GameOver to the world object. Jumping switches to a
 * jump duration and a scale tween that grows and then reverses. A disguise spawns a copy model
 * that mirrors the animations until a timer removes it.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Spine;

public class OMIController : MonoBehaviour {

	public GameObject PathLight;				//Omi死亡後路跡給予的光點
	public float JumpSpeed;						//Omi在跳躍時的速度
	
	private TweenPosition m_OMIMove;			//Omi的TweenPosition
	private TweenScale m_OMIScale;				//Omi的TweenScale
	private bool m_bIsCamouflage;				//判斷是否為偽裝狀態
	private bool m_bIsJump;						//判斷是否為跳躍狀態
	/// <summary>
	/// Lets JumpCallback reverse the scale tween only once per jump; StartJump clears it.
	/// </summary>
	private bool m_bJumpTag;					//判斷是否為跳躍狀態
	private GameObject m_ParentObj;				//OMI路線上的所有機關生成物所依附的物件
	/// <summary>
	/// Holds a duration rather than a speed, so a larger value means a slower step; jumps restore
	/// the tween to it.
	/// </summary>
	private float m_fSpeed;						//Omi正常狀態下的移動速度
	private int m_iDepth;						//Tween動畫播放後Omi顯示於介面的深度
	private AudioSource m_DieSound;				//音效撥放器
	private SkeletonAnimation m_SkeletonAnim;	//動畫播放
	private MeshRenderer m_MeshRenderer;		//網格渲染器
	private Vector3 m_initScale;
	private GameObject m_CopyGuard;
	private SkeletonAnimation m_CopySkeletonAnim;
	private BoxCollider m_BoxCollider;

	private const string Anim_Begin = "stand_random";
	private const string Anim_Dead = "dead";
	private const string Anim_Stand = "stand";
	private const string Anim_Victory = "stand_victory";

	private const string Anim_Back = "walk_back";
	private const string Anim_Front = "walk_front";
	private const string Anim_Right = "walk_right";

	public bool IsJump
	{
		get { return m_bIsJump; }
	}

	void Awake()
	{
		m_ParentObj = GameObject.Find( "GameWorld" );
		GameObject omi = GameObject.Find( "OmiObj" );
		if( omi != null )
		{
			m_OMIMove = omi.GetComponent<TweenPosition>();
			// Stores the configured step time before any jump changes it.
			m_fSpeed = m_OMIMove.duration;
		}
		m_bJumpTag = false;
        m_MeshRenderer = gameObject.GetComponent<MeshRenderer>();
		m_OMIScale = GetComponent<TweenScale>();
		m_bIsCamouflage = false;
		m_bIsJump = false;
        m_SkeletonAnim = gameObject.GetComponent<SkeletonAnimation>();
		m_DieSound = GetComponent<AudioSource>();
		m_initScale = gameObject.transform.localScale;

		m_BoxCollider = GetComponent<BoxCollider>();
	}

	void InitialDone()
	{
		GameObject omi = GameObject.Find( "OmiObj" );
		PathController pathController = GameObject.Find( "PathCollector" ).GetComponent<PathController>();
		// Places the character on the brick of the first path entry.
		omi.transform.localPosition =  pathController.OMIBrickScript[ pathController.OMIPathList[ 0 ] ].GetLocalPosition();

		m_SkeletonAnim.AnimationName = Anim_Begin;
		m_SkeletonAnim.Reset();

		// After 0.667 seconds StartAnimDone switches the intro to the standing loop.
		Invoke("StartAnimDone", 0.667f );
	}

	void StartAnimDone()
	{
		// Checks the name so it does not overwrite a walk animation that a move has already set.
		if( Anim_Begin.Equals( m_SkeletonAnim.AnimationName ) )
		{
			m_SkeletonAnim.AnimationName = Anim_Stand;
			m_SkeletonAnim.Reset();
		}
	}

	public void SetDieClip( AudioClip die )
	{
		m_DieSound.clip = die;
	}
	
	//Omi的Tween移動
	public void MoveFrom( Vector3 from, Vector3 to ,bool start=false )
	{
		m_OMIMove.from = from;
		m_OMIMove.to = to;

		if( Anim_Begin.Equals( m_SkeletonAnim.AnimationName ) )
		{
			CancelInvoke("StartAnimDone");
		}

		// Only the sign of the difference matters: (0,0) to (100,0) faces right with yaw 0, and
		// (0,0) to (-100,0) uses yaw -180 to mirror walk_right. Any nonzero y, even with an x
		// change, chooses back or front instead.
		Vector3 result = m_OMIMove.to - m_OMIMove.from;

		//如果result 的y為零則進行左右的移動
		if( result.y == 0 )
		{
			//如果result 的x大於零則進行向前移動
            if (result.x > 0)
            {
                gameObject.transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 0, transform.localEulerAngles.z);
				// Resets only when the animation changes, so steps in the same direction keep one
				// walk cycle running.
				if( !Anim_Right.Equals( m_SkeletonAnim.AnimationName ) )
                {
					m_SkeletonAnim.AnimationName = Anim_Right;
	                m_SkeletonAnim.Reset();

					if( m_CopySkeletonAnim != null )
					{
						m_CopySkeletonAnim.AnimationName = Anim_Right;
		                m_CopySkeletonAnim.Reset();
					}
                }
            }
			else
			{
	            gameObject.transform.localEulerAngles = new Vector3( transform.localEulerAngles.x, - 180, transform.localEulerAngles.z);
				if( !Anim_Right.Equals( m_SkeletonAnim.AnimationName ) )
                {
					m_SkeletonAnim.AnimationName = Anim_Right;
                	m_SkeletonAnim.Reset();

					if( m_CopySkeletonAnim != null )
					{
						m_CopySkeletonAnim.AnimationName = Anim_Right;
						m_CopySkeletonAnim.Reset();
					}
                }
            }
		}//如果result 的y大於零則進行向上移動
		else
		{
			// Vertical moves clear any mirroring left by a leftward step.
			gameObject.transform.localEulerAngles = new Vector3( transform.localEulerAngles.x, 0 , transform.localEulerAngles.z);
			if( result.y > 0 )
            {
				if( !Anim_Back.Equals( m_SkeletonAnim.AnimationName ) )
                {

					m_SkeletonAnim.AnimationName = Anim_Back;
	                m_SkeletonAnim.Reset();
					
					if( m_CopySkeletonAnim != null )
					{
						m_CopySkeletonAnim.AnimationName = Anim_Back;
						m_CopySkeletonAnim.Reset();
					}
                }
            }
			else
			{
				if( !Anim_Front.Equals( m_SkeletonAnim.AnimationName ) )
                {

					m_SkeletonAnim.AnimationName = Anim_Front;
	                m_SkeletonAnim.Reset();
					
					if( m_CopySkeletonAnim != null )
					{
						m_CopySkeletonAnim.AnimationName = Anim_Front;
						m_CopySkeletonAnim.Reset();
					}
                }
            }
		}

		// Restarts from the beginning so each call plays a full step from the new from point.
		m_OMIMove.ResetToBeginning();
		m_OMIMove.PlayForward();	
		if( start )
		{
			// The first marker comes a third of a step later, for example 0.3 seconds for a 0.9
			// second step.
			Invoke("PathLighting", m_OMIMove.duration/3);
		}
	}

	public void Poison( Vector3 wallPos, Vector3 poisonPos ,Vector3 velocity)
	{
		// The poison is parented under GameWorld and built from a Resources prefab.
		GameObject g = NGUITools.AddChild(m_ParentObj, ( GameObject )Resources.Load( "Poison" , typeof ( GameObject )));
		if( g != null )
		{
			Poison poison = g.GetComponent<Poison>();
			poison.SetUpData( wallPos, poisonPos , velocity);
		}
		else
			print("GameObject is null");
	}

	private void GameOver()
	{
		//關閉Tween動畫
		m_OMIMove.enabled = false;

		// Ending the jump restores the normal duration and scale.
		if( m_bIsJump )
			EndJump();
	}

	private void GamePass()
	{
		// Removes the disguise copy and shows the character's own mesh again.
		if( m_CopyGuard != null )
		{
			Destroy( m_CopyGuard );	
			m_CopyGuard = null;
			m_CopySkeletonAnim = null;
			m_MeshRenderer.enabled = true;
		}

	    gameObject.transform.localEulerAngles = new Vector3( transform.localEulerAngles.x, 0 , transform.localEulerAngles.z);
		if( !Anim_Victory.Equals( m_SkeletonAnim.AnimationName ) )
		{
			m_SkeletonAnim.AnimationName = Anim_Victory;
			m_SkeletonAnim.Reset();
		}

		// With the collider off, no later trigger can count as a death after the level is passed.
		if( m_BoxCollider != null )
			m_BoxCollider.enabled = false;

		m_OMIMove.enabled = false;

		if( m_bIsJump )
			EndJump();
	}

	void OnTriggerEnter(Collider other)
	{
		// Jumping ignores every contact; camouflage ignores only Enemy contacts, so traps still
		// kill.
		if( !m_bIsJump )
		{
			if( ( other.gameObject.CompareTag("Enemy") && !m_bIsCamouflage ) || other.gameObject.CompareTag("Trap"))
			{
				if( m_CopyGuard != null )
				{
					Destroy( m_CopyGuard );	
					m_CopyGuard = null;
					m_CopySkeletonAnim = null;
					m_MeshRenderer.enabled = true;
				}
				//關閉Tween動畫
				m_OMIMove.enabled = false;

				GameObject g = GameObject.Find( "GameWorld" );

			    gameObject.transform.localEulerAngles = new Vector3( transform.localEulerAngles.x, 0 , transform.localEulerAngles.z);
				// Turning looping off makes the death animation play once and hold.
				m_SkeletonAnim.loop = false;

				if( !Anim_Dead.Equals( m_SkeletonAnim.AnimationName ) )
				{
					m_SkeletonAnim.AnimationName = Anim_Dead;
					m_SkeletonAnim.Reset();
				}

	            if (m_DieSound != null && DataManager.GetInstance().m_bSoundOn)
	            {
	                m_DieSound.Play();
	            }
				// BroadcastMessage calls GameOver on GameWorld and every one of its children.
				g.BroadcastMessage( "GameOver" );

				
				// Disabling the collider prevents a second death from later contacts.
				if( m_BoxCollider != null )
					m_BoxCollider.enabled = false;
			}

		}
	}

	public void StopMove(){
		m_OMIMove.enabled = false;
		// Also cancels the pending marker so no light appears while stopped.
		CancelInvoke("PathLighting");
	}

	public void ResumeMove(){

		m_OMIMove.enabled = true;

		// Restarts the marker loop; a jump still active is ended here with the same restores as
		// EndJump.
		Invoke("PathLighting", m_OMIMove.duration/3);

		if( m_bIsJump )
		{
			m_bIsJump = false;
			m_OMIMove.duration = m_fSpeed;
			m_OMIScale.enabled = false;
			gameObject.transform.localScale = m_initScale;
		}
	}

	public void StartJump(){
		m_bIsJump = true;
		m_OMIMove.duration = JumpSpeed;
		CancelInvoke("PathLighting");
		m_bJumpTag = false;

		// The grow half lasts JumpSpeed times EffectScript.m_iJumpPath, halved; 0.2 and 4 give 0.4
		// seconds before JumpCallback reverses it.
		m_OMIScale.duration = JumpSpeed * EffectScript.m_iJumpPath / 2;
		m_OMIScale.PlayForward();
		// Resetting after PlayForward makes the grow start from the tween's initial scale.
		m_OMIScale.ResetToBeginning();
		m_OMIScale.enabled = true;
	}

	public void EndJump(){
		m_bIsJump = false;
		m_OMIMove.duration = m_fSpeed;
		Invoke("PathLighting", m_OMIMove.duration/3);
		m_OMIScale.enabled = false;
		gameObject.transform.localScale = m_initScale;
	}

	public void JumpCallback(){

		// Later callbacks within the same jump are ignored.
		if( !m_bJumpTag )
		{
			m_bJumpTag = true;
			m_OMIScale.PlayReverse();
		}
	}

	public void ChangeOutfit( string name , float time)
	{
		// Set even when the prefab fails to load; the timer still clears it.
		m_bIsCamouflage = true;

		if( m_CopyGuard != null )
		{
			Destroy( m_CopyGuard );
			m_CopyGuard = null;
			m_CopySkeletonAnim = null;
		}
		// As a child, the copy follows the character's position.
		m_CopyGuard = NGUITools.AddChild(gameObject, ( GameObject )Resources.Load( name , typeof ( GameObject )));
		if( m_CopyGuard != null )
		{
			m_CopySkeletonAnim = m_CopyGuard.GetComponent<SkeletonAnimation>();
			m_CopyGuard.transform.localEulerAngles = gameObject.transform.localEulerAngles;
			// The copy starts on the same animation so that the swap is not visible.
			m_CopySkeletonAnim.AnimationName = m_SkeletonAnim.AnimationName;
			m_CopySkeletonAnim.Reset();

			m_MeshRenderer.enabled = false;
		}
		// Cancelling the earlier timer gives a repeated disguise its full new duration.
		CancelInvoke("ChangeOutfitBack");
		Invoke("ChangeOutfitBack", time);
	}

	void ChangeOutfitBack()
	{
		m_bIsCamouflage = false;
		if( m_CopyGuard != null )
		{
			Destroy( m_CopyGuard );	
			m_CopyGuard = null;
			m_CopySkeletonAnim = null;
			m_MeshRenderer.enabled = true;
		}
	}

	//亮光點產生
	void PathLighting(){

		// Skips a marker when the tween is still at its start, for example right after a reset.
		if( m_OMIMove.tweenFactor > 0.0f )
		{
			//產生亮光並給予數值
			GameObject obj = NGUITools.AddChild (m_ParentObj, PathLight);
			obj.transform.position = PathLight.transform.position;
			TweenAlpha lightTween = obj.GetComponent<TweenAlpha>();
			if( lightTween != null )
			{
				// Each marker fades over one step's duration.
				lightTween.duration = m_OMIMove.duration;
				lightTween.enabled = true;
			}
		}
		

		// Only an enabled tween keeps the loop alive, so StopMove, GameOver and GamePass all end
		// it.
		if( m_OMIMove.enabled )
			Invoke("PathLighting", m_OMIMove.duration/3);
	}//輸入由上層傳來的亮光
	/// <summary>
	/// Destroys whatever object is passed in, normally a marker that has finished fading.
	/// </summary>
	public void LightDisappear(GameObject obj){
		Destroy (obj);
	}
}
