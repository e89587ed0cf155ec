/*
 * Switches every child SpriteRenderer between a glowing material and the original one.
 */
using UnityEngine;

public class WolfModeEffect : MonoBehaviour
{
    public Material wolfMaterial;
    public Material originalMaterial;

    SpriteRenderer[] renderers;

    public void EnableWolfMode()
    {
        renderers = GetComponentsInChildren<SpriteRenderer>();
        foreach (var r in renderers)
        {
            r.material = wolfMaterial;
            // Color.red times 2.5 gives an emission intensity above 1, so the red reads as a glow.
            r.material.SetColor("_EmissionColor", Color.red*2.5f);
        }
    }

    public void DisableWolfMode()
    {
        // If DisableWolfMode runs before EnableWolfMode, the renderers are collected here instead.
        if (renderers == null || renderers.Length == 0)
        {
            renderers = GetComponentsInChildren<SpriteRenderer>();
        }
        foreach (var r in renderers)
        {
            // 销毁 EnableWolfMode 给这个渲染器建的材质实例
            Destroy(r.material);
            r.material = originalMaterial;            
        }
    }
}
