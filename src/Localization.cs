/*
 * Loads UI strings for one language from a tab-separated StreamingAssets file whose column 0 holds
 * keys and columns 1 to 4 hold cn, zh, en and jp text, then serves them by key.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class Localization
{
    public static void Init(string lang)
    {
        _lang = string.IsNullOrEmpty(lang) ? "cn" : lang;
        switch (_lang)
        {
            case "zh": col = zh; break;
            case "en": col = en; break;
            case "jp": col = jp; break;
            // Unrecognized codes use the cn column.
            default: col = cn; break;
        }
        LoadUI("ui_texts.csv");
    }

    public static string T(string key)
    {
        if (string.IsNullOrEmpty(key)) return "";
        // A missing key comes back unchanged, which callers use to detect an absent translation.
        if (!_map.TryGetValue(key, out var val)) return key;
        return val;
    }

    private static Dictionary<string, string> _map = new Dictionary<string, string>();
    private static string _lang = "cn";

    private static int cn = 1;
    private static int zh = 2;
    private static int en = 3;
    private static int jp = 4;
    private static int col = 1;

    private static void LoadUI(string filename)
    {
        _map.Clear();
        string path = Path.Combine(Application.streamingAssetsPath, filename);
        if (!File.Exists(path))
        {
            Debug.LogError("UI TSV not found: " + path);
            return;
        }

        string[] lines = File.ReadAllLines(path);
        // Row 0 is a header. Rows too short to reach the chosen column are skipped, and an empty
        // cell falls back to the cn column, so a blank jp cell shows the cn text.
        for (int i = 1; i < lines.Length; i++)
        {
            string[] cells = lines[i].Split('\t');
            if (cells.Length <= col) continue;

            string key = cells[0].Trim();
            if (string.IsNullOrEmpty(key)) continue;

            string val = cells[col].Trim();
            if (string.IsNullOrEmpty(val))
                val = cells.Length > cn ? cells[cn].Trim() : key;

            _map[key] = val;
        }

        Debug.Log(string.Format("UI localization loaded: {0} entries, lang={1}", _map.Count, _lang));
    }
}
