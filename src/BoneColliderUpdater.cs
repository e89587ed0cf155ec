/*
 * Keeps a BoxCollider2D on each listed bone, reusing an existing one or adding one at Start. Every
 * frame it then writes the bone's world position and rotation onto the collider's transform.
 * Entries whose bone is null get a null collider and are skipped in Update.
 */
using System;
using UnityEngine;

[Serializable]
public class BoneColliderData
{
    public Transform bone;                // 骨骼
    [HideInInspector] public BoxCollider2D collider; // 对应的碰撞器（会自动获取）
}

public class BoneColliderUpdater : MonoBehaviour
{
    public BoneColliderData[] bones;      // 骨骼与碰撞器的对应数组

    private void Start()
    {
        foreach (var data in bones)
        {
            data.collider = GetOrAddBoxCollider(data.bone);
        }
    }

    private void Update()
    {
        foreach (var data in bones)
        {
            UpdateColliderForBone(data.collider, data.bone);
        }
    }

    /// <summary>
    /// A null bone returns null, and UpdateColliderForBone then skips that entry.
    /// </summary>
    private BoxCollider2D GetOrAddBoxCollider(Transform bone)
    {
        if (bone == null)
        {
            return null;
        }
        var box = bone.GetComponent<BoxCollider2D>();
        if (box == null)
        {
            box = bone.gameObject.AddComponent<BoxCollider2D>();
        }
        return box;
    }

    private void UpdateColliderForBone(BoxCollider2D collider, Transform boneTransform)
    {
        // Both references are checked, so entries left unset never throw in Update.
        if (collider != null && boneTransform != null)
        {
            // 使用骨骼的世界坐标和旋转
            collider.transform.position = boneTransform.position;
            collider.transform.rotation = boneTransform.rotation;
        }
    }
}
