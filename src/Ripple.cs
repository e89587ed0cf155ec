/*
 * Plays a pooled ripple that grows and fades out. The first instance's Awake fills a static queue
 * with disabled clones of itself. Spawn takes one clone, resets its timer, scale and alpha, and
 * turns it on. Update then animates it over life seconds, turns it off and puts it back in the
 * queue. The instance that prewarms is not itself enqueued.
 */
using UnityEngine;
using System.Collections.Generic;

public class Ripple : MonoBehaviour
{
    [Header("涟漪Sprite")] 
    public SpriteRenderer sr;
    [Header("动画参数")]
    public float life = 0.35f;
    public float startScale = 0.2f;
    public float endScale = 2.2f;
    public float startAlpha = 0.6f;
    public float endAlpha = 0f;
    [Header("预热数量")]
    public int prewarm = 64;

    /// <summary>
    /// Shared by every Ripple and survives scene loads, which is why Awake checks for destroyed
    /// entries.
    /// </summary>
    static Queue<Ripple> pool = new Queue<Ripple>();
    float t;

    void Awake()
    {
        // 静态池跨场景保留，上个场景的实例已随场景销毁：清空后重新预热
        if (pool.Count > 0 && pool.Peek() == null) pool.Clear();
        if (pool.Count == 0)
        {
            int count = prewarm;
            prewarm = 0; // the clones copy 0, so their own Awake does not prewarm again
            for (int i = 0; i < count; i++)
            {
                var r = Instantiate(this, transform.parent);
                r.gameObject.SetActive(false);
                pool.Enqueue(r);
            }
        }
    }

    public static void Spawn(Vector3 worldPos, Transform parent = null)
    {
        Ripple r = pool.Count > 0 ? pool.Dequeue() : null;
        // With an empty pool nothing is shown, because the pool never grows past the prewarmed
        // clones.
        if (r == null) return;

        if (parent != null)
            r.transform.SetParent(parent);

        r.t = 0;
        r.transform.position = worldPos;
        r.transform.localScale = Vector3.one * r.startScale;
        var c = r.sr.color;
        c.a = r.startAlpha;
        r.sr.color = c;
        r.gameObject.SetActive(true);
        r.enabled = true;
    }

    void Update()
    {
        t += Time.deltaTime;
        // With life 0.35 and t 0.175, k is 0.5, so the scale is 0.2 + 0.5 × 2.0 = 1.2.
        float k = Mathf.Clamp01(t / life);
        float s = Mathf.Lerp(startScale, endScale, k);
        transform.localScale = Vector3.one * s;

        var c = sr.color;
        c.a = Mathf.Lerp(startAlpha, endAlpha, k);
        sr.color = c;

        if (t >= life)
        {
            enabled = false;
            gameObject.SetActive(false);
            // Spawn reuses this instance later.
            pool.Enqueue(this);
        }
    }
}
