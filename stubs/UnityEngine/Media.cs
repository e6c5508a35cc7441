// Stand-in for the Unity engine's audio and animation components (AudioSource, Animation, Animator).
// Nothing is heard or drawn: playing lasts its length in frame time.
namespace UnityEngine
{
	/// <summary>Plays a clip: isPlaying from Play until the clip's length of frame time passed (looping: for good).</summary>
	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;
		[SerializeField] private bool m_Loop;
		[SerializeField] private float m_Pitch = 1f;
		private bool playing;
		private double playedAt;

		public AudioClip clip { get => this.m_Clip; set => this.m_Clip = value; }

		public bool loop { get => this.m_Loop; set => this.m_Loop = value; }

		public float pitch { get => this.m_Pitch; set => this.m_Pitch = value; }

		public void Play()
		{
			this.playing = this.m_Clip != null;
			this.playedAt = EngineHost.now;
		}

		public bool isPlaying => this.playing && !this.destroyed && (this.m_Loop || EngineHost.now < this.playedAt + this.m_Clip.length - 1e-6);
	}

	/// <summary>Legacy animation: isPlaying for length seconds of frame time after Play.</summary>
	public class Animation : Behaviour
	{
		private double playedAt = double.NegativeInfinity;

		public float length { get; set; } = 0.5f;

		public bool Play()
		{
			this.playedAt = EngineHost.now;
			return true;
		}

		public bool isPlaying => !this.destroyed && EngineHost.now < this.playedAt + this.length - 1e-6;
	}

	/// <summary>Animator: Play(state) runs for length seconds of frame time.</summary>
	public class Animator : Behaviour
	{
		private double playedAt = double.NegativeInfinity;

		public float length { get; set; } = 0.5f;

		public void Play(string stateName) => this.playedAt = EngineHost.now;

		public bool isPlaying => !this.destroyed && EngineHost.now < this.playedAt + this.length - 1e-6;
	}
}
