/*
 * A button handler for one dialog option: it hides the options panel, then either hands the
 * option's affection change and target scene to dialogManager or loads the scene itself.
 */
using UnityEngine;

/// <summary>
/// 选项按钮逻辑，挂在 Button 上。
/// 点击后：先让 dialogManager 跑 affection，再跳转场景。
/// </summary>
public class OptionAction : MonoBehaviour
{
    public dialogManager dm;

    public string affectionKey;
    public int affectionDelta;

    public string gotoScene;

    public GameObject optionsPanel;
    /// <summary>
    /// The panel is hidden first in both branches, so it is gone even when nothing else happens. An
    /// empty gotoScene is passed on as null.
    /// </summary>
    public void Run()
    {
        if (optionsPanel != null) optionsPanel.SetActive(false);
        if (dm != null)
        {
            // 把 affection 的加减和场景跳转全交给 dialogManager.Choose
            dm.Choose(affectionKey, affectionDelta,
                      string.IsNullOrEmpty(gotoScene) ? null : gotoScene);
        }
        else
        {
            // 没绑 dm 就直接跳
            if (!string.IsNullOrEmpty(gotoScene))
                UnityEngine.SceneManagement.SceneManager.LoadScene(gotoScene);
        }
    }
}
