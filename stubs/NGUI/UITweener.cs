// Stand-in for NGUI's (3.x) tweens: UITweener runs each frame while enabled (EngineHost's tween step): after
// its delay, tweenFactor goes from 0 to 1 over duration (Once, Loop or PingPong; PlayReverse runs it back);
// a Once tween that ends disables itself and calls its onFinished list (EventDelegate: a method of a target
// script, given the tween when it takes one, or the objects its view sets as parameters). TweenPosition,
// TweenScale, TweenRotation (local Vector3s), TweenAlpha (the alpha of the widget on the same object) and
// TweenTransform (from one Transform to another).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	[Serializable]
	public class Parameter
	{
		public UnityEngine.Object obj;
	}

	public MonoBehaviour target;
	public string methodName;
	public Parameter[] parameters;

	// Calls the target's method (public or private); one that takes a parameter is given the view's parameter
	// objects when it sets them, else the tween.
	public void Execute(UITweener tween)
	{
		if (target == null || string.IsNullOrEmpty(methodName))
		{
			return;
		}
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (method.Name != methodName)
				{
					continue;
				}
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 0)
				{
					method.Invoke(target, null);
					return;
				}
				if (this.parameters != null && this.parameters.Length == parameters.Length)
				{
					method.Invoke(target, Array.ConvertAll(this.parameters, p => (object)p.obj));
					return;
				}
				if (parameters.Length == 1 && parameters[0].ParameterType.IsInstanceOfType(tween))
				{
					method.Invoke(target, new object[] { tween });
					return;
				}
			}
		}
		Debug.Log("[ngui] " + target.GetType().Name + " has no method " + methodName);
	}
}

public abstract class UITweener : MonoBehaviour, ITweenStep
{
	public enum Style
	{
		Once,
		Loop,
		PingPong
	}

	public Style style = Style.Once;
	public float duration = 1f;
	public float delay;
	public bool ignoreTimeScale = true;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float m_Factor;
	float m_Direction = 1f;
	bool m_Started;
	float m_DelayLeft;

	public float tweenFactor
	{
		get { return m_Factor; }
		set { m_Factor = Math.Max(0f, Math.Min(1f, value)); }
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	void Play(bool forward)
	{
		m_Direction = forward ? 1f : -1f;
		enabled = true;
	}

	// Back to the start (the "from" end, or "to" when running in reverse), the delay to wait again.
	public void ResetToBeginning()
	{
		m_Started = false;
		m_Factor = m_Direction < 0f ? 1f : 0f;
		Sample(m_Factor);
	}

	void ITweenStep.TweenStep()
	{
		float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
		if (!m_Started)
		{
			m_Started = true;
			m_DelayLeft = delay;
		}
		if (m_DelayLeft > 0f)
		{
			m_DelayLeft -= delta;
			if (m_DelayLeft > 0f)
			{
				return;
			}
			delta = -m_DelayLeft;
		}
		m_Factor += duration > 0f ? m_Direction * delta / duration : m_Direction;
		if (style == Style.Loop && m_Factor > 1f)
		{
			m_Factor -= (float)Math.Floor(m_Factor);
		}
		else if (style == Style.PingPong && (m_Factor > 1f || m_Factor < 0f))
		{
			m_Factor = m_Factor > 1f ? 2f - m_Factor : -m_Factor;
			m_Direction = -m_Direction;
		}
		if (style == Style.Once && (m_Factor >= 1f || m_Factor <= 0f))
		{
			m_Factor = Math.Max(0f, Math.Min(1f, m_Factor));
			Sample(m_Factor);
			enabled = false;
			foreach (EventDelegate finished in onFinished.ToArray())
			{
				finished.Execute(this);
			}
			return;
		}
		Sample(m_Factor);
	}

	// Puts the value at factor (0 = from, 1 = to) on the object.
	protected abstract void Sample(float factor);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Sample(float factor)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor)
	{
		transform.localEulerAngles = from * (1f - factor) + to * factor;
	}
}

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	float m_Value = 1f;

	public float value
	{
		get { return m_Value; }
		set
		{
			m_Value = value;
			UIWidget widget = GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.alpha = value;
			}
		}
	}

	protected override void Sample(float factor)
	{
		value = from * (1f - factor) + to * factor;
	}
}

public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	// From "from" (or where the object was) to "to": world position and local scale.
	protected override void Sample(float factor)
	{
		if (to == null)
		{
			return;
		}
		Vector3 fromPosition = from != null ? from.position : transform.position;
		Vector3 fromScale = from != null ? from.localScale : transform.localScale;
		transform.position = fromPosition * (1f - factor) + to.position * factor;
		transform.localScale = fromScale * (1f - factor) + to.localScale * factor;
	}
}
