/*
 * Switches scenes behind a fade of a CanvasGroup. The coroutine fades alpha to 1, loads the scene,
 * then fades back to 0. Without a CanvasGroup the component disables itself in Awake, and
 * LoadSceneWithTransition then loads immediately.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class TransitionManager : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public float fadeDuration = 1.0f;

    void Awake()
    {
        if (canvasGroup == null)
        {
            Debug.Log("[TransitionManager] No CanvasGroup assigned. Disabling.");
            enabled = false;
        }
    }

    void Start()
    {
        if (!enabled) return;
        canvasGroup.alpha = 0;
    }

    public void LoadSceneWithTransition(string sceneName)
    {
        // This fallback keeps scene changes working without a fade.
        if (!enabled || canvasGroup == null)
        {
            SceneManager.LoadScene(sceneName);
            return;
        }

        StartCoroutine(FadeAndSwitchScenes(sceneName));
    }

    IEnumerator FadeAndSwitchScenes(string sceneName)
    {
        yield return Fade(1);
        SceneManager.LoadScene(sceneName);
        yield return Fade(0);
    }

    IEnumerator Fade(float targetAlpha)
    {
        float startAlpha = canvasGroup.alpha;
        float t = 0;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, t / fadeDuration);
            yield return null;
        }
        // When fadeDuration is zero or less the loop never runs, and this line snaps straight to
        // the target. Example: with duration 1, a 0.25 s first frame moves alpha from 0 to 0.25.
        canvasGroup.alpha = targetAlpha;
    }
}
