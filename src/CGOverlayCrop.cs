/*
 * Places trimmed overlay sprites where they sat in their uncropped images. EnsureEntries lazily
 * reads a JSON manifest from Resources into a path table. Load and RegisterExternal record each
 * sprite's offset from that table, and SetSprite passes the sprite and its offset to a
 * CGOverlayCropPlacement on the renderer. The placement keeps the renderer's first local position
 * and re-applies the offset every LateUpdate, mirrored for flips and scaled and rotated by its own
 * transform. Static tables are cleared at subsystem registration, so play sessions start fresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runtime placement for cropped CG overlay sprites.
///
/// Each overlay sprite may have an offset recorded in the
/// Resources/CGOverlayCropOffsets manifest. The sprite is kept unchanged and
/// the offset is applied to the renderer's local position during rendering.
/// </summary>
[Serializable]
public sealed class CGOverlayCropManifest
{
    /// <summary>
    /// JsonUtility cannot read a top-level array, so the entry list is wrapped in this object.
    /// </summary>
    public List<CGOverlayCropEntry> entries = new List<CGOverlayCropEntry>();
}

[Serializable]
public sealed class CGOverlayCropEntry
{
    /// <summary>
    /// Key matched case-insensitively against the paths given to Load or RegisterExternal. Entries
    /// with a null or empty path are dropped.
    /// </summary>
    public string resourcePath;
    public float offsetX;
    public float offsetY;
    public int x;
    public int y;
    public int width;
    public int height;
    public int originalWidth;
    public int originalHeight;
}

public static class CGOverlayCropRuntime
{
    public const string ManifestResource = "CGOverlayCropOffsets";

    private static Dictionary<string, CGOverlayCropEntry> entries;

    /// <summary>
    /// A null sprite returns null and records nothing. A sprite without a manifest entry gets a
    /// zero offset, and registering the same sprite again overwrites its offset.
    /// </summary>
    public static Sprite RegisterExternal(Sprite sprite, string resourcePath)
    {
        if (sprite == null)
            return null;

        EnsureEntries();
        if (entries.TryGetValue(resourcePath, out var entry))
            offsets[sprite] = new Vector2(entry.offsetX, entry.offsetY);
        else
            offsets[sprite] = Vector2.zero;
        return sprite;
    }

    public static Sprite Load(string resourcePath)
    {
        // A missing resource gives a null sprite, so nothing is recorded and null is returned.
        return RegisterExternal(Resources.Load<Sprite>(resourcePath), resourcePath);
    }

    public static void SetSprite(SpriteRenderer renderer, Sprite sprite)
    {
        if (renderer == null)
            return;

        // Added on the first call only, so later sprite swaps reuse the same placement and its
        // recorded base position.
        var placement = renderer.GetComponent<CGOverlayCropPlacement>();
        if (placement == null)
            placement = renderer.gameObject.AddComponent<CGOverlayCropPlacement>();

        Vector2 offset;
        // Null sprites and sprites never registered here get a zero offset, which leaves the
        // renderer at its base position.
        if (sprite == null || !offsets.TryGetValue(sprite, out offset))
            offset = Vector2.zero;
        placement.Assign(renderer, sprite, offset);
    }

    /// <summary>
    /// SubsystemRegistration runs before the first scene loads, so static state from an earlier
    /// play session does not survive.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetState()
    {
        entries = null;
        offsets.Clear();
    }

    private static void EnsureEntries()
    {
        if (entries != null)
            return;

        // Created before loading, so a missing manifest leaves an empty table rather than null.
        // The warning is then logged only once.
        entries = new Dictionary<string, CGOverlayCropEntry>(
            StringComparer.OrdinalIgnoreCase);
        var manifest = Resources.Load<TextAsset>(ManifestResource);
        if (manifest == null)
        {
            Debug.LogWarning(
                "[CG Crop] Missing Resources/CGOverlayCropOffsets manifest.");
            return;
        }

        var decoded = JsonUtility.FromJson<CGOverlayCropManifest>(manifest.text);
        if (decoded == null || decoded.entries == null)
            return;
        foreach (var entry in decoded.entries)
        {
            if (entry == null || string.IsNullOrEmpty(entry.resourcePath))
                continue;
            // Later entries with the same path replace earlier ones.
            entries[entry.resourcePath] = entry;
        }
    }

    /// <summary>
    /// Keyed by Sprite instance. Entries stay until ResetState clears them.
    /// </summary>
    private static readonly Dictionary<Sprite, Vector2> offsets =
        new Dictionary<Sprite, Vector2>();
}

public sealed class CGOverlayCropPlacement : MonoBehaviour
{
    private SpriteRenderer target;
    private Vector3 basePosition;
    private Vector2 offset;
    private bool initialized;

    public void Assign(SpriteRenderer renderer, Sprite sprite, Vector2 value)
    {
        // Only the first call captures the renderer and base position, so offsets never accumulate
        // across swaps.
        if (!initialized)
        {
            target = renderer;
            basePosition = transform.localPosition;
            initialized = true;
        }
        target.sprite = sprite;
        offset = value;
        Apply();
    }

    /// <summary>
    /// Reapplied every frame, so flip changes take effect. Any other change to this transform's
    /// local position is overwritten.
    /// </summary>
    private void LateUpdate()
    {
        if (initialized)
            Apply();
    }

    private void Apply()
    {
        // For example, offset (0.5, -0.2) with flipX on and scale (2, 1, 1) gives (-0.5, -0.2, 0),
        // scaled to (-1, -0.2, 0) and then rotated and added to the base position.
        Vector3 local = new Vector3(
            target.flipX ? -offset.x : offset.x,
            target.flipY ? -offset.y : offset.y,
            0.0f);
        transform.localPosition = basePosition +
            transform.localRotation * Vector3.Scale(local, transform.localScale);
    }
}
