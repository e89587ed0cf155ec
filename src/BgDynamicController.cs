/*
 * Drives background animation keyed by the current background sprite's name. When that name
 * changes, every running effect is stopped, then two blink loops start on the eye renderers and up
 * to three fading overlay layers start, each found by a name suffix. Sprites come from
 * CGOverlayCropRuntime.Load under "bg/" and are cached by key, and a null sprite leaves that
 * effect off. Coroutine handles and spawned renderers are kept in fields so StopAllEffects can end
 * and destroy them before the next restart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BgDynamicController : MonoBehaviour
{
    [Header("BG")]
    public SpriteRenderer bg;            // 背景 SpriteRenderer

    public SpriteRenderer eyeA;          // _eye 所在的大眼 renderer
    public SpriteRenderer eyeB;          // _eye1 所在的小眼 renderer

    public SpriteRenderer dynamicBase;   // BG上的动态相机节点（桶/植物等）

    [Header("Blink")]
    public float blinkMin = 0.6f;
    public float blinkMax = 4.5f;
    public float blinkTime = 0.1f;

    [Header("Move1")]
    public float move1Anim = 2.5f;   // 渐现/渐隐总时长 2.5
    public float move1StayMin = 6f;  // 停留6秒起
    public float move1StayMax = 10f; // 停留10秒结束
    public int move1OrderOffset = 2;

    [Header("Move2")]
    public float move2Anim = 2f;     // 渐现/渐隐总时长 2
    public float move2StayMin = 1.5f;
    public float move2StayMax = 3f;
    public int move2OrderOffset = 1;

    [Header("Move3")]
    public float move3Anim = 0.6f;   // 渐现/渐隐总时长 0.6
    public float move3StayMin = 0.4f;
    public float move3StayMax = 1f;
    public int move3OrderOffset = 3;

    private readonly Dictionary<string, Sprite> cache = new Dictionary<string, Sprite>();

    private Coroutine blinkACo;
    private Coroutine blinkBCo;
    private Coroutine move1Co;
    private Coroutine move2Co;
    private Coroutine move3Co;

    private SpriteRenderer move1Renderer;
    private SpriteRenderer move2Renderer;
    private SpriteRenderer move3Renderer;

    /// <summary>
    /// Name of the background last applied. Apply compares against it, so repeated calls with an
    /// unchanged sprite do not restart anything.
    /// </summary>
    private string lastBG;

    void Awake()
    {
        Apply();
    }

    public void Apply()
    {
        if (bg == null || bg.sprite == null)
        {
            return;
        }

        string bgName = bg.sprite.name;
        if (string.IsNullOrEmpty(bgName))
        {
            return;
        }

        // Same name as last time, so the running effects are kept as they are.
        if (bgName == lastBG)
        {
            return;
        }

        lastBG = bgName;
        Restart(bgName);
    }

    void Restart(string name)
    {
        // Stopping first matters: without it, a new background would leave the old coroutines
        // running and the old overlay objects alive beside the new ones.
        StopAllEffects();

        // Clears any eye sprite left visible by a blink that was stopped mid-way.
        if (eyeA)
        {
            CGOverlayCropRuntime.SetSprite(eyeA, null);
        }
        if (eyeB)
        {
            CGOverlayCropRuntime.SetSprite(eyeB, null);
        }

        // blink
        blinkACo = StartCoroutine(BlinkLoop(eyeA, name + "_eye"));
        // Keys are the background name plus a suffix. For a background named "room" the loops look
        // up "room_eye" and "room_eye1".
        blinkBCo = StartCoroutine(BlinkLoop(eyeB, name + "_eye1"));

        // move layers
        StartMoveLayer(name, 1);
        StartMoveLayer(name, 2);
        StartMoveLayer(name, 3);
    }

    void StopAllEffects()
    {
        if (blinkACo != null) StopCoroutine(blinkACo);
        if (blinkBCo != null) StopCoroutine(blinkBCo);

        if (move1Co != null) StopCoroutine(move1Co);
        if (move2Co != null) StopCoroutine(move2Co);
        if (move3Co != null) StopCoroutine(move3Co);

        blinkACo = blinkBCo = null;
        move1Co = move2Co = move3Co = null;

        // The fields are nulled right after, so StartMoveLayer can store fresh renderers and a
        // later stop never touches destroyed ones.
        if (move1Renderer) Destroy(move1Renderer.gameObject);
        if (move2Renderer) Destroy(move2Renderer.gameObject);
        if (move3Renderer) Destroy(move3Renderer.gameObject);

        move1Renderer = move2Renderer = move3Renderer = null;
    }

    /// <summary>
    /// Exits at once if the target or the blink sprite is missing. Otherwise it waits a random
    /// start offset of 0–0.6 s, then loops until stopped: it waits a random blinkMin–blinkMax
    /// (0.6–4.5 s by default), shows the blink sprite for blinkTime and clears it again.
    /// </summary>
    IEnumerator BlinkLoop(SpriteRenderer target, string key)
    {
        if (target == null)
        {
            yield break;
        }

        Sprite blink = Load(key);
        if (blink == null)
        {
            yield break;
        }

        // sync
        yield return new WaitForSeconds(Random.Range(0f, 0.6f));

        while (true)
        {
            yield return new WaitForSeconds(Random.Range(blinkMin, blinkMax));
            CGOverlayCropRuntime.SetSprite(target, blink);
            yield return new WaitForSeconds(blinkTime);
            CGOverlayCropRuntime.SetSprite(target, null);
        }
    }

    /// <summary>
    /// Does nothing if dynamicBase or the layer sprite is missing. Otherwise it creates a sibling
    /// of dynamicBase that carries the sprite and is sorted above dynamicBase by that layer's
    /// offset. Example: if dynamicBase.sortingOrder is 5, layer 3 gets 5 + 3 = 8.
    /// </summary>
    void StartMoveLayer(string bgName, int layer)
    {
        if (dynamicBase == null)
        {
            return;
        }

        string key = bgName + "_move" + layer;
        Sprite s = Load(key);
        if (s == null)
        {
            return;
        }

        GameObject go = new GameObject("bg_move" + layer);
        var r = go.AddComponent<SpriteRenderer>();
        r.sprite = s;

        // With worldPositionStays false, copying localPosition places the overlay exactly where
        // dynamicBase sits under the same parent.
        go.transform.SetParent(dynamicBase.transform.parent, false);
        go.transform.localPosition = dynamicBase.transform.localPosition;

        r.sortingLayerID = dynamicBase.sortingLayerID;

        // Any layer number other than 1 or 2 falls through to the move3 offset.
        int offset = (layer == 1) ? move1OrderOffset : (layer == 2) ? move2OrderOffset : move3OrderOffset;
        r.sortingOrder = dynamicBase.sortingOrder + offset;

        // start hidden
        Color c0 = r.color;
        // Alpha starts at 0, so the layer stays invisible until MoveLoop fades it in.
        c0.a = 0f;
        r.color = c0;

        if (layer == 1)
        {
            move1Renderer = r;
            move1Co = StartCoroutine(MoveLoop(r, move1Anim, move1StayMin, move1StayMax));
        }
        else if (layer == 2)
        {
            move2Renderer = r;
            move2Co = StartCoroutine(MoveLoop(r, move2Anim, move2StayMin, move2StayMax));
        }
        else
        {
            move3Renderer = r;
            move3Co = StartCoroutine(MoveLoop(r, move3Anim, move3StayMin, move3StayMax));
        }
    }

    /// <summary>
    /// Each cycle waits a random stayMin–stayMax, then runs one fade over anim seconds. Alpha is
    /// SmoothStep of sin(t/anim·π): it rises to 1 at the midpoint and falls back. Example with anim
    /// 2: at t=0.5, sin(π/4)≈0.707 and SmoothStep gives ≈0.79; at t=1 alpha is 1.
    /// </summary>
    IEnumerator MoveLoop(SpriteRenderer r, float anim, float stayMin, float stayMax)
    {
        if (r == null)
        {
            yield break;
        }

        while (true)
        {
            float wait = Random.Range(stayMin, stayMax);
            yield return new WaitForSeconds(wait);

            // anim up
            float t = 0f;
            while (t < anim)
            {
                // On the last frame t overshoots anim, so sin turns slightly negative. SmoothStep
                // clamps that to 0, so each cycle ends fully transparent.
                t += Time.deltaTime;
                float p = Mathf.Sin((t / anim) * Mathf.PI);
                float k = Mathf.SmoothStep(0f, 1f, p);
                Color c = r.color;
                c.a = k;
                r.color = c;
                yield return null;
            }

            // stay doesn't matter: we just re-run loop
        }
    }

    /// <summary>
    /// Only non-null results are cached, so a key with no sprite is looked up again on every call.
    /// </summary>
    Sprite Load(string key)
    {
        Sprite s;
        if (cache.TryGetValue(key, out s))
        {
            return s;
        }
        s = CGOverlayCropRuntime.Load("bg/" + key);
        if (s)
        {
            cache[key] = s;
        }
        return s;
    }
}
