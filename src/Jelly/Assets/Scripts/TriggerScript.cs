/*
 * Drives level objects that react to the player. The private TriggerEnter and TriggerExit swap the
 * texture, play the sound and toggle the show and hide lists in opposite directions, while Unity's
 * OnTriggerEnter handles Player-tagged colliders by running each BumpIntoData entry according to
 * its type. Sound plays only while DataManager reports sound on, and Start syncs the star
 * decoration to HaveStars.
 */
using UnityEngine;

public class TriggerScript : MonoBehaviour {
	
	public GameObject Stars;
	
	public GameObject[] GameObjectsTriggerShow;
	public GameObject[] GameObjectsTriggerHide;
	public BumpIntoData[] BumpIntoDatas;
	
	public bool HaveStars=false;
	
	public Texture DefaultTexture {
		get {
			return m_DefaultTexture;
		}
		
		set {
			m_DefaultTexture=value;
		}
	}
	
	public Texture TriggerTexture;
	
	private Texture m_DefaultTexture;
	
	private AudioSource m_AudioSource;

	private UITexture m_Texture;

	// Use this for initialization
	void Awake () {
		m_AudioSource=GetComponent<AudioSource>();
		m_Texture=GetComponent<UITexture>();
	}
	
	void Start() {
		SetStars();
	}
	
	public void SetStars() {
		Stars.SetActive(HaveStars);
	}
	
	public void SetSoundClip(AudioClip clip) {
		m_AudioSource.clip=clip;
	}
	
	/// <summary>
	/// This is not a built-in Unity callback, so it runs only when called or messaged by name; the
	/// texture and sound change only if at least one of the two lists has entries.
	/// </summary>
	void TriggerEnter() {
		
		if((GameObjectsTriggerShow!=null && GameObjectsTriggerShow.Length>0)||
			(GameObjectsTriggerHide!=null && GameObjectsTriggerHide.Length>0)) {
				
			if(TriggerTexture!=null && m_Texture!=null) {
				m_Texture.mainTexture=TriggerTexture;
			}
			
			if(m_AudioSource!=null && DataManager.GetInstance().m_bSoundOn) {
				m_AudioSource.Play();
			}
			
		}
		
		if(GameObjectsTriggerShow!=null && GameObjectsTriggerShow.Length>0) {
			for(int i=0;i<GameObjectsTriggerShow.Length;i++) {
				GameObjectsTriggerShow[i].SetActive(true);
			}
		}
		
		if(GameObjectsTriggerHide!=null && GameObjectsTriggerHide.Length>0) {
			for(int i=0;i<GameObjectsTriggerHide.Length;i++) {
				GameObjectsTriggerHide[i].SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Mirror of TriggerEnter: it restores DefaultTexture, which stays null and leaves the texture
	/// unchanged unless something sets the property, and it plays the same sound again.
	/// </summary>
	void TriggerExit() {
		
		if((GameObjectsTriggerShow!=null && GameObjectsTriggerShow.Length>0)||
			(GameObjectsTriggerHide!=null && GameObjectsTriggerHide.Length>0)) {
			
			if(DefaultTexture!=null && m_Texture!=null) {
				m_Texture.mainTexture=DefaultTexture;
			}
			
			if(m_AudioSource!=null && DataManager.GetInstance().m_bSoundOn) {
				m_AudioSource.Play();
			}
			
		}
		
		if(GameObjectsTriggerShow!=null && GameObjectsTriggerShow.Length>0) {
			for(int i=0;i<GameObjectsTriggerShow.Length;i++) {
				GameObjectsTriggerShow[i].SetActive(false);
			}
		}
		
		if(GameObjectsTriggerHide!=null && GameObjectsTriggerHide.Length>0) {
			for(int i=0;i<GameObjectsTriggerHide.Length;i++) {
				GameObjectsTriggerHide[i].SetActive(true);
			}
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if(other.gameObject.CompareTag("Player")) {
			
			// Sound and texture change only when there are entries to run, and nothing in this
			// method resets the texture afterwards.
			if(BumpIntoDatas!=null && BumpIntoDatas.Length>0) {
				
				if(m_AudioSource!=null && DataManager.GetInstance().m_bSoundOn) {
					m_AudioSource.Play();
				}
				
				// Change the trigger texture
				if(TriggerTexture!=null && m_Texture!=null) {
					m_Texture.mainTexture=TriggerTexture;
				}
				
				for(int i=0;i<BumpIntoDatas.Length;i++) {
					
					if(BumpIntoDatas[i].GameObj!=null) {
						
						// Type 1
						if((BumpIntoDatas[i].Type)==1) {
							// show the game object
							BumpIntoDatas[i].GameObj.SetActive(BumpIntoDatas[i].ShowOrActivate);
						}
							
						if((BumpIntoDatas[i].Type)==2) {
							// play the animation
							TweenTransform tw=BumpIntoDatas[i].GameObj.GetComponent<TweenTransform>();
							if(tw==null) {
								// The tween is added on first use, and ResetToBeginning before
								// PlayForward replays it from the start on every bump, over
								// Duration seconds toward Position.
								tw=BumpIntoDatas[i].GameObj.AddComponent<TweenTransform>();
							}
							tw.from=BumpIntoDatas[i].GameObj.transform;
							tw.to=BumpIntoDatas[i].Position;
							tw.ignoreTimeScale=false;
							tw.duration=BumpIntoDatas[i].Duration;
							tw.style=UITweener.Style.Once;
							tw.ResetToBeginning();
							tw.PlayForward();
						}
							
						if((BumpIntoDatas[i].Type)==3) {
							// activate the game object
							TweenPosition tp=BumpIntoDatas[i].GameObj.GetComponent<TweenPosition>();
							// Only enemies that already carry a TweenPosition are advanced; other
							// objects given type 3 are ignored.
							if(tp!=null && BumpIntoDatas[i].GameObj.CompareTag("Enemy")) {
								EnemyScript es=BumpIntoDatas[i].GameObj.GetComponent<EnemyScript>();
								if(es!=null) {
									es.NextAnim();
									es.PathLighting();
								}
							}
						}
						
						// for traps type
						if((BumpIntoDatas[i].Type)==4) {
							TrapScript ts=BumpIntoDatas[i].GameObj.GetComponent<TrapScript>();
							if(ts!=null) {
								// ShowOrActivate picks between activating and deactivating the
								// trap.
								if(BumpIntoDatas[i].ShowOrActivate) {
									ts.Activate();
								} else {
									ts.Deaceivate();
								}
							}
						}
						
					}
					
				}
			}
			
		}
	}
	
	/// <summary>
	/// Serializable so arrays of these entries can be filled in the Inspector; types outside 1 to 4
	/// match no branch and do nothing.
	/// </summary>
	[System.Serializable]
	public class BumpIntoData {
		public GameObject GameObj;
		public int Type=3; // 1-Appear 2-Animate 3-Activate 4-Activate for traps
		public bool ShowOrActivate=true;
		public Transform Position;
		public int Duration=1;
	}
}
