using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Loads loading-screen hints and picks a random one allowed for a given tier.
/// </summary>
public class HintAgent : MonoBehaviour
{
    /// <summary>
    /// Relative to the process working directory.
    /// </summary>
    private const string HINT_FILEPATH = "data/loading_screen_hints.txt";

    private struct HintInfo
    {
        public int MinTier;
        public bool IsLore;
        public string HintText;
    }

    List<HintInfo> hints;

    void Start()
    {
        hints = new List<HintInfo>();

        LoadHints();
    }

    public string GetHint(int minTier, bool allowLore = true)
    {
        bool valid = false;
        int hintNum = -1;

        // No hint of this tier (or only lore when lore is left out): there is none to show
        if (!hints.Exists(h => h.MinTier <= minTier && (allowLore || !h.IsLore)))
        {
            return null;
        }

        // Picks at random until a hint passes both filters. The check above ensures one exists, so
        // the loop ends.
        while(!valid)
        {
            hintNum = UnityEngine.Random.Range(0, hints.Count);

            if (!allowLore)
            {
                // Skip to the next one if this is a lore hint
                if (hints[hintNum].IsLore)
                {
                    continue;
                }
            }

            // Skip to the next hint of this lore requires a completed tier
            if (hints[hintNum].MinTier > minTier)
            {
                continue;
            }

            // If we’ve got this far, we must be a valid hint
            valid = true;
        }
        
        return hints[hintNum].HintText;
    }

    void LoadHints()
    {
        string input = System.IO.File.ReadAllText(HINT_FILEPATH);

        // Split on '\n' only. A trailing '\r' ends up in the last field, and Trim below strips it.
        string[] allLines = input.Split(new char[] { '\n' });

        foreach (string line in allLines)
        {
            string[] bits = line.Split(new char[] { '\t' });

            // Format is tab-separated: field 0 "lore" in any case marks lore, field 2 is an
            // integer tier, field 3 is the text. Field 1 is not read.
            if (bits.Length >= 4)
            {
                HintInfo info;
                info = new HintInfo();

                info.IsLore = bits[0].ToLower() == "lore";

                int minTier = -1;
                // Lines whose tier is not an integer are dropped.
                if (int.TryParse(bits[2], out minTier))
                {
                    info.MinTier = minTier;
                    info.HintText = bits[3].Trim();
                    hints.Add(info);
                }
            }
        }
    }
}
