/*
 * Scatters a field of glow sprites over an area several screens wide and animates them every
 * frame. Each sprite twinkles in alpha and scale and drifts on a small circle. Start builds
 * parallel arrays of renderers, speeds, phases, base scales and base positions. Update reads these
 * arrays and rewrites every sprite's colour, scale and position. NudgeArea and PulseAll add
 * temporary alpha boosts on top.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class PuzzleLightManager : MonoBehaviour
{
    [Header("基础")]
    public UnityEngine.Sprite glowSprite;
    public UnityEngine.Material glowMaterial;
    public int particleCount = 500;

    [Header("尺寸")]
    public Vector2 baseSizeRange = new Vector2(0.6f, 1.2f);

    [Header("透明度")]
    public float minAlpha = 0.45f;
    public float maxAlpha = 0.85f;

    [Header("缩放")]
    public float minScale = 0.9f;
    public float maxScale = 1.6f;

    [Header("闪烁速度")]
    public float minSpeed = 0.04f;
    public float maxSpeed = 0.08f;

    [Header("解谜节奏")]
    [Range(0, 1)] public float puzzleBaseT = 0.35f;
    public int groupCount = 4;

    [Header("漂移")]
    public float driftRadius = 0.06f;
    public float driftSpeed = 0.08f;

    [Header("空间规则")]
    public float gridSnap = 0.5f;
    public float gridRandomOffset = 0.15f;

    [Header("世界空间覆盖（屏幕倍数）")]
    public int screenWidthCount = 5;
    public int screenHeightCount = 3;

    /// <summary>
    /// These arrays are all particleCount long and share an index per light. They stay null if
    /// generation aborts, and Update checks for that.
    /// </summary>
    UnityEngine.SpriteRenderer[] srs;
    float[] speedArr;
    float[] phaseArr;
    float[] baseScaleArr;
    Vector3[] basePosArr;

    bool twinkleEnabled = true;

    void Start()
    {
        GenerateLights();
    }

    void GenerateLights()
    {
        if (glowSprite == null)
        {
            Debug.LogError("PuzzleLightManager: glowSprite 未指定");
            return;
        }

        var cam = UnityEngine.Camera.main;
        if (cam == null || !cam.orthographic)
        {
            Debug.LogError("PuzzleLightManager: 需要正交 Camera.main");
            return;
        }

        // The covered area is measured in world units from the orthographic camera. For example,
        // size 5 and aspect 16:9 give a 17.8 × 10 screen, and a 5 × 3 area of 88.9 × 30 centred on
        // this object.
        float screenH = cam.orthographicSize * 2f;
        float screenW = screenH * cam.aspect;

        float areaW = screenW * screenWidthCount;
        float areaH = screenH * screenHeightCount;

        srs = new UnityEngine.SpriteRenderer[particleCount];
        speedArr = new float[particleCount];
        phaseArr = new float[particleCount];
        baseScaleArr = new float[particleCount];
        basePosArr = new Vector3[particleCount];

        for (int i = 0; i < particleCount; i++)
        {
            var go = new UnityEngine.GameObject($"PuzzleLight_{i}");
            go.transform.SetParent(transform, false);

            Vector3 basePos = new Vector3(
                UnityEngine.Random.Range(-areaW * 0.5f, areaW * 0.5f),
                UnityEngine.Random.Range(-areaH * 0.5f, areaH * 0.5f),
                0f
            );

            // Each coordinate snaps to the grid and is then jittered. With gridSnap 0.5, x = 1.37
            // becomes 1.5, plus or minus 0.15.
            basePos.x = Mathf.Round(basePos.x / gridSnap) * gridSnap
                        + UnityEngine.Random.Range(-gridRandomOffset, gridRandomOffset);

            basePos.y = Mathf.Round(basePos.y / gridSnap) * gridSnap
                        + UnityEngine.Random.Range(-gridRandomOffset, gridRandomOffset);

            go.transform.localPosition = basePos;
            // The base position is stored because Update rebuilds the position each frame as base
            // plus drift.
            basePosArr[i] = basePos;

            var sr = go.AddComponent<UnityEngine.SpriteRenderer>();
            sr.sprite = glowSprite;
            sr.sortingOrder = 5;

            if (glowMaterial != null)
                sr.material = glowMaterial;

            float s = UnityEngine.Random.Range(baseSizeRange.x, baseSizeRange.y);
            baseScaleArr[i] = s;
            go.transform.localScale = UnityEngine.Vector3.one * s;

            // Lights are dealt into groups by index, and each group is 15% faster than the
            // previous one. In group 3 the speeds are 1.45 times the base.
            int group = i % Mathf.Max(1, groupCount);
            speedArr[i] = UnityEngine.Random.Range(minSpeed, maxSpeed) * (1f + group * 0.15f);
            // The phase is added to time in seconds, so it shifts each light's cycle by up to
            // about 6.3 s.
            phaseArr[i] = UnityEngine.Random.value * Mathf.PI * 2f;

            Color c = Color.white;
            c.a = UnityEngine.Random.Range(minAlpha, maxAlpha);
            sr.color = c;

            srs[i] = sr;
        }
    }
    void Update()
    {
        if (!twinkleEnabled) return;
        if (srs == null) return;

        float t = Time.time;

        for (int i = 0; i < srs.Length; i++)
        {
            UnityEngine.SpriteRenderer sr = srs[i];
            if (sr == null) continue;

            // tw cycles between 0 and 1 with a period of 1/speed seconds, so 25 s at speed 0.04.
            float tw = (Mathf.Sin((t + phaseArr[i]) * speedArr[i] * Mathf.PI * 2f) + 1f) * 0.5f;

            // puzzleBaseT sets the dimmest point. At 0.35 the alpha spans 0.59 to 0.85 and the
            // scale factor spans 1.145 to 1.6, using the defaults.
            float targetT = Mathf.Lerp(puzzleBaseT, 1f, tw);

            Color c = sr.color;
            c.a = Mathf.Lerp(minAlpha, maxAlpha, targetT);
            sr.color = c;

            float finalScale = Mathf.Lerp(minScale, maxScale, targetT) * baseScaleArr[i];
            sr.transform.localScale = Vector3.one * finalScale;

            // Each light circles its base at driftRadius. At 0.08 rad/s one orbit takes about 78.5
            // s.
            float dx = Mathf.Sin(t * driftSpeed + phaseArr[i]) * driftRadius;
            float dy = Mathf.Cos(t * driftSpeed + phaseArr[i]) * driftRadius;
            sr.transform.localPosition = basePosArr[i] + new Vector3(dx, dy, 0f);
        }
    }

    /// <summary>
    /// Brightens lights within radius of center, with a squared falloff. Halfway out the falloff is
    /// 0.25, so a boost of 0.4 adds 0.1. Update recomputes alpha every frame while twinkling is
    /// enabled.
    /// </summary>
    public void NudgeArea(Vector3 center, float radius, float boostAlpha)
    {
        for (int i = 0; i < srs.Length; i++)
        {
            float dist = Vector3.Distance(srs[i].transform.position, center);
            if (dist > radius) continue;

            float falloff = 1f - (dist / radius);
            falloff = falloff * falloff;

            Color c = srs[i].color;
            c.a = Mathf.Clamp01(c.a + boostAlpha * falloff);
            srs[i].color = c;
        }
    }

    public void PulseAll(float boostAlpha = 0.2f, float decay = 0.4f)
    {
        // Stopping earlier coroutines keeps pulses from stacking.
        StopAllCoroutines();
        StartCoroutine(PulseRoutine(boostAlpha, decay));
    }

    IEnumerator PulseRoutine(float boost, float decay)
    {
        float t = 0f;
        while (t < decay)
        {
            // k falls linearly from 1 to 0 over decay seconds, and the boost is added to each
            // sprite's alpha for that frame. With the defaults, at 0.2 s it adds 0.1.
            float k = 1f - (t / decay);

            foreach (var sr in srs)
            {
                if (sr == null) continue;
                Color c = sr.color;
                c.a = Mathf.Clamp01(c.a + boost * k);
                sr.color = c;
            }

            t += Time.deltaTime;
            yield return null;
        }
    }

    public void Toggle(bool on)
    {
        twinkleEnabled = on;
    }
}
