/*
 * Replaces the pointer with a textured image while the mouse is over the focused game view. The
 * first instance to Awake becomes the owner, and later instances disable themselves. The owner
 * builds a fully transparent 32x32 cursor texture and a top-sorted overlay canvas holding the
 * image. Each LateUpdate it either installs the transparent cursor, hides the system pointer and
 * moves the image to the mouse, or hides the image and restores the system cursor. cursorApplied
 * records which of the two states is current. Focus loss, disabling and destruction all restore
 * the system cursor.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Order 9999 runs this LateUpdate after scripts with a lower order, so among them its
/// Cursor.SetCursor is the last applied in each frame.
/// </summary>
[DefaultExecutionOrder(9999)]
public class TogetherCursor : MonoBehaviour
{
    /// <summary>
    /// Every later method returns early unless isOwner is set, so duplicates never touch the cursor
    /// or the canvas.
    /// </summary>
    private static TogetherCursor instance;

    [Header("Together Cursor")]
    public Texture2D togetherCursor;

    [Header("Cursor Size")]
    public float togetherSize = 64f;

    private GameObject cursorCanvas;
    private RawImage cursorImage;
    private Texture2D transparentCursor;

    private bool isOwner;
    /// <summary>
    /// True while the transparent cursor is installed, so leaving the view restores the system
    /// cursor once instead of every frame.
    /// </summary>
    private bool cursorApplied;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            enabled = false;
            return;
        }

        instance = this;
        isOwner = true;
    }

    void Start()
    {
        if (!isOwner || togetherCursor == null)
        {
            return;
        }

        transparentCursor = new Texture2D(32, 32, TextureFormat.ARGB32, false);
        // A new Color32 array is all zero, so every pixel is fully transparent. Apply uploads the
        // pixels.
        transparentCursor.SetPixels32(new Color32[32 * 32]);
        transparentCursor.Apply();

        CreateCursor();
        RefreshCursor();
    }

    void LateUpdate()
    {
        if (!isOwner)
        {
            return;
        }

        RefreshCursor();
    }

    void RefreshCursor()
    {
        if (cursorImage == null || cursorCanvas == null || transparentCursor == null)
        {
            return;
        }

        Vector3 mousePosition = Input.mousePosition;
        // Example: with Screen.width 1920, x = 1920 already counts as outside because the upper
        // bounds are exclusive. An unfocused application also counts as outside.
        bool mouseInsideGameView =
            Application.isFocused &&
            mousePosition.x >= 0 &&
            mousePosition.y >= 0 &&
            mousePosition.x < Screen.width &&
            mousePosition.y < Screen.height;

        if (!mouseInsideGameView)
        {
            if (cursorCanvas.activeSelf)
            {
                cursorCanvas.SetActive(false);
            }

            if (cursorApplied)
            {
                RestoreSystemCursor();
            }

            return;
        }

        // Installed again every frame while inside, so a cursor set elsewhere earlier in the frame
        // is replaced.
        Cursor.SetCursor(transparentCursor, Vector2.zero, CursorMode.ForceSoftware);
        Cursor.visible = false;
        cursorApplied = true;

        if (!cursorCanvas.activeSelf)
        {
            cursorCanvas.SetActive(true);
        }

        cursorImage.rectTransform.position = mousePosition;
    }

    void CreateCursor()
    {
        if (cursorCanvas != null)
        {
            return;
        }

        cursorCanvas = new GameObject("TogetherCursorCanvas", typeof(RectTransform));
        cursorCanvas.transform.SetParent(transform, false);

        Canvas canvas = cursorCanvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.overrideSorting = true;
        canvas.sortingOrder = 32767;
        canvas.scaleFactor = 1f;

        GameObject imageObj = new GameObject(
            "TogetherCursorImage",
            typeof(RectTransform),
            typeof(RawImage)
        );
        imageObj.transform.SetParent(cursorCanvas.transform, false);

        cursorImage = imageObj.GetComponent<RawImage>();
        cursorImage.texture = togetherCursor;
        cursorImage.color = Color.white;
        cursorImage.raycastTarget = false;

        RectTransform rt = cursorImage.rectTransform;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(togetherSize, togetherSize);

        cursorCanvas.SetActive(false);
    }

    void RestoreSystemCursor()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Cursor.visible = true;
        cursorApplied = false;
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (!isOwner || !isActiveAndEnabled)
        {
            return;
        }

        if (hasFocus)
        {
            RefreshCursor();
        }
        else
        {
            if (cursorCanvas != null)
            {
                cursorCanvas.SetActive(false);
            }

            RestoreSystemCursor();
        }
    }

    void OnDisable()
    {
        if (!isOwner)
        {
            return;
        }

        if (cursorCanvas != null)
        {
            cursorCanvas.SetActive(false);
        }

        RestoreSystemCursor();
    }

    void OnDestroy()
    {
        if (!isOwner)
        {
            return;
        }

        if (cursorApplied)
        {
            RestoreSystemCursor();
        }

        if (cursorCanvas != null)
        {
            // Both the canvas and the texture were created at runtime by this component, so it
            // destroys them itself. Clearing instance below lets a later instance become the
            // owner.
            Destroy(cursorCanvas);
        }

        if (transparentCursor != null)
        {
            Destroy(transparentCursor);
        }

        if (instance == this)
        {
            instance = null;
        }
    }
}
