using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Text strings by id, read from a text file: one string a line as "id&lt;tab&gt;text", where "\n" in the
/// text is a line break. Blank lines and lines starting with "//" are skipped.
/// </summary>
public class TextRepository
{
    private Dictionary<int, string> strings = new Dictionary<int, string>();

    public void LoadFromResource(string resourceName)
    {
        TextAsset asset = Resources.Load<TextAsset>(resourceName);
        if (asset == null)
        {
            Debug.LogError("Text resource not found: " + resourceName);
            return;
        }
        LoadFromAsset(asset);
    }

    public void LoadFromAsset(TextAsset asset)
    {
        Parse(asset.text);
    }

    public void LoadFromFile(string path)
    {
        if (!File.Exists(path)) { Debug.LogError("Text file not found: " + path); return; }
        Parse(File.ReadAllText(path));
    }

    public string GetString(int id)
    {
        string text;
        if (!strings.TryGetValue(id, out text))
        {
            Debug.LogWarning("Missing text id " + id);
            return "#" + id;
        }
        return text;
    }

    /// <returns>the text, or the default text if the id has none</returns>
    public string GetString(int id, string defaultText)
    {
        string text;
        return strings.TryGetValue(id, out text) ? text : defaultText;
    }

    public string GetString(GeneralStrings id)
    {
        return GetString((int)id);
    }

    public string GetStringFormatted(int id, params object[] args)
    {
        return string.Format(GetString(id), args);
    }

    private void Parse(string text)
    {
        foreach (string line in text.Split('\n'))
        {
            string trimmed = line.TrimEnd('\r');
            if (trimmed.Trim().Length == 0 || trimmed.StartsWith("//"))
            {
                continue;
            }
            int tab = trimmed.IndexOf('\t');
            int id;
            if (tab < 0 || !int.TryParse(trimmed.Substring(0, tab), out id))
            {
                Debug.LogWarning("Bad text line: " + trimmed);
                continue;
            }
            strings[id] = trimmed.Substring(tab + 1).Replace("\\n", "\n");
        }
    }
}
