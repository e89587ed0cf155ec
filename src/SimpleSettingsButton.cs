/*
 * Shows and hides a settings panel from its Button or the Escape key. Awake resolves the panel,
 * taking the Canvas/Panel child of settingPre when no panel is assigned, and starts it hidden. The
 * click listener is added in OnEnable and removed in OnDisable, so re-enabling the component does
 * not register it twice.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SimpleSettingsButton : MonoBehaviour
{
    [Header("旧设置预制体（可选）")]
    public GameObject settingPre;          // 不强制实例化，仅在拖了 Panel 时可不填

    [Header("设置面板：可直接拖入，优先使用")]
    public GameObject settingPanel;        // 拖你的 Canvas/Panel 到这里即可（推荐）

    [Header("允许 ESC 开关")]
    public bool escToggle = true;

    Button settingsButton;

    void Awake()
    {
        settingsButton = GetComponent<Button>();

        // 如果 settingPanel 没拖，但提供了旧的 settingPre，就尝试从中获取子物体
        if (settingPanel == null && settingPre != null)
        {
            // 尽量不实例化，先查一下子物体路径（与你旧脚本等价：Canvas/Panel）
            var foundPanel = settingPre.transform.Find("Canvas/Panel");
            if (foundPanel != null) settingPanel = foundPanel.gameObject;
        }

        if (settingPanel == null)
        {
            Debug.LogWarning("SimpleSettingsButton: 请拖入 Setting Panel，或指定带 Canvas/Panel 的 settingPre。", this);
            return;
        }

        // 初始化关闭
        settingPanel.SetActive(false);
    }

    void OnEnable()
    {
        if (settingsButton == null) settingsButton = GetComponent<Button>();
        settingsButton.onClick.AddListener(ToggleSettingsPanel);
    }

    void OnDisable()
    {
        if (settingsButton != null) settingsButton.onClick.RemoveListener(ToggleSettingsPanel);
    }

    void Update()
    {
        if (escToggle && Input.GetKeyDown(KeyCode.Escape))
        {
            ToggleSettingsPanel();
        }
    }

    /// <summary>
    /// 切换设置面板显隐。
    /// （如果通过 settingPre 取到的是子对象，我们会激活一级父级；直接拖 Canvas/Panel 时就是它自身。）
    /// </summary>
    public void ToggleSettingsPanel()
    {
        if (settingPanel == null) return;

        // activeInHierarchy is false while a parent is inactive, so a panel under a hidden parent
        // counts as closed, and opening it activates that parent too. Closing turns off only the
        // panel and leaves settingPre and the parent active.
        if (!settingPanel.activeInHierarchy)
        {
            // 若你习惯通过 settingPre 激活，则也可先激活 settingPre（若 settingPre == Setting Panel 则等价于下面两行）
            if (settingPre != null) settingPre.SetActive(true);

            // 激活父层 + 本体（兼容你的旧写法）
            if (settingPanel.transform.parent != null) settingPanel.transform.parent.gameObject.SetActive(true);
            settingPanel.SetActive(true);

            // 关键：把面板移动到父节点的最后一个子位置，确保渲染在最上面
            settingPanel.transform.SetAsLastSibling();
        }
        else
        {
            settingPanel.SetActive(false);
        }

        // Runs on every open and close, so any PlayerPrefs values set while the panel was open are
        // written to disk when it is toggled.
        PlayerPrefs.Save();
    }
}
