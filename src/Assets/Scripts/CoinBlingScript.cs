/*
 * Plays a coin sparkle on this object's own sprite. TurnOn shows the sprite and replays an alpha
 * tween from 0.2 to 1 and a scale tween from 0.5 to 1. TurnOff hides the sprite and disables both
 * tweens. A missing component is simply skipped.
 */
using UnityEngine;

public class CoinBlingScript : MonoBehaviour {
	private UISprite m_ItemSprite;

	private TweenScale m_TweenScale;
	private TweenAlpha m_TweenAlpha;
	void Awake()
	{
		m_ItemSprite = GetComponent<UISprite>();
		m_TweenScale = GetComponent<TweenScale>();
		m_TweenAlpha = GetComponent<TweenAlpha>();
	}

	public void TurnOn()
	{
		if(m_ItemSprite != null)
		{
			m_ItemSprite.enabled = true;
		}
		
		if(m_TweenAlpha != null)
		{
			m_TweenAlpha.from = 0.2f;
			m_TweenAlpha.to = 1f;
			// Resetting before each play makes every TurnOn restart from 0.2 alpha, even if the
			// tween has finished or is still running.
			m_TweenAlpha.ResetToBeginning();
			m_TweenAlpha.PlayForward();
		}
		
		if(m_TweenScale != null)
		{
			m_TweenScale.from = new Vector3(0.5f, 0.5f, 0.5f);
			m_TweenScale.to = Vector3.one;
			m_TweenScale.ResetToBeginning();
			m_TweenScale.PlayForward();
		}
	}

	public void TurnOff()
	{
		if(m_ItemSprite != null)
		{
			m_ItemSprite.enabled = false;
		}
		
		if(m_TweenAlpha != null)
		{
			m_TweenAlpha.enabled = false;
		}
		
		if(m_TweenScale != null)
		{
			m_TweenScale.enabled = false;
		}
	}
}
