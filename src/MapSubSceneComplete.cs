/*
 * Marks a map location as completed when this object is destroyed, deriving both the map scene
 * name and the location from its own scene's name. For example, in level1-2cafe the last dash is
 * at index 6 and the digits are skipped up to index 8, giving map level1-2map and location cafe.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 挂到各子场景（如 level1-2cafe）的任意物体上。
/// 场景结束卸载时自动登记地图探索完成，无需写 OnDestroy 代码。
/// </summary>
public class MapSubSceneComplete : MonoBehaviour
{
    void OnDestroy()
    {
        string subScene = gameObject.scene.name;
        int dash = subScene.LastIndexOf('-');
        if (dash < 0) return;

        int nameStart = dash + 1;
        while (nameStart < subScene.Length && char.IsDigit(subScene[nameStart]))
            nameStart++;

        // Returns without recording when no digit follows the dash or nothing follows the digits,
        // as in level1-cafe or level1-2.
        if (nameStart >= subScene.Length || nameStart == dash + 1) return;

        string mapScene = subScene.Substring(0, nameStart) + "map";
        string location = subScene.Substring(nameStart);

        MapRouteSelectManager.CompleteLocation(mapScene, location);
    }
}
