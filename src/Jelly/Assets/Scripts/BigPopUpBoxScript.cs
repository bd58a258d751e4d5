using UnityEngine;

public class BigPopUpBoxScript : MonoBehaviour {
	
	public enum BOXTYPE {
		BOXTYPE_SERVICE=0,
		BOXTYPE_COPYRIGHT=1
	}
	
	public UIScrollView ScrollView;
	public UITexture TitleTexture;
	public UILabel ContentLabel;
	public UILabel AlertLabel;
	public GameObject ServiceControl;
	public GameObject CopyRightControl;
	public UILabel VersionLabel;

	public AudioSource PopUpSound;
	
	private IPopUpBoxCallback m_CalFunc;
	
	void Awake() {

		if(PopUpSound!=null && DataManager.GetInstance().m_bSoundOn) {
			PopUpSound.Play();
		}
		
	}
	
	// Use this for initialization
	public void InitialType(BOXTYPE type,IPopUpBoxCallback callback = null) {
		
		// With a null callback, the left and right buttons do nothing.
		m_CalFunc=callback;
		
		LocaleChangeTexture locale=null;
		
		if(TitleTexture!=null) {
			locale=TitleTexture.GetComponent<LocaleChangeTexture>();
		}
		
		// Equals on the boxed enum compares values. Any other value sets no text and hides neither
		// control group.
		if(BOXTYPE.BOXTYPE_SERVICE.Equals(type)) {
			if(locale!=null) {
				locale.key="service";
				locale.OnLocalize();
			}
			
			if(ContentLabel!=null) {
				ContentLabel.text=Localization.Get("ServiceAgreementContent");
			}
			
			if(AlertLabel!=null) {
				AlertLabel.text=Localization.Get("ServiceAgreementAlert");
			}
			
			if(CopyRightControl!=null) {
				CopyRightControl.SetActive(false);
			}
			
		} else if(BOXTYPE.BOXTYPE_COPYRIGHT.Equals(type)) {
			if(locale!=null) {
				locale.key="copyright";
				locale.OnLocalize();
			}
			
			if(ContentLabel!=null) {
				ContentLabel.text=Localization.Get("CopyrightContent");
			}
			
			if(VersionLabel!=null) {
				VersionLabel.text="version "+DataManager.GetInstance().m_strVersion;
			}
			
			if(ServiceControl!=null) {
				ServiceControl.SetActive(false);
			}
		}
		
		// Setting the pivot to Top before ResetPosition puts the start of the long text at the top
		// of the view.
		if(ScrollView!=null) {
			ScrollView.contentPivot=UIWidget.Pivot.Top;
			ScrollView.ResetPosition();
		}
	}
	
	public void RightButtonOnClick() {
		if(m_CalFunc!=null) {
			m_CalFunc.PopUpBoxRightButtonCallback();
		}
	}
	
	public void LeftButtonOnClick() {
		if(m_CalFunc!=null) {
			m_CalFunc.PopUpBoxLeftButtonCallback();
		}
	}
	
	/// <summary>
	/// Closes the box without calling the callback.
	/// </summary>
	public void CenterButtonOnClick() {
		Destroy(gameObject);
	}
	
}
