/*
 * Keeps the camera viewport centered at 16:9 every frame, adding bars top and bottom or on the
 * sides. It needs a Camera on the same object. Example: a 4:3 window gives scaleHeight 1.333/1.778
 * = 0.75, so the rect is y 0.125 with height 0.75.
 */
using UnityEngine;

public class CameraAspectRatioFixer : MonoBehaviour
{
    private Camera cam;
    private float targetAspect = 16f / 9f; // 16:9 比例

    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void Update()
    {
        // 获取当前窗口的宽高比
        float windowAspect = (float)Screen.width / Screen.height;
        // 计算当前窗口的宽高比与目标比例的比值
        float scaleHeight = windowAspect / targetAspect;

        if (scaleHeight < 1.0f)
        {
            // 当窗口比16:9更“窄”（高度相对较大） -> 上下黑边
            cam.rect = new Rect(0f, (1.0f - scaleHeight) / 2f, 1f, scaleHeight);
        }
        else
        {
            // 否则 -> 左右黑边
            float scaleWidth = 1.0f / scaleHeight;
            cam.rect = new Rect((1.0f - scaleWidth) / 2f, 0f, scaleWidth, 1f);
        }
    }
}
