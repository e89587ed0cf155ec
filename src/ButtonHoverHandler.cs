/*
 * Shows a localized hint when the pointer enters a button and hides it on exit. The text key is
 * chosen by the GameObject's exact name.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class ButtonHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public TMP_Text hoverText;

    /// <summary>
    /// Keys are matched against gameObject.name case-sensitively, so a button renamed to
    /// "SaveButton" shows nothing on hover. Values are localization keys passed to Localization.T.
    /// </summary>
    private Dictionary<string, string> buttonMessages = new Dictionary<string, string>()
    {
        { "savebutton", "ui.button.save" },
        { "loadbutton", "ui.button.load" },
        { "historybutton", "ui.button.history" },
        { "skipbutton", "ui.button.skip" },
        { "autobutton", "ui.button.auto" },
        { "settingsbutton", "ui.button.settings" },
        { "historytree", "ui.button.flow" }
    };

    // 鼠标进入
    public void OnPointerEnter(PointerEventData eventData)
    {
        string key;
        // An unlisted name leaves the hint unchanged on enter, while exit still hides it.
        if (buttonMessages.TryGetValue(gameObject.name, out key))
        {
            ShowHoverText(Localization.T(key));
        }
    }

    // 鼠标离开
    public void OnPointerExit(PointerEventData eventData)
    {
        HideHoverText();
    }

    // 显示文字
    void ShowHoverText(string content)
    {
        if (hoverText != null)
        {
            hoverText.text = content;
            hoverText.gameObject.SetActive(true);
        }
    }

    // 隐藏文字
    void HideHoverText()
    {
        if (hoverText != null)
        {
            hoverText.gameObject.SetActive(false);
        }
    }
}
