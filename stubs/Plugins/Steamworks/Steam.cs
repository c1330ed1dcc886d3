// Stand-in for Steamworks.NET, a sign-in and platform service: one fixed local user, achievements kept in memory (SteamUserStats); sends nothing.
using System.Collections.Generic;
using UnityEngine;

public class SteamManager : MonoBehaviour {
	void Awake() { Debug.Log("Steam started (stand-in), user " + Steamworks.SteamUser.GetSteamID()); }
}

namespace Steamworks {

	public struct CSteamID {
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public static class SteamUser {
		public static CSteamID GetSteamID() { return new CSteamID(1); }
	}

	public static class SteamUserStats {
		// set achievements, and those stored by StoreStats
		public static readonly List<string> Achievements = new List<string>();
		public static readonly List<string> Stored = new List<string>();

		public static bool SetAchievement(string name) {
			if (!Achievements.Contains(name)) Achievements.Add(name);
			return true;
		}
		public static bool StoreStats() {
			foreach (string a in Achievements) if (!Stored.Contains(a)) Stored.Add(a);
			return true;
		}
	}
}
