// Stand-in for Unity's legacy Animation: states by clip name keep their settings, Play/Stop keep which one plays; nothing moves.
using System.Collections.Generic;

namespace UnityEngine {

	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class AnimationState {
		public string name;
		public WrapMode wrapMode;
		public float normalizedSpeed = 1;
		public bool enabled;
	}

	public class Animation : Behaviour {
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name] {
			get {
				if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState { name = name };
				return s;
			}
		}
		public bool Play(string animation) {
			Stop();
			this[animation].enabled = true;
			return true;
		}
		public void Stop() { foreach (AnimationState s in states.Values) s.enabled = false; }
	}
}
