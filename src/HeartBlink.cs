/*
 * Pulses a UI Image and/or SpriteRenderer from one sine value: alpha swings between minAlpha and
 * maxAlpha, and optionally scale grows up to scaleAmount above base. OnEnable recaptures the base
 * scale and OnDisable restores it and full alpha, so toggling the object does not leave it dimmed
 * or enlarged.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeartBlink : MonoBehaviour
{
    [Header("Blink")]
    public float speed = 3f;        // 频率：越大越急（也可以视觉上更急）
    public float minAlpha = 0.35f;  // 最暗
    public float maxAlpha = 1f;     // 最亮

    [Header("Scale")]
    public bool useScale = true;
    public float scaleAmount = 0.12f; // 心跳缩放幅度

    Image uiImage;
    SpriteRenderer spriteRenderer;
    Vector3 baseScale;
    Color baseColor;

    void Awake()
    {
        uiImage = GetComponent<Image>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        baseScale = transform.localScale;

        if (uiImage != null) baseColor = uiImage.color;
        else if (spriteRenderer != null) baseColor = spriteRenderer.color;
    }

    void OnEnable()
    {
        // 防止“关掉时保存了缩放/颜色”导致下次出来不对
        baseScale = transform.localScale;
        SetAlpha(maxAlpha);
    }

    void Update()
    {
        // 0~1 的平滑往返
        float t = (Mathf.Sin(Time.time * speed) + 1f) * 0.5f;

        // 闪烁
        float a = Mathf.Lerp(minAlpha, maxAlpha, t);
        SetAlpha(a);

        // 心跳缩放（可选）
        if (useScale)
        {
            float s = 1f + t * scaleAmount;
            transform.localScale = baseScale * s;
        }
    }

    void OnDisable()
    {
        // 关掉时把状态复原，避免下次出来亮度/大小不对
        transform.localScale = baseScale;
        SetAlpha(maxAlpha);
    }

    /// <summary>
    /// Writes alpha to whichever renderer exists, both when both are present.
    /// </summary>
    void SetAlpha(float alpha)
    {
        if (uiImage != null)
        {
            Color c = uiImage.color;
            c.a = alpha;
            uiImage.color = c;
        }

        if (spriteRenderer != null)
        {
            Color c = spriteRenderer.color;
            c.a = alpha;
            spriteRenderer.color = c;
        }
    }
}
