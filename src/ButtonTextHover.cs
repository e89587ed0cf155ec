/*
 * Colours a button's TMP label hoverColor while the pointer is over it and normalColor otherwise.
 * If no label is assigned, Awake takes the first TMP_Text found among the children.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class ButtonTextHover : MonoBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler
{
    public TMP_Text buttonText;

    public Color normalColor = Color.white;
    public Color hoverColor = new Color(0.5529412f, 0.70980394f, 1f, 1f); // #8DB5FF

    void Awake()

    {
        if (buttonText == null)
        {
            // If no label is found anywhere, the null checks turn every handler into a no-op.
            buttonText = GetComponentInChildren<TMP_Text>();
        }

        if (buttonText != null)
        {
            buttonText.color = normalColor;
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (buttonText != null)//hover时字体颜色变化
            buttonText.color = hoverColor;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (buttonText != null)
            buttonText.color = normalColor;
    }
}
