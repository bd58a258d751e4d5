// Stand-in for the engine's (Unity 4) Object: a name, Destroy at the end of the frame, Instantiate (a copy of
// an object tree with its components and their fields), DontDestroyOnLoad, and the engine's null test
// (a destroyed object compares equal to null and is false).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized]
		string m_Name;
		[NonSerialized]
		internal bool m_Destroyed;

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				EngineHost.QueueDestroy(obj);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if (go != null)
			{
				go.transform.root.gameObject.m_KeepOnLoad = true;
			}
		}

		// A GameObject (or a component's GameObject) is copied with its children, components and their fields;
		// references into the copied tree point at the copy. The copy is a root object of the scene.
		public static Object Instantiate(Object original)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if (source == null && original is Component)
			{
				source = ((Component)original).gameObject;
			}
			if (source == null)
			{
				Object copy = (Object)original.MemberwiseClone();
				copy.m_Destroyed = false;
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject clone = CloneTree(source, map);
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			clone.name = source.name + "(Clone)";
			EngineHost.AddToScene(clone);
			if (original is Component)
			{
				return (Object)map[original];
			}
			return clone;
		}

		static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(source.name, false);
			clone.tag = source.tag;
			clone.m_ActiveSelf = source.m_ActiveSelf;
			map[source] = clone;
			Transform from = source.transform;
			Transform to = clone.transform;
			to.m_LocalPosition = from.m_LocalPosition;
			to.m_LocalEulerAngles = from.m_LocalEulerAngles;
			to.m_LocalScale = from.m_LocalScale;
			map[from] = to;
			foreach (Component component in source.m_Components)
			{
				if (component is Transform)
				{
					continue;
				}
				map[component] = clone.AddComponentQuietly(component.GetType());
			}
			for (int i = 0; i < from.childCount; i++)
			{
				GameObject child = CloneTree(from.GetChild(i).gameObject, map);
				child.transform.SetParentQuietly(to);
			}
			return clone;
		}

		// Copies every instance field but the engine's own bookkeeping ([NonSerialized]); objects of the copied
		// tree are re-pointed, arrays and lists are copied.
		static void CopyFields(object from, object to, Dictionary<object, object> map)
		{
			for (Type type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsNotSerialized)
					{
						continue;
					}
					field.SetValue(to, CopyValue(field.GetValue(from), map));
				}
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null)
			{
				return null;
			}
			object mapped;
			if (value is Object && map.TryGetValue(value, out mapped))
			{
				return mapped;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map), i);
				}
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(CopyValue(item, map));
				}
				return list;
			}
			if (type.IsClass && type.IsSerializable && type.Assembly != typeof(object).Assembly && !(value is Delegate))
			{
				// A [Serializable] class of the game's is copied as the engine copies it: by value.
				object copy = m_MemberwiseClone.Invoke(value, null);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!field.IsNotSerialized)
						{
							field.SetValue(copy, CopyValue(field.GetValue(value), map));
						}
					}
				}
				return copy;
			}
			return value;
		}

		static readonly MethodInfo m_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		// The first active component of that type in the scene, or null.
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (go.activeInHierarchy)
				{
					foreach (Component component in go.m_Components)
					{
						if (type.IsInstanceOfType(component) && !component.m_Destroyed)
						{
							return component;
						}
					}
				}
			}
			return null;
		}

		public static implicit operator bool(Object obj)
		{
			return !ReferenceEquals(obj, null) && !obj.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.m_Destroyed;
			bool bNull = ReferenceEquals(b, null) || b.m_Destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other) || (other == null && m_Destroyed);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}
	}
}
