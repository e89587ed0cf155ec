/*
 * Hover-driven survey button. When the pointer enters, the tooltip appears and the broken icon is
 * swapped for the heart icon; when it leaves, both changes are reversed. A click opens surveyURL
 * through Application.OpenURL. Start sets the resting state and copies surveyTooltip into the
 * tooltip text, so every reference must be assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


/// <summary>
/// 兔兔问卷按钮控制 - 悬停切换图标，点击跳转链接
/// </summary>
public class BunnySurveyButton : MonoBehaviour,
    IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI References")]
    public GameObject tooltipPanel;       // 气泡面板
    public TextMeshProUGUI tooltipText;   // 气泡文字

    [Header("Bunny Icons")]
    public Image brokenIcon;   // 破碎兔兔
    public Image heartIcon;    // 爱心兔兔

    [Header("Tooltip Texts")]
    [TextArea]
    public string surveyTooltip = "蟑螂有个秘密要告诉你\n 点我填30秒问卷";

    [Header("Survey Link")]
    public string surveyURL = "https://survey.example/s2/00000000/0000/";

    void Start()
    {
       // This resting state is the same one OnPointerExit restores.
       tooltipPanel.SetActive(false);
        tooltipText.text = surveyTooltip;

        brokenIcon.gameObject.SetActive(true);
        heartIcon.gameObject.SetActive(false);
    }

    //悬停
  public void OnPointerEnter(PointerEventData eventData)
    {
        tooltipPanel.SetActive(true);
        brokenIcon.gameObject.SetActive(false);
        heartIcon.gameObject.SetActive(true);
    }

    //离开
    public void OnPointerExit(PointerEventData eventData)
    {
        tooltipPanel.SetActive(false);
        brokenIcon.gameObject.SetActive(true);
        heartIcon.gameObject.SetActive(false);
    }

    //点击
    public void OnPointerClick(PointerEventData eventData)
    {
        Application.OpenURL(surveyURL);
    }
}
