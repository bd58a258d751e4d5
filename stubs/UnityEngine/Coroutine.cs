// Stand-in for the engine's (Unity 4) yield instructions and Time: what a coroutine may wait on
// (EngineHost resumes it when done) and the frame clock that EngineHost.Frame advances.
using System;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal System.Collections.IEnumerator m_Routine;
		internal object m_Waiting;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal bool m_Done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;

		public bool isDone
		{
			get { return m_IsDone; }
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset
		{
			get { return null; }
		}
	}

	public static class Time
	{
		internal static float m_DeltaTime = EngineHost.FrameTime;
		internal static float m_UnscaledDeltaTime = EngineHost.FrameTime;
		internal static float m_Time;
		internal static int m_FrameCount;
		static float m_TimeScale = 1f;

		// The frame's time, scaled by timeScale.
		public static float deltaTime
		{
			get { return m_DeltaTime; }
		}

		public static float timeScale
		{
			get { return m_TimeScale; }
			set { m_TimeScale = value; }
		}
	}
}
