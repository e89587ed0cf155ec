/*
 * Fills the labels of the battle item-selection panel with localized text once at Start, looking
 * up each one by a fixed key through Localization.T. Any label left unassigned is skipped. The
 * task label works differently: its current text is used as the key and replaced by the
 * translation, and an empty task label is left unchanged.
 */
using UnityEngine;
using TMPro;

public class BattleSelectPanelLocalization : MonoBehaviour
{
    [Header("UI Text")]
    public TextMeshProUGUI titleText;           // 选择道具
    public TextMeshProUGUI noticeText;          // Notice
    public TextMeshProUGUI itemDescLabelText;   // Item Description

    public TextMeshProUGUI startButtonText;     // Let's start!

    public TextMeshProUGUI LongDescText;
    public TextMeshProUGUI QskillText;
    public TextMeshProUGUI taskText;

    void Start()
    {
        if (titleText != null)
            titleText.text = Localization.T("ui.battle.select_items");

        if (noticeText != null)
            noticeText.text = Localization.T("ui.battle.notice");

        if (itemDescLabelText != null)
            itemDescLabelText.text = Localization.T("ui.battle.desc_title");

        if (startButtonText != null)
            startButtonText.text = Localization.T("ui.battle.start");

        if (LongDescText != null)
            LongDescText.text = Localization.T("ui.battle.desc");

        if (QskillText != null)
            QskillText.text = Localization.T("ui.battle.qskill");

        if (taskText != null && !string.IsNullOrEmpty(taskText.text))
            taskText.text = Localization.T(taskText.text);
    }
}
