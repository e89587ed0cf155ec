/*
 * Chapter-select jump. Awake binds every Button under scanRoot (or this object), except Yes and
 * No, to a confirmation prompt. Each button is keyed by its StoryNodeMarker.sceneName, or by its
 * GameObject name if that is missing. The prompt opens only if dialogManager reports the chapter
 * as read. Yes loads the scene with that key through SceneManager, and No just hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class ChapterJump : MonoBehaviour
{
    [Header("Confirm UI (TMP)")]
    public GameObject confirmPanel;
    public TMP_Text confirmText;
    public Button yesButton;
    public Button noButton;

    [Header("Optional: Root to scan (leave empty = this.transform)")]
    public Transform scanRoot;

    string _targetSceneKey;
    dialogManager dialogMgr;

    void Awake()
    {
        dialogMgr = FindObjectOfType<dialogManager>();

        if (confirmPanel != null) confirmPanel.SetActive(false);

        if (noButton != null)
        {
            noButton.onClick.RemoveAllListeners();
            noButton.onClick.AddListener(() =>
            {
                if (confirmPanel != null) confirmPanel.SetActive(false);
            });
        }

        LocalizeButtons();
        BindAllChapterButtons();
    }

    void BindAllChapterButtons()
    {
        Transform root = scanRoot != null ? scanRoot : transform;

        // Passing true includes inactive buttons, so buttons inside hidden sub-panels are bound as
        // well.
        Button[] btns = root.GetComponentsInChildren<Button>(true);
        int count = 0;

        foreach (var btn in btns)
        {
            if (btn == yesButton || btn == noButton) continue;

            var t = btn.transform;
            string key = GetSceneKeyFromNode(t);
            // A node whose key resolves to empty keeps its existing listeners.
            if (string.IsNullOrEmpty(key)) continue;

            // Existing listeners are removed, so Awake replaces any handler wired in the
            // Inspector.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => ShowConfirm(key));
            count++;
        }

        Debug.Log($"[ChapterJump] Bound chapter buttons: {count}");
    }

    string GetSceneKeyFromNode(Transform node)
    {
        var marker = node.GetComponent<StoryNodeMarker>();
        if (marker != null && !string.IsNullOrEmpty(marker.sceneName))
            return marker.sceneName;

        return node.name;
    }

    void ShowConfirm(string sceneKey)
    {
        // If there is no dialogManager in the scene, or the chapter is unread, the click does
        // nothing.
        if (dialogMgr == null) return;
        if (!dialogMgr.HasChapterRead(sceneKey)) return;

        _targetSceneKey = sceneKey;
        LocalizeButtons();
        string chapterName = GetChapterDisplay(sceneKey);

        if (confirmText != null)
        {
            confirmText.text = Localization.T("ui.confirm_jump") + "\n" + chapterName;
        }

        if (confirmPanel != null) confirmPanel.SetActive(true);

        if (yesButton != null)
        {
            // The Yes listener is replaced each time, so one press loads only the most recently
            // chosen scene.
            yesButton.onClick.RemoveAllListeners();
            yesButton.onClick.AddListener(() =>
            {
                if (confirmPanel != null) confirmPanel.SetActive(false);
                SceneManager.LoadScene(_targetSceneKey);
            });
        }
    }

    string GetChapterDisplay(string sceneKey)
    {
        if (string.IsNullOrEmpty(sceneKey)) return "";
        // If Localization.T returns empty or the key itself, the raw scene key is shown instead.
        string translated = Localization.T(sceneKey);
        if (!string.IsNullOrEmpty(translated) && translated != sceneKey)
        {
            return translated;
        }
        return sceneKey;
    }

    void LocalizeButtons()
    {
        if (yesButton != null)
        {
            var text = yesButton.GetComponentInChildren<TMP_Text>(true);
            if (text != null) text.text = Localization.T("Yes");
        }

        if (noButton != null)
        {
            var text = noButton.GetComponentInChildren<TMP_Text>(true);
            if (text != null) text.text = Localization.T("No");
        }
    }
}
