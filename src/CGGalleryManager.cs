/*
 * Paged CG gallery. cgCovers holds one cover per entry, and cgGroups at the same index lists that
 * entry's variant sprites. A cover is bright and clickable when at least one of its variants is
 * unlocked. Clicking it opens a preview that steps through the unlocked variants on each click and
 * closes after the last one. The grid reuses PageSize cells created in Awake, which RefreshPage
 * rebinds for the current page. Escape closes the preview before the gallery panel, and a
 * right-click also closes the preview.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CGGalleryManager : MonoBehaviour
{
    [Header("UI")]
    public Transform cgGrid;
    public GameObject cgItemPrefab;
    public Button prevPageButton;
    public Button nextPageButton;
    public TMPro.TMP_Text pageText;

    [Header("Gallery Panel")]
    public GameObject galleryPanel;

    [Header("CG列表")]
    public List<Sprite> cgCovers = new List<Sprite>();

    [Serializable]
    public class CGVariant
    {
        public string bgKey;
        public Sprite sprite;
        public bool defaultUnlocked;

        /// <summary>
        /// Returns the trimmed bgKey, else the sprite name, else an empty string. IsUnlocked reads
        /// the PlayerPrefs key "CG_" + Key.
        /// </summary>
        public string Key
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(bgKey))
                {
                    return bgKey.Trim();
                }
                if (sprite != null)
                {
                    return sprite.name;
                }
                return "";
            }
        }
    }

    [Serializable]
    public class CGGroup
    {
        public List<CGVariant> variants = new List<CGVariant>();
    }

    [Header("CG差分列表")]
    public List<CGGroup> cgGroups = new List<CGGroup>();

    [Header("大图预览")]
    public Button previewPanel;
    [Range(0f, 1f)]
    public float lockedAlpha = 0.3f;
    /// <summary>
    /// Fixed pool of grid cells. Each cell needs Image, Button and CanvasGroup components, because
    /// RefreshPage fetches all three.
    /// </summary>
    private List<GameObject> items = new List<GameObject>();
    private const int PageSize = 12;
    private int currentPage = 0;
    /// <summary>
    /// Never below 1, even with no covers. For example, 25 covers gives ceil(25/12) = 3 pages.
    /// </summary>
    private int TotalPages => Mathf.Max(1, Mathf.CeilToInt(cgCovers.Count / (float)PageSize));

    [Header("测试设置")]
    public bool unlockAllForTest = false;

    void Awake()
    {
        prevPageButton.onClick.AddListener(PrevPage);
        nextPageButton.onClick.AddListener(NextPage);
        previewPanel.onClick.AddListener(NextPreview);
        previewPanel.gameObject.SetActive(false);

        // Cells are created once here; paging only changes what they show.
        for (int i = 0; i < PageSize; i++)
        {
            var item = Instantiate(cgItemPrefab, cgGrid);
            items.Add(item);
        }
    }

    void OnEnable()
    {
        // Each time the gallery is enabled it goes back to the first page with the preview closed.
        currentPage = 0;
        ClosePreview();
        RefreshPage();
    }

    void Update()
    {
        // 按 ESC 退出预览模式
        if (Input.GetKeyDown(KeyCode.Escape))
        {       
            // 1) 优先：如果预览打开，先关预览
            if (previewPanel.gameObject.activeInHierarchy)
            {
                ClosePreview();
                return;
            }

            // 2) 再关画廊面板（如果你想 ESC 直接关整个 Gallery）
            if (galleryPanel != null && galleryPanel.activeInHierarchy)
            {
                galleryPanel.SetActive(false);
                return;
            }
        }
        // 在预览模式下 鼠标右键点击任意地方退出预览模式
        if (previewPanel.gameObject.activeInHierarchy && Input.GetMouseButtonDown(1))
        {
            ClosePreview();
        }
    }
        bool IsUnlocked(CGVariant variant)
    {
        // A null variant or sprite counts as locked before any flag is read. After that, the
        // variant is unlocked by the test flag, by defaultUnlocked, or by a stored value of
        // exactly 1.
        if (variant == null || variant.sprite == null) return false;
        if (unlockAllForTest) return true;
        if (variant.defaultUnlocked) return true;
        return PlayerPrefs.GetInt("CG_" + variant.Key, 0) == 1;
    }

    List<Sprite> GetUnlockedSprites(int index)
    {
        var results = new List<Sprite>();
        // Cover indices with no matching group give an empty list, so those covers show as locked.
        if (index < 0 || index >= cgGroups.Count) return results;

        foreach (var variant in cgGroups[index].variants)
        {
            if (IsUnlocked(variant))
            {
                results.Add(variant.sprite);
            }
        }
        return results;
    }

    void RefreshPage()
    {
        for (int i = 0; i < PageSize; i++)
        {
            // Example: on the second page (currentPage 1), slot 3 maps to index 15. Slots past the
            // last cover are hidden.
            int index = currentPage * PageSize + i;
            var go = items[i];
            if (index >= cgCovers.Count)
            {
                go.SetActive(false);
                continue;
            }
            go.SetActive(true);

            var img = go.GetComponent<Image>();
            var btn = go.GetComponent<Button>();
            var cg = go.GetComponent<CanvasGroup>();

            var unlockedSprites = GetUnlockedSprites(index);
            bool unlocked = unlockedSprites.Count > 0;

            img.sprite = cgCovers[index];
            img.preserveAspect = true;
            // 如果某CG里面差分有内容，整体置亮，否则置暗
            cg.alpha = unlocked ? 1f : lockedAlpha;
            cg.interactable = unlocked;
            cg.blocksRaycasts = true;
            btn.interactable = unlocked;

            // Clearing first stops each refresh from stacking extra OpenPreview calls on reused
            // cells. index is a new local on every iteration, so each lambda keeps its own value.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => OpenPreview(index));
        }

        pageText.text = $"{currentPage + 1}/{TotalPages}";
        prevPageButton.interactable = currentPage > 0;
        nextPageButton.interactable = currentPage < TotalPages - 1;
    }

    private List<Sprite> previewSprites = new List<Sprite>();   // 存当前预览的图片
    private int previewIndex = 0;                               // 当前预览下标

    void OpenPreview(int index)
    {
        previewSprites = GetUnlockedSprites(index);
        if (previewSprites.Count == 0)
        {
            return;
        }
        previewIndex = 0;

        previewPanel.image.sprite = previewSprites[0];
        previewPanel.image.preserveAspect = true;
        // Moving the panel to the last sibling draws it above the grid cells.
        previewPanel.transform.SetAsLastSibling();
        previewPanel.gameObject.SetActive(true);
    }

    public void NextPreview()
    {
        previewIndex++;

        // Clicking past the final unlocked variant closes the preview. With 2 sprites, the first
        // click shows the second sprite and the second click closes.
        if (previewIndex >= previewSprites.Count)
        {
            // 这里选择：直接退出
            ClosePreview();
            return;
        }

        previewPanel.image.sprite = previewSprites[previewIndex];
    }

    public void ClosePreview()
    {
        previewPanel.gameObject.SetActive(false);
        previewSprites.Clear();
        previewIndex = 0;
    }

    public void PrevPage()
    {
        // The guards keep currentPage within 0..TotalPages-1 even when these are called directly.
        if (currentPage <= 0) return;
        currentPage--;
        RefreshPage();
    }

    public void NextPage()
    {
        if (currentPage >= TotalPages - 1) return;
        currentPage++;
        RefreshPage();
    }
}
