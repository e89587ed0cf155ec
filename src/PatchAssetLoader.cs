/*
 * Lazily loads an optional asset bundle once and indexes its sprites and voice clips into
 * case-insensitive lookup tables. The first call to any public method searches three folders for
 * the bundle and fills both tables. If no bundle is found or it fails to load, every later lookup
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class PatchAssetLoader
{
    private const string BundleFileName = "hassets.bundle";
    private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<string, AudioClip> voices = new Dictionary<string, AudioClip>(StringComparer.OrdinalIgnoreCase);
    private static AssetBundle bundle;
    private static bool attempted;

    /// <summary>
    /// The search order is "sp" beside the game's data folder, then "patches" there, then "sp"
    /// under persistentDataPath. The first existing file wins.
    /// </summary>
    private static string FindPatchFile(string fileName)
    {
        string exeDir = Path.GetDirectoryName(Application.dataPath);
        if (!string.IsNullOrEmpty(exeDir))
        {
            string beside = Path.Combine(exeDir, "sp", fileName);
            if (File.Exists(beside)) return beside;
            string old = Path.Combine(exeDir, "patches", fileName);
            if (File.Exists(old)) return old;
        }
        string persisted = Path.Combine(Application.persistentDataPath, "sp", fileName);
        return File.Exists(persisted) ? persisted : null;
    }

    private static void EnsureLoaded()
    {
        if (attempted) return;
        // The flag is set before loading, so a missing or broken bundle is never retried during
        // the session.
        attempted = true;
        string file = FindPatchFile(BundleFileName);
        if (file == null) return;
        bundle = AssetBundle.LoadFromFile(file);
        if (bundle == null) { Debug.LogError($"[H Patch] 无法加载 {file}"); return; }
        int spCount = 0, voiceCount = 0;
        foreach (var assetName in bundle.GetAllAssetNames())
        {
            // Paths are normalized to lowercase with forward slashes before matching. An asset
            // path containing both markers is indexed as a sprite and as a voice.
            var lower = assetName.Replace('\\', '/').ToLowerInvariant();
            var fileStem = Path.GetFileNameWithoutExtension(lower);
            if (lower.Contains("/bg/sp/") || lower.Contains("/hassets/sp/"))
            {
                var sprite = bundle.LoadAsset<Sprite>(assetName);
                // The key drops the folder and extension. For example,
                // "assets/hassets/sp/cg01.png" becomes "bg/SP/cg01".
                if (sprite != null) { sprites["bg/SP/" + fileStem] = sprite; spCount++; }
            }
            if (lower.Contains("/voice/") || lower.Contains("/hvoice/"))
            {
                // Only clips whose parent folder starts with "yuluoif-" and ends with "h" are
                // kept. For example, ".../hvoice/yuluoif-2h/a01.ogg" is stored as
                // "yuluoif-2h/a01".
                var folder = Path.GetFileName(Path.GetDirectoryName(lower));
                if (folder.StartsWith("yuluoif-", StringComparison.OrdinalIgnoreCase) &&
                    folder.EndsWith("h", StringComparison.OrdinalIgnoreCase))
                {
                    var clip = bundle.LoadAsset<AudioClip>(assetName);
                    if (clip != null) { voices[folder + "/" + fileStem] = clip; voiceCount++; }
                }
            }
        }
        Debug.Log($"[H Patch] 已加载 {BundleFileName}：SP={spCount}，H语音={voiceCount}");
    }

    public static void Initialize() => EnsureLoaded();
    public static Sprite LoadSprite(string path)
    {
        EnsureLoaded();
        if (string.IsNullOrWhiteSpace(path)) return null;
        // Backslashes are turned into slashes and the path is trimmed. Matching ignores case, so
        // "BG\SP\cg01" finds the same sprite.
        sprites.TryGetValue(path.Replace('\\', '/').Trim(), out Sprite sprite);
        return sprite;
    }
    public static AudioClip LoadVoice(string sceneName, string voiceName)
    {
        EnsureLoaded();
        if (string.IsNullOrWhiteSpace(sceneName) || string.IsNullOrWhiteSpace(voiceName)) return null;
        // The key is "scene/voice", built from the trimmed arguments in the same form used when
        // indexing.
        voices.TryGetValue(sceneName.Trim() + "/" + voiceName.Trim(), out AudioClip clip);
        return clip;
    }
}
