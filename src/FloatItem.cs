/*
 * Bobs the object up and down around the local position captured in Start with a sine wave of
 * ±amplitude; x and z stay fixed.
 */
using UnityEngine;

public class FloatItem : MonoBehaviour
{
    public float amplitude = 0.2f;   // 上下浮动高度
    public float frequency = 1.5f;   // 浮动速度
    private Vector3 startPos;

    void Start()
    {
        startPos = transform.localPosition;
    }

    void Update()
    {
        float yOffset = startPos.y + Mathf.Sin(Time.time * frequency) * amplitude;
        transform.localPosition = new Vector3(startPos.x, yOffset, startPos.z);
    }
}
