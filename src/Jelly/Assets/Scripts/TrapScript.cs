/*
 * A trap that blinks between active and inactive by toggling its BoxCollider and swapping textures
 * every Speed seconds through Invoke. Initialized starts the loop, either at once or after one
 * delay, and Deaceivate stops it in the inactive state.
 */
using UnityEngine;

public class TrapScript : MonoBehaviour {

	public Texture ActivateTexture;
	
	/// <summary>
	/// Write-only, so the inactive texture can only be set from outside.
	/// </summary>
	public Texture DeactivateTexture {
		set {
			m_DeactivateTexture=value;
		}
	}
	
	public float Speed;
	public bool IsActivateFirst=false;
	
	private UITexture m_Texture;
	private Texture m_DeactivateTexture;
	
	private BoxCollider m_BoxCollider;

	// Use this for initialization
	void Awake () {
		m_Texture=GetComponent<UITexture>();
		m_BoxCollider=GetComponent<BoxCollider>();
	}
	
	public void Initialized() {
		
		if(IsActivateFirst) {
			Activate();
		} else {
			this.Invoke("ChangeTexture",this.Speed);
		}
		
	}
	
	public void Activate() {
		ChangeTexture();
	}
	
	public void Deaceivate() {
		m_BoxCollider.enabled=false;
		m_Texture.mainTexture=m_DeactivateTexture;
		this.CancelInvoke("ChangeTexture");
	}
	
	void ChangeTexture() {
		
		// The collider's enabled flag is the trap's state: if it is enabled, the trap switches off
		// now. The call then reschedules itself, so the cycle runs until CancelInvoke.
		if(m_BoxCollider.enabled) {
			m_Texture.mainTexture=m_DeactivateTexture;
		} else {
			m_Texture.mainTexture=ActivateTexture;
		}
		
		m_BoxCollider.enabled=!m_BoxCollider.enabled;
		this.Invoke("ChangeTexture",this.Speed);
		
	}
}
