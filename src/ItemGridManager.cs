/*
 * Builds an inventory grid with one button per known item key, and lets the player select obtained
 * items up to the number of selection slots. Start reads PlayerPrefs first so the grid can dim
 * unobtained buttons, then empties the slot buttons. A grid button's click handler toggles its
 * item in selectedItems, redraws every slot from that list, and writes the item's localized name
 * and description into the shared text field. Clicking an unobtained item only shows its name and
 * a not-obtained message.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemGridManager : MonoBehaviour
{
    public Button itemButtonTemplate;
    public Transform gridParent;
    public TextMeshProUGUI descriptionText;
    public Sprite defaultItemIcon;

    /// <summary>
    /// Dark, mostly opaque tint for icons of unobtained items; obtained icons use normalColor
    /// instead.
    /// </summary>
    private Color unavailableColor = new Color(0.1f, 0.1f, 0.1f, 0.7f);
    public Color normalColor = Color.white;

    /// <summary>
    /// The length of this array caps how many items can be selected at once, and every entry must
    /// be assigned because ClearSelectedItemButtons dereferences each one.
    /// </summary>
    public Button[] selectedItemButtons = new Button[5];

    private Dictionary<string, string> itemDescriptions = new Dictionary<string, string>
    {
        { "shineredflower", "点击使用时恢复30%的生命值" },
        { "vulnerary", "点击使用时恢复5%的生命值" },
        { "shovel", "点击攻击造成5点伤害值" },
        { "Lightsaber", "攻击造成1点伤害值 对方为机械体时射线额外追加29点伤害" },
        { "knife", "攻击造成10点伤害值" },
        { "elixir", "点击使用时每秒减少1点生命值，增加1点武器伤害值" },
        { "explosive", "点击使用时对敌我双方造成60%生命值的伤害" },
        { "hypnotic", "点击使用时让敌方昏迷停止行动3s" }
    };

    /// <summary>
    /// Maps each item key to the Resources path of its icon; GetDisplayName also falls back to this
    /// value as a name.
    /// </summary>
    private Dictionary<string, string> itemIcons = new Dictionary<string, string>
    {
        { "shineredflower", "发光小红花" },
        { "shovel", "小铲子" },
        { "Lightsaber", "量子光剑" },
        { "knife", "水果刀" },
        { "vulnerary", "伤药" },
        { "elixir", "混沌神药" },
        { "hypnotic","迷魂药"},
        { "explosive","炸药"}
    };

    private List<ItemData> selectedItems = new List<ItemData>();
    /// <summary>
    /// The grid shows one button per entry in this order, and each entry is also the suffix of the
    /// item's PlayerPrefs key.
    /// </summary>
    public static readonly List<string> allItemKeys = new List<string>
    {
        "shineredflower", "shovel", "Lightsaber", "knife",
        "vulnerary", "elixir", "hypnotic", "explosive"
    };
    private HashSet<string> obtainedItems = new HashSet<string>();

    void Start()
    {
        LoadObtainedItems();
        InitializeAllItemsGrid();
        ClearSelectedItemButtons();
    }

    void LoadObtainedItems()
    {
        foreach (var key in allItemKeys)
        {
            string pdKey = "FItem_" + key;
            if (PlayerPrefs.HasKey(pdKey))
            {
                var json = PlayerPrefs.GetString(pdKey);
                ItemData loaded = JsonUtility.FromJson<ItemData>(json);
                // A saved entry counts only if it yields an object with a non-empty itemName, and
                // the set stores that itemName rather than the loop key.
                if (loaded != null && !string.IsNullOrEmpty(loaded.itemName))
                    obtainedItems.Add(loaded.itemName);
            }
        }
    }

    void InitializeAllItemsGrid()
    {
        foreach (var key in allItemKeys)
        {
            ItemData itemData;
            // Obtained items are re-read from PlayerPrefs so the button carries the saved data;
            // others get a quantity 0 placeholder so they can still be drawn, dimmed.
            if (obtainedItems.Contains(key))
            {
                string json = PlayerPrefs.GetString("FItem_" + key);
                itemData = JsonUtility.FromJson<ItemData>(json);
            }
            else
            {
                itemData = new ItemData { itemName = key, quantity = 0 };
            }

            AddItemToGrid(itemData, obtainedItems.Contains(key));
        }
    }

    void AddItemToGrid(ItemData itemData, bool isObtained)
    {
        Button newItemButton = Instantiate(itemButtonTemplate, gridParent);
        if (newItemButton == null) return;

        SetButtonContent(newItemButton, itemData, isObtained);

        // The closure captures this button's itemData and isObtained, so each button keeps its own
        // item.
        newItemButton.onClick.AddListener(() =>
        {
            if (isObtained)
            {
                ToggleItemSelection(newItemButton, itemData);
                ShowItemDescription(itemData);
            }
            else
            {
                descriptionText.text = Localization.T("ui.item.name") + ": "
                    + GetDisplayName(itemData.itemName) + "\n"
                    + Localization.T("ui.item.not_obtained");
            }
        });
    }

    void SetButtonContent(Button itemButton, ItemData itemData, bool isObtained)
    {
        // GetComponentInChildren checks the button's own GameObject before its children.
        Image itemImage = itemButton.GetComponentInChildren<Image>();
        if (itemImage != null)
        {
            Sprite itemSprite = LoadItemIcon(itemData.itemName);
            // Falls back to defaultItemIcon when the key has no itemIcons entry or no sprite
            // exists at that path.
            itemImage.sprite = itemSprite != null ? itemSprite : defaultItemIcon;
            itemImage.color = isObtained ? normalColor : unavailableColor;
        }

        var label = itemButton.GetComponentInChildren<TextMeshProUGUI>();
        if (label != null) label.text = GetDisplayName(itemData.itemName);
    }

    string GetDisplayName(string itemName)
    {
        string key = "itemname." + itemName;
        string localized = Localization.T(key);
        // Localization.T returns the key itself when no translation exists; for knife with no
        // entry, T returns itemname.knife, so the itemIcons value is used.
        if (!string.IsNullOrEmpty(localized) && localized != key) return localized;
        if (itemIcons.TryGetValue(itemName, out var fallback)) return fallback;
        return itemName;
    }

    Sprite LoadItemIcon(string itemName)
    {
        if (itemIcons.ContainsKey(itemName))
        {
            return Resources.Load<Sprite>(itemIcons[itemName]);
        }
        return null;
    }

    /// <summary>
    /// Selected buttons are marked with alpha 0.4 and restored to 1 on deselection; membership is
    /// tested on the itemData object captured by the button.
    /// </summary>
    void ToggleItemSelection(Button itemButton, ItemData itemData)
    {
        Image img = itemButton.GetComponentInChildren<Image>();
        if (img == null) return;

        if (selectedItems.Contains(itemData))
        {
            selectedItems.Remove(itemData);
            SetButtonAlpha(img, 1.0f);
        }
        else
        {
            // With five slots a sixth selection is ignored, though the slots are still redrawn
            // below.
            if (selectedItems.Count < selectedItemButtons.Length)
            {
                selectedItems.Add(itemData);
                SetButtonAlpha(img, 0.4f);
            }
        }

        UpdateSelectedItemButtons();
    }

    void ClearSelectedItemButtons()
    {
        foreach (Button btn in selectedItemButtons)
        {
            Image itemImage = btn.GetComponentInChildren<Image>();
            if (itemImage != null)
            {
                itemImage.sprite = null;
                itemImage.color = Color.clear;
            }

            var label = btn.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null) label.text = "";
        }
    }

    /// <summary>
    /// Slots follow selection order, so selecting A, B, C and then deselecting B shows A and C in
    /// slots 0 and 1 and clears slot 2.
    /// </summary>
    void UpdateSelectedItemButtons()
    {
        ClearSelectedItemButtons();
        for (int i = 0; i < selectedItems.Count; i++)
        {
            if (i < selectedItemButtons.Length)
            {
                SetButtonContent(selectedItemButtons[i], selectedItems[i], true);
            }
        }
    }

    void SetButtonEmpty(Button btn)
    {
        Image img = btn.GetComponentInChildren<Image>();
        if (img != null)
        {
            img.sprite = null;
        }
    }

    void ShowItemDescription(ItemData itemData)
    {
        string displayName = GetDisplayName(itemData.itemName);
        string descKey = "itemdesc." + itemData.itemName;
        string description = Localization.T(descKey);
        // An empty result, or one equal to the key, means no description row exists.
        if (string.IsNullOrEmpty(description) || description == descKey)
            description = Localization.T("ui.item.unknown");

        descriptionText.text = Localization.T("ui.item.name") + ": " + displayName + "\n"
                             + Localization.T("ui.item.desc") + ": " + description;
    }

    void SetButtonAlpha(Image img, float alpha)
    {
        if (img != null)
        {
            Color color = img.color;
            color.a = alpha;
            img.color = color;
        }
    }
}
