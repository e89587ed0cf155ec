/*
 * Shake must be run through StartCoroutine. Each frame it offsets localPosition from the starting
 * point by up to magnitude on x and y, and it restores the start once duration has elapsed.
 * Stopping it early leaves the last offset in place.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    // 在这里写晃动协程
    public IEnumerator Shake(float duration, float magnitude)
    {
        // 记录摄像机的初始位置
        Vector3 originalPos = transform.localPosition;

        // 记录已经经过的时间
        float elapsed = 0.0f;

        // 只要当前时间 < 设定的晃动时长，就一直执行晃动循环
        while (elapsed < duration)
        {
            // 在一个小区域内随机生成新坐标 (x, y)
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;

            // z 通常不变，保持摄像机在同一平面
            transform.localPosition = originalPos + new Vector3(x, y, 0f);

            // 帧频差，让晃动与帧率无关
            elapsed += Time.deltaTime;

            // 等待下一帧再继续循环
            yield return null;
        }

        // 晃动结束后，将摄像机归位
        transform.localPosition = originalPos;
    }
}
