/*
 * Fades a full-screen Image from opaque to clear when the scene starts, then deactivates it. If no
 * Image is assigned, it looks one up by the object name FadeImage. If neither is found, it only
 * logs a warning.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FailureSceneGate : MonoBehaviour
{
    [Header("Use the same full-screen Image as stargate")]
    public Image fadeImage;
    public float fadeDuration = 0.6f;

    void Start()
    {
        StartCoroutine(FadeOutFromStargate());
    }

    private IEnumerator FadeOutFromStargate()
    {
        if (fadeImage == null)
        {
            GameObject fadeObj = GameObject.Find("FadeImage");
            if (fadeObj != null)
            {
                fadeImage = fadeObj.GetComponent<Image>();
            }
        }

        if (fadeImage == null)
        {
            Debug.LogWarning("[FailureSceneGate] fadeImage not found, skip.");
            yield break;
        }

        fadeImage.gameObject.SetActive(true);
        Color startColor = fadeImage.color;
        startColor.a = 1f;
        fadeImage.color = startColor;

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // With fadeDuration 0.6, alpha is 0.5 after 0.3 seconds. On the last frame t can pass
            // 1, and Lerp clamps that to alpha 0.
            float t = elapsed / fadeDuration;
            Color c = fadeImage.color;
            c.a = Mathf.Lerp(1f, 0f, t);
            fadeImage.color = c;
            yield return null;
        }

        fadeImage.gameObject.SetActive(false);
    }
}
