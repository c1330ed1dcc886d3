using UnityEngine;

/// <summary>
/// Names of ships and captains from the "ShipNames" text resource: a ship is its nickname and its number,
/// a captain a rank and a name. Nicknames and captain names are picked by id from their lists, in turn.
/// </summary>
public class NameGenerator : MonoBehaviour {
    public int nicknameTextIdStart = 1;
    public int nicknameCount = 20;
    public int captainTextIdStart = 101;
    public int captainCount = 20;
    public int captainRankTextId = 200;

    private TextRepository shipNames;

    void Awake() {
        shipNames = RepositoryManager<TextRepository>.Instance.GetRepository("ShipNames");
        if (shipNames == null) {
            shipNames = new TextRepository();
            shipNames.LoadFromResource("ShipNames");
            RepositoryManager<TextRepository>.Instance.RegisterRepository("ShipNames", shipNames);
        }
    }

    private static int Wrap(int id, int count) {
        return ((id % count) + count) % count;
    }

    public string GetShipName(ShipType shipType, int nicknameId, int nameNumber) {
        return string.Format("{0} {1}", shipNames.GetString(nicknameTextIdStart + Wrap(nicknameId, nicknameCount)), nameNumber);
    }

    public string GetCaptainName(ShipType shipType, int captainTextId) {
        return string.Format("{0} {1}", shipNames.GetString(captainRankTextId), shipNames.GetString(captainTextIdStart + Wrap(captainTextId, captainCount)));
    }
}
