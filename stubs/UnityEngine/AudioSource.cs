// Stand-in for Unity's audio playback (AudioClip, AudioSource, AudioListener): nothing is heard. A source plays its clip for
// the clip's length in unscaled time (for ever when it loops); a clip of length 0 ends at once.
namespace UnityEngine {

	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object {
		public float length { get; private set; }
		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		// a silent clip of lengthSamples samples at frequency per second
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency,
				length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
		}
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1;
		public float spatialBlend;
		public float maxDistance = 500;
		public AudioRolloffMode rolloffMode;
		public Audio.AudioMixerGroup outputAudioMixerGroup;

		AudioClip playing;
		float startedAt, oneShotUntil = -1;

		// unscaled time: audio does not follow Time.timeScale
		static float Now { get { return Time.realtimeSinceStartup; } }

		public bool isPlaying {
			get {
				if (oneShotUntil > Now) return true;
				if (playing == null) return false;
				if (loop && playing.length > 0) return true;
				if (Now - startedAt < playing.length) return true;
				playing = null;
				return false;
			}
		}

		public void Play() {
			playing = clip;
			startedAt = Now;
		}
		public void Stop() { playing = null; oneShotUntil = -1; }
		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }
		public void PlayOneShot(AudioClip clip, float volumeScale) {
			if (clip != null) oneShotUntil = System.Math.Max(oneShotUntil, Now + clip.length);
		}

		// Unity plays a source set to play on awake whenever it is enabled
		void OnEnable() { if (playOnAwake && clip != null) Play(); }
	}

	public class AudioListener : Behaviour { }
}
