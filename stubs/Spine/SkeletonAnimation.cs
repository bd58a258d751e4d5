// Stand-in for spine-unity's SkeletonAnimation (a skeleton animation renderer): keeps and prints the
// animation it is given; Reset has nothing to start over, as nothing is drawn.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
	public bool loop;

	private string m_strAnimationName;

	public string AnimationName
	{
		get { return m_strAnimationName; }
		set
		{
			if (m_strAnimationName != value)
			{
				Debug.Log(gameObject.name + " plays " + value + (loop ? " (loop)" : string.Empty));
			}
			m_strAnimationName = value;
		}
	}

	public void Reset()
	{
	}
}
