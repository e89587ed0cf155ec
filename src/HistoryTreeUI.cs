/*
 * Shows and hides a history-tree panel: Start hides it and wires the open and close buttons, and
 * TryClosePanel closes it only when visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class HistoryTreeUI : MonoBehaviour
{
    public GameObject historyTreePanel; // 面板
    public Button historyTreeButton; // 打开面板的按钮
    public Button closeTreeButton; // 关闭按钮（可选）
    

    void Start()
    {
        // 默认关闭面板
        if (historyTreePanel != null)
            historyTreePanel.SetActive(false);

        // 绑定按钮事件
        historyTreeButton = GameObject.Find("Canvas/setting bar/historytree").GetComponent<Button>();
        if (historyTreeButton != null)
            historyTreeButton.onClick.AddListener(OpenTreePanel);

        if (closeTreeButton != null)
            closeTreeButton.onClick.AddListener(CloseTreePanel);
    }

    void Update()
    {
        
    }


    /// <summary>
    /// Returns true only if an active panel was closed; otherwise false, nothing changes.
    /// </summary>
    public bool TryClosePanel()
    {
        if (historyTreePanel != null && historyTreePanel.activeInHierarchy)
        {
        
            CloseTreePanel();
            return true;
        }
        return false;
    }

    public void OpenTreePanel()
    {
        if (historyTreePanel != null)
            historyTreePanel.SetActive(true);
    }

    public void CloseTreePanel()
    {
        if (historyTreePanel != null)
            historyTreePanel.SetActive(false);
    }
}
