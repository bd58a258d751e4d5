/*
 * Drives a walking-progress bar and a three-tier rating icon from a step count. Awake caches the
 * bar, the grid size and the three rating icons. Initialized must then run to set the base count,
 * the per-step fill sizes and the digit sprites before ResetCount or Reset are used. The shared
 * static iPathCount holds the current count. Each change to it becomes a fill amount and, when the
 * tier changes, icon scaling tweens.
 */
using UnityEngine;

public class PathCounter : MonoBehaviour {

	/// <summary>
	/// Rating tiers, chosen in this order against cumulative thresholds built from Good and Normal.
	/// </summary>
	public enum PathEvaluate
	{
		GOOD,
		NORMAL,
		BAD	
		
	}
	
	[System.Serializable]	
	public class PathData
	{
		/// <summary>
		/// Number of steps in this tier's band; for Good and Normal it is also truncated to int for
		/// the tier thresholds.
		/// </summary>
		public float PathCount;
		/// <summary>
		/// Parsed as an integer for the two-digit sprite label; a value that does not parse shows
		/// as 00.
		/// </summary>
		public string LabelText;		
	}
	
	public PathData Good;
	public PathData Normal;
	public PathData Bad;
	
	
	/// <summary>
	/// Static, so the count outlives this instance, which Initialized uses to continue a sub-stage.
	/// </summary>
	public static int iPathCount;
	/// <summary>
	/// Count that ResetCount adds to and Reset returns to.
	/// </summary>
	int m_iBasePathCount;
	
	UITexture m_WalkingBar;
	int m_iTotalPathCount;
	/// <summary>
	/// Fill added per step in each band; each band totals one third of the bar.
	/// </summary>
	float m_fGoodDx;
	float m_fNormalDx;
	float m_fBadDx;
	
	PathEvaluate m_ePathState;
	GameObject m_GoodObject;
	GameObject m_NormalObject;
	GameObject m_BadObject;
	TweenScale m_GoodTweenScale;
	TweenScale m_NormalTweenScale;
	TweenScale m_BadTweenScale;
	
	// Use this for initialization
	void Awake () 
	{
		m_WalkingBar = GameObject.Find("PathWalkingBar").GetComponent<UITexture>();
		GameObject PathCollector = GameObject.Find("PathCollector");
		if (PathCollector != null)
		{
			PathController PathControl = PathCollector.GetComponent<PathController>();
			if (PathControl != null)
			{
				// Grid cell count; it stays 0 if the collector or controller is missing, which
				// makes the Bad band fall back to Bad.PathCount.
				m_iTotalPathCount = PathControl.MaxRow * PathControl.MaxColumn;
			}	
		}
		m_GoodObject = GameObject.Find("Good");
		if (m_GoodObject != null)
		{
			m_GoodTweenScale = m_GoodObject.GetComponent<TweenScale>();			
		}
		
		m_NormalObject = GameObject.Find("Normal");
		if (m_NormalObject != null)
		{
			m_NormalTweenScale = m_NormalObject.GetComponent<TweenScale>();			
		}
		
		m_BadObject = GameObject.Find("Bad");
		if (m_BadObject != null)
		{
			m_BadTweenScale = m_BadObject.GetComponent<TweenScale>();			
		}	
		
		// Tweens play only when the tier differs from this, so a first GOOD evaluation starts no
		// animation.
		m_ePathState = PathEvaluate.GOOD;
	}	

	public void Initialized()
	{		
		// With no sub-stage name the count restarts at zero; otherwise the current static count
		// becomes the base and counting continues from it.
		if (string.IsNullOrEmpty(DataManager.GetInstance().m_SubStageName))
		{
			m_iBasePathCount = 0;		
		}
		else
		{
			m_iBasePathCount = iPathCount;
		}
		
		iPathCount = m_iBasePathCount;
		
		m_fGoodDx = 1.0f/3.0f / Good.PathCount;
		m_fNormalDx = 1.0f/3.0f / Normal.PathCount;
		// Bad spreads its third over the cells left after Good and Normal: 25 cells with Good 10
		// and Normal 5 gives 10 bad steps of 1/30, beside Good steps of 1/30 and Normal steps of
		// 1/15.
		int dx = m_iTotalPathCount - (int)Good.PathCount - (int)Normal.PathCount;
		m_fBadDx = 1.0f/3.0f / ((dx>0)?dx:Bad.PathCount);
		
		int GoodCount = 0;
		int NormalCount = 0;
		int BadCount = 0;
		int.TryParse(Good.LabelText, out GoodCount);
		int.TryParse(Normal.LabelText, out NormalCount);
		int.TryParse(Bad.LabelText, out BadCount);
		SetPathWord("G1", "G2", GoodCount);
		SetPathWord("N1", "N2", NormalCount);
		SetPathWord("B1", "B2", BadCount);		
		ResetArrowPosition();
	}
	
	void SetPathWord(string dig1, string dig2, int num)
	{
		// Splits into tens and units, so 12 shows sprites 1 and 2; a missing object or sprite
		// leaves that digit unchanged.
		int dig1_num = num / 10;		
		int dig2_num = num % 10;
		
		GameObject dig1_obj = GameObject.Find(dig1);
		if (dig1_obj != null)
		{
			UISprite dig1_Sprite = dig1_obj.GetComponent<UISprite>();
			if (dig1_Sprite != null)
			{
				dig1_Sprite.spriteName = "walking_number_" + dig1_num;
			}
		}
		
		GameObject dig2_obj = GameObject.Find(dig2);
		if (dig2_obj != null)
		{
			UISprite dig2_Sprite = dig2_obj.GetComponent<UISprite>();
			if (dig2_Sprite != null)
			{
				dig2_Sprite.spriteName = "walking_number_" + dig2_num;
			}
		}
	}
	
	public void ResetCount(int num)
	{
		iPathCount = m_iBasePathCount + num;	
		ResetArrowPosition();
	}
	
	void ResetArrowPosition()
	{
		float fFillAmount = 0.0f;
		// Each counted step adds its own band's increment; with Good 10 and Normal 5, a count of
		// 12 fills 10/30 + 2/15.
		for (int i = 1; i <= iPathCount; ++i)
		{
			if (i <= Good.PathCount)
			{	
				fFillAmount += m_fGoodDx;				
			}
			else if (i <= Good.PathCount + Normal.PathCount)
			{
				fFillAmount += m_fNormalDx;
			}
			else
			{
				fFillAmount += m_fBadDx;
			}
		}	
		
		SetTweenScale();
		m_WalkingBar.fillAmount = fFillAmount;
	}
	
	void SetTweenScale()
	{
		// Repeated updates within the same tier leave the icons alone.
		PathEvaluate ePathState = GetPathEvaluate();
		if (ePathState.Equals(m_ePathState) == false)
		{
			m_ePathState = ePathState;
			if (m_ePathState.Equals(PathEvaluate.GOOD))
			{
				ChangePathAnim(ref m_GoodObject, ref m_GoodTweenScale,
				               ref m_NormalObject, ref m_NormalTweenScale,
				               ref m_BadObject, ref m_BadTweenScale);
			}
			else if (m_ePathState.Equals(PathEvaluate.NORMAL))
			{
				ChangePathAnim(ref m_NormalObject, ref m_NormalTweenScale,
				               ref m_GoodObject, ref m_GoodTweenScale,
				               ref m_BadObject, ref m_BadTweenScale);
			}
			else
			{
				ChangePathAnim(ref m_BadObject, ref m_BadTweenScale,
				               ref m_NormalObject, ref m_NormalTweenScale,
				               ref m_GoodObject, ref m_GoodTweenScale);
			}
		}
	}
	
	void ChangePathAnim(ref GameObject bigObj, ref TweenScale bigAnim,
		                ref GameObject sObj1, ref TweenScale sAnim1,
		                ref GameObject sObj2, ref TweenScale sAnim2)
	{
		// The current tier's icon grows from 0.7 to full size and the other two shrink to 0.7; an
		// icon already at its target scale is not replayed.
		if (bigObj.transform.localScale.Equals(Vector3.one) == false)
		{
			bigAnim.from = new Vector3(0.7f, 0.7f, 0.7f);
			bigAnim.to = Vector3.one;
			bigAnim.ResetToBeginning();
			bigAnim.PlayForward();	
		}
		if (sObj1.transform.localScale.Equals(new Vector3(0.7f, 0.7f, 0.7f)) == false)
		{
			sAnim1.from = Vector3.one;
			sAnim1.to = new Vector3(0.7f, 0.7f, 0.7f);
			sAnim1.ResetToBeginning();
			sAnim1.PlayForward();	
		}
		if (sObj2.transform.localScale.Equals(new Vector3(0.7f, 0.7f, 0.7f)) == false)
		{
			sAnim2.from = Vector3.one;
			sAnim2.to = new Vector3(0.7f, 0.7f, 0.7f);
			sAnim2.ResetToBeginning();
			sAnim2.PlayForward();			
		}
	}
	
	public void Reset()
	{
		iPathCount = m_iBasePathCount;		
		ResetArrowPosition();
	}
	
	public PathEvaluate GetPathEvaluate()
	{
		// Thresholds are inclusive: with Good 10 and Normal 5, counts up to 10 are GOOD, 11 to 15
		// NORMAL, and 16 or more BAD.
		if (iPathCount <= (int)Good.PathCount)
		{
			return PathEvaluate.GOOD;
		}
		else if (iPathCount <= (int)Good.PathCount + (int)Normal.PathCount)
		{
			return PathEvaluate.NORMAL;
		}
		return PathEvaluate.BAD;
	}
}
