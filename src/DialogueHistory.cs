/*
 * Keeps an in-memory list of dialogue lines and shows it, joined with blank lines, in a scrollable
 * panel that starts hidden. The panel opens from the history button, or from scrolling the mouse
 * wheel up while it is closed. It closes from the close button or Escape. Each opening rebuilds
 * the text and jumps to the newest entry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DialogueHistory : MonoBehaviour
{
    // 是否打開 fiction log 的按鈕
    public Button historyButton;
    public GameObject historyPanel;
    public TMP_Text historyText;

    List<string> dialogueHistory=new List<string>();
    public Button closeButton;


  void Start()
{
    // Replaces any inspector value with a path lookup; if nothing exists at that path, Find
    // returns null and Start throws here.
    historyButton = GameObject.Find("Canvas/setting bar/historybutton").GetComponent<Button>();
    historyButton.onClick.AddListener(ToggleHistoryPanel);

    // 確保面板一開始是隱藏的，等待按下按鈕才顯示
    historyPanel.SetActive(false);  

    // Looks only among the panel's direct children; the null-conditional leaves closeButton null
    // instead of throwing when the child is missing.
    closeButton = historyPanel.transform.Find("closebutton")?.GetComponent<Button>();  

    if (closeButton != null)  
    {
        closeButton.gameObject.SetActive(true); // 確保關閉按鈕是活動的  
        closeButton.onClick.RemoveAllListeners(); // 清空既有的監聽器  
        closeButton.onClick.AddListener(ClosePanel); // 添加新的關閉功能  
        Debug.Log("closeButton loaded.");  
    }  
    else  
    {  
        // 輸出更多細節的錯誤訊息  
        Debug.LogError("CloseButton not found in the history Panel.");  
    }  
     // 添加關閉按鈕事件
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(ClosePanel);
        }
        else
        {
            Debug.LogWarning("Close button is not assigned.");
        }
    }

    // 新增對話到歷史記錄
    public void AddDialogue(string newDialogue)
    {
        // Lines accumulate without limit and appear only at the next ShowHistory call.
        dialogueHistory.Add(newDialogue);
    }

    // 切換歷史面板顯示
    public void ToggleHistoryPanel()
    {
        // 點擊按鈕後，把面板是否顯示的狀態反轉
        historyPanel.SetActive(!historyPanel.activeSelf);

        // 如果面板顯示，則更新歷史文本
        if (historyPanel.activeSelf)
        {
            ShowHistory();
        }
    }

    // 更新歷史文字內容
    void ShowHistory()
    {
        // 將歷史紀錄轉換成 "\n\n" 分隔的字串
        historyText.text = string.Join("\n\n", dialogueHistory);
        // 這是必要的，確保布局更新到Content。
        Canvas.ForceUpdateCanvases();

        //將滾動視圖加到正確的顯示位置
 
        ScrollRect scrollRect = historyPanel.GetComponentInChildren<ScrollRect>();
        if (scrollRect != null)
        {
                // The layout must be rebuilt first so the content height includes the new text;
                // otherwise position 0 would target the old bottom.
                LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
                Canvas.ForceUpdateCanvases();
               scrollRect.StopMovement();
               // 0 is the bottom end of the vertical range.
               scrollRect.verticalNormalizedPosition =0f; // 使滾動條停在文字內容的底部
        }
    }

    // 更新是否打開面板
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && historyPanel.activeSelf)
        {
            ClosePanel();
        }  
        float scroll = Input.mouseScrollDelta.y;
        // Positive y means scrolling up; this path skips ToggleHistoryPanel, so it refreshes the
        // text itself.
        if(scroll>0f && !historyPanel.activeSelf){
            historyPanel.SetActive(true);
            ShowHistory();
        }
    }

    public void ClosePanel()
    {
           Debug.Log("Close panel.");
        // When the panel is already hidden, the call only logs.
        if (historyPanel.activeSelf)
        {
            historyPanel.SetActive(false);
        }
    }
}
