// Stand-in for Steamworks.NET (SteamManager, SteamUser), a sign-in and platform service:
// one fixed local user; nothing reaches Steam.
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
}
