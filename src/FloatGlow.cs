/*
 * Fades the SpriteRenderer's alpha back and forth between minAlpha and maxAlpha, keeping its RGB.
 */
using UnityEngine;

public class FloatGlow : MonoBehaviour
{
    public float minAlpha = 0.3f;
    public float maxAlpha = 1f;
    public float speed = 1f;

    private SpriteRenderer sr;
    private float t;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();

        if (sr == null)
        {
            Debug.LogError("FloatGlow 需要挂在有 SpriteRenderer 的物体上！");
        }
    }


    void Update()
    {
        if (sr == null) return;

        // PingPong climbs 0→1 and back over 2/speed seconds; at speed 1, time 1.5 gives t 0.5.
        t = Mathf.PingPong(Time.time * speed, 1f);
        float a = Mathf.Lerp(minAlpha, maxAlpha, t);

        Color c = sr.color;
        c.a = a;
        sr.color = c;
    }
}
