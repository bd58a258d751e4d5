// Stand-in for the engine's (Unity 4) GameObject: name, tag, active flag, components (a Transform first),
// Find by name among active objects, find by tag, SendMessage/BroadcastMessage by method name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized]
		internal List<Component> m_Components = new List<Component>();
		[NonSerialized]
		internal bool m_ActiveSelf = true;
		[NonSerialized]
		internal bool m_InScene;
		[NonSerialized]
		internal bool m_KeepOnLoad;
		[NonSerialized]
		string m_Tag = "Untagged";
		[NonSerialized]
		Transform m_Transform;

		public GameObject(string name) : this(name, true)
		{
		}

		// inScene false: a template (a loaded view) that is not part of the scene until copied.
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			m_Transform = (Transform)AddComponentQuietly(typeof(Transform));
			if (inScene)
			{
				EngineHost.AddToScene(this);
			}
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is taken here, while Unity throws when the tag is not defined in the
			// project's tag list.
			set { m_Tag = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		internal bool activeInHierarchy
		{
			get
			{
				if (!m_InScene || !m_ActiveSelf || m_Destroyed)
				{
					return false;
				}
				Transform parent = m_Transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			EngineHost.ChangeActivation(this, delegate { m_ActiveSelf = value; });
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in m_Components)
			{
				if (component is T && !component.m_Destroyed)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component component in m_Components)
			{
				if (component is T && !component.m_Destroyed)
				{
					found.Add((T)(object)component);
				}
			}
			return found.ToArray();
		}

		public T AddComponent<T>() where T : Component
		{
			Component component = AddComponentQuietly(typeof(T));
			if (activeInHierarchy)
			{
				EngineHost.Awaken(component);
			}
			return (T)component;
		}

		// Adds a component without running its messages (views and copies being built).
		internal Component AddComponentQuietly(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.m_GameObject = this;
			m_Components.Add(component);
			return component;
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = EngineHost.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				// Logged as a plain message here, where Unity reports a missing receiver as an
				// error.
				Debug.Log("SendMessage " + methodName + " has no receiver! (" + name + ")");
			}
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		// To this object and all its descendants that are active.
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in EngineHost.Tree(this))
			{
				if (go.activeInHierarchy)
				{
					received |= EngineHost.SendMessageTo(go, methodName, parameter);
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.Log("BroadcastMessage " + methodName + " has no receiver! (" + name + ")");
			}
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				// Names are compared whole, so a path such as "Parent/Child", which Unity's Find
				// follows down the hierarchy, finds nothing here.
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				// A tag that is not defined gives null in this stub, unlike Unity, which throws.
				if (go.m_Tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				// An undefined tag yields an empty array here, where Unity throws.
				if (go.m_Tag == tag && go.activeInHierarchy)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}
	}
}
