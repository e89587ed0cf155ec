using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class Doordect : MonoBehaviour
{
    public float jumpForce = 1f;
    public float jumpDuration = 0.1f;
    public Transform backgroundParent;
    public bool canMoveLeft = true;
    public bool canMoveRight = true;
    public bool canswitch = false;

    public bool caninside = false;
    public bool onback = false;
    public bool inside = false;

    public string sceneName;
    public string eventsceneName;
    public string CollectedA;
    public string CollectedB;

    public List<string> itemsToCollect = new List<string>();
    private List<string> collectedItems = new List<string>();
    public List<string> touchOrder = new List<string>();
    private List<string> touchedItems = new List<string>();
    public string HiddleFitem;
    private Rigidbody2D rb;

    public Button[] itemButtons = new Button[10];
    public TextMeshProUGUI interactionText;
    public TextMeshProUGUI fullText;
    public GameObject itemDetailsPanel;
    public GameObject nextlevelPanel;
    public Image itemDetailsImage;

    public TextMeshProUGUI itemDetailsDescription;
    public Button closeButton;
    public Button deleteButton;
    public Button useButton;

    public bool HasEventDoor;
    private GameObject currentItem;
    private string currentItemTag;
    private Image[] itemSlots;
    private int itemIndex = 0;
    private int currentSelectedIndex = -1;
    private TransitionManager transitionManager;
    private ItemUsageManager ItemUsageManager;
    private bool isACollected = false;
    private bool isBCollected = false;
    private HealthManager healthManager;
    private exploreManager exploreManagerRef;
    private GameObject hiddenItemObject;

    public Transform listTransform;
    public Transform[] itemButtonsTransform;

    public GameObject passwordPanel;
    public TMP_InputField passwordInputField;
    public string correctPassword = "8518";
    private string enteredPassword = "";

    private bool isNearDoorWithPassword = false;
    private bool isNearEventDoor = false;
    private bool needsPasswordForStorage = false;
    private bool storageUnlocked = false;

    private GameObject[] allDoors;
    private GameObject[] fakeDoors;
    private static List<Sprite> globalItemList = new List<Sprite>();
    private bool hasBadge = false;
    private bool doorsUpdated = false;

    private bool isNearDoor = false;
    private Dictionary<string, string> spriteToItemNameMap = new Dictionary<string, string>();

    private List<string> puzzleMoves = new List<string>();
    public PuzzleManager puzzleManager;

    private float nextUseTime = 0f;

    [SerializeField] private float useCooldown = 0.8f;

    KeyCode leftKey;
    KeyCode rightKey;
    KeyCode upKey;
    KeyCode downKey;

    public Image akiIcon;
    [SerializeField] private Sprite defaultAkiSprite;
    public GameObject thoughtBubble;
    public TextMeshProUGUI thoughtText;

    private int nameCol, descCol, thoughtCol;
    private const int iconCol = 8;
    private string csvPath = "itemlist.csv";
    private Dictionary<string, string> itemThoughts = new Dictionary<string, string>();
    private Dictionary<string, Sprite> itemEmotions = new Dictionary<string, Sprite>();
    private Dictionary<string, string> itemDisplayNames = new Dictionary<string, string>();
    private Dictionary<string, string> itemDescriptions = new Dictionary<string, string>();

    [Header("Useful Item Feedback")]
    public Sprite usefulRingSprite;
    public AudioClip usefulPickupClip;
    public AudioSource sfxSource;
    public float usefulRingScale = 1.15f;
    public float usefulRingAlpha = 0.95f;

    private GameObject currentTouchItem;
    private bool isNearTouchItem = false;

    [Header("UI")]
    public GameObject tPanel;
    public TMP_Text tPanelText;
    private HashSet<string> usefulItemshint = new HashSet<string>
    {
        "赫尔墨斯小杖","断掉的钥匙扣","公司名片","发光小红花","小铲子","绿林之瞳","处方","爱心日记本",
        "控制按钮","炸药","迷魂药配方","迷魂药","配方下半","被撕开的配方","粉色情书",
        "蓝宝石","绿宝石","基地钥匙","三只蟑螂","学校地图","员工证","值班表",
        "医务室备忘笔记","伤药","混沌神药","小梯子","小板凳","矮脚凳","水果刀","握手券残票",
        "握手券存根","量子光剑","说明书","备忘录","神药","小镜子","黑狼族绘本"
    };

    public TextMeshProUGUI itemDetailsLongDescription;

    private bool canPickup = true;

    private Dictionary<string, string> itemuseDescriptions = new Dictionary<string, string>
    {
        { "矮脚凳", "点击使用时可以垫高角色获取更高处的物品" },
        { "小梯子", "点击使用时可以垫高角色获取更高处的物品" },
        { "小板凳", "点击使用时可以垫高角色获取更高处的物品" },
        { "蓝宝石", "照明装置" },
        { "绿宝石", "照明装置" },
        { "银杏标本", "合成药品" },
        { "氯仿", "合成药品" },
        { "乙醚", "合成药品" },
        { "苯酚", "合成药品" },
        { "硝基甲烷", "合成药品" },
        { "酒精", "合成药品" },
        { "神秘古画", "合成药品" },
        { "炸药", "可以爆破障碍物" },
        { "控制按钮", "改变房屋布局" },
        { "shineredflower", "左键点击使用时恢复30%的生命值" }
    };

    private HashSet<string> consumables = new HashSet<string> {
     "蓝宝石", "绿宝石", "银杏标本", "苯酚", "氯仿", "乙醚", "硝基甲烷", "酒精", "神秘古画"
    };

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        // Gravity is off.
        rb.gravityScale = 0f;

        interactionText.gameObject.SetActive(false);
        fullText.gameObject.SetActive(false);
        nextlevelPanel.SetActive(false);
        CloseItemDetailsPanel();

        itemSlots = new Image[itemButtons.Length];
        passwordPanel.SetActive(false);

        useButton.onClick.AddListener(UseSelectedItem);
        useButton.gameObject.SetActive(false);
        healthManager = FindObjectOfType<HealthManager>();
        exploreManagerRef = FindObjectOfType<exploreManager>();
        puzzleManager = FindObjectOfType<PuzzleManager>();
        // GameObject.Find only sees active objects, so this lookup must run before the object is
        // deactivated below.
        hiddenItemObject = GameObject.Find(HiddleFitem);

        ApplyKeybindMap();
        if (hiddenItemObject != null)
            hiddenItemObject.SetActive(false);

        interactionText.color = Color.white;
        fullText.color = Color.white;

        // When this root exists, its buttons, inactive ones included, replace the inspector array,
        // and the slot arrays are resized to match.
        GameObject itemListRoot = GameObject.Find("item list");
        if (itemListRoot != null)
        {
            var found = itemListRoot.GetComponentsInChildren<Button>(true);
            itemButtons = found;
            itemSlots = new Image[itemButtons.Length];

            itemButtonsTransform = new Transform[itemButtons.Length];
            for (int i = 0; i < itemButtons.Length; i++)
                itemButtonsTransform[i] = itemButtons[i].transform;
        }

        for (int i = 0; i < itemButtons.Length; i++)
        {
            // A per-iteration copy, so each listener gets its own index rather than the final loop
            // value.
            int index = i;
            itemButtons[i].onClick.AddListener(() => OnItemButtonClick(index));
            // GetComponentInChildren checks the button itself first, so a button with its own
            // Image uses that as its slot image.
            itemSlots[i] = itemButtons[i].GetComponentInChildren<Image>();
            // Empty slots start fully transparent, and pickup raises the alpha to 1.
            SetSlotAlpha(itemSlots[i], 0f);
        }

        closeButton.onClick.AddListener(CloseItemDetailsPanel);
        deleteButton.onClick.AddListener(DeleteSelectedItem);

        ItemUsageManager = FindObjectOfType<ItemUsageManager>();
        GameObject listimageObj = GameObject.Find("listimage");
        if (listimageObj != null) listTransform = listimageObj.transform;

        // The background goes first among its siblings. UI later in the hierarchy draws on top, so
        // the buttons stay visible over it.
        listTransform.SetSiblingIndex(0);
        foreach (var itemButton in itemButtonsTransform)
        {
            itemButton.SetSiblingIndex(listTransform.GetSiblingIndex() + 1);
        }

        // With no saved choice, "cn" falls to the default columns.
        var lang = PlayerPrefs.GetString("language", "cn");
        Localization.Init(lang);
        ConfigureLanguageColumns(lang);
        LoadItemThoughtsFromCSV(csvPath);
        akiIcon.gameObject.SetActive(true);
        thoughtBubble.SetActive(false);
        if (defaultAkiSprite == null)
            defaultAkiSprite = Resources.Load<Sprite>("cg/秋木匿icon");
        var deleteLabel = deleteButton.GetComponentInChildren<TextMeshProUGUI>(true);
        if (deleteLabel != null) deleteLabel.text = Localization.T("ui.delete_item");
    }

    void Update()
    {
        for (int i = 0; i < itemButtons.Length; i++)
        {
            // Slot i answers to digit key i + 1, so slot 0 is key 1 and slot 9 is key 0.
            if (Input.GetKeyDown(i == 9 ? KeyCode.Alpha0 : KeyCode.Alpha1 + i))
            {
                OnItemButtonClick(i);
            }
        }

        if (currentItem != null)
        {
            // The return leaves Update, so touch, door and Escape handling are also skipped that
            // frame while the pointer is over UI and an item is in range.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return;

            // Bottom items need the down key held while PickUp is pressed, top items need the up
            // key, and plain items need only PickUp.
            if ((currentItemTag == "ItemBottom" || currentItemTag == "FItemBottom") && Input.GetKey(downKey))
            {
                interactionText.gameObject.SetActive(true);
                interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.pickup"), SettingsManager.instance.GetKey("PickUp"));
                if (Input.GetKeyDown(SettingsManager.instance.GetKey("PickUp")))
                {
                    PickUpItem(currentItem);
                }
            }
            else if ((currentItemTag == "ItemTop" || currentItemTag == "FItemTop") && Input.GetKey(upKey))
            {
                interactionText.gameObject.SetActive(true);
                interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.pickup"), SettingsManager.instance.GetKey("PickUp"));
                if (Input.GetKeyDown(SettingsManager.instance.GetKey("PickUp")))
                {
                    PickUpItem(currentItem);
                }
            }
            else if ((currentItemTag == "Item" || currentItemTag == "FItem"))
            {
                interactionText.gameObject.SetActive(true);
                interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.pickup"), SettingsManager.instance.GetKey("PickUp"));
                if (Input.GetKeyDown(SettingsManager.instance.GetKey("PickUp")))
                {
                    PickUpItem(currentItem);
                }
            }
            else
            {
                fullText.gameObject.SetActive(false);
            }
        }

        if (Input.GetKeyDown(SettingsManager.instance.GetKey("Touch")) && isNearTouchItem && currentTouchItem != null)
        {
            // Records the object name, not the sprite name. This is what touchOrder and the rabbit
            // names are compared against.
            string touchedName = currentTouchItem.name;
            touchedItems.Add(touchedName);
            if (tPanel) tPanel.SetActive(true);
            if (tPanelText) tPanelText.text = Localization.T("ui.task.checkorder");
            CheckTouchOrder();
        }

        if (Input.GetKeyDown(SettingsManager.instance.GetKey("OpenDoor")))
        {
            if (currentItemTag == "badDoor")
            {
                StartCoroutine(ShowPopupAndLoadScene(2f));
            }
        }

        if (isNearDoorWithPassword || needsPasswordForStorage)
        {
            interactionText.gameObject.SetActive(true);
            interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter_password"), SettingsManager.instance.GetKey("OpenDoor"));
            if (Input.GetKeyDown(SettingsManager.instance.GetKey("OpenDoor")))
            {
                OpenPasswordPanel();
            }
        }

        if (isNearEventDoor)
        {
            interactionText.gameObject.SetActive(true);
            interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter_gate"), SettingsManager.instance.GetKey("OpenDoor"));
            if (Input.GetKeyDown(SettingsManager.instance.GetKey("OpenDoor")))
            {
                StartCoroutine(ShowPopupAndLoadeventScene(2f));
            }
        }

        if (isNearDoor)
        {
            interactionText.gameObject.SetActive(true);
            interactionText.text = Localization.T("ui.press_to_switch");
            canswitch = true;
        }
        else
        {
            canswitch = false;
        }
        // Done once, on the first frame after the badge is held.
        if (hasBadge && !doorsUpdated)
        {
            ConvertDoorsToInsideDoors();
            doorsUpdated = true;
        }
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
        {
            if (itemDetailsPanel.activeSelf)
            {
                CloseItemDetailsPanel();
            }
            if (passwordPanel.activeSelf)
            {
                passwordPanel.SetActive(false);
            }
        }

#if UNITY_EDITOR
        // A test move for the editor only, in a scene with a puzzle.
        if (Input.GetKeyDown(KeyCode.M) && puzzleManager != null)
        {
            List<string> testMoves = new List<string> { "D" };
            puzzleManager.ExecuteMoves(testMoves);
        }
#endif
    }

    public void ApplyKeybindMap()
    {
        int mode = PlayerPrefs.GetInt("KeybindMode", 0);
        // Any nonzero mode selects the arrow keys.
        if (mode == 0)
        {
            leftKey = KeyCode.A;
            rightKey = KeyCode.D;
            upKey = KeyCode.W;
            downKey = KeyCode.S;
        }
        else
        {
            leftKey = KeyCode.LeftArrow;
            rightKey = KeyCode.RightArrow;
            upKey = KeyCode.UpArrow;
            downKey = KeyCode.DownArrow;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("ItemBottom") || collision.gameObject.CompareTag("ItemTop") ||
            collision.gameObject.CompareTag("Item") || collision.gameObject.CompareTag("FItemBottom") ||
            collision.gameObject.CompareTag("FItemTop") || collision.gameObject.CompareTag("FItem"))
        {
            currentItem = collision.gameObject;
            currentItemTag = collision.gameObject.tag;
            string key = GetItemKey(collision.gameObject);
            if (itemThoughts.TryGetValue(key, out var thought))
            {
                Sprite emo = null;
                // At 60 health or less, the danger icon overrides the item's own emotion icon.
                if (healthManager != null && healthManager.currentHealth <= 60 && healthManager.dangerStatusIcon != null)
                    emo = healthManager.dangerStatusIcon;
                else if (!itemEmotions.TryGetValue(key, out emo) || emo == null)
                    emo = defaultAkiSprite;
                if (emo != null) akiIcon.sprite = emo;
                thoughtBubble.SetActive(true);
                thoughtText.text = thought;
                PositionThoughtBubble();
            }
        }

        // Later blocks in this method can overwrite the bubble text. For example, an event door
        // without all items shows the lack-item thought instead.
        if (collision.gameObject.CompareTag("psdoor") || collision.gameObject.CompareTag("Fakepsdoor") ||
            collision.gameObject.CompareTag("insidedoor") || collision.gameObject.CompareTag("eventdoor") ||
            collision.gameObject.CompareTag("leftdoor") || collision.gameObject.CompareTag("rightdoor"))
            ShowAreaBubble("thought.check_other_area");

        if (collision.gameObject.CompareTag("synthesis"))
            ShowAreaBubble("thought.check_synthesis");

        if (collision.gameObject.CompareTag("leftdoor") || collision.gameObject.CompareTag("rightdoor"))
        {
            isNearDoor = true;
        }

        if (collision.gameObject.CompareTag("psdoor") || collision.gameObject.CompareTag("Fakepsdoor"))
        {
            isNearDoorWithPassword = true;
            // Kept so CheckPassword can tell a fake door from a real one.
            currentItemTag = collision.gameObject.tag;
        }

        if (collision.gameObject.CompareTag("TouchItem"))
        {
            currentTouchItem = collision.gameObject;
            isNearTouchItem = true;
            string key = GetItemKey(collision.gameObject);
            if (itemThoughts.TryGetValue(key, out var thought))
            {
                Sprite emo = null;
                if (healthManager != null && healthManager.currentHealth <= 60 && healthManager.dangerStatusIcon != null)
                    emo = healthManager.dangerStatusIcon;
                else if (!itemEmotions.TryGetValue(key, out emo) || emo == null)
                    emo = defaultAkiSprite;
                if (emo != null) akiIcon.sprite = emo;
                thoughtBubble.SetActive(true);
                thoughtText.text = thought;
                PositionThoughtBubble();
            }
            interactionText.gameObject.SetActive(true);
            interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.touch_item"), SettingsManager.instance.GetKey("Touch"));
        }

        if (collision.gameObject.CompareTag("eventdoor"))
        {
            // The library exit blocks leftward movement. Leaving any event door restores it.
            if (collision.gameObject.name == "librarydoorout")
            {
                canMoveLeft = false;
            }

            // Checked only on entry. An item picked up while inside the trigger is picked up here
            // through RefreshInteraction.
            if (IsAllItemsCollected())
            {
                isNearEventDoor = true;
            }
            else
            {
                interactionText.gameObject.SetActive(true);
                interactionText.text = Localization.T("ui.lack_item");
                thoughtBubble.SetActive(true);
                thoughtText.text = Localization.T("thought.lack_item");
                PositionThoughtBubble();
            }
        }

        if (collision.gameObject.CompareTag("insidedoor"))
        {
            interactionText.gameObject.SetActive(true);
            caninside = true;

            switch (collision.gameObject.name)
            {
                case "librarydoor":
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.library"), SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "teachingdoor":
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.teaching"), SettingsManager.instance.GetKey("OpenDoor"));
                    // The badDoor tag makes OpenDoor load sceneName rather than the event scene.
                    if (eventsceneName == "Scene2-9-1")
                    {
                        currentItemTag = "badDoor";
                    }
                    break;
                case "Infirmarydoor":
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.infirmary"), SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                // The storage door stays closed until CheckPassword accepts the code. Meanwhile
                // the password prompt in Update is shown. Once open, it stays open until the
                // player leaves, even when RefreshInteraction replays this.
                case "storagedoor":
                    needsPasswordForStorage = !storageUnlocked;
                    caninside = storageUnlocked;
                    if (storageUnlocked) interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.storage"), SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "labdoor":
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.lab"), SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "labtabledoor":
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.synth"), SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "basedoor":
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.base"), SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                // Any other inside door is treated as an exit and blocks movement to the right
                // until the player leaves it.
                default:
                    interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.exit"), SettingsManager.instance.GetKey("OpenDoor"));
                    canMoveRight = false;
                    break;
            }
        }

        if (collision.gameObject.CompareTag("rightwall"))
        {
            canMoveRight = false;
        }
        if (collision.gameObject.CompareTag("leftwall"))
        {
            canMoveLeft = false;
        }
        if (collision.gameObject.CompareTag("exitdoor"))
        {
            canMoveRight = false;
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("ItemBottom") ||
            collision.gameObject.CompareTag("ItemTop") ||
            collision.gameObject.CompareTag("Item") ||
            collision.gameObject.CompareTag("FItemBottom") ||
            collision.gameObject.CompareTag("FItemTop") ||
            collision.gameObject.CompareTag("FItem"))
        {
            currentItem = null;
            currentItemTag = null;
            interactionText.gameObject.SetActive(false);
            thoughtBubble.SetActive(false);
            if (healthManager != null)
            {

                if (healthManager.currentHealth <= 60)

                {

                    akiIcon.sprite = healthManager.dangerStatusIcon;

                }

                else

                {

                    akiIcon.sprite = defaultAkiSprite;

                }

            }

            else

            {

                akiIcon.sprite = defaultAkiSprite;
                Debug.Log("换头像");
            }

        }

        if (collision.gameObject.CompareTag("leftdoor") ||
            collision.gameObject.CompareTag("rightdoor") ||
            collision.gameObject.CompareTag("psdoor") ||
            collision.gameObject.CompareTag("Fakepsdoor"))
        {
            isNearDoor = false;
            interactionText.gameObject.SetActive(false);
            thoughtBubble.SetActive(false);
        }

        if (collision.gameObject.CompareTag("insidedoor"))
        {
            caninside = false;
            interactionText.gameObject.SetActive(false);
            // Leaving an inside door clears the storage prompt, relocks the storage door and
            // clears any movement block set on entry.
            needsPasswordForStorage = false;
            storageUnlocked = false;
            canMoveRight = true;
            canMoveLeft = true;
            currentItemTag = null;
            thoughtBubble.SetActive(false);
        }

        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = true;
        }

        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = true;
        }

        if (collision.gameObject.CompareTag("psdoor") || collision.gameObject.CompareTag("Fakepsdoor"))
        {
            isNearDoorWithPassword = false;
            currentItemTag = null;
        }

        if (collision.gameObject.CompareTag("TouchItem"))
        {
            interactionText.gameObject.SetActive(false);
            if (currentTouchItem == collision.gameObject)
                currentTouchItem = null;
            isNearTouchItem = false;
            thoughtBubble.SetActive(false);
            if (healthManager != null)
            {

                if (healthManager.currentHealth <= 60)

                {

                    akiIcon.sprite = healthManager.dangerStatusIcon;

                }

                else

                {

                    akiIcon.sprite = defaultAkiSprite;

                }

            }

            else

            {

                akiIcon.sprite = defaultAkiSprite;
                Debug.Log("换头像");
            }

        }

        if (collision.gameObject.CompareTag("eventdoor"))
        {
            isNearEventDoor = false;
            interactionText.gameObject.SetActive(false);
            canMoveLeft = true;
            canMoveRight = true;
        }
        if (collision.gameObject.CompareTag("rightwall"))
        {
            canMoveRight = true;
        }
        if (collision.gameObject.CompareTag("leftwall"))
        {
            canMoveLeft = true;
        }
        if (collision.gameObject.CompareTag("exitdoor"))
        {
            canMoveRight = true;
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // Re-asserted every frame while inside a side door. Exit restores movement.
        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = false;
        }

        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = false;
        }
    }

    public void PickUpItem(GameObject item)
    {
        Sprite itemSprite = item.GetComponent<SpriteRenderer>().sprite;
        int availableSlot = -1;

        if (itemSlots == null || itemSlots.Length == 0)
        {
            return;
        }

        if (item.name == "badge")
        {
            hasBadge = true;
        }

        // The first slot with no sprite is used. A full inventory leaves availableSlot at -1.
        for (int i = 0; i < itemSlots.Length; i++)
        {
            if (itemSlots[i].sprite == null)
            {
                availableSlot = i;
                break;
            }
        }

        if (availableSlot != -1)
        {
            itemSlots[availableSlot].sprite = itemSprite;
            itemSlots[availableSlot].gameObject.SetActive(true);
            SetSlotAlpha(itemSlots[availableSlot], 1f);

            if (IsUsefulItem(itemSprite))
            {
                if (tPanel) tPanel.SetActive(true);
                if (tPanelText) tPanelText.text = Localization.T("ui.task.usefulhint");
                if (itemSprite.name == "矮脚凳") tPanelText.text = Localization.T("ui.task.stoolhint");
                if (itemSprite.name == "量子光剑") tPanelText.text = Localization.T("ui.task.byebye");

                AddUsefulRingToSlot(availableSlot);
                PlayUsefulPickupSound();
            }

            globalItemList.Add(itemSprite);

            // The first object name seen for a sprite wins. DeleteSelectedItem maps the slot's
            // sprite back to this name, so objects sharing a sprite resolve to the first one.
            if (!spriteToItemNameMap.ContainsKey(itemSprite.name))
            {
                spriteToItemNameMap.Add(itemSprite.name, item.name);
            }

            if (itemsToCollect.Contains(item.name) && !collectedItems.Contains(item.name))
            {
                collectedItems.Add(item.name);
            }

            if (item.name == CollectedA)
            {
                isACollected = true;
            }
            else if (item.name == CollectedB)
            {
                isBCollected = true;
            }

            if (isACollected && isBCollected)
            {
                StartCoroutine(ShowPopupAndLoadScene(2f));
            }

            if (IsAllItemsCollected() && !HasEventDoor)
            {
                StartCoroutine(ShowPopupAndLoadScene(2f));
            }

            // Only F-tagged items are counted in PlayerPrefs, under "FItem_" plus the object name.
            // Picking the same one twice gives quantity 2.
            if (item.tag == "FItem" || item.tag == "FItemTop" || item.tag == "FItemBottom")
            {
                StoreFItemInPlayerPrefs(item.name);
            }
            Destroy(item);

            // Cleared here so Update stops offering a pickup for the removed object.
            currentItem = null;
            currentItemTag = null;

            interactionText.gameObject.SetActive(false);
            fullText.gameObject.SetActive(false);
        }
        else
        {
            fullText.gameObject.SetActive(true);
            fullText.text = Localization.T("ui.inventory_full");
            thoughtBubble.SetActive(true);
            thoughtText.text = Localization.T("thought.inventory_full");
            PositionThoughtBubble();
        }

        // Also runs when the inventory is full, so the prompts match the current overlaps.
        RefreshInteraction();
    }

    private void StoreFItemInPlayerPrefs(string itemName)
    {
        string key = "FItem_" + itemName;
        if (PlayerPrefs.HasKey(key))
        {
            string itemData = PlayerPrefs.GetString(key);
            ItemData item = JsonUtility.FromJson<ItemData>(itemData);
            item.quantity++;
            PlayerPrefs.SetString(key, JsonUtility.ToJson(item));
        }
        else
        {
            ItemData newItem = new ItemData { itemName = itemName, quantity = 1 };
            PlayerPrefs.SetString(key, JsonUtility.ToJson(newItem));
        }
    }

    public void OnItemButtonClick(int index)
    {
        canPickup = false;
        if (itemSlots[index].sprite == null)
        {
            return;
        }

        var lang = PlayerPrefs.GetString("language", "cn");
        ConfigureLanguageColumns(lang);

        // Normalized the same way as the CSV keys, so a sprite named "lamp(Clone)" finds the row
        // keyed "lamp".
        string key = NormalizeKey(itemSlots[index].sprite.name);

        itemDetailsPanel.SetActive(true);
        itemDetailsImage.sprite = itemSlots[index].sprite;
        currentSelectedIndex = index;

        string display = "";
        if (itemDisplayNames.TryGetValue(key, out var dn)) display = dn;

        string desc = "";
        if (itemDescriptions.TryGetValue(key, out var d)) desc = d;

        // A missing name falls back to the raw key, and a missing description falls back to the
        // localized placeholder.
        if (string.IsNullOrEmpty(display)) display = key;
        if (string.IsNullOrEmpty(desc)) desc = Localization.T("ui.no_desc");

        itemDetailsDescription.text = display;
        itemDetailsLongDescription.text = desc;

        // Only items listed in itemuseDescriptions get a use button. The value text itself is not
        // shown here.
        if (itemuseDescriptions.ContainsKey(key))
        {
            useButton.gameObject.SetActive(true);
            GameObject obj = null;
            GameObject[] sceneObjects = FindObjectsOfType<GameObject>();
            foreach (GameObject go in sceneObjects)
            {
                if (go.name == key || go.name == key + "(Clone)")
                {
                    obj = go;
                    break;
                }
            }
            // A scene object named after the item, or its clone, means the item is already placed,
            // so the button offers to take it back.
            if (obj != null)
                useButton.GetComponentInChildren<TextMeshProUGUI>().text = Localization.T("ui.take_back");
            else
                useButton.GetComponentInChildren<TextMeshProUGUI>().text = Localization.T("ui.use_item");
        }
        else
        {
            useButton.gameObject.SetActive(false);
        }
    }

    private static string NormalizeKey(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return "";
        return raw.Replace("(Clone)", "").Trim();
    }

    public void CloseItemDetailsPanel()
    {
        itemDetailsPanel.SetActive(false);
        canPickup = true;
    }

    public void ClosepasswordPanel()
    {
        passwordPanel.SetActive(false);
        fullText.gameObject.SetActive(false);
    }

    public void DeleteSelectedItem()
    {
        if (currentSelectedIndex >= 0 && currentSelectedIndex < itemSlots.Length && itemSlots[currentSelectedIndex].sprite != null)
        {
            string itemName = itemSlots[currentSelectedIndex].sprite.name;

            // Only slots whose sprite was recorded at pickup are removed, because the collection
            // flags and saved counts are keyed by object name.
            if (spriteToItemNameMap.TryGetValue(itemName, out string originalName))
            {
                if (originalName == CollectedA)
                {
                    isACollected = false;
                }
                else if (originalName == CollectedB)
                {
                    isBCollected = false;
                }

                if (collectedItems.Contains(originalName))
                {
                    collectedItems.Remove(originalName);
                }

                // Update item quantity in PlayerPrefs
                string quantityKey = "FItem_" + originalName;
                // Mirrors StoreFItemInPlayerPrefs. Quantity 3 becomes 2, and quantity 1 removes
                // the key entirely.
                if (PlayerPrefs.HasKey(quantityKey))
                {
                    string itemData = PlayerPrefs.GetString(quantityKey);
                    ItemData item = JsonUtility.FromJson<ItemData>(itemData);
                    if (item.quantity > 1)
                    {
                        item.quantity--;
                        string newItemData = JsonUtility.ToJson(item);
                        PlayerPrefs.SetString(quantityKey, newItemData);
                    }
                    else
                    {
                        PlayerPrefs.DeleteKey(quantityKey);
                    }
                }
                // Restores the door tags captured when the badge turned them into inside doors.
                if (originalName == "badge")
                {
                    foreach (var door in allDoors)
                    {
                        door.tag = "psdoor";
                    }
                    foreach (var fakeDoor in fakeDoors)
                    {
                        fakeDoor.tag = "Fakepsdoor";
                    }
                }

                itemSlots[currentSelectedIndex].sprite = null;
                itemSlots[currentSelectedIndex].gameObject.SetActive(false);
                Transform usefulRing = itemButtons[currentSelectedIndex].transform.Find("UsefulRingUI");
                if (usefulRing != null) Destroy(usefulRing.gameObject);

                for (int i = currentSelectedIndex; i < itemIndex - 1; i++)
                {
                    itemSlots[i].sprite = itemSlots[i + 1].sprite;
                    itemSlots[i].gameObject.SetActive(itemSlots[i].sprite != null);
                }

                if (itemIndex > 0)
                {
                    itemSlots[itemIndex - 1].sprite = null;
                    itemSlots[itemIndex - 1].gameObject.SetActive(false);
                }

                itemIndex = Mathf.Max(0, itemIndex - 1);
                currentSelectedIndex = -1;
                CloseItemDetailsPanel();
            }
        }
    }

    public void OpenItemDetailsPanel()
    {
        itemDetailsPanel.SetActive(true);
    }

    void LoadNextScene()
    {
        if (transitionManager != null)
        {
            transitionManager.LoadSceneWithTransition(sceneName);
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
    }

    IEnumerator ShowPopupAndLoadScene(float time)
    {
        nextlevelPanel.SetActive(true);
        yield return new WaitForSeconds(time);
        nextlevelPanel.SetActive(false);
        LoadNextScene();
    }

    IEnumerator ShowPopupAndLoadeventScene(float time)
    {
        nextlevelPanel.SetActive(true);
        yield return new WaitForSeconds(time);
        nextlevelPanel.SetActive(false);
        LoadNextEventScene();
    }

    void LoadNextEventScene()
    {
        if (!string.IsNullOrEmpty(eventsceneName))
        {
            // Affection is added once per save. For example, 40 becomes 60, and the flag stops
            // later entries from adding again. It is saved before the scene loads.
            if (eventsceneName == "Scene2-9-1")
            {
                string flag = "affectionAddedFor" + eventsceneName;
                if (!PlayerPrefs.HasKey(flag) || PlayerPrefs.GetInt(flag) == 0)
                {
                    int current = PlayerPrefs.GetInt("yuluoAffection", 0);
                    current += 20;
                    PlayerPrefs.SetInt("yuluoAffection", current);
                    PlayerPrefs.SetInt(flag, 1);
                    PlayerPrefs.Save();
                }
            }

            SceneManager.LoadScene(eventsceneName);
        }
    }

    void OpenPasswordPanel()
    {
        passwordPanel.SetActive(true);
        passwordInputField.text = "----";
        enteredPassword = "";
    }

    public void OnNumberButtonClicked(string number)
    {
        // Input stops at four digits.
        if (enteredPassword.Length < 4)
        {
            enteredPassword += number;
            UpdatePasswordField();
        }
    }

    public void OnEnterButtonClicked()
    {
        CheckPassword();
    }

    void UpdatePasswordField()
    {
        // Left-padded with dashes to four places. "12" shows as "--12".
        passwordInputField.text = new string('-', 4 - enteredPassword.Length) + enteredPassword;
    }

    void CheckPassword()
    {
        // A fake door always costs 10 health. The entry is cleared here, before the comparison
        // below.
        if (currentItemTag == "Fakepsdoor")
        {
            healthManager.TakeDamage(10);
            passwordInputField.text = "----";
            enteredPassword = "";
            thoughtBubble.SetActive(true);
            thoughtText.text = Localization.T("thought.password_wrong");
            PositionThoughtBubble();
            if (exploreManagerRef != null)
            {
                exploreManagerRef.PlayErrorAnimation();
            }
        }
        if (enteredPassword == correctPassword)
        {
            fullText.gameObject.SetActive(false);
            passwordPanel.SetActive(false);
            // The storage door unlocks in place instead of loading a scene, and a wrong code there
            // costs a further 30 health.
            if (needsPasswordForStorage)
            {
                needsPasswordForStorage = false;
                storageUnlocked = true;
                caninside = true;
                interactionText.text = SettingsManager.instance.FormatHint(Localization.T("ui.enter.storage"), SettingsManager.instance.GetKey("OpenDoor"));
            }
            else
            {
                StartCoroutine(ShowPopupAndLoadScene(2f));
            }
        }
        else
        {
            passwordInputField.text = "----";
            enteredPassword = "";
            fullText.gameObject.SetActive(true);
            fullText.text = Localization.T("ui.seems_wrong");
            thoughtBubble.SetActive(true);
            thoughtText.text = Localization.T("thought.password_wrong");
            PositionThoughtBubble();

            if (needsPasswordForStorage)
            {
                healthManager.TakeDamage(30);
                if (exploreManagerRef != null)
                {
                    exploreManagerRef.PlayErrorAnimation();
                }
            }
        }
    }

    public void UseSelectedItem()
    {
        // Unscaled time keeps the cooldown running while timeScale is 0. An early press disables
        // the button for a full cooldown.
        if (Time.unscaledTime < nextUseTime)
        {
            useButton.interactable = false;
            StartCoroutine(EnableUseButton());
            return;
        }

        // Stamped before the checks below, so a refused in-air use still starts the cooldown.
        nextUseTime = Time.unscaledTime + useCooldown;

        string itemName = null;
        if (currentSelectedIndex >= 0 && currentSelectedIndex < itemSlots.Length)
            itemName = itemSlots[currentSelectedIndex].sprite.name;

        // Items in cannotUseInAir are refused while the up key is held.
        if (itemName != null && ItemUsageManager.cannotUseInAir.Contains(itemName))
        {
            if (Input.GetKey(upKey))
            {
                fullText.gameObject.SetActive(true);
                fullText.text = Localization.T("ui.cannot_use_in_air");
                CloseItemDetailsPanel();
                return;
            }
        }
        if (!string.IsNullOrEmpty(itemName))
        {
            // The label set in OnItemButtonClick is the only state that picks "take back" over
            // "use". Both places must use the same localization key.
            if (useButton.GetComponentInChildren<TextMeshProUGUI>().text == Localization.T("ui.take_back"))
            {
                ItemUsageManager.DestoryItem(itemName);
            }
            else
            {
                ItemUsageManager.UseItem(itemName, gameObject);
            }
            CloseItemDetailsPanel();
            RefreshInteraction();
        }
    }

    IEnumerator EnableUseButton()
    {
        yield return new WaitForSecondsRealtime(useCooldown);
        useButton.interactable = true;
    }

    public bool IsAllItemsCollected()
    {
        // An empty target list never counts as complete, so a scene with no targets does not
        // auto-advance on pickup.
        if (itemsToCollect.Count < 1)
        {
            return false;
        }
        // collectedItems only receives names from itemsToCollect, with no duplicates, so equal
        // counts mean every target is held. For example, 3 of 3 gives true.
        return collectedItems.Count == itemsToCollect.Count;
    }

    private void CheckTouchOrder()
    {
        // Index of the touch just added. Update appends before calling, so it is at least 0.
        int currentTouched = touchedItems.Count - 1;

        // More touches than the order has entries counts as a failure. With an empty touchOrder,
        // every touch lands here and costs 30 health.
        if (currentTouched >= touchOrder.Count)
        {
            ResetAllItemsOpacity();
            touchedItems.Clear();
            healthManager.TakeDamage(30);
            RecheckTouchItem();
            if (exploreManagerRef != null)
            {
                exploreManagerRef.PlayErrorAnimation();
            }
            return;
        }

        // Every touch, right or wrong, appends its move. The whole move list is then replayed, so
        // the puzzle always shows the full sequence so far.
        if (touchedItems[currentTouched] == "rabbitLeft")
        {
            puzzleMoves.Add("L");
        }
        else if(touchedItems[currentTouched] == "rabbitRight")
        {
            puzzleMoves.Add("R");
        }
        else if (touchedItems[currentTouched] == "rabbitDown")
        {
            puzzleMoves.Add("D");
        }
        if (puzzleManager != null)
        {
            // A copy is passed, so changes the manager makes to its list do not reach puzzleMoves.
            List<string> moves = new List<string>(puzzleMoves);
            puzzleManager.ExecuteMoves(moves);
        }

        if (touchedItems[currentTouched] == touchOrder[currentTouched])
        {
            PlayUsefulPickupSound();
            // A correct first touch starts a fresh run. It drops the move appended above,
            // regenerates the tiles, then re-adds and replays only this touch. For example, with
            // order [rabbitLeft, rabbitDown], touching rabbitLeft leaves moves as [L] on new
            // tiles.
            if (currentTouched == 0)
            {
                puzzleMoves.Clear();
                if (puzzleManager != null)
                {
                    puzzleManager.GenerateTiles();
                }
                    if (touchedItems[currentTouched] == "rabbitLeft")
                {
                    puzzleMoves.Add("L");
                }
                else if (touchedItems[currentTouched] == "rabbitRight")
                {
                    puzzleMoves.Add("R");
                }
                else if (touchedItems[currentTouched] == "rabbitDown")
                {
                    puzzleMoves.Add("D");
                }
                if (puzzleManager != null)
                {
                    List<string> moves = new List<string>(puzzleMoves);
                    puzzleManager.ExecuteMoves(moves);
                }
            }

            // Looked up by object name, so each touch object needs a unique name that matches its
            // touchOrder entry. GameObject.Find returns active objects only.
            GameObject touchedItem = GameObject.Find(touchedItems[currentTouched]);
            if (touchedItem != null)
            {
                SetSpriteOpacity(touchedItem, 1f);
            }

            // All entries matched in order: the touch objects are hidden again and the item hidden
            // at Start is shown.
            if (touchedItems.Count == touchOrder.Count)
            {
                ResetAllItemsOpacity();
                touchedItems.Clear();
                hiddenItemObject.SetActive(true);
                if (tPanel) tPanel.SetActive(true);
                if (tPanelText) tPanelText.text = Localization.T("ui.task.touch_success");
                if (thoughtBubble)
                {
                    thoughtBubble.SetActive(true);
                    thoughtText.text = Localization.T("thought.touch_success");
                    PositionThoughtBubble();
                }
            }
        }
        else
        {
            // A wrong touch clears the touched list but keeps puzzleMoves. Those are cleared only
            // by the next correct first touch.
            ResetAllItemsOpacity();
            touchedItems.Clear();
            healthManager.TakeDamage(30);
            thoughtBubble.SetActive(true);
            thoughtText.text = Localization.T("thought.wrong_order");
            PositionThoughtBubble();
            // Re-detects a touch item the player is still standing on, so it can be touched again
            // without leaving and re-entering.
            RecheckTouchItem();
            if (exploreManagerRef != null)
            {
                exploreManagerRef.PlayErrorAnimation();
            }
        }
    }

    void SetSpriteOpacity(GameObject obj, float opacity)
    {
        SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            return;
        }
        Color color = spriteRenderer.color;
        color.a = opacity;
        spriteRenderer.color = color;
    }

    void ResetAllItemsOpacity()
    {
        foreach (string item in touchOrder)
        {
            GameObject obj = GameObject.Find(item);
            if (obj != null)
            {
                SetSpriteOpacity(obj, 0f);
            }
        }
    }

    void ConvertDoorsToInsideDoors()
    {
        allDoors = GameObject.FindGameObjectsWithTag("psdoor");
        foreach (var door in allDoors)
        {
            door.tag = "insidedoor";
        }

        fakeDoors = GameObject.FindGameObjectsWithTag("Fakepsdoor");
        foreach (var fakeDoor in fakeDoors)
        {
            fakeDoor.tag = "insidedoor";
        }
    }

    private void ConfigureLanguageColumns(string lang)
    {
        switch (lang)
        {
            // The CSV key is column 0. Names are in columns 0–3, descriptions in 4–7, the icon in
            // 8 and thoughts in 9–12. "cn" and any unknown code use the first of each group, so
            // "jp" gives 3, 7, 12.
            case "en": nameCol = 1; descCol = 5; thoughtCol = 10; break;
            case "jp": nameCol = 3; descCol = 7; thoughtCol = 12; break;
            case "zh": nameCol = 2; descCol = 6; thoughtCol = 11; break;
            default: nameCol = 0; descCol = 4; thoughtCol = 9; break;
        }
    }

    private string SafeGet(string[] cols, int idx)
    {
        // A short row yields "" for a missing column, which the loader then fills from the default
        // columns.
        if (idx < 0 || idx >= cols.Length) return "";
        return cols[idx].Trim();
    }

    private void LoadItemThoughtsFromCSV(string filename)
    {
        string path = Path.Combine(Application.streamingAssetsPath, filename);
        // Rows are split on tabs. The first line is a header and is skipped, and a repeated key
        // overwrites the earlier row.
        string[] lines = File.ReadAllLines(path);
        for (int i = 1; i < lines.Length; i++)
        {
            string[] cols = lines[i].Split('\t');
            string key = NormalizeKey(SafeGet(cols, 0));
            if (string.IsNullOrEmpty(key)) continue;
            string display = SafeGet(cols, nameCol);
            string desc = SafeGet(cols, descCol);
            string thought = SafeGet(cols, thoughtCol);
            string icon = SafeGet(cols, iconCol);
            if (string.IsNullOrEmpty(display)) display = SafeGet(cols, 0);
            if (string.IsNullOrEmpty(desc)) desc = SafeGet(cols, 4);
            if (string.IsNullOrEmpty(thought)) thought = SafeGet(cols, 9);
            itemDisplayNames[key] = display;
            itemDescriptions[key] = desc;
            itemThoughts[key] = thought;
            // A missing icon loads as null, which the trigger handlers replace with the default
            // sprite.
            itemEmotions[key] = Resources.Load<Sprite>("cg/" + icon);
        }
    }

    void PositionThoughtBubble()
    {
        RectTransform akiRect = akiIcon.GetComponent<RectTransform>();
        RectTransform bubble = thoughtBubble.GetComponent<RectTransform>();
        Vector3 akiPos = akiRect.position;
        // The bubble is placed up and to the right of the icon.
        Vector3 offset = new Vector3(120f, 60f, 0f);
        bubble.position = akiPos + offset;
    }

    string GetItemKey(GameObject go)
    {
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        // The sprite name is preferred over the object name, so renamed scene copies still match
        // their CSV row.
        if (sr != null && sr.sprite != null)
            return NormalizeKey(sr.sprite.name);
        return NormalizeKey(go.name);
    }

    private void AddUsefulRingToSlot(int slotIndex)
    {

        if (slotIndex < 0 || slotIndex >= itemButtons.Length) return;
        if (usefulRingSprite == null) return;
        Transform buttonT = itemButtons[slotIndex].transform;
        // Only one ring is added per button.
        if (buttonT.Find("UsefulRingUI") != null) return;
        GameObject ringGO = new GameObject("UsefulRingUI");
        ringGO.transform.SetParent(buttonT, false);
        // As the first child, the ring draws behind the item image.
        ringGO.transform.SetAsFirstSibling();
        RectTransform rt = ringGO.AddComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        rt.localScale = Vector3.one * usefulRingScale;
        Image img = ringGO.AddComponent<Image>();
        img.sprite = usefulRingSprite;
        img.color = new Color(1f, 1f, 1f, usefulRingAlpha);
        // The ring ignores raycasts, so clicks still reach the button.
        img.raycastTarget = false;
    }

    private void PlayUsefulPickupSound()
    {
        if (sfxSource == null || usefulPickupClip == null) return;
        // Plays even while AudioListener.pause is set.
        sfxSource.ignoreListenerPause = true;
        sfxSource.PlayOneShot(usefulPickupClip);
    }

    private bool IsUsefulItem(Sprite sprite)
    {
        if (sprite == null) return false;
        string rawName = sprite.name;
        return usefulItemshint.Contains(rawName);

    }

    private void SetSlotAlpha(Image img, float a)
    {
        if (img == null) return;
        Color c = img.color;
        c.a = a;
        img.color = c;
    }

    public void ClearGameState()
    {
        touchedItems.Clear();
        collectedItems.Clear();
    }

    void ShowAreaBubble(string thought)
    {
        if (thoughtBubble != null)
        {
            thoughtBubble.SetActive(true);
            thoughtText.text = Localization.T(thought);
            PositionThoughtBubble();
        }
        if (akiIcon != null)
        {
            // Area bubbles have no per-item icon, so only the danger icon or the default is shown.
            Sprite emo = null;
            if (healthManager != null && healthManager.currentHealth <= 60 && healthManager.dangerStatusIcon != null)
                emo = healthManager.dangerStatusIcon;
            else
                emo = defaultAkiSprite;
            akiIcon.sprite = emo;
        }
    }

    public void RefreshInteraction()
    {
        Collider2D col = GetComponent<Collider2D>();
        if (col == null) return;

        // These flags are cleared first so that only triggers found by the overlap below can set
        // them again.
        isNearDoorWithPassword = false;
        isNearEventDoor = false;
        isNearDoor = false;
        caninside = false;
        currentItemTag = null;

        CloseItemDetailsPanel();

        List<Collider2D> results = new List<Collider2D>();
        ContactFilter2D filter = new ContactFilter2D();
        filter.useTriggers = true;
        col.OverlapCollider(filter, results);
        foreach (Collider2D hit in results)
        {
            // Replays the enter handler for every trigger still overlapping, so door, item and
            // touch state is rebuilt from what is actually under the player after a pickup or use.
            // Without the reset above, flags from triggers no longer present would stay set.
            OnTriggerEnter2D(hit);
        }
    }

    private void RecheckTouchItem()
    {
        isNearTouchItem = false;
        currentTouchItem = null;

        Collider2D playerCol = GetComponent<Collider2D>();
        if (playerCol == null) return;

        List<Collider2D> results = new List<Collider2D>();
        ContactFilter2D filter = new ContactFilter2D();
        filter.useTriggers = true;
        // Excludes layer 2, Unity's built-in Ignore Raycast layer, from the overlap.
        filter.SetLayerMask(~(1 << 2));
        playerCol.OverlapCollider(filter, results);
        foreach (Collider2D hit in results)
        {
            if (hit != null && hit.CompareTag("TouchItem"))
            {
                currentTouchItem = hit.gameObject;
                isNearTouchItem = true;
                break;
            }
        }
    }
}
