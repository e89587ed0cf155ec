//背景色变化
using UnityEngine;

/// <summary>
/// Colours every SpriteRenderer under this object with a slow breathing pulse between tintColor and
/// baseColor.
/// </summary>
public class AmbientGlowSource : MonoBehaviour
{
    [Header("颜色设置")]
    public Color tintColor = new Color(0.85f, 0.85f, 0.95f, 1f); // 冷青白色
    public Color baseColor = Color.white;

    [Header("呼吸速度")]
    public float speed = 0.5f;

    /// <summary>
    /// A depth of 0 keeps the colour fixed at baseColor. A depth of 1 lets it reach tintColor at
    /// the low point of the wave.
    /// </summary>
    [Header("呼吸深度 (0到1)")]
    [Range(0f, 1f)]
    public float depth = 0.2f;

    /// <summary>
    /// Filled once in Start, so renderers added later never pulse. Destroyed ones compare equal to
    /// null and are skipped.
    /// </summary>
    private SpriteRenderer[] childRenderers;

    void Start()
    {
        // 自动查找当前物体及其所有子物体下的 SpriteRenderer
        childRenderers = GetComponentsInChildren<SpriteRenderer>();
    }

    /// <summary>
    /// Each frame the sine maps to cycle in 0..1 and intensity runs from 1 - depth up to 1. With
    /// depth 0.2 the colour swings between 80% and 100% of the way from tintColor to baseColor. One
    /// full breath takes 2π/speed seconds, about 12.6 s at speed 0.5.
    /// </summary>
    void Update()
    {
        // 1. 平滑循环函数 (0 -> 1 -> 0)
        float cycle = (Mathf.Sin(Time.time * speed) + 1f) / 2f;

        // 2. 呼吸因子 (控制强度)
        float intensity = Mathf.Lerp(1f - depth, 1f, cycle);

        // 3. 计算当前颜色
        Color currentGlow = Color.Lerp(tintColor, baseColor, intensity);

        // 4. 赋值给子物体
        foreach (SpriteRenderer renderer in childRenderers)
        {
            if (renderer != null)
            {
                renderer.color = currentGlow;
            }
        }
    }
}
