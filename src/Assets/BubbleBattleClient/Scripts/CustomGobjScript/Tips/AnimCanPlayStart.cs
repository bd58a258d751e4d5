/*
 * Holds a flag that Awake sets to true and that other code reads or changes through CanPlayStart.
 */
using UnityEngine;

public class AnimCanPlayStart : MonoBehaviour {

	private bool m_bCanPlayStart = false;
	

	void Awake ()
	{
		m_bCanPlayStart = true;
	}

	public bool CanPlayStart
	{
		get
		{
			return m_bCanPlayStart;
		}
		set
		{
			m_bCanPlayStart = value;
		}
	}
}
