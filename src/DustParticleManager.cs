/*
 * Spawns a set of sprite children once at start and moves them every frame as drifting dust.
 * GenerateDust fills five parallel arrays indexed by particle number. One random depth per
 * particle sets its alpha, size factor and sorting order together, so higher depth means more
 * opaque, larger and drawn on top. Update reads the same arrays to push each particle along a
 * shared drift plus its own Perlin wobble, wrapping it to the opposite edge of the area.
 */
using UnityEngine;

public class DustParticleManager : MonoBehaviour
{
    [Header("素材设置")]
    public Sprite dustSprite; // 核心：一张已有的、带柔边的圆形贴图

    public int particleCount = 100;

    [Header("尺寸与透明度")]
    public Vector2 sizeRange = new Vector2(0.1f, 0.5f);
    public float minAlpha = 0.05f;
    public float maxAlpha = 0.2f;

    [Header("运动设置")]
    public float driftSpeed = 0.2f;
    public Vector2 driftDirection = new Vector2(1f, 0.5f);
    public float noiseStrength = 0.5f;
    public float noiseFrequency = 0.5f;

    [Header("视差与空间")]
    public float parallaxStrength = 0.3f;
    /// <summary>
    /// Half-extents: particles spawn and wrap within plus or minus x and y around this object, so
    /// the default covers 50 by 30 local units.
    /// </summary>
    public Vector2 areaSize = new Vector2(25f, 15f);

    private GameObject[] particles;
    private SpriteRenderer[] srs;
    private Vector3[] noiseOffsets;
    private float[] depthArr;
    private float[] individualSpeedMult;

    void Start()
    {
        if (dustSprite == null)
        {
            Debug.LogError("请指定 Dust Sprite (建议使用带羽化边缘的圆形贴图)");
            return;
        }
        GenerateDust();
    }

    void GenerateDust()
    {
        particles = new GameObject[particleCount];
        srs = new SpriteRenderer[particleCount];
        noiseOffsets = new Vector3[particleCount];
        depthArr = new float[particleCount];
        individualSpeedMult = new float[particleCount];

        for (int i = 0; i < particleCount; i++)
        {
            GameObject dObj = new GameObject($"Dust_{i}");
            dObj.transform.SetParent(transform, false);

            // Depth is in 0..1. At 0.5, alpha is Lerp(0.05, 0.2, 0.5) = 0.125, the size factor is
            // Lerp(0.5, 1.2, 0.5) = 0.85 and sortingOrder is 25.
            float depth = Random.value;
            depthArr[i] = depth;

            float randX = Random.Range(-areaSize.x, areaSize.x);
            float randY = Random.Range(-areaSize.y, areaSize.y);
            dObj.transform.localPosition = new Vector3(randX, randY, 0);

            SpriteRenderer sr = dObj.AddComponent<SpriteRenderer>();
            sr.sprite = dustSprite; // 直接赋值你的贴图

            // 计算透明度
            float currentAlpha = Mathf.Lerp(minAlpha, maxAlpha, depth);
            sr.color = new Color(1f, 1f, 1f, currentAlpha);

            // 随机缩放并根据深度微调大小
            float scale = Random.Range(sizeRange.x, sizeRange.y) * Mathf.Lerp(0.5f, 1.2f, depth);
            dObj.transform.localScale = Vector3.one * scale;

            // 前后混合层级
            sr.sortingOrder = (int)(depth * 50);

            // Each particle samples its own Perlin rows, so particles wobble out of step. The x
            // and y offsets differ, so the two axes wobble differently too.
            noiseOffsets[i] = new Vector3(Random.value * 100f, Random.value * 100f, 0);
            individualSpeedMult[i] = Random.Range(0.8f, 1.2f);

            particles[i] = dObj;
            srs[i] = sr;
        }
    }

    void Update()
    {
        if (particles == null) return; // 没有贴图时 Start 未生成粒子
        for (int i = 0; i < particleCount; i++)
        {
            if (particles[i] == null) continue;

            Transform tr = particles[i].transform;

            // 计算飘动
            Vector3 driftMove = driftDirection.normalized * driftSpeed * Time.deltaTime;
            // PerlinNoise returns roughly 0..1, so subtracting 0.5 centres the wobble near zero.
            // With noiseStrength 0.5, this adds at most about 0.25 units per second.
            float noiseX = (Mathf.PerlinNoise(Time.time * noiseFrequency, noiseOffsets[i].x) - 0.5f);
            float noiseY = (Mathf.PerlinNoise(Time.time * noiseFrequency, noiseOffsets[i].y) - 0.5f);
            Vector3 noiseMove = new Vector3(noiseX, noiseY, 0) * noiseStrength * Time.deltaTime;

            tr.localPosition += (driftMove * individualSpeedMult[i]) + noiseMove;

            // 循环
            Vector3 lp = tr.localPosition;
            // Positions wrap rather than clamp: a particle crossing x = 25 reappears at -25, so it
            // stays inside the area.
            if (lp.x > areaSize.x) lp.x = -areaSize.x;
            if (lp.x < -areaSize.x) lp.x = areaSize.x;
            if (lp.y > areaSize.y) lp.y = -areaSize.y;
            if (lp.y < -areaSize.y) lp.y = areaSize.y;
            tr.localPosition = lp;
        }
    }
}
