/*
 * Grades every child SpriteRenderer from the colour it had at Awake: a tint multiply, then
 * saturation and brightness scaling in HSV, keeping the current alpha. Because each call starts
 * from baseColors, repeated ApplyColor calls give the same result. UpdateShadow moves the shadow
 * scale only part way toward a pose-based target per call, so it has to be called repeatedly to
 * settle.
 */
using UnityEngine;

public class CharacterVisualController : MonoBehaviour
{
    [Header("Color Tuning")]
    public Color tintColor = new Color(1.04f, 1.02f, 0.98f, 1f);
    [Range(0.4f, 1f)] public float saturationMul = 0.65f;
    [Range(0.8f, 1.25f)] public float brightnessMul = 1.08f;

    [Header("Shadow")]
    public Transform shadow;
    public float shadowMinScale = 0.85f;
    public float shadowMaxScale = 1.15f;
    public float shadowSmooth = 8f;

    SpriteRenderer[] renderers;
    Color[] baseColors; // 调色前的原色，ApplyColor 每次从它算起，不会叠加
    Vector3 shadowBaseScale;

    void Awake()
    {
        renderers = GetComponentsInChildren<SpriteRenderer>(true);
        // Captured once, so renderers added later are left out, and RGB changes made from outside
        // after Awake are overwritten by the next ApplyColor.
        baseColors = System.Array.ConvertAll(renderers, r => r.color);

        if (shadow != null)
        {
            shadowBaseScale = shadow.localScale;
        }

        Debug.Log($"[Visual] renderers={(renderers != null ? renderers.Length : 0)} on {name}");
        ApplyColor();
    }

    /// <summary>
    /// 给 talk / pose 用的【统一配色入口】
    /// </summary>
    public void ApplyColor()
    {
        if (renderers == null) return;

        for (int i = 0; i < renderers.Length; i++)
        {
            var sr = renderers[i];
            if (sr == null) continue;

            Color c = sr.color; // 保留 alpha

            // 色偏
            c.r = baseColors[i].r * tintColor.r;
            c.g = baseColors[i].g * tintColor.g;
            c.b = baseColors[i].b * tintColor.b;

            // 降饱和 + 提亮
            float h, s, v;
            Color.RGBToHSV(c, out h, out s, out v);
            // Example with the defaults: s 0.8 and v 0.9 become 0.52 and 0.972. The clamp keeps
            // brightened values at or below 1.
            s = Mathf.Clamp01(s * saturationMul);
            v = Mathf.Clamp01(v * brightnessMul);

            Color graded = Color.HSVToRGB(h, s, v);
            graded.a = c.a; // 再还原 alpha

            sr.color = graded;
        }
    }

    public void UpdateShadow(float pose)
    {
        if (shadow == null) return;

        // pose 0 maps to shadowMinScale and 2 to shadowMaxScale; with the defaults, 1 gives 1.0.
        // Lerp clamps poses outside 0..2.
        float k = Mathf.Lerp(shadowMinScale, shadowMaxScale, pose / 2f);
        Vector3 target = shadowBaseScale * k;

        // Closes Time.deltaTime·shadowSmooth of the remaining gap per call, about 8·0.016 ≈ 0.13
        // at 60 fps.
        shadow.localScale = Vector3.Lerp(
            shadow.localScale,
            target,
            Time.deltaTime * shadowSmooth
        );
    }
}
