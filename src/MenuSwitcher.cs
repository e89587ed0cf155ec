/*
 * Toggles between the menu scenes startYLif and endYLif using a button that appears only once
 * YLIF_Cleared is 1 in PlayerPrefs. The chosen menu is stored under YLIF_LastMenu before the scene
 * loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuSwitcher : MonoBehaviour
{
    public Button switchButton;           
    private const string UnlockKey = "YLIF_Cleared";
    private const string LastMenuKey = "YLIF_LastMenu";

    void Start()
    {
        bool unlocked = PlayerPrefs.GetInt(UnlockKey, 0) == 1;
        if (switchButton == null) return;

        // Replacing the event drops every existing listener, including any set in the Inspector,
        // so SwitchMenu becomes the button's only action.
        switchButton.onClick = new Button.ButtonClickedEvent();
        switchButton.onClick.AddListener(() => SwitchMenu());

        switchButton.gameObject.SetActive(unlocked);
    }

    public void SwitchMenu()
    {
        // Rechecked because the method is public and can be called without the button.
        if (PlayerPrefs.GetInt(UnlockKey, 0) != 1) return;

        // 当前是谁，切到另一个
        string current = SceneManager.GetActiveScene().name;
        string next;

        if (current == "startYLif")
        {
            next = "endYLif";
        }
        else if (current == "endYLif")
        {
            next = "startYLif";
        }
        else
        {
            return; // 按钮放错场景了
        }

        PlayerPrefs.SetString(LastMenuKey, next);
        PlayerPrefs.Save();

        SceneManager.LoadScene(next);
    }
}
