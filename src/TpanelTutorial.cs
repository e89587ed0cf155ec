/*
 * The move hint is shown in Start only if the active scene passes the onlyScenes filter, and is
 * dismissed in Update by a move key of the current KeybindMode. Pickup hints come from
 * OnTriggerEnter2D, which picks a localization key by collider tag. FormatPickupHint then combines
 * that key with the rebindable PickUp key and, for top or bottom items, a direction key. One timer
 * hides the panel, and when it expires the tut_pickup_hint_shown flag is written to PlayerPrefs.
 * That flag, read back in Start, carries the once-only rule across sessions.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows the move prompt at start and hides it at the first direction key of the current keybind
/// mode. After that, entering item triggers shows a timed prompt; with showPickupOnce, only until
/// one has run its time.
/// </summary>
public class TpanelTutorial : MonoBehaviour
{
    [Header("UI")]
    public GameObject tPanel;
    public TextMeshProUGUI tPanelText;
    public TextMeshProUGUI HuanText;

    [Header("Only enable in these scenes (empty = all)")]
    public string[] onlyScenes;

    // 本地化 key（只放动作）
    [Header("Localization Keys (只放动作，不放按键)")]
    public string moveHintKey   = "ui.task.move_action";
    public string pickupKey   = "ui.task.pickup_action";
    public string pickupBottomKey = "ui.task.pickupb_action";   // S/↓ 用这个
    public string pickupTopKey   = "ui.task.pickupt_action";   // W/↑ 用这个

    [Header("Behavior")]
    public bool showPickupOnce = true;
    /// <summary>
    /// pickupHideTimer is -1 when no countdown runs, and any value above zero is an active
    /// countdown.
    /// </summary>
    public float pickupAutoHideSeconds = 6f;

    private float pickupHideTimer = -1f;
    private bool movementHintHidden;
    private bool pickupHintShown;

    void Start()
    {
        if (!SceneAllowed())
        {
            if (tPanel) tPanel.SetActive(false);
            enabled = false;
            return;
        }

        // 开场：拼动作 + 当前方向组合键的显示文本
        ShowPanel(FormatMoveHint());

        movementHintHidden = false;
        // Read from PlayerPrefs so that a hint that timed out in an earlier session stays
        // suppressed when showPickupOnce is set.
        pickupHintShown = PlayerPrefs.GetInt("tut_pickup_hint_shown", 0) == 1;
        HuanText.text = Localization.T("ui.task.huan");
    }

    void Update()
    {
        // 1) 一旦玩家按任意方向键 -> 隐藏移动提示
        if (!movementHintHidden && PlayerPressedMoveKey())
        {
            HidePanel();
            movementHintHidden = true;
        }

        // 2) 拾取提示自动隐藏
        if (pickupHideTimer > 0f)
        {
            pickupHideTimer -= Time.deltaTime;
            if (pickupHideTimer <= 0f)
            {
                HidePanel();
                pickupHideTimer = -1f;
                pickupHintShown = true;
                PlayerPrefs.SetInt("tut_pickup_hint_shown", 1);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // Pickup hints wait until the move hint is gone, so the two never overwrite each other in
        // the shared panel.
        if (!movementHintHidden) return;
        if (showPickupOnce && pickupHintShown) return;


        string t = col.tag;

        // 优先级：Item/FItem > ItemBottom/FItemBottom > ItemTop/FItemTop
        // （避免一个碰撞体带了多个tag时提示被覆盖）
        if (t == "Item" || t == "FItem")
        {
            ShowPanel(FormatPickupHint(pickupKey));
            pickupHideTimer = pickupAutoHideSeconds;
            return;
        }

        if (t == "ItemBottom" || t == "FItemBottom")
        {
            ShowPanel(FormatPickupHint(pickupBottomKey));
            pickupHideTimer = pickupAutoHideSeconds;
            return;
        }

        if (t == "ItemTop" || t == "FItemTop")
        {
            ShowPanel(FormatPickupHint(pickupTopKey));
            pickupHideTimer = pickupAutoHideSeconds;
            return;
        }
    }

    // ====== 核心：拼动作 + 按键/组合键显示 ======
    string FormatMoveHint()
    {
        // 开场直接显示 WASD 或 ←↑→↓
        string keys = (PlayerPrefs.GetInt("KeybindMode", 0) == 0) ? "WASD" : "←↑→↓";
        string act = Localization.T(moveHintKey);
        return $"{keys}  {act}";
    }

    string FormatPickupHint(string actionKey)
    {
        // 显示交互键（E/Enter/Space等）
        KeyCode interactKey = (SettingsManager.instance != null)
            ? SettingsManager.instance.GetKey("PickUp")
            : KeyCode.Mouse0;

        string interactLabel = KeyCodeToLabel(interactKey);

        // 显示上下（与开场一致：W/S vs ↑/↓）
        int mode = PlayerPrefs.GetInt("KeybindMode", 0);
        string keyUp   = (mode == 0) ? "W" : "↑";
        string keyDown = (mode == 0) ? "S" : "↓";

        string act = Localization.T(actionKey);

        // 根据提示类型拼组合键
        if (actionKey == pickupTopKey)
        {
            return $"{keyUp} + {interactLabel}  {act}";
        }
        else if (actionKey == pickupBottomKey)
        {
            return $"{keyDown} + {interactLabel}  {act}";
        }
        else
        {
            return $"{interactLabel}  {act}";
        }
    }

    string KeyCodeToLabel(KeyCode k)
    {
        // 鼠标优先显示文本
        if (k == KeyCode.Mouse0) return Localization.T("key.mouse_left");
        if (k == KeyCode.Mouse1) return Localization.T("key.mouse_right");

        // 常见键友好显示
        if (k == KeyCode.Space) return Localization.T("key.space");
        if (k == KeyCode.LeftShift || k == KeyCode.RightShift) return Localization.T("key.shift");
        if (k == KeyCode.LeftControl || k == KeyCode.RightControl) return Localization.T("key.ctrl");
        if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return Localization.T("key.enter");
        if (k == KeyCode.Escape) return Localization.T("key.esc");

        // 字母/数字直接用枚举名（E、Q、Alpha1等）
        return k.ToString();
    }

    // ====== 玩家是否开始移动 ======
    bool PlayerPressedMoveKey()
    {
        // The mode is read again every frame, so a keybind switch changes which keys dismiss the
        // hint. Keys of the other mode are ignored.
        bool wasd = (PlayerPrefs.GetInt("KeybindMode", 0) == 0);

        if (wasd)
        {
            return Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) ||
                   Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D);
        }

        return Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow) ||
               Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow);
    }

    // ====== 面板控制 ======
    void ShowPanel(string msg)
    {
        if (tPanel) tPanel.SetActive(true);
        if (tPanelText) tPanelText.text = msg;
    }

    void HidePanel()
    {
        if (tPanel) tPanel.SetActive(false);
    }

    bool SceneAllowed()
    {
        if (onlyScenes == null || onlyScenes.Length == 0) return true;
        string current = SceneManager.GetActiveScene().name;

        // Scene names must match exactly, including case.
        for (int i = 0; i < onlyScenes.Length; i++)
            if (onlyScenes[i] == current) return true;

        return false;
    }

    public void ResetPickupHintFlag()
    {
        // Save writes at once, and clearing the field lets the hint appear again in this session.
        PlayerPrefs.DeleteKey("tut_pickup_hint_shown");
        PlayerPrefs.Save();
        pickupHintShown = false;
    }
}
