/*
 * Loads a scene behind a full-screen black overlay, then fades the overlay out once the new scene
 * is up. Load builds a persistent object with a top-sorted overlay canvas and a stretched black
 * Image, adds this component to it, and starts SwitchScene on that new instance. SwitchScene loads
 * the scene asynchronously, waits, holds the black screen, fades the alpha to zero and then
 * destroys the object. A static flag makes any Load call during a running transition do nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneBlackTransition : MonoBehaviour
{
    public static float blackHoldTime = 0.5f;
    public static float fadeOutTime = 0.3f;
    /// <summary>
    /// Shared by all instances. It is set in Load and cleared in SwitchScene on both its failure
    /// path and its normal end.
    /// </summary>
    private static bool transitioning = false;

    public static void Load(string sceneName)
    {
        if (transitioning)
            return;

        transitioning = true;

        GameObject root = new GameObject("SceneBlackTransition");
        // The coroutine runs on this object, so it has to outlive the scene swap that
        // LoadSceneAsync triggers, or the fade would never run.
        DontDestroyOnLoad(root);

        Canvas canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        // 32767 is the highest canvas sorting order, so this overlay draws above the scene's other
        // canvases.
        canvas.sortingOrder = 32767;

        root.AddComponent<CanvasScaler>();
        root.AddComponent<GraphicRaycaster>();

        GameObject blackObj = new GameObject("BlackScreen");
        blackObj.transform.SetParent(root.transform, false);

        RectTransform rect = blackObj.AddComponent<RectTransform>();
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;

        Image blackImage = blackObj.AddComponent<Image>();
        blackImage.color = Color.black;
        // With the GraphicRaycaster, this catches clicks so UI underneath can't be pressed during
        // the transition.
        blackImage.raycastTarget = true;

        SceneBlackTransition helper = root.AddComponent<SceneBlackTransition>();
        helper.StartCoroutine(helper.SwitchScene(sceneName, blackImage));
    }

    private IEnumerator SwitchScene(string sceneName, Image image)
    {
        // 等一幀，確保黑畫面先真正畫出來
        yield return null;

        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
        // LoadSceneAsync returns null when the scene can't be loaded, so the flag is reset here
        // and later Load calls still work.
        if (operation == null)
        {
            transitioning = false;
            Destroy(gameObject);
            yield break;
        }

        while (!operation.isDone)
            yield return null;

        // 新場景載入後再等兩幀，讓背景、角色、UI 有時間出現
        yield return null;
        yield return null;

        // 全黑停住，真正遮住換場
        yield return new WaitForSecondsRealtime(blackHoldTime);

        // 慢慢放掉新場景
        float duration = Mathf.Max(0.01f, fadeOutTime);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            // Unscaled time lets the fade run even when Time.timeScale is 0. With fadeOutTime 0.3,
            // a frame at 0.15 s gives t 0.5 and alpha 0.5. The earlier Max keeps a zero setting
            // from dividing by zero.
            float t = Mathf.Clamp01(elapsed / duration);

            float alpha = 1f - t;
            image.color = new Color(0f, 0f, 0f, alpha);

            yield return null;
        }

        transitioning = false;
        Destroy(gameObject);
    }
}
