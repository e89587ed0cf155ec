/*
 * Swaps between a scene and its paired variant whose name adds a trailing "S". Before loading, it
 * writes the matching mode number to PlayerPrefs so other code can read which variant is active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

//   0 = Puzzle  (original)
//   1 = Story   ("S" variant)

public class SceneToggle : MonoBehaviour
{
    private const string PREF_GAMEMODE = "GameMode";
    private const int MODE_PUZZLE = 0;
    private const int MODE_STORY = 1;

    // 雙擊切換
    public void ToggleScene()
    {
        string current = SceneManager.GetActiveScene().name;
        string targetScene;

        // Example: "Level1S" loads "Level1" with mode 0, and "Level1" loads "Level1S" with mode 1.
        // Any name ending in a capital S counts as the story variant.
        if (current.EndsWith("S"))
        {
            // 目前是故事版 → 切回原版
            targetScene = current.Substring(0, current.Length - 1);
            SetGameMode(MODE_PUZZLE);
        }
        else
        {
            // 目前是原版 → 切到故事版
            targetScene = current + "S";
            SetGameMode(MODE_STORY);
        }

        SceneManager.LoadScene(targetScene);
    }

    private void SetGameMode(int mode)
    {
        PlayerPrefs.SetInt(PREF_GAMEMODE, mode);
        // Save writes the preference at once, before LoadScene swaps the scene.
        PlayerPrefs.Save();
    }
}
