/*
 * Gives each sprite of a character a tinted, slightly enlarged copy drawn just behind it, so the
 * copy shows as a light outline. Generate runs at Start or from the component's context menu. Each
 * copy is a child of its source bone, so it follows the animation without per-frame code, and a
 * rerun destroys the "_Rim" objects made last time.
 */
using UnityEngine;

// 自动为角色生成浅色描边（RimLight）子物体
// 使用方法：挂在主角物体上 → 右键 Generate 一键生成
public class CharacterRimLightFollow : MonoBehaviour
{
    [Header("Rim (Follow Bones)")]
    public Color rimColor = new Color(0.56f, 0.84f, 1f, 0.15f);
    public float rimScale = 1.06f;

    private Transform rimRoot;

    void Start()
    {
        Generate();
    }

    // ✨ 右键脚本组件 → Generate
    [ContextMenu("Generate")]
    public void Generate()
    {
        // 如果已经有旧的 RimLight，先删掉（适合运行时重生成）
        if (rimRoot != null) Destroy(rimRoot.gameObject);

        // 创建 RimLight 根节点
        GameObject root = new GameObject("RimLight");
        rimRoot = root.transform;
        rimRoot.SetParent(transform, false);

        // 遍历角色所有子物体
        var renderers = GetComponentsInChildren<SpriteRenderer>(true);
        // The array is taken before any copy is added, so copies made in this loop are not visited
        // again. Copies from an earlier run are visited, because Destroy only takes effect at the
        // end of the frame.
        foreach (var sr in renderers)
        {
            if (sr.sprite == null) continue;
            // 上次 Generate 挂在骨骼下的描边：删掉，不给描边再加描边
            if (sr.gameObject.name.EndsWith("_Rim"))
            {
                Destroy(sr.gameObject);
                continue;
            }

            // 生成一个影子子物体
            GameObject child = new GameObject(sr.gameObject.name + "_Rim");
            child.transform.SetParent(sr.transform, false);

            // 与原骨骼对齐
            child.transform.localPosition = Vector3.zero;
            child.transform.localRotation = Quaternion.identity;
            child.transform.localScale = Vector3.one * rimScale;

            // SpriteRenderer 浅色描边
            var rim = child.AddComponent<SpriteRenderer>();
            rim.sprite = sr.sprite;
            rim.color = rimColor;

            rim.sortingLayerID = sr.sortingLayerID;
            rim.sortingOrder = sr.sortingOrder - 1; // 压到原图后面
            rim.sharedMaterial = sr.sharedMaterial;
        }
    }
}
