/*
 * Fills a field around the camera with star sprites and animates them every frame. GenerateStars
 * runs once in Start and gives each star a depth from 0 (far) to 1 (near), which sets its z, size,
 * sorting order, brightness and twinkle speed; the per-star values go into parallel arrays. Update
 * recomputes alpha, scale and position from those arrays, and PulseAll adds a short brightness
 * boost on top through a coroutine.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 使用Sprite动态生成星点，并利用往返式Sin函数实现闪烁。
/// 将此脚本挂载在空Manager上，赋值starSprite后运行。
/// </summary>
public class StarManager : MonoBehaviour
{
    [Header("星点Sprite(白色小光点)")]
    public Sprite starSprite;

    void Start()
    {
        GenerateStars();
    }
    [Header("星点尺寸(正交相机世界单位)")]
    public Vector2 starSizeRange = new Vector2(1f, 5f);
    public int starCount = 200;

    private bool twinkleEnabled = true;

    [Header("闪烁参数")]
    public float minAlpha = 0.35f;
    public float maxAlpha = 1f;
    public float minScale = 1.8f;
    public float maxScale = 10.25f;
    public float minSpeed = 0.00005f;
    public float maxSpeed = 0.0001f;

    [Header("层次感设置")]
    public Vector2 depthRange = new Vector2(0f, 10f);  // 深度范围
    [Range(0f, 1f)]
    public float parallaxStrength = 0.5f;  // 视差强度
    /// <summary>
    /// srs, speedArr, phaseArr, baseScaleArr, depthArr and initialLocalPositions share index i and
    /// are sized to starCount in GenerateStars. Without a starSprite they stay null, which Update
    /// and PulseAll check for.
    /// </summary>
    private SpriteRenderer[] srs;
    private float[] speedArr;
    private float[] phaseArr;
    private float[] baseScaleArr;
    private float[] prevT;
    private Vector3[] initialLocalPositions;
    private float[] depthArr;
    private Coroutine pulseRoutine;

    private void GenerateStars()
    {
        if (starSprite == null)
        {
            Debug.LogError("StarManager: 请在 Inspector 指定 starSprite。");
            return;
        }

        srs = new SpriteRenderer[starCount];
        speedArr = new float[starCount];
        phaseArr = new float[starCount];
        baseScaleArr = new float[starCount];
        depthArr = new float[starCount];
        initialLocalPositions = new Vector3[starCount];
        Camera cam = Camera.main;
        // 使用正交相机参数作为世界尺寸基准
        float worldHeight = cam != null ? cam.orthographicSize * 2f : 10.8f;
        float worldWidth = cam != null ? worldHeight * cam.aspect : 19.2f;

        for (int i = 0; i < starCount; i++)
        {
            GameObject go = new GameObject($"Star_{i}");
            go.transform.SetParent(this.transform, false);
            
            // 创建层次深度效果
            float normalizedDepth = Random.value; // 0~1
            depthArr[i] = normalizedDepth;
            
            // Each axis spans 1.5 view sizes on either side of the centre, a field three times the
            // view in width and height.
            float x = Random.Range(-worldWidth * 1.5f, worldWidth * 1.5f);
            float y = Random.Range(-worldHeight * 1.5f, worldHeight * 1.5f);
            float z = (1f - normalizedDepth) * 20f; // 深的星星往后移，近的往前移
            
            Vector3 localPos = new Vector3(x, y, z); // z越小越前
            go.transform.localPosition = localPos;
            initialLocalPositions[i] = localPos;

            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = starSprite;

            // 越近的星星越大
            float depthScale = Mathf.Lerp(0.3f, 1.0f, normalizedDepth);
            float size = Random.Range(starSizeRange.x, starSizeRange.y) * depthScale;
            go.transform.localScale = Vector3.one * size;
            baseScaleArr[i] = size;

            // 根据深度设置sortingOrder，近的排在前面
            sr.sortingOrder = (int)(normalizedDepth * 100f);

            Color c = Color.white;
            // 近的星星更亮
            float depthAlpha = Mathf.Lerp(0.4f, 1.0f, normalizedDepth);
            // Update keeps the same depth factor on its twinkle value.
            c.a = Random.Range(minAlpha, maxAlpha) * depthAlpha;
            sr.color = c;

            // 近的星星闪烁得更快
            float depthSpeed = Mathf.Lerp(0.2f, 1.2f, normalizedDepth);
            speedArr[i] = Random.Range(minSpeed, maxSpeed) * depthSpeed;
            phaseArr[i] = Random.value * Mathf.PI * 2f;

            srs[i] = sr;
        }
    }

    void Update()
    {
        if (!twinkleEnabled || srs == null) return;

        // 获取相机位置用于视差效果
        Camera cam = Camera.main;
        Vector3 camPos = cam != null ? cam.transform.position : Vector3.zero;

        for (int i = 0; i < srs.Length; i++)
        {
            SpriteRenderer sr = srs[i];
            if (sr == null) continue;

            // 获取当前微粒的深度
            float depth = depthArr[i];

            // 往返式 Sin 插值到 [minX, maxX]
            float raw = Mathf.Sin((Time.time + phaseArr[i]) * speedArr[i] * Mathf.PI * 2f);
            float t = (raw + 1f) * 0.5f;

            // 计算当前 alpha（在基础基础上再做平滑过渡）
            float baseAlpha = Mathf.Lerp(minAlpha, maxAlpha, t);
            // The twinkle scale multiplies the base size from GenerateStars and replaces the
            // localScale set there. For example, a base of 2 at t 0.5 gives Lerp(1.8, 10.25, 0.5)
            // × 2 = 12.05.
            float scale = Mathf.Lerp(minScale, maxScale, t) * baseScaleArr[i];

            // 更新 alpha
            Color c = sr.color;
            c.a = baseAlpha * Mathf.Lerp(0.4f, 1.0f, depth); // 近的星星更亮
            sr.color = c;

            // 更新 scale
            sr.transform.localScale = Vector3.one * scale;

            // 根据深度实现视差滚动效果：深度值越大（越近），移动越快；越远，移动越慢
            float parallaxFactor = (1f - depth) * parallaxStrength;
            sr.transform.localPosition = initialLocalPositions[i] + camPos * parallaxFactor;
        }
    }

    /// <summary>
    /// 脉冲闪烁：短时提升当前星点 alpha 再平滑回到原始振幅
    /// boostAlpha 增量，decayTime 回落耗时秒
    /// </summary>
    public void PulseAll(float boostAlpha = 0.25f, float decayTime = 0.35f)
    {
        if (srs == null || srs.Length == 0) return;
        if (pulseRoutine != null) StopCoroutine(pulseRoutine);
        pulseRoutine = StartCoroutine(PulseRoutine(boostAlpha, decayTime));
    }

    private IEnumerator PulseRoutine(float boostAlpha, float decayTime)
    {
        float t = 0f;
        while (t < decayTime)
        {
            // k falls linearly from 1 to 0. With decayTime 0.35, k is 0.5 at 0.175 s and the
            // default boost adds 0.125.
            float k = 1f - (t / decayTime);
            for (int i = 0; i < srs.Length; i++)
            {
                var sr = srs[i];
                if (sr == null) continue;
                Color c = sr.color;
                // Coroutines resume after Update. While twinkling is on, Update has already reset
                // alpha this frame, so the boost is added once on top of it. With twinkling off,
                // the additions build on each other until they clamp at 1.
                c.a = Mathf.Clamp01(c.a + boostAlpha * k);
                sr.color = c;
            }
            t += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// 开启/关闭星点闪烁
    /// </summary>
    public void ToggleStars(bool enable)
    {
        // With twinkling off, Update returns early, and stars keep their last alpha, scale and
        // parallax position.
        twinkleEnabled = enable;
    }
}
