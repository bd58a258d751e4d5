/*
 * Runs a scale bounce in steps on this object's TweenScale. StartRecover replays whatever range is
 * currently set, and each AnimFinished call loads the next range through m_iPlayIdx.
 */
using UnityEngine;

public class EnergyRecoverScript : MonoBehaviour {
	private int m_iPlayIdx;
	private TweenScale m_TweenScale;

	void Awake()
	{
		m_iPlayIdx = 0;
		m_TweenScale = GetComponent<TweenScale>();
	}
	
	public void StartRecover()
	{
		if(m_TweenScale != null)
		{
			m_TweenScale.ResetToBeginning();
			m_TweenScale.PlayForward();
		}
	}

	public void AnimFinished()
	{
		if(m_TweenScale != null)
		{
			// Call 1 plays 1.5 to 0.8, and call 2 plays 0.8 to 1.0. Call 3 stores 0 to 1.5 for the
			// next StartRecover, resets the index and disables the tween without playing it.
			if(m_iPlayIdx == 0)
			{
				m_TweenScale.from = new Vector3(1.5f, 1.5f, 1.5f);
				m_TweenScale.to = new Vector3(0.8f, 0.8f, 0.8f);
				
				m_iPlayIdx += 1;
				m_TweenScale.ResetToBeginning();
				m_TweenScale.PlayForward();
			}
			else if(m_iPlayIdx == 1)
			{
				m_TweenScale.from = new Vector3(0.8f, 0.8f, 0.8f);
				m_TweenScale.to = new Vector3(1.0f, 1.0f, 1.0f);
				
				m_iPlayIdx += 1;
				m_TweenScale.ResetToBeginning();
				m_TweenScale.PlayForward();
			}
			else if(m_iPlayIdx == 2)
			{
				m_TweenScale.from = new Vector3(0.0f, 0.0f, 0.0f);
				m_TweenScale.to = new Vector3(1.5f, 1.5f, 1.5f);
				
				m_iPlayIdx = 0;
				m_TweenScale.enabled = false;
			}
		}
	}
}
