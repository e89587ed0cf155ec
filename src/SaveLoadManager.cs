/*
 * Runs a paged save/load panel with 15 pages of 5 slots, plus a separate autosave file, and
 * survives scene changes as a single persistent object. Each slot is stored as JSON named by its
 * global index under the persistent data path, with an optional JPG thumbnail beside it. On every
 * scene load the component re-finds the panel, waits for the end of the frame, and rebinds the
 * buttons, slot labels, hover preview and confirm panel by child path. Slot clicks go through
 * RequestSave and RequestLoad. Overwrites and loads wait in the confirm panel as one pending
 * action. Loading writes affection and FItem_ values back to PlayerPrefs, keeps scene and dialog
 * data in public fields, and fades into the saved scene. Global slot 0 is kept for
 * AutoSaveToSlot0.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class SaveLoadManager : MonoBehaviour
{
    public dialogManager dialogManager;
    public GameObject savePanel;
    public Button saveButton;
    public Button loadButton;
    public Button closeButton;
    public Button previousPageButton;
    public Button nextPageButton;
    public Button autoSaveLoadButton;
    public TMP_Text pageText;
    public TMP_Text modeText;
    /// <summary>
    /// Filled by child lookup in InitializeSaveSlots and InitializeLoadSlots, which write indices 0
    /// to 4. The serialized arrays must already hold at least slotsPerPage elements, or those
    /// writes throw.
    /// </summary>
    [SerializeField] private Button[] saveSlots;
    [SerializeField] private Button[] loadSlots;
    /// <summary>
    /// InitializeSlotTexts fills as many entries as the array holds, but UpdateSaveSlotUI and the
    /// hover code index 0 to 4, so it needs at least slotsPerPage elements.
    /// </summary>
    [SerializeField] private TMP_Text[] slotTexts;

    /// <summary>
    /// Set in Awake. A slot file is this base plus the global slot index plus ".json". For example,
    /// page 2, local slot 3 becomes savegame_13.json.
    /// </summary>
    private string saveFilePathBase;
    /// <summary>
    /// Zero-based page, kept in 0..14 by the page buttons. The global slot is currentPage *
    /// slotsPerPage + local slot, which gives the range 0..74.
    /// </summary>
    private int currentPage = 0;
    private const int maxPages = 15;
    private const int slotsPerPage = 5;

    public string savedSceneName;
    public int savedDialogIndex;
    public string savedDialogText;
    private bool uiInitialized = false;  // Prevent double initialization on scene reload
    /// <summary>
    /// -1 means nothing has been cached. RestoreCachedProgress checks for a value of 0 or more
    /// before using it.
    /// </summary>
    int tempDialogIndex = -1;
    string tempSceneName = "";

    [Header("Fade Settings")]
    public UnityEngine.UI.Image fadeImage;
    public float fadeDuration = 0.6f;

    [Header("Save Preview")]
    GameObject savePreview;
    RawImage previewImage;
    TMP_Text previewTime, previewChapter, previewSpeaker;
    /// <summary>
    /// One mark per visible slot, found as Image/mark1..mark5 in InitializePreviewUI.
    /// </summary>
    GameObject[] hoverMarks = new GameObject[slotsPerPage];
    /// <summary>
    /// Taken when the panel opens in save mode. It is reused for every save made while the panel
    /// stays open, and the previous texture is destroyed when a new one is captured.
    /// </summary>
    Texture2D cachedScreenshot;
    /// <summary>
    /// Decoded from a slot's JPG for the hover preview. This component owns it, and HidePreview
    /// destroys it.
    /// </summary>
    Texture2D displayedScreenshot;
    Texture defaultPreviewTexture;
    /// <summary>
    /// Blocks OnClickSave from starting a second capture while one is still waiting for the end of
    /// the frame.
    /// </summary>
    bool isCapturingScreenshot = false;
    Color hoverColor = new Color32(242, 171, 180, 255);
    Color normalColor = Color.white;

    [Header("Confirm Panel")]
    GameObject confirmPanel;
    TMP_Text confirmText;
    Button confirmButton;
    Button cancelButton;
    TMP_Text confirmButtonText;
    TMP_Text cancelButtonText;
    /// <summary>
    /// Holds at most one action. CloseConfirmPanel clears it, so cancel or Escape drops the
    /// request.
    /// </summary>
    System.Action pendingConfirmAction;

    void Awake()
    {
        // Single instance check BEFORE DontDestroyOnLoad.
        SaveLoadManager[] _existing = FindObjectsOfType<SaveLoadManager>(true);
        // An object moved by DontDestroyOnLoad reports a scene buildIndex of -1. Finding another
        // instance with that index means a persistent manager already exists, so this copy removes
        // itself before it registers for scene events.
        foreach (SaveLoadManager sm in _existing)
        {
            if (sm != this && sm.gameObject.scene.buildIndex == -1)
            {
                // Another instance already persists across scene loads.
                Destroy(this.gameObject);
                return;
            }
        }

        DontDestroyOnLoad(gameObject);
        // Removing the handler first keeps exactly one subscription.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        saveFilePathBase = Path.Combine(Application.persistentDataPath, "savegame_");
    }

    /// <summary>
    /// Sets up the first scene. Later scenes are set up through OnSceneLoaded.
    /// </summary>
    void Start()
    {
        // Initialize savePanel and its references on first scene load
        savePanel = GameObject.Find("save Panel");
        // GameObject.Find only sees active objects, so the panel must start active. It is hidden
        // only after initialization.
        if (savePanel != null)
        {
            modeText = savePanel.transform.Find("slText")?.GetComponent<TMP_Text>();
        }
        InitializeUIElements();
        savePanel?.SetActive(false);
        // These full-path lookups replace the references from InitializeSaveLoadButtons. The
        // listeners were attached to the button objects, so they stay bound.
        saveButton = GameObject.Find("Canvas/setting bar/savebutton")?.GetComponent<Button>();
        loadButton = GameObject.Find("Canvas/setting bar/loadbutton")?.GetComponent<Button>();
    }

    void Update()
    {
        // Escape is handled here only when the scene has no dialogManager. Otherwise other code is
        // expected to call TryClosePanel.
        if (dialogManager == null && Input.GetKeyDown(KeyCode.Escape))
        {
            TryClosePanel();
        }
    }

    // Returns true if the save/load panel was open and got closed, false otherwise.
    // Used by PauseMenuManager to implement Escape close priority.
    public bool TryClosePanel()
    {
        // The confirm panel is checked first, so one Escape press closes only the topmost layer.
        if (confirmPanel != null && confirmPanel.activeInHierarchy)
        {
            CloseConfirmPanel();
            return true;
        }

        if (savePanel != null && savePanel.activeInHierarchy)
        {
            HidePreview();
            HideHoverMarks();
            ClosePanel();
            return true;
        }

        return false;
    }
    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// The persistent instance outlives scene objects, so every load drops the old flag, finds the
    /// new dialogManager and panel, and schedules a fresh binding.
    /// </summary>
    public void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        uiInitialized = false;
        this.dialogManager = Object.FindObjectOfType<dialogManager>();

        // Always re-find savePanel on new scene load.
        // Inactive savePanel cannot be found via GameObject.Find.
        savePanel = GameObject.Find("save Panel");

        StartCoroutine(InitializeUIElementsOnce());
    }

    private IEnumerator InitializeUIElementsOnce()
    {
        yield return new WaitForEndOfFrame(); // Wait one extra frame for all Awake/OnEnable to run first
        // When the new scene has no panel, nothing is bound and uiInitialized stays false.
        if (uiInitialized || savePanel == null) yield break;
        InitializeUIElements();
        savePanel.SetActive(false);  // Hide AFTER elements are initialized
        uiInitialized = true;
    }

    void InitializeUIElements()
    {
        if (savePanel == null)
        {
            return;
        }

        // UpdateSaveSlotUI comes last because it reads the slot buttons and texts that the earlier
        // steps look up.
        InitializeSaveLoadButtons();
        InitializeSaveSlots();
        InitializeLoadSlots();
        InitializeSlotTexts();
        InitializePanelTexts();
        InitializePreviewUI();
        InitializeConfirmPanel();
        UpdateSaveSlotUI();
    }

    public void SaveGame(int slotIndex)
    {
        if (dialogManager == null)
        {
            dialogManager = Object.FindObjectOfType<dialogManager>();
            if (dialogManager == null)
            {
                Debug.LogWarning("[Save] No dialogManager found, save aborted.");
                return;
            }
        }

        // slotIndex is the local position on the page (0..4). For example, page 1, slot 2 becomes
        // global slot 7.
        int realSlotIndex = currentPage * slotsPerPage + slotIndex;

        // Global slot 0 is reserved for AutoSaveToSlot0, so a manual save there returns without
        // writing.
        if (realSlotIndex == 0) return;

        GameData data = new GameData
        {
            sceneName = SceneManager.GetActiveScene().name,
            diaIndex = dialogManager.dialogIndex,
            dialogTextContent = dialogManager.dialogText.text,
            dialogSpeakerName = dialogManager.nameText.text,
            saveTime = System.DateTime.Now.ToString("MM/dd HH:mm"),
            xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection"),
            yuluoAffection = PlayerPrefs.GetInt("yuluoAffection"),
            yeyiAffection = PlayerPrefs.GetInt("yeyiAffection"),
            collectedItems = new List<ItemData>()
        };

        // Collect F-system item data from PlayerPrefs
        foreach (var key in PlayerPrefsKeysForFItems())
        {
            // Each FItem_ value is JSON text. Parsing it back into ItemData stores the item as an
            // object inside the save rather than as a string.
            string json = PlayerPrefs.GetString(key);
            ItemData item = JsonUtility.FromJson<ItemData>(json);
            data.collectedItems.Add(item);
        }

        string jsonSave = JsonUtility.ToJson(data);
        // Writes without asking. The overwrite prompt happens earlier, in RequestSave.
        File.WriteAllText(saveFilePathBase + realSlotIndex + ".json", jsonSave);
        // The thumbnail is the screenshot taken when the panel opened, so it shows the game
        // without the panel. If no screenshot is cached, no JPG is written and any older thumbnail
        // file for this slot stays.
        SaveThumbnail(realSlotIndex, cachedScreenshot);
        Debug.Log($"[Save] Saved to slot {realSlotIndex}");
        UpdateSaveSlotUI();
    }

    public void LoadGame(int slotIndex)
    {
        // Uses the page shown at the moment of the call to map the local slot to a file.
        int realSlotIndex = currentPage * slotsPerPage + slotIndex;
        string savePath = saveFilePathBase + realSlotIndex + ".json";
        if (!File.Exists(savePath))
        {
            Debug.LogWarning("[Load] No save file found.");
            return;
        }

        try
        {
            GameData loadedData = JsonUtility.FromJson<GameData>(File.ReadAllText(savePath));
            if (loadedData == null) return;

            savedSceneName = loadedData.sceneName;
            savedDialogIndex = loadedData.diaIndex;
            savedDialogText = loadedData.dialogTextContent;

            // Restore affection data (never decreases below current stored value)
            PlayerPrefs.SetInt("yeyiAffection",
                Mathf.Max(PlayerPrefs.GetInt("yeyiAffection", 0), loadedData.yeyiAffection));
            // Max keeps the larger value. For example, a stored 5 and a saved 3 stay at 5, and a
            // stored 2 and a saved 4 become 4, so loading never lowers affection.
            PlayerPrefs.SetInt("xingxiaAffection",
                Mathf.Max(PlayerPrefs.GetInt("xingxiaAffection", 0), loadedData.xingxiaAffection));
            PlayerPrefs.SetInt("yuluoAffection",
                Mathf.Max(PlayerPrefs.GetInt("yuluoAffection", 0), loadedData.yuluoAffection));
            // Only slot loads set SavedSpeakerName; LoadAutoSave leaves it unchanged.
            PlayerPrefs.SetString("SavedSpeakerName", loadedData.dialogSpeakerName);

            // Restore F-system item data
            foreach (var item in loadedData.collectedItems)
            {
                // Items are written under their itemName key. FItem_ entries already in
                // PlayerPrefs but absent from the save are not removed.
                PlayerPrefs.SetString("FItem_" + item.itemName, JsonUtility.ToJson(item));
            }
            // Flushes the restored values to disk before the scene change starts.
            PlayerPrefs.Save();

            // 播放淡出效果（确保 Panel 已关闭）
            StartCoroutine(FadeAndLoadScene(savedSceneName));
        }
        catch (System.Exception e)
        {
            // An exception after some PlayerPrefs writes leaves those writes in place, and the
            // scene does not change.
            Debug.LogError("[Load] Failed: " + e.Message);
        }
    }

    /// <summary>
    /// Used by RestoreCachedProgress. It waits one frame, then loads the scene with no fade.
    /// </summary>
    IEnumerator LoadSceneAfterOneFrame(string sceneName)
    {
        yield return null;
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Writes autosave.json, which is separate from the slot files and from slot 0. It stores no
    /// speaker name and no thumbnail.
    /// </summary>
    public void AutoSaveGame()
    {
        if (dialogManager == null)
        {
            dialogManager = Object.FindObjectOfType<dialogManager>();
            if (dialogManager == null)
            {
                Debug.LogWarning("[AutoSave] No dialogManager found, save aborted.");
                return;
            }
        }

        GameData data = new GameData
        {
            sceneName = SceneManager.GetActiveScene().name,
            diaIndex = dialogManager.dialogIndex,
            dialogTextContent = dialogManager.dialogText.text,
            saveTime = System.DateTime.Now.ToString("MM/dd HH:mm"),
            xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection"),
            yuluoAffection = PlayerPrefs.GetInt("yuluoAffection"),
            yeyiAffection = PlayerPrefs.GetInt("yeyiAffection"),
            collectedItems = new List<ItemData>()
        };

        foreach (var key in PlayerPrefsKeysForFItems())
        {
            string json = PlayerPrefs.GetString(key);
            ItemData item = JsonUtility.FromJson<ItemData>(json);
            data.collectedItems.Add(item);
        }

        string path = Path.Combine(Application.persistentDataPath, "autosave.json");
        File.WriteAllText(path, JsonUtility.ToJson(data));
        Debug.Log("[AutoSave] Saved.");
    }

    /// <summary>
    /// Restores the same values as LoadGame from autosave.json, except the speaker name, then fades
    /// into the saved scene.
    /// </summary>
    public void LoadAutoSave()
    {
        string path = Path.Combine(Application.persistentDataPath, "autosave.json");
        if (!File.Exists(path))
        {
            Debug.LogWarning("[AutoLoad] No autosave found.");
            return;
        }

        try
        {
            GameData loadedData = JsonUtility.FromJson<GameData>(File.ReadAllText(path));
            savedSceneName = loadedData.sceneName;
            savedDialogIndex = loadedData.diaIndex;
            savedDialogText = loadedData.dialogTextContent;

            // Restore affection data (never decreases below current stored value)
            PlayerPrefs.SetInt("yeyiAffection",
                Mathf.Max(PlayerPrefs.GetInt("yeyiAffection", 0), loadedData.yeyiAffection));
            PlayerPrefs.SetInt("xingxiaAffection",
                Mathf.Max(PlayerPrefs.GetInt("xingxiaAffection", 0), loadedData.xingxiaAffection));
            PlayerPrefs.SetInt("yuluoAffection",
                Mathf.Max(PlayerPrefs.GetInt("yuluoAffection", 0), loadedData.yuluoAffection));

            foreach (var item in loadedData.collectedItems)
            {
                PlayerPrefs.SetString("FItem_" + item.itemName, JsonUtility.ToJson(item));
            }
            PlayerPrefs.Save();

            StartCoroutine(FadeAndLoadScene(savedSceneName));
            Debug.Log("[AutoLoad] Loaded autosave.");
        }
        catch (System.Exception e)
        {
            Debug.LogError("[AutoLoad] Failed: " + e.Message);
        }
    }

    private void InitializeSaveLoadButtons()
    {
        saveButton = GameObject.Find("setting bar/savebutton")?.GetComponent<Button>();
        loadButton = GameObject.Find("setting bar/loadbutton")?.GetComponent<Button>();
        autoSaveLoadButton = savePanel.transform.Find("autoSaveLoadButton")?.GetComponent<Button>();

        if (saveButton)
        {
            // The persistent instance rebinds on every scene load. Clearing first keeps each click
            // from firing its handlers more than once.
            saveButton.onClick.RemoveAllListeners();
            saveButton.onClick.AddListener(OnClickSave);
            // OnClickSave opens the panel only after its end-of-frame capture, while ShowSaveMode
            // sets the label and slot visibility right away on the still-hidden panel.
            saveButton.onClick.AddListener(ShowSaveMode);
        }

        if (loadButton)
        {
            loadButton.onClick.RemoveAllListeners();
            loadButton.onClick.AddListener(OnClickLoad);
            loadButton.onClick.AddListener(ShowLoadMode);
        }

        if (autoSaveLoadButton)
        {
            autoSaveLoadButton.onClick.RemoveAllListeners();
            autoSaveLoadButton.onClick.AddListener(() => LoadAutoSave());
        }
    }

    private void InitializeSaveSlots()
    {
        for (int i = 0; i < slotsPerPage; i++)
        {
            // Children slot1..slot5 under Image map to local slots 0..4.
            string path = $"Image/slot{i + 1}";
            saveSlots[i] = savePanel.transform.Find(path)?.GetComponent<Button>();
            if (saveSlots[i] != null)
            {
                // The lambda captures this per-iteration copy. With the loop variable itself,
                // every button would see its final value of 5.
                int index = i;
                // A new event instance drops listeners set in the Inspector as well as runtime
                // ones, which RemoveAllListeners alone would not remove.
                saveSlots[i].onClick = new Button.ButtonClickedEvent();
                saveSlots[i].onClick.AddListener(() => RequestSave(index));
                BindPreviewHover(saveSlots[i], index);
            }
        }
    }

    private void InitializeLoadSlots()
    {
        for (int i = 0; i < slotsPerPage; i++)
        {
            // Load buttons use the same numbering with a "lo" suffix and share the same hover
            // preview.
            string path = $"Image/slot{i + 1}lo";
            loadSlots[i] = savePanel.transform.Find(path)?.GetComponent<Button>();
            if (loadSlots[i] != null)
            {
                int index = i;
                loadSlots[i].onClick = new Button.ButtonClickedEvent();
                loadSlots[i].onClick.AddListener(() => RequestLoad(index));
                BindPreviewHover(loadSlots[i], index);
            }
        }
    }

    private void InitializeSlotTexts()
    {
        modeText = savePanel.transform.Find("slText")?.GetComponent<TMP_Text>();
        for (int i = 0; i < slotTexts.Length; i++)
        {
            // Text1..TextN under Image line up with the slot indices, so slotTexts[i] labels local
            // slot i.
            string path = $"Image/Text{i + 1}";
            slotTexts[i] = savePanel.transform.Find(path)?.GetComponent<TMP_Text>();
        }
    }

    private void InitializePanelTexts()
    {
        closeButton = savePanel.transform.Find("closebutton")?.GetComponent<Button>();
        if (closeButton != null)
        {
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(() => ClosePanel());
        }

        nextPageButton = savePanel.transform.Find("next")?.GetComponent<Button>();
        previousPageButton = savePanel.transform.Find("previous")?.GetComponent<Button>();

        if (nextPageButton != null)
        {
            nextPageButton.onClick.RemoveAllListeners();
            nextPageButton.onClick.AddListener(() => GoToNextPage());
        }

        if (previousPageButton != null)
        {
            previousPageButton.onClick.RemoveAllListeners();
            previousPageButton.onClick.AddListener(() => GoToPreviousPage());
        }

        // Shows the current page as soon as the panel is bound.
        pageText = savePanel.transform.Find("pageText")?.GetComponent<TMP_Text>();
        UpdatePageText();
    }

    private void InitializeConfirmPanel()
    {
        confirmPanel = savePanel.transform.Find("confirmPanel")?.gameObject;
        // Without a confirmPanel, ShowConfirmPanel returns early. Overwriting an existing slot and
        // loading any slot then do nothing.
        if (confirmPanel == null) return;
        confirmText = confirmPanel.transform.Find("confirmtext")?.GetComponent<TMP_Text>();
        confirmButton = confirmPanel.transform.Find("confirmButton")?.GetComponent<Button>();
        cancelButton = confirmPanel.transform.Find("cancelButton")?.GetComponent<Button>();
        confirmButtonText = confirmButton.GetComponentInChildren<TMP_Text>(true);
        cancelButtonText = cancelButton.GetComponentInChildren<TMP_Text>(true);
        confirmButton.onClick.RemoveAllListeners();
        confirmButton.onClick.AddListener(ExecuteConfirm);
        cancelButton.onClick.RemoveAllListeners();
        cancelButton.onClick.AddListener(CloseConfirmPanel);
        // Starts hidden, with no pending action.
        CloseConfirmPanel();
    }

    private void UpdateSaveSlotUI()
    {
        // Clears any hover state left from the previous page before the labels are rewritten.
        HidePreview();
        HideHoverMarks();
        for (int i = 0; i < slotsPerPage; i++)
        {
            int realSlotIndex = currentPage * slotsPerPage + i;
            string filePath = saveFilePathBase + realSlotIndex + ".json";
            // Only local slot 0 on page 0 is the autosave slot, so its save button is disabled.
            // Load buttons are enabled only when the file exists.
            bool isAutoSlot = (currentPage == 0 && i == 0);

            if (saveSlots[i] != null)
                saveSlots[i].interactable = !isAutoSlot;
            if (loadSlots[i] != null)
                loadSlots[i].interactable = File.Exists(filePath);

            if (File.Exists(filePath))
            {
                // Every refresh reads and parses each existing slot file on the page.
                GameData data = JsonUtility.FromJson<GameData>(File.ReadAllText(filePath));
                string chapter = data.sceneName;
                string speaker = data.dialogSpeakerName ?? "";
                string text = data.dialogTextContent ?? "";

                string tag = "";
                // The autosave tag appears for slot 0 or for any file whose speaker contains
                // "[AUTO]". That marker is written by AutoSaveToSlot0 and removed before display.
                if (isAutoSlot || speaker.Contains("[AUTO]"))
                {
                    speaker = speaker.Replace("[AUTO]", "").Trim();
                    string autoLabel = Localization.T("ui.button.autosave");
                    tag = $"<color=#F2ABB4>[{autoLabel}]</color> ";
                }

                string timeStr = string.IsNullOrEmpty(data.saveTime) ? "" : $"{data.saveTime}";
                string chapterStr = GetChapterDisplay(data);
                string textStr = Shorten(text, 18);
                // The first line is the optional tag, the save time in MM/dd HH:mm, three spaces
                // and the chapter. The second, smaller line is the speaker and up to 18 characters
                // of dialog in corner brackets.
                slotTexts[i].text = tag + timeStr + "   " + chapterStr + "\n<size=85%>" + speaker + "：「" + textStr + "」</size>";
            }
            else
            {
                // An empty slot 0 still shows the autosave tag, so it reads as reserved.
                if (isAutoSlot)
                {
                    string autoLabel = Localization.T("ui.button.autosave");
                    slotTexts[i].text = $"<color=#F2ABB4>[{autoLabel}]</color>";
                }
                else
                {
                    slotTexts[i].text = "Empty Slot";
                }
            }
        }

        UpdatePageText();
    }

    private void UpdatePageText()
    {
        if (pageText != null)
            pageText.text = $"{currentPage + 1}/{maxPages}";
    }

    private void ShowSaveMode()
    {
        modeText.text = Localization.T("ui.button.save");
        SetSlotVisibility(true, false);
        autoSaveLoadButton?.gameObject.SetActive(false);
    }

    private void ShowLoadMode()
    {
        modeText.text = Localization.T("ui.button.load");
        SetSlotVisibility(false, true);
        autoSaveLoadButton?.gameObject.SetActive(false);
    }

    private void SetSlotVisibility(bool saveVisible, bool loadVisible)
    {
        // Expects every element of both arrays to have been found. Only one set of slot buttons is
        // shown at a time.
        foreach (var slot in saveSlots)
            slot.gameObject.SetActive(saveVisible);
        foreach (var slot in loadSlots)
            slot.gameObject.SetActive(loadVisible);
    }

    public void OnClickSave()
    {
        // Ignores repeated clicks while a capture is pending.
        if (isCapturingScreenshot)
        {
            return;
        }

        HideHoverMarks();
        StartCoroutine(CaptureBeforeSave());
    }

    public void OnClickLoad()
    {
        // Opens the panel directly without a capture, so cachedScreenshot is not refreshed.
        HideHoverMarks();
        savePanel.SetActive(true);
    }

    IEnumerator CaptureBeforeSave()
    {
        isCapturingScreenshot = true;

        // Waiting for the end of the frame lets the screenshot see the fully rendered frame before
        // the panel is shown.
        yield return new WaitForEndOfFrame();

        if (cachedScreenshot != null)
        {
            // Frees the previous capture before it is replaced.
            Destroy(cachedScreenshot);
        }

        cachedScreenshot = CaptureThumbnail();
        savePanel.SetActive(true);
        isCapturingScreenshot = false;
    }

    public void ClosePanel()
    {
        savePanel.SetActive(false);
    }

    private IEnumerable<string> PlayerPrefsKeysForFItems()
    {
        List<string> keys = new List<string>();
        // The result is materialized into a list before the caller iterates it.
        foreach (string key in PlayerPrefsKeys())
        {
            if (key.StartsWith("FItem_"))
                keys.Add(key);
        }
        return keys;
    }

    private IEnumerable<string> PlayerPrefsKeys()
    {
        // PlayerPrefs cannot enumerate its keys, so candidates come from
        // ItemGridManager.allItemKeys. Only names with a stored FItem_ key are yielded, and a
        // repeated name yields a repeated key.
        foreach (string item in ItemGridManager.allItemKeys)
            if (PlayerPrefs.HasKey("FItem_" + item)) yield return "FItem_" + item;
    }

    public void GoToNextPage()
    {
        // Pages stop at maxPages - 1 and at 0. Each step redraws all five slots from disk.
        if (currentPage < maxPages - 1)
        {
            currentPage++;
            UpdateSaveSlotUI();
            UpdatePageText();
        }
    }

    public void GoToPreviousPage()
    {
        if (currentPage > 0)
        {
            currentPage--;
            UpdateSaveSlotUI();
            UpdatePageText();
        }
    }

    /// <summary>
    /// Keeps the position in memory only. It survives scene loads because this object persists, but
    /// it is not written to any file.
    /// </summary>
    public void CacheCurrentProgress()
    {
        if (dialogManager != null)
        {
            tempDialogIndex = dialogManager.dialogIndex;
            tempSceneName = SceneManager.GetActiveScene().name;

            Debug.Log($"[Cache] dialogIndex={tempDialogIndex}, scene={tempSceneName}");
        }
    }

    public void RestoreCachedProgress()
    {
        // Both the index and the scene name must have been cached. savedDialogText is not changed
        // here.
        if (tempDialogIndex >= 0 && !string.IsNullOrEmpty(tempSceneName))
        {
            savedDialogIndex = tempDialogIndex;
            savedSceneName = tempSceneName;

            StartCoroutine(LoadSceneAfterOneFrame(savedSceneName));
            Debug.Log($"[Restore] Restored dialogIndex={savedDialogIndex}, scene={savedSceneName}");
        }
        else
        {
            Debug.LogWarning("[Restore] No cached progress found");
        }
    }

    /// <summary>
    /// Changes only the mode label and leaves slot visibility as it is.
    /// </summary>
    public void loadtext()
    {
        modeText.text = Localization.T("ui.button.load");
    }

    private System.Collections.IEnumerator FadeAndLoadScene(string sceneName)
    {
        // 关闭存档面板
        savePanel?.SetActive(false);

        // 如果 fadeImage 没在 Inspector 里赋值，尝试查找
        if (fadeImage == null)
        {
            var fadeObj = GameObject.Find("FadeImage");
            if (fadeObj != null)
            {
                fadeImage = fadeObj.GetComponent<UnityEngine.UI.Image>();
            }
        }

        if (fadeImage == null)
        {
            Debug.LogWarning("[Fade] fadeImage not found, loading scene directly.");
            SceneManager.LoadScene(sceneName);
            yield break;
        }

        fadeImage.gameObject.SetActive(true);
        float t = 0;
        Color c = fadeImage.color;
        c.a = 0f;
        fadeImage.color = c;

        // Raises alpha from 0 to 1 over fadeDuration using frame time. At 0.6 s and 60 fps that
        // takes about 36 frames. The last step can push t past the duration, and Lerp clamps alpha
        // to 1.
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            c.a = Mathf.Lerp(0f, 1f, t / fadeDuration);
            fadeImage.color = c;
            yield return null;
        }

        // The fade image is left opaque; the scene load replaces it.
        SceneManager.LoadScene(sceneName);
    }
    /// <summary>
    /// Writes savegame_0.json directly, bypassing the slot 0 guard in SaveGame and RequestSave.
    /// </summary>
    public void AutoSaveToSlot0()
    {
        // Find dialogManager reference in scene
        if (dialogManager == null)
        {
            dialogManager = Object.FindObjectOfType<dialogManager>();
        }

        if (dialogManager == null) return;

        // Create save data
        GameData data = new GameData
        {
            sceneName = SceneManager.GetActiveScene().name,
            diaIndex = dialogManager.dialogIndex,
            dialogTextContent = dialogManager.dialogText.text,
            dialogSpeakerName = "[AUTO] " + dialogManager.nameText.text,
            saveTime = System.DateTime.Now.ToString("MM/dd HH:mm"),
            xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection"),
            yuluoAffection = PlayerPrefs.GetInt("yuluoAffection"),
            yeyiAffection = PlayerPrefs.GetInt("yeyiAffection"),
            collectedItems = new List<ItemData>() // Always save empty items list to avoid saving item states
        };

        string path = saveFilePathBase + "0.json";
        File.WriteAllText(path, JsonUtility.ToJson(data));
        // The thumbnail is taken at the end of the frame and skipped if the panel is open by then,
        // so it never shows the panel.
        StartCoroutine(CaptureAutoSaveThumbnail());
        Debug.Log("[AutoSave] Data saved to Slot 0 with AUTO tag.");

        // Refresh save panel UI if it's currently open
        if (savePanel != null && savePanel.activeSelf)
        {
            UpdateSaveSlotUI();
        }
    }

    string Shorten(string text, int max = 18)
    {
        // Null or empty text becomes "".
        if (string.IsNullOrEmpty(text)) return "";
        text = text.Replace("\n", " ").Replace("\r", " ");
        // Line breaks become spaces first. For example, a 20-character line becomes its first 18
        // characters plus "...", and 18 characters or fewer are kept whole.
        return text.Length > max ? text.Substring(0, max) + "..." : text;
    }

    string GetChapterDisplay(GameData data)
    {
        if (!string.IsNullOrEmpty(data.sceneName))
        {
            // The scene name doubles as the localization key for the chapter title.
            return Localization.T(data.sceneName);
        }

        return data.sceneName ?? "";
    }

    void InitializePreviewUI()
    {
        savePreview = savePanel.transform.Find("SavePreview")?.gameObject;
        if (savePreview == null)
        {
            return;
        }

        previewImage = savePreview.transform.Find("Image")?.GetComponent<RawImage>();
        previewTime = savePreview.transform.Find("PreviewTime")?.GetComponent<TMP_Text>();
        previewChapter = savePreview.transform.Find("PreviewChapter")?.GetComponent<TMP_Text>();
        previewSpeaker = savePreview.transform.Find("PreviewSpeaker")?.GetComponent<TMP_Text>();
        // Stores the image's original texture so HidePreview can put it back.
        defaultPreviewTexture = previewImage != null ? previewImage.texture : null;
        // The preview stays active but blank; hovering a slot fills it.
        savePreview.SetActive(true);
        HidePreview();

        for (int i = 0; i < slotsPerPage; i++)
        {
            hoverMarks[i] = savePanel.transform.Find($"Image/mark{i + 1}")?.gameObject;
            if (hoverMarks[i] != null)
            {
                hoverMarks[i].SetActive(false);
            }
        }
    }

    Texture2D CaptureThumbnail()
    {
        // Must run after the frame has finished rendering, which both callers ensure with
        // WaitForEndOfFrame.
        Texture2D screenshot = ScreenCapture.CaptureScreenshotAsTexture();
        RenderTexture rt = RenderTexture.GetTemporary(480, 270, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        // The previously active render texture is restored afterwards, so other rendering is not
        // redirected. It is read before Blit, which makes rt the active one.
        RenderTexture previous = RenderTexture.active;
        // Blit scales the full screenshot to a fixed 480x270 (16:9) target, so other aspect ratios
        // are stretched.
        Graphics.Blit(screenshot, rt);

        RenderTexture.active = rt;

        Texture2D thumbnail = new Texture2D(480, 270, TextureFormat.RGB24, false);
        // ReadPixels copies from the active render texture, which is rt at this point.
        thumbnail.ReadPixels(new Rect(0, 0, 480, 270), 0, 0);
        thumbnail.Apply();

        RenderTexture.active = previous;
        RenderTexture.ReleaseTemporary(rt);
        // Frees the full-size screenshot. The caller owns the returned thumbnail and must destroy
        // it.
        Destroy(screenshot);

        return thumbnail;
    }

    void SaveThumbnail(int slotIndex, Texture2D texture)
    {
        if (texture == null) return;

        string path = Path.Combine(Application.persistentDataPath, $"savethumb_{slotIndex}.jpg");
        // Encodes as JPG at quality 85 into savethumb_{global index}.jpg, overwriting any earlier
        // file for that slot.
        File.WriteAllBytes(path, texture.EncodeToJPG(85));
    }

    IEnumerator CaptureAutoSaveThumbnail()
    {
        yield return new WaitForEndOfFrame();
        if (savePanel != null && savePanel.activeSelf) yield break;
        Texture2D thumbnail = CaptureThumbnail();
        SaveThumbnail(0, thumbnail);
        // This thumbnail is not cached, so it is freed once written.
        Destroy(thumbnail);
    }

    void BindPreviewHover(Button button, int slotIndex)
    {
        if (button == null) return;

        EventTrigger trigger = button.GetComponent<EventTrigger>();
        if (trigger == null) trigger = button.gameObject.AddComponent<EventTrigger>();
        // Reuses an existing EventTrigger and removes earlier enter and exit entries, so rebinding
        // on each scene load does not stack hover handlers.
        trigger.triggers.RemoveAll(e => e.eventID == EventTriggerType.PointerEnter || e.eventID == EventTriggerType.PointerExit);

        EventTrigger.Entry enter = new EventTrigger.Entry();
        enter.eventID = EventTriggerType.PointerEnter;
        // slotIndex is local. ShowPreview maps it to a global slot using the page shown at hover
        // time.
        enter.callback.AddListener((data) => { ShowPreview(slotIndex); ShowHoverMark(slotIndex); });
        trigger.triggers.Add(enter);

        EventTrigger.Entry exit = new EventTrigger.Entry();
        exit.eventID = EventTriggerType.PointerExit;
        exit.callback.AddListener((data) => { HidePreview(); HideHoverMarks(); });
        trigger.triggers.Add(exit);
    }

    void ShowPreview(int slotIndex)
    {
        int realSlotIndex = currentPage * slotsPerPage + slotIndex;
        string filePath = saveFilePathBase + realSlotIndex + ".json";
        string thumbnailPath = Path.Combine(Application.persistentDataPath, $"savethumb_{realSlotIndex}.jpg");

        // Clears first, so a missing or unreadable slot leaves a blank preview.
        HidePreview();
        if (!File.Exists(filePath)) return;

        GameData data = JsonUtility.FromJson<GameData>(File.ReadAllText(filePath));
        if (data == null) return;

        if (previewTime != null) previewTime.text = data.saveTime ?? "";
        if (previewChapter != null) previewChapter.text = GetChapterDisplay(data);
        if (previewSpeaker != null)
        {
            string speaker = (data.dialogSpeakerName ?? "").Replace("[AUTO]", "").Trim();
            string text = Shorten(data.dialogTextContent, 18);
            previewSpeaker.text = speaker + "：「" + text + "」";
        }

        if (previewImage != null && File.Exists(thumbnailPath))
        {
            // LoadImage resizes this 2x2 placeholder to the JPG's size. If decoding fails, the
            // texture is still held and is destroyed on the next hide.
            displayedScreenshot = new Texture2D(2, 2);
            if (displayedScreenshot.LoadImage(File.ReadAllBytes(thumbnailPath)))
                previewImage.texture = displayedScreenshot;
        }
    }

    void HidePreview()
    {
        // Restores the default image before the decoded texture is destroyed, so the RawImage
        // never points at a destroyed texture.
        if (previewImage != null) previewImage.texture = defaultPreviewTexture;
        if (displayedScreenshot != null)
        {
            Destroy(displayedScreenshot);
            displayedScreenshot = null;
        }
        if (previewTime != null) previewTime.text = "";
        if (previewChapter != null) previewChapter.text = "";
        if (previewSpeaker != null) previewSpeaker.text = "";
    }

    void ShowHoverMark(int index)
    {
        // Only one slot is highlighted at a time: marks and label colours are reset before index
        // gets its own.
        HideHoverMarks();
        if (hoverMarks[index] != null) hoverMarks[index].SetActive(true);
        if (slotTexts[index] != null) slotTexts[index].color = hoverColor;
    }

    void HideHoverMarks()
    {
        for (int i = 0; i < slotsPerPage; i++)
        {
            if (hoverMarks[i] != null) hoverMarks[i].SetActive(false);
            if (slotTexts[i] != null) slotTexts[i].color = normalColor;
        }
    }

    void ShowConfirmPanel(string messageKey, string buttonKey, System.Action action)
    {
        if (confirmPanel == null) return;
        pendingConfirmAction = action;
        confirmText.text = Localization.T(messageKey);
        confirmButtonText.text = Localization.T(buttonKey);
        cancelButtonText.text = Localization.T("ui.button.cancel");
        HideHoverMarks();
        HidePreview();
        // Moves the panel to the last sibling so it draws above the slots and preview within the
        // save panel.
        confirmPanel.transform.SetAsLastSibling();
        confirmPanel.SetActive(true);
    }

    void ExecuteConfirm()
    {
        // The action is copied first because CloseConfirmPanel clears pendingConfirmAction.
        // Closing before invoking means the save or load runs with the confirm panel hidden.
        System.Action action = pendingConfirmAction;
        CloseConfirmPanel();
        action?.Invoke();
    }

    void CloseConfirmPanel()
    {
        // Dropping the action here makes cancel, Escape and confirm all leave nothing pending.
        pendingConfirmAction = null;
        if (confirmPanel != null) confirmPanel.SetActive(false);
    }

    void RequestSave(int slotIndex)
    {
        int realSlotIndex = currentPage * slotsPerPage + slotIndex;
        // Global slot 0 is ignored here as well, so it never reaches the confirm panel.
        if (realSlotIndex == 0) return;
        // An occupied slot asks before overwriting. An empty one saves at once.
        if (File.Exists(saveFilePathBase + realSlotIndex + ".json"))
            ShowConfirmPanel("ui.confirm.overwrite", "ui.button.overwrite", () => SaveGame(slotIndex));
        else
            SaveGame(slotIndex);
    }

    void RequestLoad(int slotIndex)
    {
        int realSlotIndex = currentPage * slotsPerPage + slotIndex;
        // An empty slot ignores the click. An occupied one always asks before loading.
        if (!File.Exists(saveFilePathBase + realSlotIndex + ".json")) return;
        ShowConfirmPanel("ui.confirm.load", "ui.button.load", () => LoadGame(slotIndex));
    }
}
