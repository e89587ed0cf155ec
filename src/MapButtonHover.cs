/*
 * Animates a UI element's scale on pointer hover. On entry it pops briefly to popScale and then
 * settles at hoverScale; on exit it eases back to the original scale. All timing uses unscaled
 * time, so the effect still runs while Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] float hoverScale = 1.08f;
    [SerializeField] float popScale = 1.15f;
    [SerializeField] float speed = 15f;

    RectTransform rect;
    Vector3 originalScale;
    bool hovering;
    float popTimer;

    void Awake()
    {
        rect = GetComponent<RectTransform>();
        // The scale factors below multiply this value, so a factor of 1 means the layout's own
        // scale.
        originalScale = rect.localScale;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovering = true;
        // The pop lasts 0.12 s of real time before the target drops to hoverScale.
        popTimer = 0.12f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovering = false;
        popTimer = 0f;
    }

    void Update()
    {
        if (popTimer > 0f) popTimer -= Time.unscaledDeltaTime;

        // The target is popScale during the pop, hoverScale after it, and 1 when not hovering. The
        // lerp then closes about a quarter of the remaining gap per frame at speed 15 and 60 fps.
        float target = hovering
            ? (popTimer > 0f ? popScale : hoverScale)
            : 1f;

        // 这里用 unscaled 时间
        rect.localScale = Vector3.Lerp(
            rect.localScale,
            originalScale * target,
            Time.unscaledDeltaTime * speed
        );
    }

    void OnDisable()
    {
        if (rect != null)
            rect.localScale = originalScale;
    }
}
