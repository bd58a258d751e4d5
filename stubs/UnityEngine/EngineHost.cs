// The stand-in engine's own host API (not Unity API): the scene's objects, the frame loop, messages by name,
// coroutines, Invoke, end-of-frame destroys, Rigidbody velocities, trigger contacts and scene loading. The host (the player, tests)
// calls Frame() to run one frame of EngineHost.FrameTime seconds, sets SceneLoader to make the named scene,
// watches QuitRequested, and calls Reset() between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// What a tween does once a frame, after FixedUpdate (UITweener).
	internal interface ITweenStep
	{
		void TweenStep();
	}

	public static class EngineHost
	{
		public const float FrameTime = 1f / 30f;

		// Called with the scene name that Application.LoadLevel/LoadLevelAsync asked for, at the end of that
		// frame, after the old scene's objects (but those kept by DontDestroyOnLoad) are destroyed: makes the
		// new scene's objects.
		public static Action<string> SceneLoader;

		// Set by Application.Quit.
		public static bool QuitRequested;

		// How long a WWW request may take before its error reads "Request timed out".
		public static int WwwTimeoutMilliseconds = 30000;

		// Exceptions thrown by the game's messages and coroutines (also printed), cleared by Reset.
		public static readonly List<Exception> Exceptions = new List<Exception>();

		class InvokeEntry
		{
			public MonoBehaviour m_Owner;
			public string m_MethodName;
			public float m_Time;
		}

		static List<GameObject> m_Objects = new List<GameObject>();
		static List<Coroutine> m_Coroutines = new List<Coroutine>();
		static List<InvokeEntry> m_Invokes = new List<InvokeEntry>();
		static List<Object> m_DestroyQueue = new List<Object>();
		static HashSet<KeyValuePair<Collider, Collider>> m_Contacts = new HashSet<KeyValuePair<Collider, Collider>>();
		static Dictionary<string, List<MethodInfo>> m_Methods = new Dictionary<string, List<MethodInfo>>();
		static string m_PendingLevel;
		static AsyncOperation m_PendingLevelOperation;

		// ---- host calls ----

		// One frame: Start/Update, coroutines and Invoke, FixedUpdate and trigger contacts, tweens, destroys,
		// then a requested scene load.
		public static void Frame()
		{
			Time.m_FrameCount++;
			// Every frame lasts exactly FrameTime, whatever the wall clock says; in Unity
			// deltaTime is the real time the last frame took.
			Time.m_UnscaledDeltaTime = FrameTime;
			Time.m_DeltaTime = FrameTime * Time.timeScale;
			Time.m_Time += Time.m_DeltaTime;

			List<MonoBehaviour> behaviours = ActiveBehaviours();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (!behaviour.m_Started && IsRunning(behaviour))
				{
					behaviour.m_Started = true;
					CallMessage(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (behaviour.m_Started && IsRunning(behaviour))
				{
					CallMessage(behaviour, "Update");
				}
			}

			RunCoroutines();
			RunInvokes();

			// FixedUpdate comes once a frame, after Update and coroutines; Unity calls it on its
			// own fixed timestep, before Update, zero or more times a frame.
			if (Time.timeScale > 0f)
			{
				foreach (MonoBehaviour behaviour in ActiveBehaviours())
				{
					if (behaviour.m_Started && IsRunning(behaviour))
					{
						CallMessage(behaviour, "FixedUpdate");
					}
				}
				MoveBodies();
				RunTriggers();
			}

			foreach (MonoBehaviour behaviour in ActiveBehaviours())
			{
				ITweenStep tween = behaviour as ITweenStep;
				if (tween != null && IsRunning(behaviour))
				{
					Guard(tween.TweenStep);
				}
			}

			RunDestroys();
			Input.EndFrame();

			if (m_PendingLevel != null)
			{
				LoadPendingLevel();
			}
		}

		// Sends a message to every script of the active objects, e.g. OnApplicationPause(true) or OnApplicationQuit.
		public static void SendToAll(string methodName, object value)
		{
			foreach (GameObject go in m_Objects.ToArray())
			{
				if (go.activeInHierarchy)
				{
					SendMessageTo(go, methodName, value);
				}
			}
		}

		// The scene's top objects (with their children through Transform), in the order they came.
		public static GameObject[] RootObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in m_Objects)
			{
				if (go.transform.parent == null)
				{
					roots.Add(go);
				}
			}
			return roots.ToArray();
		}

		// Whether an object and all its parents are active (the engine's activeInHierarchy).
		public static bool IsActive(GameObject go)
		{
			return go != null && go.activeInHierarchy;
		}

		// Destroys everything at once and clears the engine's state (for tests).
		public static void Reset()
		{
			foreach (GameObject go in m_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			m_Objects.Clear();
			m_Coroutines.Clear();
			m_Invokes.Clear();
			m_DestroyQueue.Clear();
			m_Contacts.Clear();
			m_PendingLevel = null;
			m_PendingLevelOperation = null;
			QuitRequested = false;
			Exceptions.Clear();
			Time.m_Time = 0f;
			Time.m_FrameCount = 0;
			Time.timeScale = 1f;
			Time.m_DeltaTime = FrameTime;
			Input.Reset();
			Resources.ClearCache();
		}

		// ---- scene objects ----

		internal static List<GameObject> SceneObjects()
		{
			return m_Objects;
		}

		// An object and all its descendants, parents first.
		internal static List<GameObject> Tree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddTree(root, list);
			return list;
		}

		static void AddTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.m_Children)
			{
				AddTree(child.gameObject, list);
			}
		}

		// Puts an object tree into the scene and wakes what is active in it.
		internal static void AddToScene(GameObject root)
		{
			ChangeActivation(root, delegate { AddToSceneQuietly(root); });
		}

		internal static void AddToSceneQuietly(GameObject root)
		{
			foreach (GameObject go in Tree(root))
			{
				if (!go.m_InScene)
				{
					go.m_InScene = true;
					m_Objects.Add(go);
				}
			}
		}

		// Runs a change (active flag, parent, entering the scene) and then the messages it causes: Awake and
		// OnEnable for what became active, OnDisable for what became inactive (its coroutines stop).
		internal static void ChangeActivation(GameObject root, Action change)
		{
			List<GameObject> before = Tree(root);
			List<bool> wasActive = new List<bool>();
			foreach (GameObject go in before)
			{
				wasActive.Add(go.activeInHierarchy);
			}
			change();
			for (int i = 0; i < before.Count; i++)
			{
				GameObject go = before[i];
				bool active = go.activeInHierarchy;
				if (active == wasActive[i])
				{
					continue;
				}
				foreach (Component component in go.m_Components.ToArray())
				{
					if (active)
					{
						if (!component.m_Awoken)
						{
							Awaken(component);
						}
						else if (component is Behaviour && ((Behaviour)component).enabled)
						{
							CallMessage(component, "OnEnable");
						}
					}
					else if (component.m_Awoken && component is Behaviour && ((Behaviour)component).enabled)
					{
						CallMessage(component, "OnDisable");
					}
				}
				if (!active)
				{
					m_Coroutines.RemoveAll(c => c.m_Owner.m_GameObject == go);
				}
			}
		}

		// Awake, then OnEnable if enabled (a component added to an active object, or its object becoming active).
		internal static void Awaken(Component component)
		{
			component.m_Awoken = true;
			CallMessage(component, "Awake");
			if (component is Behaviour && ((Behaviour)component).enabled && !component.m_Destroyed)
			{
				CallMessage(component, "OnEnable");
			}
		}

		static List<MonoBehaviour> ActiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in m_Objects.ToArray())
			{
				if (go.activeInHierarchy)
				{
					foreach (Component component in go.m_Components)
					{
						if (component is MonoBehaviour)
						{
							list.Add((MonoBehaviour)component);
						}
					}
				}
			}
			return list;
		}

		static bool IsRunning(MonoBehaviour behaviour)
		{
			return !behaviour.m_Destroyed && behaviour.enabled && behaviour.m_GameObject.activeInHierarchy;
		}

		// ---- messages ----

		// A method of the component's class (public or private, inherited too) by name: called with the value
		// when it takes one parameter, without when it takes none. A method returning IEnumerator runs as a
		// coroutine. Returns false when there is no such method.
		internal static bool CallMessage(Component component, string methodName, object value = null)
		{
			MethodInfo method = FindMethod(component.GetType(), methodName, value);
			if (method == null)
			{
				return false;
			}
			object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
			object result = null;
			try
			{
				result = method.Invoke(component, args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException);
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && component is MonoBehaviour)
			{
				StartCoroutine((MonoBehaviour)component, routine);
			}
			return true;
		}

		static MethodInfo FindMethod(Type type, string methodName, object value)
		{
			string key = type.FullName + ":" + methodName;
			List<MethodInfo> methods;
			if (!m_Methods.TryGetValue(key, out methods))
			{
				methods = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (method.Name == methodName && method.GetParameters().Length <= 1 && !method.IsGenericMethod)
						{
							methods.Add(method);
						}
					}
				}
				m_Methods[key] = methods;
			}
			MethodInfo withoutValue = null;
			foreach (MethodInfo method in methods)
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 0)
				{
					if (value == null)
					{
						return method;
					}
					if (withoutValue == null)
					{
						withoutValue = method;
					}
				}
				else if (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value))
				{
					if (value != null)
					{
						return method;
					}
					if (withoutValue == null)
					{
						withoutValue = method;
					}
				}
			}
			return withoutValue;
		}

		// To every script on the object; true when one of them had the method.
		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (Component component in go.m_Components.ToArray())
			{
				if (component is MonoBehaviour && !component.m_Destroyed)
				{
					received |= CallMessage(component, methodName, value);
				}
			}
			return received;
		}

		static void Report(Exception e)
		{
			Exceptions.Add(e);
			Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
		}

		static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Report(e);
			}
		}

		// ---- coroutines and Invoke ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine();
			coroutine.m_Owner = owner;
			coroutine.m_Routine = routine;
			if (!owner.m_GameObject.activeInHierarchy)
			{
				Debug.Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				coroutine.m_Done = true;
				return coroutine;
			}
			m_Coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		// Runs a coroutine to its next yield and notes what it waits for.
		static void Step(Coroutine coroutine)
		{
			bool more = false;
			try
			{
				more = coroutine.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Report(e);
			}
			if (!more)
			{
				coroutine.m_Done = true;
				m_Coroutines.Remove(coroutine);
				return;
			}
			object waiting = coroutine.m_Routine.Current;
			coroutine.m_Waiting = waiting;
			coroutine.m_ResumeFrame = Time.m_FrameCount + 1;
			WaitForSeconds wait = waiting as WaitForSeconds;
			if (wait != null)
			{
				coroutine.m_ResumeTime = Time.m_Time + wait.m_Seconds;
			}
		}

		static bool IsReady(Coroutine coroutine)
		{
			if (Time.m_FrameCount < coroutine.m_ResumeFrame)
			{
				return false;
			}
			object waiting = coroutine.m_Waiting;
			if (waiting is WaitForSeconds)
			{
				return Time.m_Time >= coroutine.m_ResumeTime - 0.0001f;
			}
			if (waiting is Coroutine)
			{
				return ((Coroutine)waiting).m_Done;
			}
			if (waiting is WWW)
			{
				return ((WWW)waiting).isDone;
			}
			if (waiting is AsyncOperation)
			{
				return ((AsyncOperation)waiting).isDone;
			}
			// Any other yielded value resumes next frame; in Unity a WaitForEndOfFrame resumes at
			// the end of the current frame.
			return true;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine coroutine in m_Coroutines.ToArray())
			{
				if (!m_Coroutines.Contains(coroutine))
				{
					continue;
				}
				if (coroutine.m_Owner.m_Destroyed || !coroutine.m_Owner.m_GameObject.activeInHierarchy)
				{
					m_Coroutines.Remove(coroutine);
					continue;
				}
				if (IsReady(coroutine))
				{
					Step(coroutine);
				}
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string methodName, float time)
		{
			InvokeEntry entry = new InvokeEntry();
			entry.m_Owner = owner;
			entry.m_MethodName = methodName;
			entry.m_Time = Time.m_Time + time;
			m_Invokes.Add(entry);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			m_Invokes.RemoveAll(e => e.m_Owner == owner && e.m_MethodName == methodName);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in m_Invokes.ToArray())
			{
				if (!m_Invokes.Contains(entry) || Time.m_Time < entry.m_Time - 0.0001f)
				{
					continue;
				}
				m_Invokes.Remove(entry);
				if (!entry.m_Owner.m_Destroyed && !CallMessage(entry.m_Owner, entry.m_MethodName))
				{
					Debug.Log("Trying to Invoke method: " + entry.m_Owner.GetType().Name + "." + entry.m_MethodName + " couldn't be called.");
				}
			}
		}

		// ---- trigger contacts ----

		// A Rigidbody's object moves by its velocity (world units a second) each fixed step.
		static void MoveBodies()
		{
			foreach (GameObject go in m_Objects.ToArray())
			{
				Rigidbody body = go.activeInHierarchy ? go.GetComponent<Rigidbody>() : null;
				if (body != null && body.velocity != Vector3.zero)
				{
					// Only the velocity moves a body here, with no gravity and no collision
					// response, unlike Unity's physics.
					go.transform.position = go.transform.position + body.velocity * Time.deltaTime;
				}
			}
		}

		// Two enabled colliders whose world boxes start to overlap, one of them with a Rigidbody: each object
		// gets OnTriggerEnter(the other collider).
		static void RunTriggers()
		{
			// Any two overlapping colliders count here, while Unity sends trigger messages only
			// when one of them is a trigger; OnTriggerStay and OnTriggerExit, which Unity also
			// sends, never come.
			List<Collider> colliders = new List<Collider>();
			foreach (GameObject go in m_Objects)
			{
				if (go.activeInHierarchy)
				{
					foreach (Component component in go.m_Components)
					{
						Collider collider = component as Collider;
						if (collider != null && collider.enabled)
						{
							colliders.Add(collider);
						}
					}
				}
			}
			HashSet<KeyValuePair<Collider, Collider>> contacts = new HashSet<KeyValuePair<Collider, Collider>>();
			List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
			bool[] withBody = new bool[colliders.Count];
			for (int i = 0; i < colliders.Count; i++)
			{
				withBody[i] = colliders[i].GetComponentInParent<Rigidbody>() != null;
			}
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i];
					Collider b = colliders[j];
					if (a.m_GameObject == b.m_GameObject)
					{
						continue;
					}
					if (!withBody[i] && !withBody[j])
					{
						continue;
					}
					if (!a.bounds.Intersects(b.bounds))
					{
						continue;
					}
					KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(a, b);
					contacts.Add(pair);
					if (!m_Contacts.Contains(pair))
					{
						entered.Add(pair);
					}
				}
			}
			m_Contacts = contacts;
			foreach (KeyValuePair<Collider, Collider> pair in entered)
			{
				if (!pair.Key.m_Destroyed && !pair.Value.m_Destroyed)
				{
					SendMessageTo(pair.Key.m_GameObject, "OnTriggerEnter", pair.Value);
					SendMessageTo(pair.Value.m_GameObject, "OnTriggerEnter", pair.Key);
				}
			}
		}

		// ---- destroys ----

		internal static void QueueDestroy(Object obj)
		{
			if (!m_DestroyQueue.Contains(obj))
			{
				m_DestroyQueue.Add(obj);
			}
		}

		static void RunDestroys()
		{
			while (m_DestroyQueue.Count > 0)
			{
				Object obj = m_DestroyQueue[0];
				m_DestroyQueue.RemoveAt(0);
				if (!obj.m_Destroyed)
				{
					DestroyNow(obj);
				}
			}
		}

		// OnDisable (if it was running) and OnDestroy (if it had woken) for each script, children too.
		static void DestroyNow(Object obj)
		{
			GameObject go = obj as GameObject;
			if (go != null)
			{
				ChangeActivation(go, delegate { go.m_ActiveSelf = false; });
				List<GameObject> tree = Tree(go);
				tree.Reverse();
				foreach (GameObject member in tree)
				{
					foreach (Component component in member.m_Components.ToArray())
					{
						DestroyComponent(component, false);
					}
					member.m_Destroyed = true;
					m_Objects.Remove(member);
					m_Invokes.RemoveAll(e => e.m_Owner.m_GameObject == member);
				}
				go.transform.SetParentQuietly(null);
				return;
			}
			Component single = obj as Component;
			if (single != null)
			{
				if (single is Transform)
				{
					Debug.Log("Destroying the transform component is not allowed.");
					return;
				}
				DestroyComponent(single, true);
				single.m_GameObject.m_Components.Remove(single);
				return;
			}
			obj.m_Destroyed = true;
		}

		static void DestroyComponent(Component component, bool disable)
		{
			if (component.m_Destroyed)
			{
				return;
			}
			if (disable && component.m_Awoken && component is Behaviour && ((Behaviour)component).enabled && component.m_GameObject.activeInHierarchy)
			{
				CallMessage(component, "OnDisable");
			}
			if (component.m_Awoken)
			{
				CallMessage(component, "OnDestroy");
			}
			component.m_Destroyed = true;
			m_Coroutines.RemoveAll(c => c.m_Owner == component);
			m_Invokes.RemoveAll(e => e.m_Owner == component);
		}

		// ---- scene loading ----

		// Application.LoadLevel/LoadLevelAsync: the load runs at the end of the current frame.
		internal static AsyncOperation RequestLevel(string sceneName)
		{
			m_PendingLevel = sceneName;
			m_PendingLevelOperation = new AsyncOperation();
			return m_PendingLevelOperation;
		}

		static void LoadPendingLevel()
		{
			string sceneName = m_PendingLevel;
			AsyncOperation operation = m_PendingLevelOperation;
			m_PendingLevel = null;
			m_PendingLevelOperation = null;
			foreach (GameObject go in m_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.transform.parent == null && !go.m_KeepOnLoad)
				{
					DestroyNow(go);
				}
			}
			m_DestroyQueue.Clear();
			m_Contacts.Clear();
			Console.WriteLine("[engine] load scene " + sceneName);
			if (SceneLoader != null)
			{
				Guard(delegate { SceneLoader(sceneName); });
			}
			operation.m_IsDone = true;
		}
	}
}
