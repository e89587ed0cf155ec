/*
 * Drives short screen effects through three targets: the ColorGrading layer of a post-processing
 * volume, a full-screen sprite, and the local position of a shake target. Start caches the layers
 * and the default grading values, hides the sprite, and falls back to the main camera for shaking.
 * Each effect kind keeps one coroutine handle, so a new trigger stops the running one and restores
 * state before it starts. Every timed effect uses unscaled time, so effects still play while the
 * game is paused.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System.Collections;

public class ScreenFlash : MonoBehaviour
{
    public PostProcessVolume volume;
    private Bloom bloomLayer;
    private ColorGrading colorGradingLayer;
    public SpriteRenderer flashSprite;
    public float flashDuration = 0.1f;

    [Header("Camera Shake")]
    [SerializeField] private Transform shakeTarget;
    [SerializeField] private float shakeDuration = 0.35f;
    [SerializeField] private float shakeStrength = 0.16f;

    private Coroutine shakeCoroutine;

    private Coroutine colorFlashCoroutine;
    private Coroutine spriteFlashCoroutine;
    /// <summary>
    /// Filter colour captured when the latest red flash began. TriggerFlash writes it back before
    /// restarting, so rapid flashes don't keep a reddish restore colour.
    /// </summary>
    private Color flashRestoreColor;

    /// <summary>
    /// Rest position that shake offsets are added to and that a finished or interrupted shake
    /// returns to.
    /// </summary>
    private Vector3 shakeBaseLocalPos;

    /// <summary>
    /// Filled in Start and written back by ResetColorGrading. The values are captured only once, so
    /// profile changes made after Start are not what Reset restores.
    /// </summary>
    private Color defaultColorFilter = Color.white;
    private float defaultSaturation;
    private float defaultPostExposure;
    private float defaultContrast;

    void Start()
    {
        if (volume != null && volume.profile != null)
        {
            // If the profile lacks a layer, its field stays null, and every colour-grading method
            // then returns early.
            volume.profile.TryGetSettings(out bloomLayer);
            volume.profile.TryGetSettings(out colorGradingLayer);
        }

        if (colorGradingLayer != null)
        {
            defaultColorFilter = colorGradingLayer.colorFilter.value;
            defaultSaturation = colorGradingLayer.saturation.value;
            defaultPostExposure = colorGradingLayer.postExposure.value;
            defaultContrast = colorGradingLayer.contrast.value;
        }

        if (flashSprite != null)
            flashSprite.enabled = false;

        if (shakeTarget == null && Camera.main != null)
            shakeTarget = Camera.main.transform;

        if (shakeTarget != null)
            shakeBaseLocalPos = shakeTarget.localPosition;
    }

    public void TriggerFlash()
    {
        if (colorGradingLayer == null)
            return;

        if (colorFlashCoroutine != null)
        {
            StopCoroutine(colorFlashCoroutine);
            // Back to the filter before the stopped flash, or its reddish mid-fade colour would be
            // kept as the new restore colour.
            colorGradingLayer.colorFilter.value = flashRestoreColor;
        }

        colorFlashCoroutine = StartCoroutine(FlashScreen());
    }

    IEnumerator FlashScreen()
    {
        float duration = Mathf.Max(0.01f, flashDuration);

        // Starts at a reddish filter and lerps back. With a flashDuration of 0.1, at t 0.05 the
        // filter is halfway between red and the restore colour.
        Color flashColor = new Color(1f, 0.3f, 0.3f, 1f);
        Color restoreColor = colorGradingLayer.colorFilter.value;
        flashRestoreColor = restoreColor;

        colorGradingLayer.colorFilter.value = flashColor;

        float t = 0f;
        while (t < duration)
        {
            colorGradingLayer.colorFilter.value = Color.Lerp(
                flashColor,
                restoreColor,
                Mathf.Clamp01(t / duration)
            );

            yield return null;
            // t grows only after the yield, so the first frame shows the full flash colour.
            t += Time.unscaledDeltaTime;
        }

        // The loop exits before the lerp reaches 1, so the exact restore colour is set here.
        colorGradingLayer.colorFilter.value = restoreColor;
        colorFlashCoroutine = null;
    }

    private void StopColorFlash()
    {
        if (colorFlashCoroutine != null)
        {
            StopCoroutine(colorFlashCoroutine);
            colorFlashCoroutine = null;
        }
    }

    public void ApplyMemoryEffect(bool applySepia = true)
    {
        if (colorGradingLayer == null)
            return;

        // A running flash would later write its restore colour over this preset, so it is stopped
        // first.
        StopColorFlash();

        if (applySepia)
        {
            colorGradingLayer.colorFilter.value = new Color(0.76f, 0.65f, 0.47f, 1f);
            // Memory changes only the filter and saturation, and night changes only the filter,
            // exposure and contrast. Switching presets without ResetColorGrading carries the other
            // preset's leftover values.
            colorGradingLayer.saturation.value = -20f;
        }
        else
        {
            colorGradingLayer.colorFilter.value = Color.gray;
            colorGradingLayer.saturation.value = -100f;
        }
    }

    public void ApplyNightEffect()
    {
        if (colorGradingLayer == null)
            return;

        StopColorFlash();

        colorGradingLayer.colorFilter.value = new Color(0.1f, 0.1f, 0.3f, 1f);
        colorGradingLayer.postExposure.value = -2.0f;
        colorGradingLayer.contrast.value = 20f;
    }

    public void ResetColorGrading()
    {
        if (colorGradingLayer == null)
            return;

        StopColorFlash();

        colorGradingLayer.colorFilter.value = defaultColorFilter;
        colorGradingLayer.saturation.value = defaultSaturation;
        colorGradingLayer.postExposure.value = defaultPostExposure;
        colorGradingLayer.contrast.value = defaultContrast;
    }

    public void StarFlash()
    {
        StartSpriteFlash(StarFlashScreen());
    }

    public void TriggerCameraShake()
    {
        if (shakeTarget == null && Camera.main != null)
            shakeTarget = Camera.main.transform;

        if (shakeTarget == null)
            return;

        // Stopping mid-shake leaves an offset, so the old base is restored before the new base is
        // read at the next step.
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
            shakeTarget.localPosition = shakeBaseLocalPos;
        }

        shakeBaseLocalPos = shakeTarget.localPosition;
        shakeCoroutine = StartCoroutine(CameraShakeRoutine(shakeDuration, shakeStrength));
    }

    IEnumerator CameraShakeRoutine(float duration, float strength)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;

            // Linear decay. With the defaults at 0.175 s, offsets reach at most 0.16 × 0.5 = 0.08
            // units.
            float damper = 1f - Mathf.Clamp01(elapsed / duration);
            Vector2 offset = Random.insideUnitCircle * strength * damper;

            shakeTarget.localPosition = shakeBaseLocalPos + new Vector3(offset.x, offset.y, 0f);

            yield return null;
        }

        shakeTarget.localPosition = shakeBaseLocalPos;
        shakeCoroutine = null;
    }

    public void TriggerClimaxEffect()
    {
        // Not tracked by a handle, so each call starts its own ClimaxRoutine.
        StartCoroutine(ClimaxRoutine());
    }

    IEnumerator ClimaxRoutine()
    {
        // This shake replaces a running one and is held in shakeCoroutine, so TriggerCameraShake
        // can stop it. It offsets from the last stored base position.
        StartSpriteFlash(WhiteFlashRoutine());

        // 抖動 0.4 秒後自動回正
        if (shakeCoroutine != null)
            StopCoroutine(shakeCoroutine);
        // Yielding the Coroutine keeps ClimaxRoutine running until the 0.4 s shake finishes. A
        // strength of 0.01 makes the shake very slight.
        yield return shakeCoroutine = StartCoroutine(CameraShakeRoutine(0.4f, 0.01f));
    }

    IEnumerator WhiteFlashRoutine()
    {
        if (flashSprite == null)
            yield break;

        flashSprite.enabled = true;

        Color c = Color.white;
        c.a = 0f;
        flashSprite.color = c;

        float peakAlpha = 0.65f;   // 最亮，但不完全刺眼
        float fadeIn = 0.02f;   // 快速變亮
        float fadeOut = 0.06f;   // 慢慢淡出

        // 快速到亮
        float t = 0f;
        while (t < fadeIn)
        {
            t += Time.unscaledDeltaTime;
            // A 0.02 s fade-in is about one frame at 60 fps. A 0.0167 s step gives an alpha of
            // about 0.54, and the next frame clamps it to 0.65.
            c.a = Mathf.Lerp(0f, peakAlpha, Mathf.Clamp01(t / fadeIn));
            flashSprite.color = c;
            yield return null;
        }

        // 慢慢淡出
        t = 0f;
        while (t < fadeOut)
        {
            t += Time.unscaledDeltaTime;
            float a = Mathf.Clamp01(t / fadeOut);

            // 前段比較亮，後段更慢消失
            a = 1f - Mathf.Pow(1f - a, 3f);

            // The cubic curve makes the alpha drop fast early: halfway through the fade-out, the
            // alpha is 0.65 × 0.125 ≈ 0.08.
            c.a = Mathf.Lerp(peakAlpha, 0f, a);
            flashSprite.color = c;
            yield return null;
        }

        c.a = 0f;
        flashSprite.color = c;
        flashSprite.enabled = false;
    }

    IEnumerator StarFlashScreen()
    {
        if (flashSprite == null)
            yield break;

        flashSprite.enabled = true;

        // Only the alpha changes here, so the star flash keeps the sprite's current RGB. After a
        // white flash, that colour is white.
        Color c = flashSprite.color;

        float fadeIn = 0.15f;
        float fadeOut = 0.5f;

        // 一下子變亮
        c.a = 0f;
        flashSprite.color = c;

        float t = 0f;
        while (t < fadeIn)
        {
            t += Time.unscaledDeltaTime;
            c.a = Mathf.Lerp(0f, 1f, Mathf.Clamp01(t / fadeIn));
            flashSprite.color = c;
            yield return null;
        }

        // The total runs about 0.15 s to fade in, flashDuration held, and 0.5 s to fade out.
        // flashDuration also sets the red flash's length.
        c.a = 1f;
        flashSprite.color = c;

        // 亮住一下
        yield return new WaitForSecondsRealtime(flashDuration);

        // 慢慢淡出
        t = 0f;
        while (t < fadeOut)
        {
            t += Time.unscaledDeltaTime;
            c.a = Mathf.Lerp(1f, 0f, Mathf.Clamp01(t / fadeOut));
            flashSprite.color = c;
            yield return null;
        }

        c.a = 0f;
        flashSprite.color = c;
        flashSprite.enabled = false;
    }

    private void StartSpriteFlash(IEnumerator routine)
    {
        if (spriteFlashCoroutine != null)
        {
            StopCoroutine(spriteFlashCoroutine);
            spriteFlashCoroutine = null;
        }

        // A stopped routine can leave the sprite part-visible, so it is hidden here. Both flash
        // routines re-enable it themselves.
        if (flashSprite != null)
            flashSprite.enabled = false;

        // If flashSprite is null, the inner routine ends at once and the wrapper clears the
        // handle.
        spriteFlashCoroutine = StartCoroutine(SpriteFlashWrapper(routine));
    }

    IEnumerator SpriteFlashWrapper(IEnumerator routine)
    {
        // The handle clears only when the inner routine runs to its end. The routine runs nested
        // inside this one, so stopping the handle stops it too.
        yield return routine;
        spriteFlashCoroutine = null;
    }
}
