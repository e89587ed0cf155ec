/*
 * While enabled, moves its transform every LateUpdate along a sine and cosine path around the
 * position captured in Awake, and puts it back when disabled.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour
{
    public float intensity = 0.15f;
    public float speed = 25f;

    Vector3 originalPosition;

    void Awake()
    {
        originalPosition = transform.localPosition;
    }

    void LateUpdate()
    {
        // The 1.3 factor gives the y axis a different period than x, so the path loops instead of
        // tracing a circle. Unscaled time keeps it moving while paused.
        float x = Mathf.Sin(Time.unscaledTime * speed) * intensity;
        float y = Mathf.Cos(Time.unscaledTime * speed * 1.3f) * intensity;

        transform.localPosition = originalPosition + new Vector3(x, y, 0f);
    }

    void OnDisable()
    {
        transform.localPosition = originalPosition;
    }
}
