/*
 * Hides the assigned panel when ClosePanel is invoked, and does nothing if none is assigned.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour
{
    // 要关闭的弹窗面板
    public GameObject panelToClose;

    // 按钮点击事件
    public void ClosePanel()
    {
        Debug.Log("Close panel.");
        if (panelToClose != null)
        {
            panelToClose.SetActive(false); // 隐藏弹窗面板
        }
    }
}
