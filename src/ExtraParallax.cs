/*
 * Moves this object by a fraction of the followed transform's per-frame movement, on top of any
 * movement it already shares with it. For example, a 1-unit target step with extraFactor 0.3 adds
 * 0.3. Jumps larger than teleportThreshold only resync the reference point.
 */
using UnityEngine;

/// <summary>
/// 额外视差层：作为主背景的子物体，叠加额外的视差偏移（移动是同步的，不会产生卡顿）
/// 它相当于以比主背景额外 extraFactor 的倍数移动，从而提供额外的景深层次感。
/// </summary>
public class ExtraParallax : MonoBehaviour
{
    // 额外视差系数
    public float extraFactor = 0.3f;
    // 被跟踪的主背景
    public Transform followTarget;
    // 瞬移阈值：单帧偏移量大于此值时重置，不叠加偏移
    public float teleportThreshold = 3f;

    private Vector3 lastPos;

    void Start()
    {
        if (followTarget == null)
        {
            enabled = false; // 缺少跟踪目标时禁用组件
            return;
        }
        lastPos = followTarget.position;
    }

    void LateUpdate()
    {
        Vector3 currentPos = followTarget.position;
        Vector3 delta = currentPos - lastPos;
        // With the default threshold of 3, a 5-unit jump adds no offset and just becomes the new
        // reference.
        if (delta.magnitude > teleportThreshold)
        {
            lastPos = followTarget.position;
            return;
        }
        // 额外视差层：在主背景同步移动的基础上，再叠加额外的偏移
        transform.position += new Vector3(delta.x * extraFactor, delta.y * extraFactor, 0);
        lastPos = followTarget.position;
    }

    /// <summary>
    /// 重新同步参考点
    /// </summary>
    public void ResetParallax()
    {
        if (followTarget != null) lastPos = followTarget.position;
    }
}
