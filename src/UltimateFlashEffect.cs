using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The flash over the screen when the ultimate skill fires (BattleManager): the image shows at
/// full alpha and fades out.
/// </summary>
public class UltimateFlashEffect : MonoBehaviour
{
    public Image flashImage;
    public float fadeDuration = 0.5f;

    private Coroutine flashRoutine;

    public void PlayUltimateEffect()
    {
        if (flashImage == null) return;
        if (flashRoutine != null) StopCoroutine(flashRoutine);
        flashRoutine = StartCoroutine(Flash());
    }

    private IEnumerator Flash()
    {
        flashImage.gameObject.SetActive(true);
        Color c = flashImage.color;
        for (float t = 0f; t < fadeDuration; t += Time.deltaTime)
        {
            c.a = 1f - t / fadeDuration;
            flashImage.color = c;
            yield return null;
        }
        c.a = 0f;
        flashImage.color = c;
        flashImage.gameObject.SetActive(false);
        flashRoutine = null;
    }
}
