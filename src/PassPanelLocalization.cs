/*
 * Fills the result and notice labels with localized strings when the scene starts, skipping any
 * label that isn't assigned.
 */
using UnityEngine;
using TMPro;

public class PassPanelLocalization : MonoBehaviour
{
    public TextMeshProUGUI cluetext, successtext, defeattext, demoendtext, noticetext, taskText;

    void Start()
    {
        if (cluetext    != null) cluetext.text    = Localization.T("ui.next.clue");
        if (successtext != null) successtext.text = Localization.T("ui.next.success");
        if (defeattext  != null) defeattext.text  = Localization.T("ui.next.defeat");
        if (demoendtext != null) demoendtext.text = Localization.T("ui.next.demo");
        if (noticetext  != null) noticetext.text  = Localization.T("ui.start.notice");
        // taskText's own current text is used as the lookup key, so the inspector text must be a
        // key. An empty label is left alone.
        if (taskText    != null && !string.IsNullOrEmpty(taskText.text)) taskText.text = Localization.T(taskText.text);
    }
}
