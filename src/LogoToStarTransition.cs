/*
 * Runs a staged intro as a phase counter advanced from Update: wait, close a circular mask over
 * the logo while tinting it white, burst a white circle outward while fading it, then flash a star
 * glow. At the end it can optionally load another scene. Every stage shares one timer, which is
 * reset to zero at each transition, and each transition sets up the objects the next stage
 * animates. Phase 4 matches no case, so once it is reached Update does nothing further.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class LogoToStarTransition : MonoBehaviour
{
    [Header("References")]
    public Image logoImage;
    public Material circleMaskMat;
    public Image whiteCircle;
    public Image starGlow;

    [Header("Timings")]
    public float delayBeforeShrink = 2.0f;
    public float shrinkTime = 1.5f;
    public float whiteBurstTime = 0.35f;
    public float starDuration = 0.5f;

    [Header("Star Glow")]
    public float starStartScale = 0.2f;
    public float starMaxScale = 1.5f;

    [Header("Scene Transition (Optional)")]
    public bool autoLoadNextScene = false;
    public string nextSceneName;

    private float timer;
    /// <summary>
    /// 0 is the delay, 1 the mask shrink, 2 the white burst, 3 the star flash, 4 finished.
    /// </summary>
    private int phase = 0;
    private Material runtimeMat;
    private Color logoStartColor;

    void Start()
    {
        // Captured before any tinting so phase 1 can lerp from the original colour to white.
        logoStartColor = logoImage.color;

        if (whiteCircle) whiteCircle.gameObject.SetActive(false);
        if (starGlow) starGlow.gameObject.SetActive(false);
    }

    void Update()
    {
        switch (phase)
        {
            case 0:
                timer += Time.deltaTime;
                if (timer < delayBeforeShrink) return;

                // Works on a copy of the mask material so the SetFloat calls affect only this
                // logo, not the shared asset.
                runtimeMat = Instantiate(circleMaskMat);
                logoImage.material = runtimeMat;
                runtimeMat.SetFloat("_Cutoff", 1f);
                timer = 0f;
                phase = 1;
                break;

            case 1:
                timer += Time.deltaTime;
                float t1 = Mathf.Clamp01(timer / shrinkTime);

                // 圆形缩小
                float cutoffValue = Mathf.Lerp(1f, 0.1f, t1);
                // The cutoff goes from 1 down to 0.1 over shrinkTime; halfway, with t1 at 0.5, it
                // is 0.55.
                runtimeMat.SetFloat("_Cutoff", cutoffValue);

                // 颜色变白
                logoImage.color = Color.Lerp(logoStartColor, Color.white, t1);

                if (t1 >= 1f)
                {
                    // Hides the logo and starts the white circle at one tenth size, the same scale
                    // phase 2 lerps from.
                    logoImage.enabled = false;
                    whiteCircle.gameObject.SetActive(true);
                    whiteCircle.rectTransform.localScale = Vector3.one * 0.1f;
                    timer = 0f;
                    phase = 2;
                }
                break;

            case 2:
                timer += Time.deltaTime;
                float t2 = Mathf.Clamp01(timer / whiteBurstTime);
                // Grows from 0.1 to 2 while alpha falls from 1 to 0; at t2 0.5 the scale is 1.05
                // and the alpha 0.5.
                whiteCircle.rectTransform.localScale = Vector3.Lerp(Vector3.one * 0.1f, Vector3.one * 2f, t2);

                Color c = whiteCircle.color;
                c.a = 1f - t2;
                whiteCircle.color = c;

                if (t2 >= 1f)
                {
                    whiteCircle.gameObject.SetActive(false);
                    starGlow.gameObject.SetActive(true);
                    // Scale and a transparent alpha are set here so the star's first frame in
                    // phase 3 starts from starStartScale without a visible pop.
                    starGlow.rectTransform.localScale = Vector3.one * starStartScale;
                    Color sc = starGlow.color;
                    sc.a = 0f; // 开始时透明
                    starGlow.color = sc;

                    timer = 0f;
                    phase = 3;
                }
                break;

            case 3:
                timer += Time.deltaTime;
                float t3 = Mathf.Clamp01(timer / starDuration);
                starGlow.rectTransform.localScale = Vector3.Lerp(Vector3.one * starStartScale, Vector3.one * starMaxScale, t3);
                // Same fade-in and fade-out triangle, peaking at alpha 1 when t3 is 0.5.
                float alpha = (t3 <= 0.5f) ? t3 * 2f : (1f - t3) * 2f;
                Color sgc = starGlow.color;
                sgc.a = alpha;
                starGlow.color = sgc;

                if (t3 >= 1f)
                {
                    // Moving to phase 4 ends the animation whether or not a load follows. The load
                    // needs both autoLoadNextScene and a non-empty scene name.
                    phase = 4;
                    if (autoLoadNextScene && !string.IsNullOrEmpty(nextSceneName))
                    {
                        SceneManager.LoadScene(nextSceneName);
                    }
                }
                break;
        }
    }
}
