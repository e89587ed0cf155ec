/*
 * Shows an opening hint when the scene starts, if the active scene passes the onlyScenes filter.
 * The hint joins the move keys and move action with the rebindable Attack key and the battle
 * action. The first direction key of the current KeybindMode hides it. After that, entering a
 * collider tagged "weapon" shows the weapon text in the same panel, and the shared timer hides it
 * after pickupAutoHideSeconds. Nothing is persisted when the timer ends, so the weapon text can
 * appear on every entry.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class TpanelTutorial16 : MonoBehaviour
{
    [Header("UI")]
    public GameObject tPanel;
    public TextMeshProUGUI tPanelText;
    public TextMeshProUGUI HuanText;

    [Header("Only enable in these scenes (empty = all)")]
    public string[] onlyScenes;

    [Header("Localization Keys (只放动作，不放按键)")]
    public string moveHintKey   = "ui.task.move_action";
    public string pickupKey     = "ui.task.pickup_action";
    public string pickupBottomKey = "ui.task.pickupb_action";
    public string pickupTopKey  = "ui.task.pickupt_action";
    /// <summary>
    /// Text placed after the attack key label in the opening hint. weaponActionKey supplies the
    /// text for weapon triggers.
    /// </summary>
    public string battleActionKey = "ui.task.battle_action";
    public string weaponActionKey = "ui.task.weapon_action";

    [Header("Behavior")]
    public bool showPickupOnce = true;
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

        ShowPanel(FormatMoveHint());
        movementHintHidden = false;
        // Read from the shared PlayerPrefs key. In this class only ResetPickupHintFlag changes
        // that key, by deleting it.
        pickupHintShown = PlayerPrefs.GetInt("tut_pickup_hint_shown", 0) == 1;
        HuanText.text = Localization.T("ui.task.huan");
    }

    void Update()
    {
        if (!movementHintHidden && PlayerPressedMoveKey())
        {
            HidePanel();
            movementHintHidden = true;
        }

        // Any value above zero is an active countdown, and -1 marks none.
        if (pickupHideTimer > 0f)
        {
            pickupHideTimer -= Time.deltaTime;
            if (pickupHideTimer <= 0f)
            {
                HidePanel();
                pickupHideTimer = -1f;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (!movementHintHidden) return;

        // Each entry after the move hint is gone replaces the text and restarts the full
        // countdown.
        if (col.tag == "weapon")
        {
            ShowPanel(Localization.T(weaponActionKey));
            pickupHideTimer = pickupAutoHideSeconds;
            return;
        }
    }

    // FOUR WAYS + MOVE
    string FormatMoveHint()
    {
        string keys = (PlayerPrefs.GetInt("KeybindMode", 0) == 0) ? "WASD" : "←↑→↓";
        string action = Localization.T(moveHintKey);

        
        // Example: KeybindMode 0 and no SettingsManager give "WASD", the move text, the left-mouse
        // label and the battle text, joined by single spaces.
        KeyCode attackKey = (SettingsManager.instance != null)
            ? SettingsManager.instance.GetKey("Attack")
            : KeyCode.Mouse0;

        string attackKeyLabel = KeyCodeToLabel(attackKey);
        string battleActionText = Localization.T(battleActionKey);

        return $"{keys} {action} {attackKeyLabel} {battleActionText}";
    }

    /// <summary>
    /// Puts the interact key before the direction. For example, KeybindMode 0 with PickUp on E and
    /// pickupBottomKey gives "E+S" followed by the action.
    /// </summary>
    string FormatPickupHint(string actionKey)
    {
        KeyCode interactKey =
            (SettingsManager.instance != null)
            ? SettingsManager.instance.GetKey("PickUp")
            : KeyCode.Mouse0;

        string interactLabel = KeyCodeToLabel(interactKey);

        int mode = PlayerPrefs.GetInt("KeybindMode", 0);
        string keyUp   = (mode == 0) ? "W" : "↑";
        string keyDown = (mode == 0) ? "S" : "↓";

        string act = Localization.T(actionKey);

        if (actionKey == pickupTopKey)
            return $"{interactLabel}+{keyUp}  {act}";

        if (actionKey == pickupBottomKey)
            return $"{interactLabel}+{keyDown}  {act}";

        return $"{interactLabel}  {act}";
    }

    string KeyCodeToLabel(KeyCode k)
    {
        if (k == KeyCode.Mouse0) return Localization.T("key.mouse_left");
        if (k == KeyCode.Mouse1) return Localization.T("key.mouse_right");
        if (k == KeyCode.Space)  return Localization.T("key.space");
        if (k == KeyCode.LeftShift || k == KeyCode.RightShift) return Localization.T("key.shift");
        if (k == KeyCode.LeftControl || k == KeyCode.RightControl) return Localization.T("key.ctrl");
        if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return Localization.T("key.enter");
        if (k == KeyCode.Escape) return Localization.T("key.esc");
        // Keys without a listed label use the enum name, such as "Alpha1".
        return k.ToString();
    }

    bool PlayerPressedMoveKey()
    {
        // The mode is read again every frame, so only the current mode's direction keys dismiss
        // the opening hint.
        bool wasd = (PlayerPrefs.GetInt("KeybindMode", 0) == 0);

        if (wasd)
            return Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A) ||
                   Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D);

        return Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow) ||
               Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow);
    }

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
        PlayerPrefs.DeleteKey("tut_pickup_hint_shown");
        PlayerPrefs.Save();
        pickupHintShown = false;
    }
}
