/*
 * Runs a countdown shown as two digit sprites, pauses and resumes it, and broadcasts GameOver to
 * GameWorld when it shows zero. The static iGameTime holds the elapsed whole seconds, so
 * Accumulate can rebuild the remaining time from it.
 */
using UnityEngine;

public class TimeController : MonoBehaviour {
	
	public int GameTime=30;
	public static int iGameTime;

	private bool m_bIsRunning=false;
	private float m_fGameTime=0f;
	
	private UISprite m_Sprite1;
	private UISprite m_Sprite2;
	
	private int m_iCountDown=0;
	
	void Awake() {
		m_iCountDown=0;
		m_bIsRunning=false;
		m_Sprite1=GameObject.Find("Digit1").GetComponent<UISprite>();
		m_Sprite2=GameObject.Find("Digit2").GetComponent<UISprite>();
	}
	
	public void Initialized () {
		
		m_fGameTime=GameTime;
		
		iGameTime=GameTime;
		
		SetTheDigit(GameTime);
		
	}
	
	public void Accumulate() {
		// With GameTime 30 and iGameTime 12, this restores 18 seconds remaining.
		m_fGameTime=GameTime-iGameTime;
		SetTheDigit((int)m_fGameTime);
	}
	
	private void GameStart() {
		m_bIsRunning=true;
	}
	
	private void FixedUpdate() {
		if(m_bIsRunning&&m_fGameTime>=0) {
			m_fGameTime-=Time.deltaTime;
			// With less than one second left, the value already truncates to 0, which fires
			// GameOver through SetTheDigit.
			int iTime=m_fGameTime<=0?0:(int)m_fGameTime;
			
			iGameTime=GameTime-iTime;
			
			this.SetTheDigit(iTime);
		}
	}
	
	void SetTheDigit(int num) {
		
		m_iCountDown=num;
		
		int iTens=m_iCountDown/10;
		int iOnes=m_iCountDown%10;
		
		m_Sprite1.spriteName="time_number_"+iTens;
		m_Sprite2.spriteName="time_number_"+iOnes;
		
		if(m_iCountDown==0) {
			GameObject gw=GameObject.Find("GameWorld");
			gw.BroadcastMessage("GameOver");
		}
		
	}
	
	public void TimeStop(float time) {
		
		if(m_iCountDown<=0) {
			return;
		}
		
		m_bIsRunning=false;
		// Cancelling first makes repeated stops restart the wait from the latest call instead of
		// resuming at the earliest one.
		this.CancelInvoke("TimeResume");
		this.Invoke("TimeResume",time);
	}
	
	private void TimeResume() {
		
		if(GameController.m_eGameState.Equals(GameController.GameState.GAME_END)) {
			return;
		}
		
		m_bIsRunning=true;
	}
	
	private void GameOver() {
		m_bIsRunning=false;
	}
	
	private void GamePass() {
		m_bIsRunning=false;
	}
}
