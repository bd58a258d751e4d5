// Stand-in for the engine's (Unity 4) assets and built-in components that the game touches: Texture and
// AudioClip (named placeholders), AudioSource and ParticleSystem (keep state and print), Rigidbody.velocity (moves its object),
// Collider/BoxCollider (enabled, world box for trigger contacts, see EngineHost), MeshRenderer.enabled.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class AudioClip : Object
	{
		/// <summary>
		/// Every clip lasts one second here; Unity gives the clip's real length.
		/// </summary>
		public float m_Length = 1f;

		public float length
		{
			get { return m_Length; }
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip m_Clip;
		public bool m_Loop;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public void Play()
		{
			Console.WriteLine("[audio] play " + (m_Clip != null ? m_Clip.name : "(no clip)") + (m_Loop ? " (loop)" : "") + " on " + name);
		}

		public void PlayOneShot(AudioClip clip)
		{
			Console.WriteLine("[audio] play once " + (clip != null ? clip.name : "(no clip)") + " on " + name);
		}
	}

	public class ParticleSystem : Component
	{
		public void Play()
		{
			Console.WriteLine("[effect] play " + name);
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 m_Velocity;

		public Vector3 velocity
		{
			get { return m_Velocity; }
			set { m_Velocity = value; }
		}
	}

	public class Collider : Component
	{
		public bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		// The collider's box in the world.
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 m_Center;
		public Vector3 m_Size = Vector3.one;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 size = Vector3.Scale(m_Size, transform.lossyScale);
				// Rotation is ignored here; Unity's bounds enclose the rotated box.
				return new Bounds(transform.TransformPoint(m_Center), new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)));
			}
		}
	}

	public class MeshRenderer : Component
	{
		public bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}
	}
}
