/*
 * Opens the game's store page in the system browser when called.
 */
using UnityEngine;

public class OpenSteamPage : MonoBehaviour
{
    public void OpenQuadrangleSteam()
    {
        Application.OpenURL("https://store.steampowered.com/app/4125630/_Quadrangle/?beta=1");
    }
}
