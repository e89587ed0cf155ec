/*
 * Shows a movement hint when the scene starts, if the active scene passes the onlyScenes filter.
 * The first direction key of the current KeybindMode hides it. After that, entering a collider
 * tagged "psdoor" shows a localized door text in the same panel. The shared timer hides that text
 * after pickupAutoHideSeconds. Nothing is written to PlayerPrefs when the timer ends, so the door
 * text appears again on every entry.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TpanelTutorial14 : MonoBehaviour
{
    [Header("UI")]
    public GameObject tPanel;
    public TextMeshProUGUI tPanelText;
    public TextMeshProUGUI HuanText;

    [Header("Only enable in these scenes (empty = all)")]
    public string[] onlyScenes;

    [Header("Localization Keys (只放动作，不放按键)")]
    public string moveHintKey   = "ui.task.move_action";
    public string pickupKey   = "ui.task.pickup_action";
    public string pickupBottomKey = "ui.task.pickupb_action";
    public string pickupTopKey   = "ui.task.pickupt_action";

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

            // FOUR WAYS + 移动
            ShowPanel(FormatMoveHint());

            movementHintHidden = false;
            // Read from the shared PlayerPrefs key. In this class only ResetPickupHintFlag changes
            // that key, by deleting it.
            pickupHintShown = PlayerPrefs.GetInt("tut_pickup_hint_shown", 0) == 1;
            HuanText.text = Localization.T("ui.task.huan");
        }

        void Update()
        {
            // 1) 一按方向 → 隐藏移动提示
            if (!movementHintHidden && PlayerPressedMoveKey())
            {
                HidePanel();
                movementHintHidden = true;
            }

            // 2) 拾取提示自动隐藏（必须有倒计时）
            if (pickupHideTimer > 0f)
            {
                pickupHideTimer -= Time.deltaTime;
                if (pickupHideTimer <= 0f)
                {
                    HidePanel();
                    pickupHideTimer = -1f; // ✅ 防止每帧触发
                }
            }
        }

        void OnTriggerEnter2D(Collider2D col)
        {
            // The door text waits until the move hint is gone, so the two never overwrite each
            // other in the shared panel.
            if (!movementHintHidden) return;

            if (col.tag == "psdoor")
            {
                // Each entry replaces the text and restarts the full countdown.
                ShowPanel(Localization.T("ui.task.psdoor_action"));
                pickupHideTimer = pickupAutoHideSeconds;
                return;
            }
        }
        // 第一行：四向 + 移动
        string FormatMoveHint()
        {
            // KeybindMode 0 means WASD, and any other stored value means arrow keys.
            string keys = (PlayerPrefs.GetInt("KeybindMode", 0) == 0) ? "WASD" : "←↑→↓";
            string act = Localization.T(moveHintKey);
            return $"{keys}  {act}";
        }

        // 第二行：拼按键(+方向) + 动作
        string FormatPickupHint(string actionKey)
        {
            KeyCode interactKey = (SettingsManager.instance != null)
                ? SettingsManager.instance.GetKey("PickUp")
                : KeyCode.Mouse0;

            string interactLabel = KeyCodeToLabel(interactKey);

            int mode = PlayerPrefs.GetInt("KeybindMode", 0);
            string keyUp   = (mode == 0) ? "W" : "↑";
            string keyDown = (mode == 0) ? "S" : "↓";

            string act = Localization.T(actionKey);

            // ✅ 加 + 组合键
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
            if (k == KeyCode.Space) return Localization.T("key.space");
            if (k == KeyCode.LeftShift || k == KeyCode.RightShift) return Localization.T("key.shift");
            if (k == KeyCode.LeftControl || k == KeyCode.RightControl) return Localization.T("key.ctrl");
            if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return Localization.T("key.enter");
            if (k == KeyCode.Escape) return Localization.T("key.esc");
            // Keys without a listed label use the enum name, such as "Alpha1".
            return k.ToString();
        }

        bool PlayerPressedMoveKey()
        {
            // The mode is read again every frame, so only the current mode's direction keys
            // dismiss the move hint.
            bool wasd = (PlayerPrefs.GetInt("KeybindMode", 0) == 0);

            if (wasd)
                return Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.A)
                    || Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.D);

            return Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.LeftArrow)
                || Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.RightArrow);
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
            // Deletes the shared flag, saves at once, and clears the in-memory copy.
            PlayerPrefs.DeleteKey("tut_pickup_hint_shown");
            PlayerPrefs.Save();
            pickupHintShown = false;
        }
}
