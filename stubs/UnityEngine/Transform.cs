// Stand-in for the engine's (Unity 4) Transform: the hierarchy of objects and their places. World position =
// parent's world position + local position scaled by the parent's world scale; rotation is kept, not applied.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Vector3 m_LocalPosition;
		internal Vector3 m_LocalEulerAngles;
		internal Vector3 m_LocalScale = Vector3.one;
		[NonSerialized]
		Transform m_Parent;
		[NonSerialized]
		internal List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalEulerAngles; }
			set { m_LocalEulerAngles = value; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; }
		}

		// The scale in the world: the product of the scales up the hierarchy.
		internal Vector3 lossyScale
		{
			get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		internal Vector3 TransformPoint(Vector3 point)
		{
			return position + Vector3.Scale(point, lossyScale);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 scale = lossyScale;
			Vector3 d = point - position;
			return new Vector3(Divide(d.x, scale.x), Divide(d.y, scale.y), Divide(d.z, scale.z));
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		internal Transform root
		{
			get { return m_Parent == null ? this : m_Parent.root; }
		}

		// Setting the parent keeps the world position and scale, as the engine does.
		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				if (m_Parent == value)
				{
					return;
				}
				Vector3 worldPosition = position;
				Vector3 worldScale = lossyScale;
				Transform newParent = value;
				EngineHost.ChangeActivation(gameObject, delegate
				{
					SetParentQuietly(newParent);
					if (newParent != null && newParent.gameObject.m_InScene)
					{
						EngineHost.AddToSceneQuietly(gameObject);
					}
				});
				position = worldPosition;
				Vector3 parentScale = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
				m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
		}

		internal void SetParentQuietly(Transform newParent)
		{
			if (m_Parent != null)
			{
				m_Parent.m_Children.Remove(this);
			}
			m_Parent = newParent;
			if (newParent != null)
			{
				newParent.m_Children.Add(this);
			}
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_Children[index];
		}

		// A direct child by name, or a path of names ("a/b").
		public Transform FindChild(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform child in current.m_Children)
				{
					if (child.name == part)
					{
						found = child;
						break;
					}
				}
				if (found == null)
				{
					return null;
				}
				current = found;
			}
			return current;
		}

		public void DetachChildren()
		{
			foreach (Transform child in m_Children.ToArray())
			{
				child.parent = null;
			}
		}
	}
}
