// Stand-in for NGUI's (3.x) controls and helpers: UIButton (sprites by state, isEnabled; a tap, the OnClick
// message, runs its onClick list as the view wires it), UIPanel, UIScrollView,
// UIGrid (lays its children out in cells), SpringPanel (moves a panel toward a place over frames), UICamera,
// RealTime and NGUITools.AddChild (a copy of a prefab under a parent).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public string m_NormalSprite;
	public string m_DisabledSprite;
	bool m_IsEnabled = true;

	public string normalSprite
	{
		get { return m_NormalSprite; }
		set
		{
			m_NormalSprite = value;
			if (m_IsEnabled)
			{
				SetSprite(value);
			}
		}
	}

	public string disabledSprite
	{
		get { return m_DisabledSprite; }
		set { m_DisabledSprite = value; }
	}

	// A disabled button takes no clicks (its collider is off) and shows its disabled sprite.
	public bool isEnabled
	{
		get { return m_IsEnabled && enabled; }
		set
		{
			m_IsEnabled = value;
			Collider collider = GetComponent<Collider>();
			if (collider != null)
			{
				collider.enabled = value;
			}
			SetSprite(value ? m_NormalSprite : m_DisabledSprite);
		}
	}

	public List<EventDelegate> onClick = new List<EventDelegate>();

	// What the camera sends to the tapped button: an enabled button runs what its view wires.
	void OnClick()
	{
		if (isEnabled)
		{
			foreach (EventDelegate click in onClick.ToArray())
			{
				click.Execute(null);
			}
		}
	}

	void SetSprite(string sprite)
	{
		UISprite target = GetComponent<UISprite>();
		if (target != null && !string.IsNullOrEmpty(sprite))
		{
			target.spriteName = sprite;
		}
	}
}

public class UIPanel : MonoBehaviour
{
	public int m_Depth;
	public int m_SortingOrder;
	public Vector2 m_ClipOffset;

	public int depth
	{
		get { return m_Depth; }
		set { m_Depth = value; }
	}

	public int sortingOrder
	{
		get { return m_SortingOrder; }
		set { m_SortingOrder = value; }
	}

	public Vector2 clipOffset
	{
		get { return m_ClipOffset; }
		set { m_ClipOffset = value; }
	}

	public Transform cachedTransform
	{
		get { return transform; }
	}
}

public class UIScrollView : MonoBehaviour
{
	public UIWidget.Pivot m_ContentPivot = UIWidget.Pivot.TopLeft;

	public UIWidget.Pivot contentPivot
	{
		get { return m_ContentPivot; }
		set { m_ContentPivot = value; }
	}

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	// Back to the start: the panel at its place, nothing scrolled.
	public void ResetPosition()
	{
		transform.localPosition = Vector3.zero;
		UIPanel target = panel;
		if (target != null)
		{
			target.clipOffset = new Vector2(0f, 0f);
		}
	}
}

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	// The active children, in order, one per cell: along a row (or column) of maxPerLine, then the next one.
	public void Reposition()
	{
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			int along = maxPerLine > 0 ? index % maxPerLine : index;
			int across = maxPerLine > 0 ? index / maxPerLine : 0;
			float z = child.localPosition.z;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * along, -cellHeight * across, z)
				: new Vector3(cellWidth * across, -cellHeight * along, z);
			index++;
		}
	}
}

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	// Starts moving the panel's object toward a local position; the panel's clip offset follows.
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel spring = go.GetComponent<SpringPanel>();
		if (spring == null)
		{
			spring = go.AddComponent<SpringPanel>();
		}
		spring.target = pos;
		spring.strength = strength;
		spring.enabled = true;
		return spring;
	}

	void Update()
	{
		Vector3 before = transform.localPosition;
		float step = 1f - (float)Math.Exp(-strength * RealTime.deltaTime);
		Vector3 after = before + (target - before) * step;
		if ((target - after).magnitude < 0.01f)
		{
			after = target;
			enabled = false;
		}
		transform.localPosition = after;
		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
		{
			Vector3 moved = after - before;
			panel.clipOffset = new Vector2(panel.clipOffset.x - moved.x, panel.clipOffset.y - moved.y);
		}
	}
}

public class UICamera : MonoBehaviour
{
	static Camera m_CurrentCamera;

	// The camera of the last touch: a plain one unless the host sets another.
	public static Camera currentCamera
	{
		get
		{
			if (m_CurrentCamera == null)
			{
				m_CurrentCamera = new Camera();
			}
			return m_CurrentCamera;
		}
		set { m_CurrentCamera = value; }
	}
}

public static class RealTime
{
	// The frame's time, not scaled by Time.timeScale.
	public static float deltaTime
	{
		get { return EngineHost.FrameTime; }
	}
}

public static class NGUITools
{
	// A copy of the prefab (named as Instantiate names it, "<name>(Clone)") under the parent, at its place with scale one.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localEulerAngles = Vector3.zero;
			t.localScale = Vector3.one;
		}
		return go;
	}
}
