/*
 * Plays a promo video picked by the saved language on a solid-colour background, then loads the
 * next scene. This happens when the clip ends or on any key, click or touch. The VideoPlayer is
 * prepared in Start and starts playing only from the prepareCompleted callback, which also begins
 * fading out an optional white cover.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using System.Collections;

public class PVSceneController : MonoBehaviour
{
    [Header("Video")]
    public VideoPlayer vp;         
    public VideoClip pvCN;           
    public VideoClip pvEN;           
    public VideoClip pvJP;    

    [Header("Background")]
    public Camera targetCamera;
    public Color backgroundColor = Color.white;


    [Header("Optional Fade Cover (UI)")]
    public Image whiteCover;         
    public float fadeOut = 0.2f;

    [Header("Next")]
    public string nextScene = "scene2-1";

    void Start()
    {
        // The language comes from PlayerPrefs and falls back to "cn" when nothing has been saved.
        string lang = PlayerPrefs.GetString("language", "cn");
        vp.clip = SelectClip(lang);



        if (!targetCamera) targetCamera = Camera.main;
        if (targetCamera)
        {
            targetCamera.clearFlags = CameraClearFlags.SolidColor;
            targetCamera.backgroundColor = backgroundColor;
        }

        vp.playOnAwake = false;
        vp.waitForFirstFrame = true;
        // Dropping late frames keeps the picture in step with the clock, so the clip ends on time
        // and triggers loopPointReached.
        vp.skipOnDrop = true;

        // Both handlers are attached before Prepare, so the prepared and finished events cannot
        // fire unobserved.
        vp.prepareCompleted += OnPrepared;
        vp.loopPointReached += _ => GoNext();

        
        vp.Prepare();
    }

    void Update()
    {
        // Any input during playback skips straight to the next scene.
        if (Input.anyKeyDown || Input.GetMouseButtonDown(0) || Input.touchCount > 0)
            GoNext();
    }

    void OnPrepared(VideoPlayer _)
    {
        vp.Play();
        if (whiteCover) StartCoroutine(FadeOutCover());
    }

    /// <summary>
    /// Each language prefers its own clip, then falls back through the others. For "jp" with pvJP
    /// unset and pvEN set, it returns pvEN. Unknown codes take the English order.
    /// </summary>
    VideoClip SelectClip(string lang)
    {
        switch (lang)
        {
            case "cn":
            case "zh":
                return pvCN ? pvCN : (pvEN ? pvEN : pvJP);
            case "jp":
                return pvJP ? pvJP : (pvEN ? pvEN : pvCN);
            case "en":
            default:
                return pvEN ? pvEN : (pvCN ? pvCN : pvJP);
        }
    }

    /// <summary>
    /// Alpha falls linearly from 1 to 0 over fadeOut seconds. With 0.2, after 0.1 s the alpha is
    /// 0.5. Unscaled time keeps the fade running when timeScale is 0.
    /// </summary>
    IEnumerator FadeOutCover()
    {
        whiteCover.gameObject.SetActive(true);
        var c = whiteCover.color;
        float t = 0;
        while (t < fadeOut)
        {
            t += Time.unscaledDeltaTime;
            c.a = 1f - Mathf.Clamp01(t / fadeOut);
            whiteCover.color = c;
            yield return null;
        }
        whiteCover.gameObject.SetActive(false);
    }

    void GoNext()
    {

        if (vp && vp.isPlaying) vp.Stop();
        SceneManager.LoadScene(nextScene);
    }


}
