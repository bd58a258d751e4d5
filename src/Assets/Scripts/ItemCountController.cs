/*
 * Shows a zero-padded, capped item count and opens the store popup. ResetCount clamps the count at
 * LimitCount and hides the store button once that limit is reached. GoToCoinStore and
 * GoToDiamondStore show the loading screen tagged "Loading", then load PopUpStore asynchronously
 * under GameWorld.
 */
using UnityEngine;
using System.Collections;

public class ItemCountController : MonoBehaviour {

	public UILabel TextLabel;
	public GameObject StoreButton;
	public int LimitCount = 999999;

	private string m_strFormat;
	private LoadingScript m_LoadingScript;

	// Use this for initialization
	void Awake () {
		// Builds one "0" per digit of LimitCount. With 999999 the format is "000000", so a count
		// of 42 displays as "000042".
		System.Text.StringBuilder srt = new System.Text.StringBuilder();
		for(int i = 0;i < LimitCount.ToString().Length;i++)
		{
			srt.Append("0");
		}
		m_strFormat = srt.ToString();

		
		GameObject LoadingObj = GameObject.FindGameObjectWithTag("Loading");
		if(LoadingObj != null)
		{
			m_LoadingScript = LoadingObj.GetComponent<LoadingScript>();
		}
	}

	public void ResetCount(int count)
	{
		// With no StoreButton assigned, the label is not updated either.
		if(StoreButton != null)
		{
			int setCounting = count;
			// A count at or above the limit displays as LimitCount itself.
			if(count >= LimitCount)
			{
				StoreButton.SetActive(false);
				setCounting = LimitCount;
			}
			else
			{
				StoreButton.SetActive(true);
			}
			
			ParseCountToString(setCounting);
		}
	}
	
	private void ParseCountToString(int number)
	{
		if(TextLabel != null)
		{
			string parsedString = number.ToString(m_strFormat);
			TextLabel.text = parsedString;
		}
	}
	
	public void GoToCoinStore()
	{
		if(m_LoadingScript != null)
		{
			m_LoadingScript.UpdateProgressBar(0f);
			m_LoadingScript.SetVisibility(true);
		}
		StartCoroutine(ShowStore(0));
	}
	
	IEnumerator ShowStore(int idx)
	{
		ResourceRequest rr = Resources.LoadAsync("PopUpStore", typeof(GameObject));
		yield return rr;
		
		if(rr != null)
		{
			GameObject parent = GameObject.Find("GameWorld");
			GameObject GameObj = NGUITools.AddChild(parent, rr.asset as GameObject);
			PopUpStoreScript script = GameObj.GetComponent<PopUpStoreScript>();
			if(script != null)
			{
				// idx 0 opens the coin page and any other value opens the diamond page.
				script.SetInformation((idx==0?PopUpStoreScript.POPUPTYPE.TYPE_STORE_COIN:PopUpStoreScript.POPUPTYPE.TYPE_STORE_DIAMOND), -1);
			}
		}
	}
	
	public void GoToDiamondStore()
	{
		if(m_LoadingScript != null)
		{
			m_LoadingScript.UpdateProgressBar(0f);
			m_LoadingScript.SetVisibility(true);
		}
		StartCoroutine(ShowStore(1));
	}
}
