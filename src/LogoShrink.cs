/*
 * Shrinks the attached UI element's scale after a delay, then plays a one-shot star flash over it.
 * Start caches the logo's scale, hides the star at alpha 0 and schedules StartShrink by name.
 * Update runs the shrink, and when it reaches full progress it calls TriggerStarGlow. That arms
 * the flash, which Update then scales up and fades in and out before hiding the star again.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogoShrink : MonoBehaviour
{
    [Header("Logo 缩小动画时长")]
    public float shrinkDuration = 1.5f;
    [Header("最终缩放比例")]
    public float targetScale = 0.2f;
    [Header("缩小开始延迟（淡入完成后）")]
    public float delay = 1.0f;

    [Header("星光 Image（居中，初始隐藏）")]
    public Image starGlow;
    [Header("星光爆闪时间")]
    public float starDuration = 0.5f;
    [Header("星光最大缩放（爆炸大小）")]
    public float starMaxScale = 1.5f;
    [Header("星光初始缩放")]
    public float starStartScale = 0.2f;

    private RectTransform logoRect;
    private RectTransform starRect;
    /// <summary>
    /// Start point of the shrink. The end point is a uniform targetScale, so a non-uniform initial
    /// scale becomes uniform by the end.
    /// </summary>
    private Vector3 logoInitialScale;

    private float logoTimer = 0f;
    private bool shrinking = false;

    private float starTimer = 0f;
    private bool starFlashing = false;
    /// <summary>
    /// Cached copy of the star's colour. Only its alpha is rewritten each frame, so the RGB read in
    /// Start is kept.
    /// </summary>
    private Color starColor;
    void Start()
    {
        logoRect = GetComponent<RectTransform>();
        logoInitialScale = logoRect.localScale;

        if (starGlow != null)
        {
            starRect = starGlow.GetComponent<RectTransform>();
            starGlow.gameObject.SetActive(false);
            starColor = starGlow.color;
            starColor.a = 0f;
            starGlow.color = starColor;
        }

        // Invoke finds the method by its string name, so renaming StartShrink without changing
        // this string means the shrink never starts.
        Invoke("StartShrink", delay);
    }

    void StartShrink()
    {
        shrinking = true;
        logoTimer = 0f;
    }

    void Update()
    {
        // Logo 缩小
        if (shrinking)
        {
            logoTimer += Time.deltaTime;
            // Clamped progress. For example, shrinkDuration 1.5 with 0.75 s elapsed gives 0.5,
            // halfway between the initial scale and targetScale.
            float logoT = Mathf.Clamp01(logoTimer / shrinkDuration);
            logoRect.localScale = Vector3.Lerp(logoInitialScale, Vector3.one * targetScale, logoT);

            if (logoT >= 1f)
            {
                shrinking = false;
                TriggerStarGlow();  
            }
        }

        // 星光闪烁
        if (starFlashing)
        {
            starTimer += Time.deltaTime;
            float starT = Mathf.Clamp01(starTimer / starDuration);
            float starScale = Mathf.Lerp(starStartScale, starMaxScale, starT);
            starRect.localScale = Vector3.one * starScale;

            // 透明度：0 → 1 → 0
            float alpha = starT <= 0.5f ? (starT * 2f) : (1f - starT) * 2f;
            // The alpha above follows a triangle: starT 0.25 gives 0.5, 0.5 gives the peak of 1,
            // 0.75 gives 0.5 again, and 1 gives 0.
            starColor.a = alpha;
            starGlow.color = starColor;

            if (starT >= 1f)
            {
                starFlashing = false;
                starGlow.gameObject.SetActive(false);
            }
        }
    }

    void TriggerStarGlow()
    {
        // Without a star image, starRect was never set in Start. Returning here also leaves
        // starFlashing false, so Update never touches the star.
        if (starGlow == null) return;

        starRect.localScale = Vector3.one * starStartScale;
        starTimer = 0f;
        starGlow.gameObject.SetActive(true);
        starFlashing = true;
    }
}
