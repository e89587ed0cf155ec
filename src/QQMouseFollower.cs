/*
 * Attaches a character image to the mouse pointer with a canvas-scaled offset, a vertical bob and
 * a side-to-side sway, and replaces the system cursor while the component exists.
 */
using UnityEngine;

public class QQMouseFollower : MonoBehaviour
{
    [Header("基础设置")]
    public RectTransform qqCharacter;
    /// <summary>
    /// The offset is in canvas units and is multiplied by the canvas scale factor each frame.
    /// </summary>
    Vector2 offset = new Vector2(95f, -70f);
    UnityEngine.Vector3 originalScale;
    UnityEngine.Canvas rootCanvas;
    [SerializeField] private UnityEngine.Texture2D cursorTexture;

    [Header("晃动设置")]
    float swayAngle = 5f;        // 最大角度
    float swaySpeed = 3f;        // 摇晃速度

    [Header("上下弹跳")]
    float bounceHeight = 5f;     // 上下幅度
    float bounceSpeed = 3f;      // 弹跳速度

    [Header("呼吸缩放")]
    float breatheAmount = 0.02f; // 缩放幅度
    float breatheSpeed = 3f;     // 呼吸速度

    void Start()
    {
        rootCanvas = qqCharacter.GetComponentInParent<UnityEngine.Canvas>().rootCanvas;
        UnityEngine.Cursor.visible = true; // 显示系统鼠标
        // The hotspot is the texture's centre, so a 32 × 32 cursor clicks at (16, 16).
        UnityEngine.Cursor.SetCursor(cursorTexture, new Vector2(cursorTexture.width / 2f, cursorTexture.height / 2f), UnityEngine.CursorMode.Auto);
    }

    void Update()
    {
        float t = Time.unscaledTime;

        // 弹跳数值
        float bounce = Mathf.Sin(t * bounceSpeed) * bounceHeight;

        // 把鼠标坐标乘缩放系数回屏幕空间，确保不同分辨率下偏移量一致
        float scale = rootCanvas != null ? rootCanvas.scaleFactor : 1f;
        // For example, with a scale factor of 2 and the bob at its peak of 5, the image sits (190,
        // -130) pixels from the pointer. The bob repeats about every 2.1 s.
        qqCharacter.position = (Vector2)Input.mousePosition + (offset + new Vector2(0, bounce)) * scale;

        // 晃动旋转
        float sway = Mathf.Sin(t * swaySpeed) * swayAngle;
        // The rotation swings between -5 and +5 degrees around z.
        qqCharacter.localRotation = Quaternion.Euler(0, 0, sway);
    }

    private void OnDestroy()
    {
        // 场景退出时恢复系统鼠标
        UnityEngine.Cursor.SetCursor(null, UnityEngine.Vector2.zero, UnityEngine.CursorMode.Auto);
    }
}
