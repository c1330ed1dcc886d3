/*
 * Reads one hub's file as JSON into a HubInfo, then stamps the requested hub number onto the
 * result.
 */
using System.IO;
using Newtonsoft.Json;

/// <summary>
/// Reads a hub from data/hub{hubNo}.shvphub.
/// </summary>
public class HubLoader
{
    public const string HUB_FILE = "data/hub{0}.shvphub";

    public HubInfo Load(int hubNo)
    {
        HubInfo hub = JsonConvert.DeserializeObject<HubInfo>(File.ReadAllText(string.Format(HUB_FILE, hubNo)));
        // Any HubNo given in the JSON is overwritten, so the number always matches the file that
        // was read.
        hub.HubNo = hubNo;
        return hub;
    }
}
