// Stand-in for the engine's (Unity 4) Input and Camera: the mouse position, buttons and keys are what the host
// sets (SetMousePosition, SetButton, SetKey); "down"/"up" mean changed since the previous frame. The camera's
// ScreenToWorldPoint is the identity: the host gives positions in world units.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static Vector3 m_MousePosition;
		static HashSet<string> m_Buttons = new HashSet<string>();
		static HashSet<string> m_PreviousButtons = new HashSet<string>();
		static HashSet<KeyCode> m_Keys = new HashSet<KeyCode>();
		static HashSet<KeyCode> m_PreviousKeys = new HashSet<KeyCode>();

		public static Vector3 mousePosition
		{
			get { return m_MousePosition; }
		}

		public static bool GetButton(string buttonName)
		{
			return m_Buttons.Contains(buttonName);
		}

		public static bool GetButtonUp(string buttonName)
		{
			return !m_Buttons.Contains(buttonName) && m_PreviousButtons.Contains(buttonName);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return m_Keys.Contains(key) && !m_PreviousKeys.Contains(key);
		}

		// ---- host calls (not Unity API) ----

		public static void SetMousePosition(Vector3 position)
		{
			m_MousePosition = position;
		}

		// E.g. SetButton("Fire1", true) before a frame, SetButton("Fire1", false) before a later one.
		public static void SetButton(string buttonName, bool pressed)
		{
			if (pressed)
			{
				m_Buttons.Add(buttonName);
			}
			else
			{
				m_Buttons.Remove(buttonName);
			}
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
			{
				m_Keys.Add(key);
			}
			else
			{
				m_Keys.Remove(key);
			}
		}

		internal static void EndFrame()
		{
			m_PreviousButtons = new HashSet<string>(m_Buttons);
			m_PreviousKeys = new HashSet<KeyCode>(m_Keys);
		}

		internal static void Reset()
		{
			m_MousePosition = Vector3.zero;
			m_Buttons.Clear();
			m_PreviousButtons.Clear();
			m_Keys.Clear();
			m_PreviousKeys.Clear();
		}
	}

	public class Camera : Behaviour
	{
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return position;
		}
	}
}
