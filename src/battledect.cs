/*
 * Runs the player character's side of a 2D scene: a five-slot item hotbar, reactions to doors,
 * walls, barriers and pickable items, a four-digit door keypad, and scene changes. Trigger enter
 * and exit callbacks set flags and remember the touched object, and Update polls those flags each
 * frame to show hints and respond to keys. Using an item dispatches on its slot sprite's name to
 * heal, equip a weapon sprite on bone15 or start an effect coroutine, then locks that slot for a
 * cooldown. Item names, descriptions, thoughts and emotion icons are read once in Start from a
 * tab-separated file, using columns picked by the saved language, and feed the details panel and
 * thought bubble.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class battledect : MonoBehaviour
{
    /// <summary>
    /// The slot count comes from this array: Start sizes itemSlots and isOnCooldown from it, and
    /// cooldownImages is indexed by the same slot index.
    /// </summary>
    public Button[] itemButtons = new Button[5];
    private Image[] itemSlots;
    private int currentSelectedIndex = -1;
    public Transform listTransform;
    public Transform[] itemButtonsTransform;
    private bool isBattleStarted = false;
    /// <summary>
    /// Cleared while touching a wall, door or barrier on the left and set again when leaving it.
    /// </summary>
    public bool canMoveLeft = true;
    public bool canMoveRight = true;
    /// <summary>
    /// Mirrors isNearDoor; Update rewrites it every frame.
    /// </summary>
    public bool canswitch = false;
    public bool onback = false;
    private bool isNearDoor = false;
    public bool caninside;
    public bool inside;
    public bool isNearEventDoor;
    private Rigidbody2D rb;
    private HealthManager HealthManager;
    public Image[] cooldownImages;
    /// <summary>
    /// True for a slot while its CooldownCoroutine runs; both the number-key path and the click
    /// path refuse the slot while it is set.
    /// </summary>
    private bool[] isOnCooldown;
    public Transform bone15;
    public TextMeshProUGUI interactionText;
    private WeaponEffectManager weaponEffectManager;
    public GameObject enemyTarget;
    public LineRenderer lineRenderer;
    /// <summary>
    /// Read by Update when the Attack key is pressed; only the two weapon names handled there do
    /// anything, so an equipped shovel has no attack.
    /// </summary>
    public string equippedWeaponName = "";
    public GameObject explosionPrefab;
    public GameObject itemDetailsPanel;
    public Image itemDetailsImage;
    public TextMeshProUGUI itemDetailsDescription;
    public Button closeButton;
    public GameObject nextlevelPanel;
    /// <summary>
    /// Holds the last object tagged Item, barrier or barrierr that was entered. The tag decides
    /// whether the pickup hint shows (Item and barrier only) and whether the knife or explosive can
    /// hit it (any tag starting with "barrier").
    /// </summary>
    private GameObject currentItem;
    private string currentItemTag;
    public GameObject passwordPanel;
    public TMP_InputField passwordInputField;
    /// <summary>
    /// Compared as a whole string with the keypad input, which is at most four characters long.
    /// </summary>
    public string correctPassword = "";
    private string enteredPassword = "";
    private bool isNearDoorWithPassword = false;
    /// <summary>
    /// Target of LoadNextScene; an eventdoor trigger overwrites it only when the active scene is
    /// "Scene4-1", otherwise the assigned value stays.
    /// </summary>
    public string nextSceneName;
    private string currentScene;
    /// <summary>
    /// Either "psdoor" or "Fakepsdoor"; OnEnterButtonClicked uses it to choose between checking the
    /// password and punishing the player.
    /// </summary>
    private string currentDoorTag;
    private BattleManager BattleManager;
    private WeaponDamageManager WeaponDamage;
    public Image akiIcon;
    [SerializeField] private Sprite defaultAkiSprite;

    public GameObject thoughtBubble;
    public TextMeshProUGUI thoughtText;

    /// <summary>
    /// Column indexes into each row of the item file; the starting values match the default
    /// language branch of ConfigureLanguageColumns. The icon column is a constant and does not
    /// change with language.
    /// </summary>
    private int nameCol = 0;
    private int descCol = 4;
    private int thoughtCol = 9;
    private const int iconCol = 8;

    private string csvPath = "itemlist.csv";
    /// <summary>
    /// These four maps share the same key, the trimmed first column of a row, which is matched
    /// against item sprite names.
    /// </summary>
    private Dictionary<string, string> itemThoughts = new Dictionary<string, string>();
    private Dictionary<string, Sprite> itemEmotions = new Dictionary<string, Sprite>();
    private Dictionary<string, string> itemDisplayNames = new Dictionary<string, string>();
    private Dictionary<string, string> itemDescriptions = new Dictionary<string, string>();

    public TextMeshProUGUI itemDetailsLongDescription;

    /// <summary>
    /// Cooldown seconds per item sprite name; StartCooldown ignores names missing here, so such
    /// items could be reused at once.
    /// </summary>
    private Dictionary<string, float> itemCooldowns = new Dictionary<string, float>()
    {
        { "redflower", 20f },
        { "发光小红花", 30f },
        { "伤药", 1f },
        { "小铲子", 3f },
        { "量子光剑", 5f },
        { "水果刀", 5f },
        { "炸药", 30f },
        { "迷魂药", 99f },
        { "混沌神药", 999f }  
    };

    /// <summary>
    /// Order matters: language columns are configured before the item file is loaded, because the
    /// loader reads columns by those indexes.
    /// </summary>
    void Start()
    {
        // Zero gravity keeps the body from falling, since movement is limited by the canMove flags
        // instead.
        rb = GetComponent<Rigidbody2D>();
        rb.gravityScale = 0f;

        // Needs a scene object named "muniCharacter" with a HealthManager; if none exists,
        // GameObject.Find returns null and the GetComponent call throws.
        HealthManager = GameObject.Find("muniCharacter").GetComponent<HealthManager>();

        weaponEffectManager = FindObjectOfType<WeaponEffectManager>();
        BattleManager = FindObjectOfType<BattleManager>();
        WeaponDamage = FindObjectOfType<WeaponDamageManager>();

        itemSlots = new Image[itemButtons.Length];

        for (int i = 0; i < itemButtons.Length; i++)
        {
            // Copies the loop variable so each click listener keeps its own slot number rather
            // than the final value of i.
            int index = i;
            itemButtons[i].onClick.AddListener(() => OnItemButtonClick(index));
            itemSlots[i] = itemButtons[i].GetComponentInChildren<Image>();
        }

        // Later siblings draw on top in Unity UI, so placing the list first and the buttons after
        // it puts the buttons over the list.
        listTransform.SetSiblingIndex(0);

        foreach (var child in itemButtonsTransform)
        {
            child.SetSiblingIndex(listTransform.GetSiblingIndex() + 1);
        }

        isOnCooldown = new bool[itemSlots.Length];

        for (int i = 0; i < cooldownImages.Length; i++)
        {
            cooldownImages[i].fillAmount = 0;
        }

        if (bone15 != null)
        {
            bone15.gameObject.SetActive(false);
        }

        interactionText.gameObject.SetActive(false);

        if (itemDetailsPanel != null)
        {
            itemDetailsPanel.SetActive(false);
        }

        string lang = PlayerPrefs.GetString("language", "cn");
        ConfigureLanguageColumns(lang);

        passwordPanel.SetActive(false);

        LoadItemThoughtsFromCSV(csvPath);

        akiIcon.gameObject.SetActive(true);

        thoughtBubble.SetActive(false);

        // Falls back to a sprite from Resources when none was assigned in the inspector; it is the
        // icon used when no item emotion or danger icon applies.
        if (defaultAkiSprite == null)
        {
            defaultAkiSprite = Resources.Load<Sprite>("cg/秋木匿icon");
        }

        interactionText.color = Color.white;
    }

    void Update()
    {
        // Slot i maps to the top-row key named "Alpha" plus i+1, so slot 0 is Alpha1 and slot 4 is
        // Alpha5. A slot with no sprite or on cooldown ignores the key.
        for (int i = 0; i < itemButtons.Length; i++)
        {
            if (Input.GetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + (i + 1).ToString())) && itemSlots[i].sprite != null && !isOnCooldown[i])
            {
                EquipOrUseItem(i);
            }
        }

        // The hint is only turned on here; it is turned off by OnTriggerExit2D when the door is
        // left.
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

        if (Input.GetKeyDown(SettingsManager.instance.GetKey("Attack")))
        {
            switch (equippedWeaponName)
            {
                case "量子光剑":
                    weaponEffectManager.AutoQuantumAttack(transform.position, lineRenderer);
                    break;
                case "水果刀":
                    TryCutBarrier();
                    break;
            }
        }

        if (isNearDoorWithPassword)
        {
            interactionText.gameObject.SetActive(true);
            interactionText.text = SettingsManager.instance.FormatHint(
                Localization.T("ui.enter_password"),
                SettingsManager.instance.GetKey("OpenDoor"));

            if (Input.GetKeyDown(SettingsManager.instance.GetKey("OpenDoor")))
            {
                OpenPasswordPanel();
            }
        }

        if (isNearEventDoor && Input.GetKeyDown(SettingsManager.instance.GetKey("OpenDoor")))
        {
            StartCoroutine(ShowPopupAndLoadScene(2));
        }

        // A "barrierr" object is remembered but gets no pickup hint, so the else branch hides the
        // text for it.
        if (currentItem != null)
        {
            if (currentItemTag == "Item" || currentItemTag == "barrier")
            {
                interactionText.gameObject.SetActive(true);
                interactionText.text = SettingsManager.instance.FormatHint(
                    Localization.T("ui.checkitem"),
                    SettingsManager.instance.GetKey("PickUp"));

                if (Input.GetKeyDown(SettingsManager.instance.GetKey("PickUp")))
                {
                    CheckItem(currentItem);
                }
            }
            else
            {
                interactionText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Button handler with the same guard as the number keys: an empty slot or one on cooldown does
    /// nothing.
    /// </summary>
    public void OnItemButtonClick(int index)
    {
        if (itemSlots[index].sprite != null && !isOnCooldown[index])
        {
            EquipOrUseItem(index);
        }
    }

    /// <summary>
    /// Chooses the effect from the slot sprite's name. "redflower" and unknown names do nothing and
    /// start no cooldown; each other listed item starts its slot cooldown right after acting.
    /// Equipping a weapon replaces both the bone sprite and equippedWeaponName.
    /// </summary>
    private void EquipOrUseItem(int index)
    {
        string itemName = itemSlots[index].sprite.name;

        switch (itemName)
        {
            case "redflower":
                break;
            case "发光小红花":
                HealthManager.Heal(30);
                StartCooldown(index, itemName);
                break;
            case "伤药":
                HealthManager.Heal(5);
                StartCooldown(index, itemName);
                break;
            case "小铲子":
                AttachWeaponToBone(itemSlots[index].sprite);
                equippedWeaponName = "小铲子";
                StartCooldown(index, itemName);
                break;
            case "量子光剑":
                AttachWeaponToBone(itemSlots[index].sprite);
                equippedWeaponName = "量子光剑";
                StartCooldown(index, itemName);
                break;
            case "水果刀":
                AttachWeaponToBone(itemSlots[index].sprite);
                equippedWeaponName = "水果刀";
                StartCooldown(index, itemName);
                break;
            case "混沌神药":
                StartCoroutine(ApplyChaosPotionEffect());
                StartCooldown(index, itemName);
                break;
            case "炸药":
                StartCoroutine(ExplodeNearbyEnemies(30f));
                StartCooldown(index, itemName);
                break;
            case "迷魂药":
                StartCoroutine(DazeNearbyEnemies(20f, 3f));
                StartCooldown(index, itemName);
                break;
        }
    }

    /// <summary>
    /// Shows the item sprite on bone15; nothing happens if bone15, the sprite or bone15's
    /// SpriteRenderer is missing.
    /// </summary>
    private void AttachWeaponToBone(Sprite itemSprite)
    {
        if (bone15 != null && itemSprite != null)
        {
            SpriteRenderer spriteRenderer = bone15.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                bone15.gameObject.SetActive(true);
                spriteRenderer.sprite = itemSprite;
            }
        }
    }

    /// <summary>
    /// Emptying the sprite is what makes the key and click guards skip this slot afterwards.
    /// </summary>
    private void RemoveItemFromSlot(int index)
    {
        itemSlots[index].sprite = null;
        itemSlots[index].gameObject.SetActive(false);
    }

    /// <summary>
    /// The tag checks are separate ifs, so one collider can trigger several blocks; a leftdoor, for
    /// example, both shows the area bubble and blocks left movement.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("psdoor") ||
            collision.gameObject.CompareTag("Fakepsdoor") ||
            collision.gameObject.CompareTag("insidedoor") ||
            collision.gameObject.CompareTag("eventdoor") ||
            collision.gameObject.CompareTag("leftdoor") ||
            collision.gameObject.CompareTag("rightdoor"))
        {
            // Every door tag first shows the same "check other area" thought.
            ShowAreaBubble("thought.check_other_area");
        }

        if (collision.gameObject.CompareTag("Item") ||
            collision.gameObject.CompareTag("barrier") ||
            collision.gameObject.CompareTag("barrierr"))
        {
            // Pickable items and barriers get a thought bubble only when the item file has a
            // non-empty thought for their sprite name.
            TryShowBubbleFor(collision.gameObject);
        }

        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = false;
            isNearDoor = true;
        }
        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = false;
            isNearDoor = true;
        }
        if (collision.gameObject.CompareTag("rightwall"))
        {
            canMoveRight = false;
        }
        if (collision.gameObject.CompareTag("leftwall"))
        {
            canMoveLeft = false;
        }
        if (collision.gameObject.CompareTag("psdoor") || collision.gameObject.CompareTag("Fakepsdoor"))
        {
            isNearDoorWithPassword = true;
            currentDoorTag = collision.gameObject.tag;
        }
        if (collision.gameObject.CompareTag("Item"))
        {
            currentItem = collision.gameObject;
            currentItemTag = collision.gameObject.tag;
        }
        // A "barrier" blocks movement to the right and a "barrierr" blocks movement to the left.
        if (collision.gameObject.CompareTag("barrier"))
        {
            currentItem = collision.gameObject;
            currentItemTag = collision.gameObject.tag;
            canMoveRight = false;
        }
        if (collision.gameObject.CompareTag("barrierr"))
        {
            currentItem = collision.gameObject;
            currentItemTag = collision.gameObject.tag;
            canMoveLeft = false;
        }
        // The hint is chosen by the door object's name; any unlisted name gets the exit hint and
        // also blocks movement to the right.
        if (collision.gameObject.CompareTag("insidedoor"))
        {
            interactionText.gameObject.SetActive(true);
            caninside = true;
            switch (collision.gameObject.name)
            {
                case "librarydoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.library"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "teachingdoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.teaching"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "Infirmarydoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.infirmary"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "storagedoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.storage"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "labdoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.lab"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                case "labtabledoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.synth"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    break;
                default:
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.exit"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    canMoveRight = false;
                    break;
            }
        }
        // Scene name is read now so the door names below can pick a follow-up scene only when the
        // active scene is "Scene4-1".
        if (collision.gameObject.CompareTag("eventdoor"))
        {
            interactionText.gameObject.SetActive(true);
            isNearEventDoor = true;
            currentScene = SceneManager.GetActiveScene().name;
            switch (collision.gameObject.name)
            {
                case "basedoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.base"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    if (currentScene == "Scene4-1")
                    {
                        nextSceneName = "Scene4-2-1";
                    }
                    break;
                case "doomdoor":
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.enter.dorm"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    if (currentScene == "Scene4-1")
                    {
                        nextSceneName = "Scene4-2-2";
                    }
                    break;
                default:
                    interactionText.text = SettingsManager.instance.FormatHint(
                        Localization.T("ui.exit"),
                        SettingsManager.instance.GetKey("OpenDoor"));
                    canMoveRight = false;
                    break;
            }
        }
        // Touching an object tagged weapon only plays the battle manager's error animation, when
        // one exists.
        if (collision.gameObject.CompareTag("weapon"))
        {
            if (BattleManager != null)
            {
                BattleManager.PlayErrorAnimation();
            }
        }
    }

    /// <summary>
    /// Leaving any trigger hides the thought bubble, even a wall with no bubble of its own.
    /// </summary>
    private void OnTriggerExit2D(Collider2D collision)
    {
        thoughtBubble.SetActive(false);

        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = true;
            isNearDoor = false;
            interactionText.gameObject.SetActive(false);
        }

        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = true;
            isNearDoor = false;
            interactionText.gameObject.SetActive(false);
        }

        // Leaving a wall also clears isNearDoor, which stops the door hint from being shown in
        // Update.
        if (collision.gameObject.CompareTag("rightwall"))
        {
            canMoveRight = true;
            isNearDoor = false;
        }
        if (collision.gameObject.CompareTag("leftwall"))
        {
            canMoveLeft = true;
            isNearDoor = false;
        }
        if (collision.gameObject.CompareTag("psdoor") || collision.gameObject.CompareTag("Fakepsdoor"))
        {
            isNearDoorWithPassword = false;
            interactionText.gameObject.SetActive(false);
        }
        if (collision.gameObject.CompareTag("Item"))
        {
            currentItem = null;
            currentItemTag = null;
            interactionText.gameObject.SetActive(false);
        }
        if (collision.gameObject.CompareTag("barrier") || collision.gameObject.CompareTag("barrierr"))
        {
            currentItem = null;
            currentItemTag = null;
            interactionText.gameObject.SetActive(false);
            canMoveRight = true;
            canMoveLeft = true;
        }
        // Leaving an inside or event door frees both directions, which also undoes the right-side
        // block set by their default branch.
        if (collision.gameObject.CompareTag("insidedoor"))
        {
            caninside = false;
            interactionText.gameObject.SetActive(false);
            canMoveRight = true;
            canMoveLeft = true;
            currentItemTag = null;
        }
        if (collision.gameObject.CompareTag("eventdoor"))
        {
            interactionText.gameObject.SetActive(false);
            isNearEventDoor = false;
            canMoveRight = true;
            canMoveLeft = true;
            currentItemTag = null;
        }
    }

    /// <summary>
    /// Re-blocks every physics step while overlapping, so leaving one wall (which re-enables a
    /// side) does not unblock that side while a door on the same side is still touched.
    /// </summary>
    private void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = false;
        }
        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = false;
        }
        if (collision.gameObject.CompareTag("leftwall"))
        {
            canMoveLeft = false;
        }
        if (collision.gameObject.CompareTag("rightwall"))
        {
            canMoveRight = false;
        }
    }

    /// <summary>
    /// Looks up the item's duration; names not in itemCooldowns start no coroutine and the slot
    /// stays usable.
    /// </summary>
    private void StartCooldown(int index, string itemName)
    {
        if (itemCooldowns.TryGetValue(itemName, out float cooldownDuration))
        {
            StartCoroutine(CooldownCoroutine(index, cooldownDuration));
        }
    }

    /// <summary>
    /// The overlay fills fully, then drains linearly: with a 5 s cooldown, after 2 s elapsed the
    /// fill is 1 - 2/5 = 0.6. A zero duration skips the loop and unlocks at once. Null entries in
    /// cooldownImages are skipped, but the array must still be long enough for the index.
    /// </summary>
    private IEnumerator CooldownCoroutine(int index, float cooldownDuration)
    {
        isOnCooldown[index] = true;
        float elapsed = 0f;

        if (cooldownImages[index] != null)
        {
            cooldownImages[index].fillAmount = 1;
        }

        while (elapsed < cooldownDuration)
        {
            elapsed += Time.deltaTime;
            if (cooldownImages[index] != null)
            {
                cooldownImages[index].fillAmount = 1 - (elapsed / cooldownDuration);
            }
            yield return null;
        }

        isOnCooldown[index] = false;

        if (cooldownImages[index] != null)
        {
            cooldownImages[index].fillAmount = 0;
        }
    }

    /// <summary>
    /// Resets both the shown mask and the typed digits each time the panel opens.
    /// </summary>
    private void OpenPasswordPanel()
    {
        passwordPanel.SetActive(true);
        passwordInputField.text = "----";
        enteredPassword = "";
    }

    /// <summary>
    /// Keypad handler; input beyond four characters is ignored.
    /// </summary>
    public void OnNumberButtonClicked(string number)
    {
        if (enteredPassword.Length < 4)
        {
            enteredPassword += number;
            UpdatePasswordField();
        }
    }

    /// <summary>
    /// A "Fakepsdoor" never opens: any entry costs 10 health, plays the error animation if a battle
    /// manager exists, and clears the input.
    /// </summary>
    public void OnEnterButtonClicked()
    {
        if (currentDoorTag == "psdoor")
        {
            CheckPassword();
        }
        else
        {
            HealthManager.TakeDamage(10);
            if (BattleManager != null)
            {
                BattleManager.PlayErrorAnimation();
            }
            passwordInputField.text = "----";
            enteredPassword = "";
        }
    }

    /// <summary>
    /// Left-pads with dashes to four characters: after typing "1" and "2" the field shows "--12".
    /// </summary>
    private void UpdatePasswordField()
    {
        passwordInputField.text = new string('-', 4 - enteredPassword.Length) + enteredPassword;
    }

    /// <summary>
    /// A wrong code only clears the input with no penalty; a right one closes the panel and starts
    /// the two-second transition.
    /// </summary>
    private void CheckPassword()
    {
        if (enteredPassword == correctPassword)
        {
            passwordPanel.SetActive(false);
            StartCoroutine(ShowPopupAndLoadScene(2));
        }
        else
        {
            passwordInputField.text = "----";
            enteredPassword = "";
        }
    }

    /// <summary>
    /// The panel stays up for the given seconds before the scene load; at the call sites here that
    /// is 2.
    /// </summary>
    IEnumerator ShowPopupAndLoadScene(float time)
    {
        nextlevelPanel.SetActive(true);
        yield return new WaitForSeconds(time);
        nextlevelPanel.SetActive(false);
        LoadNextScene();
    }

    /// <summary>
    /// An empty or null scene name does nothing. Entering "Scene2-5-1" adds 10 to a saved affection
    /// value once, because a saved per-scene flag set to 1 stops later visits from adding again.
    /// </summary>
    private void LoadNextScene()
    {
        if (!string.IsNullOrEmpty(nextSceneName))
        {
            if (nextSceneName == "Scene2-5-1")
            {
                string affectionFlagKey = "affectionAddedFor" + nextSceneName;
                if (!PlayerPrefs.HasKey(affectionFlagKey) || PlayerPrefs.GetInt(affectionFlagKey) == 0)
                {
                    int currentAffection = PlayerPrefs.GetInt("xingxiaAffection", 0);
                    currentAffection += 10;
                    PlayerPrefs.SetInt("xingxiaAffection", currentAffection);
                    PlayerPrefs.SetInt(affectionFlagKey, 1);
                    PlayerPrefs.Save();
                }
            }
            SceneManager.LoadScene(nextSceneName);
        }
    }

    public void CloseItemDetailsPanel()
    {
        itemDetailsPanel.SetActive(false);
    }

    public void ClosepasswordPanel()
    {
        passwordPanel.SetActive(false);
    }

    /// <summary>
    /// The parameter hides the field of the same name, so this works on whatever object is passed
    /// in. An object with no sprite shows nothing; otherwise the panel shows the sprite, the name
    /// and the long description found under the trimmed sprite name.
    /// </summary>
    public void CheckItem(GameObject currentItem)
    {
        if (currentItem == null)
        {
            return;
        }

        SpriteRenderer spriteRenderer = currentItem.GetComponent<SpriteRenderer>();
        if (spriteRenderer == null || spriteRenderer.sprite == null)
        {
            return;
        }

        Sprite itemSprite = spriteRenderer.sprite;
        string spriteName = NormalizeKey(itemSprite.name);

        itemDetailsPanel.SetActive(true);
        itemDetailsImage.sprite = itemSprite;

        string lang = PlayerPrefs.GetString("language", "cn");
        ConfigureLanguageColumns(lang);

        string displayName = "";
        string description = "";

        if (itemDisplayNames.TryGetValue(spriteName, out string dn))
        {
            displayName = dn;
        }
        if (itemDescriptions.TryGetValue(spriteName, out string d))
        {
            description = d;
        }

        // Without a row in the item file, the title falls back to the raw sprite name and the body
        // to the text from Localization.T for "ui.no_desc".
        if (string.IsNullOrEmpty(displayName))
            displayName = spriteName;

        if (string.IsNullOrEmpty(description))
            description = Localization.T("ui.no_desc");

        itemDetailsDescription.text = displayName;
        itemDetailsLongDescription.text = description;
    }

    /// <summary>
    /// Ticks once per second for 99 ticks, the first one immediately: each tick costs the player 1
    /// health and adds 1 weapon damage, for 99 of each in total.
    /// </summary>
    private IEnumerator ApplyChaosPotionEffect()
    {
        int duration = 99;
        int elapsedTime = 0;

        while (elapsedTime < duration)
        {
            HealthManager.TakeDamage(1);
            WeaponDamage.IncreaseWeaponDamage(1);
            elapsedTime++;
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Enemy and player lists are gathered once at the start; all work finishes in the first frame
    /// and the single yield at the end only makes this a coroutine.
    /// </summary>
    private IEnumerator ExplodeNearbyEnemies(float radius)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("enemy");
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");

        Vector3 explosionCenter = transform.position;

        if (explosionPrefab != null)
        {
            GameObject explosion = Instantiate(explosionPrefab, explosionCenter, Quaternion.identity);
            ParticleSystem particleSystem = explosion.GetComponent<ParticleSystem>();
            if (particleSystem != null)
            {
                particleSystem.Play();
            }
        }

        Camera mainCamera = Camera.main;

        if (mainCamera != null)
        {
            CameraShake cameraShake = mainCamera.GetComponent<CameraShake>();
            if (cameraShake != null)
            {
                StartCoroutine(cameraShake.Shake(0.2f, 0.3f));
            }
        }

        // A remembered barrier is cut by its full maxHP, whatever its distance from the blast.
        if (currentItem != null && currentItemTag.StartsWith("barrier"))
        {
            BarrierHealth barrier = currentItem.GetComponentInParent<BarrierHealth>();
            if (barrier != null)
            {
                barrier.TakeCut(barrier.maxHP);
            }
            currentItem = null;
            currentItemTag = null;
        }

        // An enemy is hit only if it is within radius and inside the main camera's view: viewport
        // x and y between 0 and 1 and z above 0, meaning in front of the camera. With no main
        // camera the view check passes.
        foreach (var enemy in enemies)
        {
            if (enemy == null) continue;

            if (Vector2.Distance(explosionCenter, enemy.transform.position) <= radius)
            {
                bool isInView = true;

                if (mainCamera != null)
                {
                    Vector3 viewportPoint = mainCamera.WorldToViewportPoint(enemy.transform.position);
                    isInView = viewportPoint.z > 0 && viewportPoint.x >= 0 && viewportPoint.x <= 1 && viewportPoint.y >= 0 && viewportPoint.y <= 1;
                }

                if (isInView)
                {
                    HealthManager enemyHealthManager = enemy.GetComponent<HealthManager>();
                    if (enemyHealthManager != null)
                    {
                        // Damage is half the target's max health, truncated: a max of 25 gives
                        // 12.5, so 12 damage.
                        float explosionDamage = enemyHealthManager.GetMaxHealth() * 0.5f;
                        enemyHealthManager.TakeDamage((int)explosionDamage);
                    }
                }
            }
        }

        // Players in range take the same half-max-health damage with no view check, which includes
        // this character if it carries the Player tag and a HealthManager.
        foreach (var player in players)
        {
            if (player == null) continue;

            if (Vector2.Distance(explosionCenter, player.transform.position) <= radius)
            {
                HealthManager playerHealthManager = player.GetComponent<HealthManager>();
                if (playerHealthManager != null)
                {
                    float explosionDamage = playerHealthManager.GetMaxHealth() * 0.5f;
                    playerHealthManager.TakeDamage((int)explosionDamage);
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Enemies within radius that have an IDazeable component start their DisableMovement
    /// coroutine; after duration seconds each is restored.
    /// </summary>
    private IEnumerator DazeNearbyEnemies(float radius, float duration)
    {
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("enemy");

        List<IDazeable> affected = new List<IDazeable>();

        foreach (var enemy in enemies)
        {
            // Only enemies within radius of the player are dazed.
            if (Vector2.Distance(transform.position, enemy.transform.position) > radius) continue;

            IDazeable dazeable = enemy.GetComponent<IDazeable>();
            if (dazeable != null)
            {
                StartCoroutine(dazeable.DisableMovement());
                affected.Add(dazeable);
            }
        }

        yield return new WaitForSeconds(duration);

        foreach (var dazeable in affected)
        {
            // Casting to MonoBehaviour lets Unity's null check skip enemies destroyed during the
            // wait.
            MonoBehaviour mb = dazeable as MonoBehaviour;
            if (mb != null)
            {
                Rigidbody2D rb = mb.GetComponent<Rigidbody2D>();
                if (rb != null)
                {
                    // Setting constraints to only FreezeRotation frees position movement again
                    // before EnableMovement is called.
                    rb.constraints = RigidbodyConstraints2D.FreezeRotation;
                }
                dazeable.EnableMovement();
            }
        }
    }

    private void ShowAreaBubble(string thought)
    {
        if (thoughtBubble != null)
        {
            thoughtBubble.SetActive(true);
            thoughtText.text = Localization.T(thought);
            PositionThoughtBubble();
        }

        if (akiIcon != null)
        {
            Sprite sprite = null;
            // At 60 health or less the danger icon, when present, replaces the default icon.
            if (HealthManager != null && HealthManager.currentHealth <= 60 && HealthManager.dangerStatusIcon != null)
            {
                sprite = HealthManager.dangerStatusIcon;
            }
            else
            {
                sprite = defaultAkiSprite;
            }
            akiIcon.sprite = sprite;
        }
    }

    /// <summary>
    /// The first line is a header and is skipped. Columns are split on tabs, and the key is the
    /// trimmed first column; rows with an empty key are dropped, and a later row with the same key
    /// overwrites an earlier one.
    /// </summary>
    private void LoadItemThoughtsFromCSV(string filename)
    {
        string[] lines = File.ReadAllLines(Path.Combine(Application.streamingAssetsPath, filename));

        for (int i = 1; i < lines.Length; i++)
        {
            string[] cols = lines[i].Split('\t');

            string id = NormalizeKey(SafeGet(cols, 0));
            if (string.IsNullOrEmpty(id)) continue;

            string displayName = SafeGet(cols, nameCol);
            string longDesc = SafeGet(cols, descCol);
            string thought = SafeGet(cols, thoughtCol);
            string emotion = SafeGet(cols, iconCol);

            // Empty cells in the chosen language fall back to the default-language columns 0, 4
            // and 9.
            if (string.IsNullOrEmpty(displayName))
                displayName = SafeGet(cols, 0);
            if (string.IsNullOrEmpty(longDesc))
                longDesc = SafeGet(cols, 4);
            if (string.IsNullOrEmpty(thought))
                thought = SafeGet(cols, 9);

            itemDisplayNames[id] = displayName;
            itemDescriptions[id] = longDesc;
            itemThoughts[id] = thought;
            // The icon column names a sprite under Resources "cg/"; when no such sprite exists the
            // stored value is null, and TryShowBubbleFor then uses the default icon.
            itemEmotions[id] = Resources.Load<Sprite>("cg/" + emotion);
        }
    }

    /// <summary>
    /// An index past the row's end gives "", so a short row with 6 columns yields "" for the
    /// thought at index 9 instead of throwing.
    /// </summary>
    private string SafeGet(string[] cols, int idx)
    {
        if (idx < 0 || idx >= cols.Length) return "";
        return cols[idx].Trim();
    }

    private void PositionThoughtBubble()
    {
        RectTransform akiRect = akiIcon.GetComponent<RectTransform>();
        RectTransform bubbleRect = thoughtBubble.GetComponent<RectTransform>();

        Vector3 akiScreenPos = akiRect.position;
        // Places the bubble 120 units right of and 60 units above the icon's position.
        bubbleRect.position = akiScreenPos + new Vector3(120f, 60f, 0f);
    }

    /// <summary>
    /// Null becomes "" so it can be used as a dictionary key and compared safely.
    /// </summary>
    private string NormalizeKey(string name)
    {
        return name != null ? name.Trim() : "";
    }

    /// <summary>
    /// "en", "jp" and "zh" each use their own columns; any other value, including the default "cn",
    /// uses columns 0, 4 and 9.
    /// </summary>
    void ConfigureLanguageColumns(string lang)
    {
        if (lang == "en")
        {
            nameCol = 1;
            descCol = 5;
            thoughtCol = 10;
        }
        else if (lang == "jp")
        {
            nameCol = 3;
            descCol = 7;
            thoughtCol = 12;
        }
        else if (lang == "zh")
        {
            nameCol = 2;
            descCol = 6;
            thoughtCol = 11;
        }
        else
        {
            nameCol = 0;
            descCol = 4;
            thoughtCol = 9;
        }
    }

    /// <summary>
    /// Each Attack press with the knife deals one cut to the remembered barrier's BarrierHealth,
    /// found on the object or one of its parents.
    /// </summary>
    private void TryCutBarrier()
    {
        if (currentItem == null) return;

        if (string.IsNullOrEmpty(currentItemTag)) return;
        if (!currentItemTag.StartsWith("barrier")) return;

        Debug.Log("【水果刀触发】尝试切割 -> " + currentItem.name);

        BarrierHealth barrier = currentItem.GetComponentInParent<BarrierHealth>();
        if (barrier != null)
        {
            barrier.TakeCut(1);
        }
    }

    /// <summary>
    /// GetComponentInChildren also checks the object itself, so a sprite on either works.
    /// </summary>
    private void TryShowBubbleFor(GameObject obj)
    {
        SpriteRenderer spriteRenderer = obj.GetComponentInChildren<SpriteRenderer>();
        if (spriteRenderer == null || spriteRenderer.sprite == null)
            return;

        string spriteName = spriteRenderer.sprite.name.Trim();

        if (!itemThoughts.TryGetValue(spriteName, out string thought))
            return;

        if (string.IsNullOrEmpty(thought))
            return;

        Sprite iconSprite = null;

        // The icon is picked by priority: the danger icon at 60 health or less, then the item's
        // emotion sprite, then the default icon when no emotion sprite is found or it is null.
        if (HealthManager != null && HealthManager.currentHealth <= 60 && HealthManager.dangerStatusIcon != null)
        {
            iconSprite = HealthManager.dangerStatusIcon;
        }
        else if (itemEmotions.TryGetValue(spriteName, out iconSprite))
        {
            if (iconSprite == null)
            {
                iconSprite = defaultAkiSprite;
            }
        }
        else
        {
            iconSprite = defaultAkiSprite;
        }

        akiIcon.sprite = iconSprite;
        thoughtBubble.SetActive(true);
        thoughtText.text = thought;
        PositionThoughtBubble();
    }
}
