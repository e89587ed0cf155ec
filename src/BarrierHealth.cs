/*
 * A destructible barrier. TakeCut subtracts damage from its hit points, fades the child sprite's
 * alpha toward 0.7 as damage builds up, and jolts the sprite sideways for a moment. Once hit
 * points reach zero or below, the object is destroyed.
 */
using UnityEngine;

public class BarrierHealth : MonoBehaviour
{
    public int maxHP = 20;
    private int currentHP;

    private SpriteRenderer sr;
    /// <summary>
    /// Captured in Start, so every shake returns to the same spot even when hits overlap.
    /// </summary>
    private Vector3 restPosition; // 抖动前的原位

    void Start()
    {
        currentHP = maxHP;
        sr = GetComponentInChildren<SpriteRenderer>();
        if (sr != null) restPosition = sr.transform.localPosition;
    }

    public void TakeCut(int damage)
    {
        currentHP -= damage;

        UpdateDamageVisual();

        if (currentHP <= 0)
        {
            Destroy(gameObject);
        }
    }
    void UpdateDamageVisual()
    {
        if (sr == null) return;

        // 损伤比例
        float damageRatio = 1f - (float)currentHP / maxHP;

        // 透明度从 1 → 0.7
        float alpha = Mathf.Lerp(1f, 0.7f, damageRatio);

        // With maxHP 20 and 5 HP left, damageRatio is 0.75 and alpha is 1 - 0.3 × 0.75 = 0.775.
        // Below zero HP the ratio passes 1, but Mathf.Lerp clamps alpha at 0.7. RGB is kept as it
        // is.
        sr.color = new Color(
            sr.color.r,
            sr.color.g,
            sr.color.b,
            alpha
        );

        // 轻微抖动反馈（非常轻量）
        StartCoroutine(HitShake());
    }
    System.Collections.IEnumerator HitShake()
{
    if (sr == null) yield break;

    // Resets to restPosition rather than the current position, so a second hit during a shake
    // cannot leave the sprite offset.
    Vector3 original = restPosition;

    sr.transform.localPosition = original + new Vector3(0.03f, 0f, 0f);
    yield return new WaitForSeconds(0.03f);
    sr.transform.localPosition = original;
}
}
