/*
 * Chooses one of three cursors from how far the story dialogue has progressed, checking again
 * every frame. It reads dialogIndex from the dialogManager, maps it to a mode, and applies the
 * mode only when it differs from currentMode. Modes 0 and 1 set a system cursor texture. Mode 2
 * hides the system cursor and shows a RawImage on an overlay canvas that follows the mouse. Start
 * must build that canvas before the first RefreshCursor, because mode 2 activates it. OnEnable and
 * OnDisable reset currentMode to -1 so the next refresh applies a mode again.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryCursorSwitcher : MonoBehaviour
{
    [Header("Cursor Textures")]
    public Texture2D muniCursor;
    public Texture2D yuluoCursor;
    public Texture2D togetherCursor;

    [Header("Together Size")]
    public float togetherSize = 64f;

    [Header("Story Index")]
    public int yuluoStartIndex = 67;
    public int togetherStartIndex = 264;

    public dialogManager dm;

    private GameObject cursorCanvas;
    private RawImage togetherImage;
    /// <summary>
    /// Last applied mode. -1 matches no computed mode, so the next RefreshCursor always applies
    /// one.
    /// </summary>
    private int currentMode = -1;

    void Start()
    {
        if (dm == null)
        {
            dm = FindObjectOfType<dialogManager>();
        }

        CreateTogetherCursor();
        RefreshCursor();
    }

    void LateUpdate()
    {
        RefreshCursor();

        // The image is moved every frame only in mode 2. Input.mousePosition is in screen pixels,
        // which this overlay canvas at scale factor 1 uses directly.
        if (currentMode == 2 && togetherImage != null)
        {
            togetherImage.rectTransform.position = Input.mousePosition;
        }
    }

    void CreateTogetherCursor()
    {
        cursorCanvas = new GameObject("TogetherCursorCanvas");
        cursorCanvas.transform.SetParent(transform, false);

        Canvas canvas = cursorCanvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // 32767 is the highest sorting order, which puts the image above other canvases. The
        // raycastTarget setting below lets clicks pass through to UI underneath.
        canvas.sortingOrder = 32767;
        canvas.scaleFactor = 1f;


        GameObject imageObj = new GameObject(
            "TogetherCursor",
            typeof(RectTransform),
            typeof(RawImage)
        );
        imageObj.transform.SetParent(cursorCanvas.transform, false);

        togetherImage = imageObj.GetComponent<RawImage>();
        togetherImage.texture = togetherCursor;
        togetherImage.color = Color.white;
        togetherImage.raycastTarget = false;

        RectTransform rt = togetherImage.rectTransform;
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(togetherSize, togetherSize);

        cursorCanvas.SetActive(false);
    }

    void RefreshCursor()
    {
        if (dm == null)
        {
            return;
        }

        // Example: dialogIndex 68 gives 67, which equals yuluoStartIndex, so mode 1. dialogIndex
        // 265 gives 264, so mode 2.
        int scriptIndex = dm.dialogIndex - 1;

        int mode;
        if (scriptIndex >= togetherStartIndex)
        {
            mode = 2;
        }
        else if (scriptIndex >= yuluoStartIndex)
        {
            mode = 1;
        }
        else
        {
            mode = 0;
        }

        if (mode == currentMode)
        {
            return;
        }

        currentMode = mode;

        // If togetherCursor is unassigned, mode 2 falls to the else branch, which applies
        // muniCursor because mode is not 1.
        if (mode == 2 && togetherCursor != null)
        {
            Cursor.visible = false;
            cursorCanvas.SetActive(true);
            togetherImage.rectTransform.position = Input.mousePosition; // 立刻跟随
        }
        else
        {
            cursorCanvas.SetActive(false);
            Cursor.SetCursor(mode == 1 ? yuluoCursor : muniCursor, Vector2.zero, CursorMode.Auto);
            Cursor.visible = true;
        }
    }

    void OnEnable()
    {
        currentMode = -1;
    }

    void OnDisable()
    {
        if (cursorCanvas != null)
        {
            cursorCanvas.SetActive(false);
        }

        // Passing null restores the platform's default cursor.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Cursor.visible = true;
        currentMode = -1;
    }
}
