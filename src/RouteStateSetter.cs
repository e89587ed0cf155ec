/*
 * Keeps a two-value memory state in PlayerPrefs. A scene object writes its inspector value when it
 * starts. Static helpers read the stored value, or ForgetXX if none exists, or overwrite it.
 */
using UnityEngine;

public class RouteStateSetter : MonoBehaviour
{
    public enum XXMemoryState
    {
        ForgetXX,
        RememberXX
    }

    [Header("星夏记忆状态")]
    public XXMemoryState state;

    const string PREF_XX_MEMORY = "XXMemoryState";

    void Start()
    {
        // Replaces any stored value, including one set earlier by SetRememberXX, every time such
        // an object starts.
        PlayerPrefs.SetInt(PREF_XX_MEMORY, (int)state);
        PlayerPrefs.Save();

        Debug.Log("[RouteStateSetter] XXMemoryState = " + state);
    }

    public static bool RememberXX()
    {
        return PlayerPrefs.GetInt(PREF_XX_MEMORY, (int)XXMemoryState.ForgetXX)
               == (int)XXMemoryState.RememberXX;
    }

    public static int GetState()
    {
        return PlayerPrefs.GetInt(PREF_XX_MEMORY, (int)XXMemoryState.ForgetXX);
    }

    public static void SetRememberXX(bool remember)
    {
        PlayerPrefs.SetInt(
            PREF_XX_MEMORY,
            remember ? (int)XXMemoryState.RememberXX : (int)XXMemoryState.ForgetXX
        );

        PlayerPrefs.Save();
    }
}
