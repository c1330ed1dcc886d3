// Stand-in for Unity's audio mixer (UnityEngine.Audio): exposed parameters keep their values (and are printed); nothing plays.
using System.Collections.Generic;

namespace UnityEngine.Audio {

	public class AudioMixer : Object {
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value) {
			parameters[name] = value;
			Debug.Log("AudioMixer " + this.name + ": " + name + " = " + value);
			return true;
		}
		public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
	}

	// an output of a mixer that an AudioSource routes to
	public class AudioMixerGroup : Object { }
}
