/*
 * Drives a tab-separated visual-novel script. Rows are read from a text asset, and each advance
 * scans them for the '#' row whose index equals dialogIndex. That row sets the name and text,
 * background, up to five character sprites, music, voice, screen effects and looped sound, then
 * moves dialogIndex to the row's jump target. A '@' row ends the chapter with autosaves and a
 * faded scene load, and a '&' row opens the choice panel. The continue button, scroll wheel, Enter
 * and auto-play advance through OnClickNext, while skipping calls ShowDialogRow directly;
 * auto-play and skip exclude each other and are kept in PlayerPrefs. Blink, talk and move layers
 * run in coroutines that restart as rows change, and the lines shown are recorded per scene in a
 * JSON file that can limit skipping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



// 表格各列对应
// 0 行类型（# 对话，@ 章节结束，& 选项）
// 1 本行的index
// 2 中间人物立绘
// 3 背景
// 4 台词
// 5 下一行的index（指定跳转）
// 6 台词对应的人名
// 7 BGM
// 8 画面特效：attack, memory, night, star, zoom, net, shake, impact
// 9 对话音频
// 10 台词（英语）
// 11 台词对应的人名（英语）
// 12 台词（中文）
// 13 台词对应的人名（中文）
// 14 台词（日语） 
// 15 台词对应的人名（日语）
// 16 人物立绘左右
// 17 人物立绘左右
// 18 人物立绘左右
// 19 人物立绘左右
// 20 需要发言的人物名字
// 21 心形UI的帧时间
// 22 记忆显示文本
// 23 循环SE



public class dialogManager : MonoBehaviour
{
    /// <summary>
    /// The tab-separated script read by ReadText in Start. Each '\n'-separated line is one row and
    /// each '\t' starts a new cell, laid out as in the column list above.
    /// </summary>
    public TextAsset dialogDataFile;
    public SpriteRenderer bg;
	public Sprite autoPlayOnIcon;
	public TMP_Text nameText;
	public TMP_Text dialogText;
	public GameObject dialoguePanel;
	public GameObject settingBar;
	public AudioSource audioSource;
	public AudioSource vocalSource;
	public AudioMixerGroup bgmAudioMixerGroup;
	public AudioSource seSource;
	public AudioMixerGroup seAudioMixerGroup;

	/// <summary>
	/// Found in Awake. Both the "net" effect and TriggerStarPulse skip the pulse when it is null.
	/// </summary>
	private StarManager starManager;
	public Image fadePanel;
	/// <summary>
	/// Length in seconds of the fade-in played in Start and of the fade to black before each scene
	/// load.
	/// </summary>
	private float chapterFadeDuration = 0.5f;
	private Coroutine fadeCoroutine;
	private int stoppedByLeftClickFrame = -1;

	[Header("Scroll Settings")]
	[SerializeField] private float scrollCooldown = 0.2f;
	/// <summary>
	/// Starts far in the past so the first scroll-wheel advance is never throttled by
	/// scrollCooldown.
	/// </summary>
	private float lastScrollTime = -999f;
	private bool isDialogueHidden = false;
	public string sceneName;
	SaveLoadManager saveLoadManager;
	public DialogueHistory dialogueHistory;
	public List<Sprite> BackGround = new List<Sprite>();
	/// <summary>
	/// Background keys that Updatebg replaces with the black stream background while the StreamMode
	/// preference is 1. Matching ignores case, and a key listed twice counts once.
	/// </summary>
	[Header("Stream Mode CG Filter")]
	private readonly HashSet<string> streamBlockedCG = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
	{
	"bg148", "bg149", "bg150", "bg151", "bg109", "bg139", "bg140", "bg141", "bg142",
    "bg145", "bg146", "bg147", "bg179", "bg180", "bg181", "bg182", "bg183", "bg184",
    "bg185", "bg186", "bg187", "bg188", "bg189", "bg190", "bg191", "bg192", "bg193",
    "bg194", "bg195", "bg196", "bg197", "bg215", "bg216", "bg217", "bg218", "bg219",
    "bg220", "bg221", "bg222", "bg223", "bg224", "bg225", "bg226", "bg239", "bg242",
    "bg243", "bg244", "bg245", "bg246", "bg256", "bg257", "bg268", "bg269", "bg150",
    "bg151", "bg170", "bg171", "bg156", "bg157", "bg158", "bg159", "bg174", "bg175",
};
	/// <summary>
	/// Loaded from Resources in Awake. UpdateimgMulti also compares the current background sprite
	/// with it to tell that a CG was blocked, and keeps background animation off in that case.
	/// </summary>
	private Sprite streamBlackBackground;
	/// <summary>
	/// The last key passed to Updatebg, kept even when the key is unknown, so that
	/// RefreshCurrentBackground can replay it.
	/// </summary>
	private string currentBackgroundKey;
	public List<AudioClip> bgmClips = new List<AudioClip>();
	[Header("SE")]
	public List<AudioClip> seClips = new List<AudioClip>();
	/// <summary>
	/// Filled in Awake from the clip and sprite lists by position. Table cells such as "se3",
	/// "bg12" or "bgm2" therefore name list slots, and reordering a list in the inspector changes
	/// what existing rows show or play.
	/// </summary>
	private Dictionary<string, AudioClip> seDic = new Dictionary<string, AudioClip>();
	private Dictionary<string, Sprite> bgdic = new Dictionary<string, Sprite>();
	private Dictionary<string, AudioClip> bgmDic = new Dictionary<string, AudioClip>();
	public Button autoPlayButton;
	public TMP_Text autoPlayStatusText;
	private Coroutine autoPlayCoroutine;
	private bool isAutoPlaying;
	public Button skipButton;
	private Coroutine skipCoroutine;
	private bool isSkipping;
	/// <summary>
	/// Set when the '@' row is first reached. This class never clears it, because the scene is
	/// replaced afterwards.
	/// </summary>
	private bool chapterEndReached;
	/// <summary>
	/// Seconds auto-play waits after a line without voice. It is recomputed for every shown row
	/// from the row's text length.
	/// </summary>
	private float autotime = 1f;
	/// <summary>
	/// Index of the next '#' row to display. ShowDialogRow looks it up and then overwrites it with
	/// that row's jump target in column 5, so once a row is shown it already points at the
	/// following one.
	/// </summary>
	public int dialogIndex;
	public string[] dialogRows;
	public Button nextButton;
	public int xingxiaAffection;
	public int yuluoAffection;
	public int yeyiAffection;
	private string saveFilePath;
	public Button settingsButton;
	public GameObject settingPre;
	private GameObject settingPanel;
	private ScreenFlash screenFlash;
	public float fadeDelay = 3f;
	private Vector3 lastMousePosition;
	private float timer;
	private bool skipAll;
	/// <summary>
	/// Maps each chapter (the active scene name) to the set of row indices shown at least once. It
	/// is loaded in Awake and written back to readFlags.json whenever a new index is added.
	/// </summary>
	private Dictionary<string, HashSet<int>> readFlags = new Dictionary<string, HashSet<int>>();
	private string readFilePath;
	private bool interruptImmediate;
	/// <summary>
	/// Column indices for the dialogue text and speaker name, set by ConfigureLanguageColumns. The
	/// defaults are the Chinese columns 4 and 6, which SafeCell also falls back to.
	/// </summary>
	private int textCol = 4;
	private int nameCol = 6;
	private string currentChar;
	private string currentSpeaker;
	/// <summary>
	/// Shared by LoadSprite and LoadBgSprite. Background entries carry a "bg_" prefix so that a
	/// character sprite and a background layer with the same key don't collide. Only sprites that
	/// were found are stored, so a missing one is looked up again on every request.
	/// </summary>
	private readonly Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();
	/// <summary>
	/// Generation counter for background talk loops. Each BgTalkLoop keeps the value it started
	/// with and exits once the counter has moved on, which stops stale loops without holding every
	/// coroutine handle.
	/// </summary>
	private int bgTalkToken;

	[Header("Blink Settings")]
	private float blinkIntervalMin = 5.8f;
	private float blinkIntervalMax = 9.5f;
	private float blinkCloseDuration = 0.12f;

	[Header("Talk Settings")]
	private float mouthOpenDuration = 0.1f;
	private Vector2 mouthPauseRange = new Vector2(0.22f, 0.32f);

	[SerializeField] private Transform charBody;
	private float bodyMoveAmplitude = 0.008f;
	private float bodyMoveSpeed = 0.2f;
	private Vector3 bodyBasePos;
	public char roleMoodSeparator = '-';

	private const string PREF_AUTOPLAY = "AutoPlayEnabled";
	private const string PREF_SKIP = "SkipEnabled";
	private const string PREF_GAMEMODE = "GameMode";
	private const int MODE_PUZZLE = 0;
	private const int MODE_STORY = 1;

	private Coroutine bgmFadeCoroutine;
	private AudioClip pendingBGM;

	[Header("Background Dynamics")]
	public SpriteRenderer bgEye;
	public SpriteRenderer bgMouth;
	public SpriteRenderer bgDynamic;
	private Coroutine bgBlinkCo;
	private Coroutine bgBlinkCo1;
	private Coroutine bgTalkCo;
	private Coroutine bgTalkCo1;
	private Coroutine bgMoveCo;

	/// <summary>
	/// Arguments of the last UpdateimgMulti call, replayed by RefreshCurrentBackground.
	/// </summary>
	private string lastCenterName;
	private string lastSpeaker;
	private string lastC16;
	private string lastC17;
	private string lastC18;
	private string lastC19;
	private string lastVocal;
	private string lastBgName;
	/// <summary>
	/// Together with lastBgName, records what the running background blink and move loops were
	/// started for. A value of -1 means none, so the next named background always restarts them.
	/// </summary>
	private int lastMoveMode = -1;

	/// <summary>
	/// Five character positions filled by AutoWireSlots from the nodes charcg1 to charcg5.
	/// UpdateimgMulti fills them from columns 16, 17, 2, 18 and 19 in that order, so the center
	/// column lands in the middle slot.
	/// </summary>
	[Header("Character Slots")]
	public CharacterSlot[] slots = new CharacterSlot[5];

	[Header("Character Slots Auto-Wire")]
	public Transform slotsRoot;

	/// <summary>
	/// Coroutines and generated renderers of the extra background move layers. StartBgMove and
	/// StopBackgroundDynamics stop and destroy them together.
	/// </summary>
	private readonly List<Coroutine> bgMoveCos = new List<Coroutine>();
	private readonly List<SpriteRenderer> bgMoveRenderers = new List<SpriteRenderer>();

	[Header("BG Light Breath")]
	public float bgLightAmp = 0.03f;
	public float bgLightSpeed = 0.15f;

	public UIAnim heartUI;

	[Header("Mode Select UI (Prologue)")]
	public GameObject modePanel;
	public Button modeStoryButton;
	public Button modePuzzleButton;

	public TMP_Text memtxt;

	/// <summary>
	/// Child names searched for each slot. For eye and mouth, the first listed name that exists
	/// with a SpriteRenderer is used.
	/// </summary>
	private static readonly string[] SlotNodeNames = { "charcg1", "charcg2", "charcg3", "charcg4", "charcg5" };
	private static readonly string[] BodyCandidates = { "charcg" };
	private static readonly string[] EyeCandidates = { "chareye", "charcgeye", "charEye" };
	private static readonly string[] MouthCandidates = { "charmouth", "charMouth" };
	/// <summary>
	/// Static, so bundles stay loaded across scene loads and are reused. Unity refuses to load an
	/// AssetBundle that is already loaded, so reopening the same file for a later chapter would
	/// fail without this cache. Keys are full file paths, compared ignoring case.
	/// </summary>
	private static readonly Dictionary<string, AssetBundle> hSceneBundles = new Dictionary<string, AssetBundle>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// JsonUtility cannot serialize a Dictionary, so readFlags is written as a list of these
	/// chapter entries wrapped in ReadDB.
	/// </summary>
	[Serializable]
	public class ReadEntry
	{
		public string chapter;
		public List<int> lines = new List<int>();
	}

	[Serializable]
	public class ReadDB
	{
		public List<ReadEntry> entries = new List<ReadEntry>();
	}

	/// <summary>
	/// One character position: body, blink and mouth overlays, the coroutines animating it, and the
	/// sprite key it shows. baseScale is the unscaled size that the breathing in Update scales
	/// from.
	/// </summary>
	[Serializable]
	public class CharacterSlot
	{
		public SpriteRenderer body;
		public SpriteRenderer eye;
		public SpriteRenderer mouth;
		[HideInInspector] public Coroutine blinkCo;
		[HideInInspector] public Coroutine talkCo;
		[HideInInspector] public string currentChar;
		public Vector3 basePos;
		public Vector3 baseScale;
	}

	/// <summary>
	/// Puzzle mode is assumed when the preference has never been set. LoadNextScene uses story mode
	/// to pick the "S" variant of a scene.
	/// </summary>
	private int GetGameMode()
	{
		return PlayerPrefs.GetInt(PREF_GAMEMODE, MODE_PUZZLE);
	}

	/// <summary>
	/// Background animation is on unless the DynamicCG preference has been set to a value other
	/// than 1.
	/// </summary>
	private bool DynamicCGEnabled
	{
		get { return PlayerPrefs.GetInt("DynamicCG", 1) == 1; }
	}
    /// <summary>
    /// Builds the key lookups, finds scene objects and loads the read flags. All of this runs
    /// before Start shows the first row.
    /// </summary>
    private void Awake()
	{
        AutoWireSlots();
		// Keys are "bg" plus the list position: BackGround[0] becomes "bg0" and BackGround[12]
		// becomes "bg12".
		for (int i = 0; i < BackGround.Count; i++)
		{
			bgdic[$"bg{i}"] = BackGround[i];
		}
		for (int i = 0; i < bgmClips.Count; i++)
		{
			bgmDic[$"bgm{i}"] = bgmClips[i];
		}
		for (int i = 0; i < seClips.Count; i++)
		{
			seDic[$"se{i}"] = seClips[i];
		}
streamBlackBackground = Resources.Load<Sprite>("bg/bgstream");
// The scene must contain an active object named "bgm" with an AudioSource, and it replaces any
// inspector value. Its settings are then forced: no play on awake, looping on, full volume.
audioSource = GameObject.Find("bgm").GetComponent<AudioSource>();

		audioSource.playOnAwake = false;
		audioSource.loop = true;
		audioSource.volume = 1f;

// The SE source falls back to an object named "se". When neither exists, PlaySE only logs a
// warning.
if (seSource == null)
{
    GameObject seObj = GameObject.Find("se");
    if (seObj != null)
    {
        seSource = seObj.GetComponent<AudioSource>();
    }
}

if (seSource != null)
{
    seSource.playOnAwake = false;
    seSource.loop = false;

    if (seAudioMixerGroup != null)
    {
        seSource.outputAudioMixerGroup = seAudioMixerGroup;
    }
}
    List<dialogManager> allDialogManagers = new List<dialogManager>(FindObjectsOfType<dialogManager>());
    // The heart animation is looked up in the scene, replacing any inspector value.
    heartUI = FindObjectOfType<UIAnim>();

screenFlash = FindObjectOfType<ScreenFlash>();
	
	
if (screenFlash == null)
        {
            Debug.Log("ScreenFlash component is not assigned or missing on the object.");
        }
	
		starManager = FindObjectOfType<StarManager>();
		if (starManager == null)
		{
			Debug.LogWarning("StarGlobalPulse not found in scene.");
		}

		// Read flags live in the per-user data folder. They are loaded once here, before Start can
		// show and mark the first row.
		readFilePath = Path.Combine(Application.persistentDataPath, "readFlags.json");
		LoadReadFlags();
    }

    /// <summary>
    /// The order here matters. Language columns must be set before the first row is shown, rows
    /// must be read before a saved position is restored, and the first row is shown before the
    /// fade-in starts.
    /// </summary>
    void Start()
    {
		string lang = PlayerPrefs.GetString("language", "cn");
		// Unknown language codes fall back to the English columns inside ConfigureLanguageColumns.
		ConfigureLanguageColumns(lang);
        saveLoadManager = FindObjectOfType<SaveLoadManager>();
        // Without a SaveLoadManager the rest of Start is skipped: no rows are read, no buttons are
        // wired and nothing is shown.
        if (saveLoadManager == null)
        {
            Debug.LogError("SaveLoadManager not found in the scene.");
            return;
        }
        ReadText(dialogDataFile);
		
		skipButton = GameObject.Find("Canvas/setting bar/skipbutton").GetComponent<Button>();
		autoPlayButton = GameObject.Find("Canvas/setting bar/autobutton").GetComponent<Button>();
		settingsButton = GameObject.Find("Canvas/setting bar/settingsbutton").GetComponent<Button>();
		dialogText = GameObject.Find("Canvas/dialogText")?.GetComponent<TMP_Text>();
		nameText = GameObject.Find("Canvas/charName")?.GetComponent<TMP_Text>();
		autoPlayButton.onClick.AddListener(ToggleAutoPlay);
		skipButton.onClick.AddListener(ToggleSkip);
settingsButton.onClick.AddListener(ToggleSettingsPanel);
		
// Auto-play and skip are restored one frame later, after this method has shown the first row.
StartCoroutine(RestoreAutoStatesNextFrame());
		// A saved value of 0 means there is no position to resume. Any other value is one more
		// than the row index, so a stored 13 resumes at row 12. The value is reset to 0
		// afterwards, so a later scene in the same session starts from its beginning.
		if (saveLoadManager.savedDialogIndex != 0)
        {
            dialogIndex = saveLoadManager.savedDialogIndex-1;
            // Reset savedDialogIndex after using it
            saveLoadManager.savedDialogIndex = 0;
            // Looped sound is normally started by column 23 of a row. When resuming in the middle
            // of a chapter, the last loop command before this index is therefore replayed.
            RestoreLoopSEForCurrentIndex();
		}
        else
        {
            Debug.LogWarning("Index not found in the scene.");
        }
        ShowDialogRow();
        // The panel is forced opaque first, so the first frame is black whatever alpha the scene
        // saved.
        if (fadePanel != null)
        {
            Color startColor = fadePanel.color;
            startColor.a = 1f;
            fadePanel.color = startColor;
            FadeInFromBlack(chapterFadeDuration);
        }
        xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection", 0);
        yuluoAffection = PlayerPrefs.GetInt("yuluoAffection", 0);
        yeyiAffection = PlayerPrefs.GetInt("yeyiAffection", 0);

// The settings panel is a child of the settings prefab and starts hidden. Escape and the settings
// button toggle it.
if (settingPre != null)
{
    settingPanel = settingPre.transform.Find("Canvas/Panel").gameObject;
    settingPanel.SetActive(false);
}
// Removed again in OnDestroy so that a destroyed manager no longer reacts to scene loads.
SceneManager.sceneLoaded += OnSceneLoaded;
skipAll = PlayerPrefs.GetInt("SkipAll", 0) == 1;
interruptImmediate = PlayerPrefs.GetInt("VoiceInterrupt", 0) == 1;

lastMousePosition = Input.mousePosition;
timer = fadeDelay;
	
if (charBody != null) bodyBasePos = charBody.localPosition;
	
		if (modePanel != null) modePanel.SetActive(false);
if (dialogText != null) dialogText.color = Color.white;
if (nameText != null) nameText.color = Color.white;
if (autoPlayStatusText != null) autoPlayStatusText.color = Color.white;
	}
private void OnDestroy()
{
    SceneManager.sceneLoaded -= OnSceneLoaded;
}
/// <summary>
/// Runs on every scene load while this object lives. It stops the current music, re-finds any
/// reference that has become null, and refreshes all story node markers.
/// </summary>
private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
{
    if (audioSource.isPlaying)
    {
        audioSource.Stop();
    }

    if (bg == null)
        bg = GameObject.Find("bg")?.GetComponent<SpriteRenderer>();

    if (nameText == null)
        nameText = GameObject.Find("charName")?.GetComponent<TMP_Text>();

    if (dialogText == null)
        dialogText = GameObject.Find("dialogText")?.GetComponent<TMP_Text>();

    if (audioSource == null)
        audioSource = GameObject.Find("bgm")?.GetComponent<AudioSource>();

    // The continue button is wired only when this manager has no reference to it yet. Removing
    // listeners first leaves a single OnClickNext per click.
    if (nextButton == null)
    {
        nextButton = GameObject.Find("continue")?.GetComponent<Button>();
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(OnClickNext);
    }

    RefreshAllStoryNodes();
}

    /// <summary>
    /// Input is handled in a fixed order each frame, and the early returns matter. Escape consumes
    /// the whole frame. Any key or scroll during auto-play or skip only stops them. A left click on
    /// the skip or auto button ends the frame so that the button's own handler decides.
    /// </summary>
    void Update()
    {
// Escape first stops auto-play and skip, then closes exactly one open panel, checked in this
// order: save/load, history tree, dialogue history, settings. If the mode panel is open nothing
// else happens; if nothing is open, it opens settings.
if (Input.GetKeyDown(KeyCode.Escape))
{
    if (isAutoPlaying)
    {
        StopAutoPlay();
        PlayerPrefs.SetInt(PREF_AUTOPLAY, 0);
    }
    if (isSkipping)
    {
        StopSkip();
        PlayerPrefs.SetInt(PREF_SKIP, 0);
    }
    PlayerPrefs.Save();

    if (saveLoadManager != null && saveLoadManager.TryClosePanel())
        return;
	
    HistoryTreeUI historyTreeUI = FindObjectOfType<HistoryTreeUI>();
    if (historyTreeUI != null && historyTreeUI.TryClosePanel())
        return;

    if (dialogueHistory != null &&
        dialogueHistory.historyPanel != null &&
        dialogueHistory.historyPanel.activeInHierarchy)
    {
        dialogueHistory.historyPanel.SetActive(false);
        return;
    }

    if (settingPanel != null && settingPanel.activeInHierarchy)
    {
        settingPanel.SetActive(false);
        return;
    }

    if (modePanel != null && modePanel.activeInHierarchy)
    {
        return;
    }

    ToggleSettingsPanel();
    return;
}

// While auto-play or skip runs, any key press or scroll other than a left click stops both and
// ends the frame, so that input does not also advance the story.
if (isAutoPlaying || isSkipping)
{
    if (Input.anyKeyDown || Input.mouseScrollDelta.y != 0)
    {
        if (!Input.GetMouseButtonDown(0))
        {
            if (isAutoPlaying)
            {
                StopAutoPlay();
                PlayerPrefs.SetInt(PREF_AUTOPLAY, 0);
            }
            if (isSkipping)
            {
                StopSkip();
                PlayerPrefs.SetInt(PREF_SKIP, 0);
            }
            PlayerPrefs.Save();
            return;
        }
    }
}

// A right click hides or shows the dialogue box through ToggleDialogueVisibility.
if (Input.GetMouseButtonDown(1))
{
    ToggleDialogueVisibility();
}
		
        // A left click never advances the story here. It only restores a hidden dialogue box and
        // stops auto-play and skip. Clicks landing on the skip or auto button return early, so
        // that button's own toggle is the only thing that changes the mode.
        if (Input.GetMouseButtonDown(0))
        {
var eventData = new PointerEventData(EventSystem.current);
eventData.position = Input.mousePosition;

var results = new List<RaycastResult>();
EventSystem.current.RaycastAll(eventData, results);

foreach (var r in results)
{
    if (r.gameObject == skipButton.gameObject ||
        r.gameObject == autoPlayButton.gameObject)
    {
        return;
    }
}

            if (isDialogueHidden)
            {
                SetDialogueVisible(true);
            }

            if (isAutoPlaying)
            {
                StopAutoPlay();
                PlayerPrefs.SetInt(PREF_AUTOPLAY, 0);
            }
            if (isSkipping)
            {
                StopSkip();
                PlayerPrefs.SetInt(PREF_SKIP, 0);
            }
            PlayerPrefs.Save();
        }
if (Input.mouseScrollDelta.y < 0)
{
    if (settingPanel != null && settingPanel.activeSelf) return;
    if (modePanel != null && modePanel.activeSelf) return;
    if (isAutoPlaying || isSkipping) return;
    if (dialogueHistory != null &&
        dialogueHistory.historyPanel != null &&
        dialogueHistory.historyPanel.activeSelf) return;

    if (Time.unscaledTime - lastScrollTime < scrollCooldown) return;
    lastScrollTime = Time.unscaledTime;

    OnClickNext();
}

// Breathing: every filled slot's body is scaled around the size stored in baseScale. That size is
// captured here the first time baseScale is still zero.
for (int i = 0; i < slots.Length; i++)
{
    var s = slots[i];
    if (s == null || s.body == null) continue;

    if (s.baseScale == Vector3.zero)
        s.baseScale = s.body.transform.localScale;

    // With bodyMoveSpeed 0.2, the sine has a 5 s period. SmoothStep maps (t+1)/2 onto -1..1, and
    // subtracting 0.5 gives wave01 from -1.5 to 0.5. Height therefore scales from 0.99625 to
    // 1.00125, while width moves the opposite way, from 1.00225 to 0.99925.
    float t = Mathf.Sin(Time.time * bodyMoveSpeed * Mathf.PI * 2f);
    float wave01 = Mathf.SmoothStep(-1f, 1f, (t + 1f) * 0.5f) - 0.5f;

    float scaleY = 1f + wave01 * 0.0025f;
    float scaleX = 1f - wave01 * 0.0015f;

    s.body.transform.localScale = new Vector3(s.baseScale.x * scaleX, s.baseScale.y * scaleY, s.baseScale.z);
}

// Holding Ctrl skips only while it is held. Unlike the skip button, this path does not write the
// skip preference.
if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
{
    if (!isSkipping)
    {
        StartSkip();
    }
}

if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl))
{
    if (isSkipping)
    {
        StopSkip();
    }
}
		Vector3 currentMousePosition = Input.mousePosition;
// Moving the mouse more than 3 pixels in a frame shows the setting bar and restarts a fadeDelay
// countdown, 3 s by default. When the countdown runs out, the bar is hidden. While the dialogue
// box is hidden, mouse movement does not bring the bar back.
if (Vector3.Distance(Input.mousePosition, lastMousePosition) > 3f && !isDialogueHidden)
{
    settingBar.gameObject.SetActive(true);
    timer = fadeDelay;
}
else if (timer > 0f)
{
    timer -= Time.deltaTime;
    if (timer <= 0f)
    {
        settingBar.gameObject.SetActive(false);
    }
}
// Enter advances one row under the same blocks as scrolling, except that the history panel does
// not block it and there is no cooldown.
if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
{
    if (settingPanel != null && settingPanel.activeSelf)
        return;

    if (isAutoPlaying || isSkipping)
        return;

    if (modePanel != null && modePanel.activeSelf)
        return;

    OnClickNext();
}
lastMousePosition = currentMousePosition;
    }
	
    /// <summary>
    /// Saved immediately, so the choice is stored before the following scene load starts.
    /// </summary>
    void SetGameMode(int mode)
	{
		PlayerPrefs.SetInt(PREF_GAMEMODE, mode);
		PlayerPrefs.Save();
	}

    /// <summary>
    /// Sets up the characters and background animation for one row. Every call clears all slots and
    /// restarts their loops. The background blink and move layers restart only when the background
    /// name or its move mode changes, while the background mouth restarts on every call. The method
    /// reads bg.sprite, so Updatebg must run first.
    /// </summary>
    public void UpdateimgMulti(
		string centerName,
		string speaker,
		string col16, string col17, string col18, string col19,
		string vocal)
{
    // Returns -1 for no background, 1 to 3 for the first numbered move layer that exists, and 0
    // when there is none. Adding or removing a move sprite therefore counts as a change even when
    // the background name stays the same.
    int DetectMoveMode(string bgName)
    {
        if (string.IsNullOrEmpty(bgName))
            return -1;
        if (LoadBgSprite(bgName + "_move1") != null)
            return 1;
        if (LoadBgSprite(bgName + "_move2") != null)
            return 2;
        if (LoadBgSprite(bgName + "_move3") != null)
            return 3;
        return 0;
    }

    // Stored before anything else, so RefreshCurrentBackground can replay the exact call later.
    lastCenterName = centerName;
    lastSpeaker = speaker;
    lastC16 = col16;
    lastC17 = col17;
    lastC18 = col18;
    lastC19 = col19;
    lastVocal = vocal;

    // All slots are emptied and their loops stopped first. A slot left blank in this row then
    // shows nothing instead of the previous character.
    for (int i = 0; i < slots.Length; i++)
    {
        var s = slots[i];
        if (s == null) continue;

        if (s.blinkCo != null) { StopCoroutine(s.blinkCo); s.blinkCo = null; }
        if (s.talkCo != null) { StopCoroutine(s.talkCo); s.talkCo = null; }

        if (s.body) s.body.sprite = null;
        if (s.eye) CGOverlayCropRuntime.SetSprite(s.eye, null);
        if (s.mouth) CGOverlayCropRuntime.SetSprite(s.mouth, null);

        s.currentChar = null;
    }

    // Table columns map to slots from left to right: 16 to slot 0, 17 to slot 1, the center column
    // 2 to slot 2, 18 to slot 3, and 19 to slot 4.
    string[] cols = new string[5];
    cols[2] = string.IsNullOrWhiteSpace(centerName) ? "" : centerName.Trim();
    cols[0] = string.IsNullOrWhiteSpace(col16) ? "" : col16.Trim();
    cols[1] = string.IsNullOrWhiteSpace(col17) ? "" : col17.Trim();
    cols[3] = string.IsNullOrWhiteSpace(col18) ? "" : col18.Trim();
    cols[4] = string.IsNullOrWhiteSpace(col19) ? "" : col19.Trim();


    for (int i = 0; i < slots.Length; i++)
    {
        var s = slots[i];
        if (s == null) continue;

        string cname = cols[i];
        if (string.IsNullOrEmpty(cname)) continue;

        // A key without a sprite leaves the body empty. The blink loop still starts, and the talk
        // loop exits at once.
        Sprite sp = LoadSprite(cname);
        if (s.body) s.body.sprite = sp;

        s.currentChar = cname;

        s.blinkCo = StartCoroutine(BlinkLoopFor(s, cname));

        // Line breaks are stripped from the speaker text, because cells near the end of a row may
        // carry a '\r' from Windows line endings.
        speaker = (speaker ?? "").Trim().Replace("\r", "").Replace("\n", "");
// The part of the slot key before the first '-' is compared with the speaker, so "hero-smile"
// talks when column 20 says "hero". The mouth moves only when the row also has a voice clip.
string prefix = cname.Split('-')[0];
if (!string.IsNullOrEmpty(speaker) && prefix == speaker
    && !string.IsNullOrEmpty(vocal))
{
    s.talkCo = StartCoroutine(TalkLoopFor(s, cname));
}
    }

// The background counts as blocked only when stream mode is on and Updatebg has put the black
// background in place. Stream mode alone leaves animation of allowed CGs running.
bool isStreamMode =
    PlayerPrefs.GetInt("StreamMode", 0) == 1 &&
    bg != null &&
    streamBlackBackground != null &&
    bg.sprite == streamBlackBackground;

if (!DynamicCGEnabled || isStreamMode)
{
    StopBackgroundDynamics();
    return;
}

// The animation layers are looked up by the displayed sprite's own name, not by the table key.
string bgName = (bg != null && bg.sprite != null) ? bg.sprite.name : null;
Debug.Log("[BG NAME] " + (bgName ?? "null"));

int newMoveMode = DetectMoveMode(bgName);
bool bgNameChanged = bgName != lastBgName;
bool moveModeChanged = newMoveMode != lastMoveMode;

if (!string.IsNullOrEmpty(bgName))
{
    // The background mouth is restarted on every row. Increasing bgTalkToken also makes any older
    // loop exit on its next cycle.
    if (bgTalkCo != null) { StopCoroutine(bgTalkCo); bgTalkCo = null; }
    if (bgTalkCo1 != null) { StopCoroutine(bgTalkCo1); bgTalkCo1 = null; }
    if (bgMouth != null) CGOverlayCropRuntime.SetSprite(bgMouth, null);
	
	bool isTalking = !string.IsNullOrEmpty(speaker.Trim());
        bgTalkToken++;
    int myToken = bgTalkToken;

    // A speaker containing one particular name uses the second mouth layer, with the suffix
    // "_mouth1". Any other speaker with a voice clip uses "_mouth". Rows without voice leave the
    // mouth closed.
    if (isTalking && bgMouth != null && speaker.Contains("秋木匿") && !string.IsNullOrEmpty(vocal))
    {
        bgTalkCo = StartCoroutine(BgTalkLoop(bgName, 1, myToken));
    }
    else if (isTalking && bgMouth != null && speaker != "秋木匿" && !string.IsNullOrEmpty(vocal))
    {
        bgTalkCo = StartCoroutine(BgTalkLoop(bgName, 0, myToken));
    }

    // Blink and move layers persist across rows on the same background, so their timing is not
    // reset on every click. They restart only when the background or its move layers change.
    if (bgNameChanged || moveModeChanged)
    {
        if (bgBlinkCo != null) { StopCoroutine(bgBlinkCo); bgBlinkCo = null; }
        if (bgBlinkCo1 != null) { StopCoroutine(bgBlinkCo1); bgBlinkCo1 = null; }
        if (bgMoveCo != null) { StopCoroutine(bgMoveCo); bgMoveCo = null; }

        if (bgEye != null) bgEye.sprite = null;
        if (bgDynamic != null)
        {
            Color c = bgDynamic.color;
            c.a = 0f;
            bgDynamic.color = c;
            bgDynamic.sprite = null;
        }

        // Two blink loops run on the same eye renderer, one for "_eye" and one for "_eye1", each
        // with its own random timing.
        if (bgEye != null)
        {
            bgBlinkCo1 = StartCoroutine(BgBlinkLoop(bgName, 1));
            bgBlinkCo = StartCoroutine(BgBlinkLoop(bgName, 0));
        }

        if (bgDynamic != null)
            StartBgMove(bgName);

        lastBgName = bgName;
        lastMoveMode = newMoveMode;
        return;
    }
}
else
{
    // An empty background name clears the main background too, and resets the cache so the next
    // named background counts as changed. Its blink, talk and move loops stop with it.
    StopBackgroundDynamics();
    if (bg != null) bg.sprite = null;
    if (bgEye != null) bgEye.sprite = null;
    if (bgEye != null) CGOverlayCropRuntime.SetSprite(bgEye, null);
    if (bgMouth != null) CGOverlayCropRuntime.SetSprite(bgMouth, null);

    lastBgName = null;
    lastMoveMode = -1;
}
	}
	
	/// <summary>
	/// Stops every background loop, destroys the generated move layers and clears the overlays.
	/// Resetting lastBgName and lastMoveMode forces the next UpdateimgMulti to restart the blink
	/// and move layers even if the background has not changed.
	/// </summary>
	void StopBackgroundDynamics()
{
    // Stop main dynamic coroutines
    if (bgBlinkCo != null) StopCoroutine(bgBlinkCo);
    if (bgBlinkCo1 != null) StopCoroutine(bgBlinkCo1);
    if (bgTalkCo != null) StopCoroutine(bgTalkCo);
    if (bgTalkCo1 != null) StopCoroutine(bgTalkCo1);
    if (bgMoveCo != null) StopCoroutine(bgMoveCo);

    bgBlinkCo = null;
    bgBlinkCo1 = null;
    bgTalkCo = null;
    bgTalkCo1 = null;
    bgMoveCo = null;

    // Increment token so older talk loops will exit
    bgTalkToken++;

    // Stop multi-layer move coroutines
    foreach (Coroutine co in bgMoveCos)
    {
        if (co != null)
            StopCoroutine(co);
    }
    bgMoveCos.Clear();

    // Destroy generated move layer objects
    foreach (SpriteRenderer r in bgMoveRenderers)
    {
        if (r != null)
            Destroy(r.gameObject);
    }
    bgMoveRenderers.Clear();

    // Clear sprites
    if (bgEye != null) CGOverlayCropRuntime.SetSprite(bgEye, null);
    if (bgMouth != null) CGOverlayCropRuntime.SetSprite(bgMouth, null);

    if (bgDynamic != null)
    {
        bgDynamic.sprite = null;

        Color c = bgDynamic.color;
        c.a = 0f;
        bgDynamic.color = c;
    }

    lastBgName = null;
    lastMoveMode = -1;
}
    /// <summary>
    /// Shows the background for a table key such as "bg12". An unknown key leaves the current
    /// background in place. In stream mode a blocked key shows the black background and returns
    /// before the CG is recorded as seen. Otherwise a "bg/SP/" override, found through
    /// PatchAssetLoader or else in Resources, replaces the built-in sprite.
    /// </summary>
    public void Updatebg(string _name)
    {
		currentBackgroundKey = _name;
		if (!bgdic.TryGetValue(_name, out Sprite originalSp) || originalSp == null)
    	{
       	 Debug.LogWarning("Background key not found: " + _name);
     	   return;
    	}
		
		bool streamModeEnabled = PlayerPrefs.GetInt("StreamMode", 0) == 1;

// A match on either the table key or the sprite's own name blocks the background, so a sprite
// reachable under another key stays blocked.
bool blockedInStreamMode = streamBlockedCG.Any(x =>
    !string.IsNullOrWhiteSpace(x) &&
    (
        string.Equals(x.Trim(), _name, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(x.Trim(), originalSp.name, StringComparison.OrdinalIgnoreCase)
    )
);
		if (streamModeEnabled && blockedInStreamMode)
{
    if (streamBlackBackground != null)
    {
        bg.sprite = streamBlackBackground;
    }
    else
    {
        Debug.LogError("直播模式未绑定 bgbk 背景！");
        bg.sprite = null;
    }

    return;
}
		
		Sprite finalSp = originalSp;
    
	    Sprite patchedSp = PatchAssetLoader.LoadSprite("bg/SP/" + originalSp.name);
	    if (patchedSp == null)
	    {
	        patchedSp = Resources.Load<Sprite>("bg/SP/" + originalSp.name);
	    }
	
	    if (patchedSp != null)
	    {
	        finalSp = patchedSp;
	    }

bg.sprite = finalSp;

		// One preference per sprite name records that the CG has been shown. It is written only
		// the first time, so later rows do not call PlayerPrefs.Save again.
		string key = "CG_" + originalSp.name.Trim();
     	if (PlayerPrefs.GetInt(key, 0) == 0)
     	{
     		   PlayerPrefs.SetInt(key, 1);
     		   PlayerPrefs.Save();
     	}
    }

    /// <summary>
    /// Re-applies the current background and characters from the cached key and arguments, which
    /// picks up the current stream-mode and DynamicCG preferences. Stopping the dynamics first
    /// clears the cached background name, so UpdateimgMulti restarts every layer.
    /// </summary>
    public void RefreshCurrentBackground()
    {
        if (string.IsNullOrEmpty(currentBackgroundKey))
            return;

        StopBackgroundDynamics();
        Updatebg(currentBackgroundKey);
        UpdateimgMulti(
            lastCenterName, lastSpeaker,
            lastC16, lastC17, lastC18, lastC19,
            lastVocal);
    }

	/// <summary>
	/// Starts a 2 s crossfade to a clip named like "bgm2". Asking for the clip that is already
	/// fading in, or that is already playing with no fade running, does nothing. Repeating the BGM
	/// cell on every row therefore leaves the music uninterrupted.
	/// </summary>
	public void UpdateBGM(string _bgmName)
	{
		if (string.IsNullOrWhiteSpace(_bgmName))
		{
			return;
		}

		_bgmName = _bgmName.Trim();
		if (!bgmDic.TryGetValue(_bgmName, out AudioClip clip) || clip == null)
		{
			Debug.LogWarning("BGM not found: " + _bgmName);
			return;
		}

if (bgmFadeCoroutine != null && pendingBGM == clip)
{
    return;
}
if (bgmFadeCoroutine == null
    && audioSource.clip == clip
    && audioSource.isPlaying)
{
    return;
}
// A different request during a fade stops the old fade where it is. The new fade then starts from
// the current, partly lowered volume.
if (bgmFadeCoroutine != null)
{
    StopCoroutine(bgmFadeCoroutine);
    bgmFadeCoroutine = null;
}

pendingBGM = clip;

bgmFadeCoroutine = StartCoroutine(CrossfadeBGM(clip, 2f));
	}

    /// <summary>
    /// Voice clips are looked up per scene: the cell "v012" in scene "chapter1" loads
    /// "voice/chapter1/v012", from a patch first and from Resources otherwise. Playing a clip
    /// replaces any voice still sounding.
    /// </summary>
    public void PlayVoice(string _voiceName)
    {
		if (string.IsNullOrWhiteSpace(_voiceName))
		{
			return;
		}

		_voiceName = _voiceName.Trim();
		string sceneName = SceneManager.GetActiveScene().name;
		string voicePath = "voice/" + sceneName + "/" + _voiceName;
		AudioClip clip = PatchAssetLoader.LoadVoice(sceneName, _voiceName);
if (clip == null)
{
    clip = Resources.Load<AudioClip>(voicePath);
}
		if (clip == null)
		{
			Debug.LogWarning("Voice not found: Resources/" + voicePath);
			return;
		}

		vocalSource.clip = clip;
		vocalSource.Play();
	}

	/// <summary>
	/// Plays a one-shot effect on the SE source. Overlapping one-shots are allowed and do not
	/// affect a looped clip.
	/// </summary>
	public void PlaySE(string _seName)
	{
		if (string.IsNullOrWhiteSpace(_seName))
		{
			return;
		}
		_seName = _seName.Trim();
	     if (seSource == null)
    {
        Debug.LogWarning("SE AudioSource is missing: " + _seName);
        return;
    }
		if (!seDic.TryGetValue(_seName, out AudioClip clip) || clip == null)
		{
			Debug.LogWarning("SE not found: " + _seName);
			return;
		}

		seSource.PlayOneShot(clip);
	}

    /// <summary>
    /// Handles the command in column 23. "se_stop" ends the looped sound, "&lt;key&gt;_loop"
    /// replaces it with that clip on loop, and a plain key plays once on top of it. Unknown keys
    /// are ignored silently.
    /// </summary>
    public void HandleSE(string command)
{
    if (string.IsNullOrWhiteSpace(command))
        return;

    command = command.Trim();

    if (command == "se_stop")
    {
        seSource.Stop();
        seSource.clip = null;
        return;
    }

    if (command.EndsWith("_loop"))
    {
        // Every "_loop" in the command is removed, so "se4_loop" loops the clip "se4".
        string baseName = command.Replace("_loop", "");
        if (seDic.TryGetValue(baseName, out AudioClip loopClip))
        {
            seSource.Stop();
            seSource.clip = loopClip;
            seSource.loop = true;
            seSource.Play();
        }
        return;
    }

    if (seDic.TryGetValue(command, out AudioClip clip))
    {
        seSource.PlayOneShot(clip);
        return;
    }
}

    /// <summary>
    /// Rows are split on '\n' only, so with Windows line endings each row keeps a trailing '\r' in
    /// its last cell. The speaker and the column 22 and 23 values are trimmed before use.
    /// </summary>
    public void ReadText(TextAsset _text)
{
    // 获取文件中的所有文本
    dialogRows = _text.text.Split('\n');
}

    /// <summary>
    /// Shows the row with index dialogIndex, or runs the first chapter-end or choice row it reaches
    /// instead. Rows are scanned from the top on every call, so a '@' or '&amp;' row fires when the
    /// scan reaches it before any '#' row matches. Its position in the file, not an index, decides
    /// when it triggers.
    /// </summary>
    public void ShowDialogRow()
 {
    foreach (string row in dialogRows)
    {
        string[] tags = row.Split('\t');
// A '#' row whose index cell is not a number makes int.Parse throw, which aborts the call. If
// several rows share an index, the first in the file wins.
if (row.StartsWith("#") && int.Parse(tags[1]) == dialogIndex)
{
		Scene scene = SceneManager.GetActiveScene();
            string currentChapter = scene.name;
            int currentIndex = dialogIndex;
		// The row is marked before it is displayed, so the row just shown counts as read for
		// skipping on later visits.
		MarkLineAsRead(currentChapter, currentIndex);
		// When the selected language's cells are empty or missing, the Chinese columns 4 and 6 are
		// used instead.
		UpdateText(SafeCell(tags, nameCol, 6), SafeCell(tags, textCol, 4));
string _col16 = tags.Length > 16 ? tags[16] : "";
string _col17 = tags.Length > 17 ? tags[17] : "";
string _col18 = tags.Length > 18 ? tags[18] : "";
string _col19 = tags.Length > 19 ? tags[19] : "";
// Columns 2, 3, 5, 9 and 20 are read without length checks, so a '#' row needs at least 21 cells.
string _bgName = tags[3];
// Updatebg must run before UpdateimgMulti, which reads the new background sprite to choose its
// animation layers.
Updatebg(_bgName); 

UpdateimgMulti(
    tags[2],   //centerName
    tags[20],  //speaker
    _col16,    //col16
    _col17, _col18, _col19,
    tags[9] //vocal
);


// The auto-play wait per character is Lerp(0.35, 0.05, speed). At the default 0.5 that is 0.2 s,
// so a 20-character line waits 4 s. The length is always taken from column 4, whatever language is
// shown.
float speed = PlayerPrefs.GetFloat("AutoPlaySpeed", 0.5f); // 0~1
float _duration = Mathf.Lerp(0.35f, 0.05f, speed);
autotime = _duration * tags[4].Length;		


// Column 22 is shown as it is, except that a percentage loses its decimals: "87.5%" becomes "87%".
// A row without this column clears the text.
if (memtxt != null)
{
    string memValue = tags.Length > 22 ? tags[22].Trim() : "";
    if (memValue.EndsWith("%"))
    {
        int index = memValue.IndexOf('.');
        if (index > -1)
        {
            memValue = memValue.Substring(0, index) + "%";
        }
    }
memtxt.text = memValue;
}
// An empty BGM cell keeps the current music; only a new name starts a crossfade.
if (tags.Length > 7 && !string.IsNullOrEmpty(tags[7]))
{
    string bgmName = tags[7].Trim();
    Debug.Log("Cleaned BGM name: " + bgmName);
    UpdateBGM(bgmName);
}

// Column 8 is matched by substring in the order listed, and only the first keyword found is
// applied. A cell containing both "night" and "star" gets only the night effect.
if (tags.Length > 8 && tags[8].Contains("attack"))
        {
			screenFlash.ResetColorGrading();
            screenFlash.TriggerFlash();
        }
		else if (tags.Length > 8 && tags[8].Contains("memory"))
        {
			screenFlash.ResetColorGrading();
            screenFlash.ApplyMemoryEffect(true);
        }
		else if (tags.Length > 8 && tags[8].Contains("night"))
		{
			screenFlash.ResetColorGrading();
			screenFlash.ApplyNightEffect();
		}
        else if (tags.Length > 8 && tags[8].Contains("star"))
		{
			screenFlash.ResetColorGrading();
			screenFlash.StarFlash();
		}
        else if (tags.Length > 8 && tags[8].Contains("zoom"))
        {
			  // The zoom stays through later rows that carry another keyword. Only a row with no
			  // recognised keyword scales the background back to 1.
			  bg.transform.localScale = new Vector3(1.6f,1.6f,1f);
        }
        else if (tags.Length > 8 && tags[8].Contains("net"))
        {
			screenFlash.ResetColorGrading();
			screenFlash.StarFlash();
			if (starManager != null)
			{
				starManager.PulseAll(0.25f, 0.35f);
			}
        }
        else if (tags.Length > 8 && tags[8].Contains("shake"))
        {
			screenFlash.TriggerCameraShake();
        }
        else if (tags.Length > 8 && tags[8].Contains("impact"))
        {
            screenFlash.TriggerClimaxEffect();
        }
        else
        {
            // With no keyword, color grading and background scale are reset, so an effect such as
            // the memory tint lasts until a row like this one.
            if (screenFlash != null)
            {
                screenFlash.ResetColorGrading();
            }
            bg.transform.localScale = new Vector3(1f,1f,1f);
        }

// An empty voice cell leaves a voice that is still playing running. OnClickNext stops it only when
// VoiceInterrupt is on.
if (tags.Length > 9 && !string.IsNullOrEmpty(tags[9]))
    {
        string voice = tags[9].Trim();
        PlayVoice(voice);
    }
	
// If column 21 does not parse as a float, the heart animation's frame time stays unchanged.
if (tags.Length > 21 && !string.IsNullOrEmpty(tags[21]))
     {
    if (heartUI != null && float.TryParse(tags[21], out float frameTime))
        {
        heartUI.SetFrameTime(frameTime);
        }
    }
	
	// Column 23 is read only when the row has at least 24 cells. An empty cell lets the current
	// looped sound continue.
	if (tags.Length > 23 && !string.IsNullOrWhiteSpace(tags[23]))
	{
		string seCmd = tags[23].Trim();
		HandleSE(seCmd);
	}

// The jump target in column 5 must be a number. This assignment is what makes the next call show
// the following row.
dialogIndex = int.Parse(tags[5]);
		
		break;
}

// A '@' row ends the chapter. The status text shows the autosave notice and two autosaves are
// written, except in scenes whose names start with defeat, start or prologue. The next scene,
// named by sceneName, is then loaded with a fade.
if (row.StartsWith("@"))
{
    // The end row is handled once. Advances during the fade leave dialogIndex on it, and would
    // autosave again and start another scene load.
    if (chapterEndReached) return;
    chapterEndReached = true;
		Scene scene = SceneManager.GetActiveScene();
string chapter = scene.name;
if (!chapter.StartsWith("defeat") &&!chapter.StartsWith("start")&&!chapter.StartsWith("prologue"))
{
		if (autoPlayStatusText != null)
	{
    	autoPlayStatusText.text = Localization.T("ui.end.autosave");
	}
saveLoadManager?.AutoSaveGame();
saveLoadManager?.AutoSaveToSlot0();
}
    LoadNextScene();
    return;
}

// A '&' row opens the choice panel. In the prologue scene, ShowModeSelect also binds the panel's
// two buttons to pick the game mode. dialogIndex is left unchanged, so advancing again reaches the
// same row.
if (row.Trim() == "&")
{
    Scene scene = SceneManager.GetActiveScene();
    if (scene.name == "prologue")
    {
        ShowModeSelect(true);
    }
    ShowOptions();
    // Skipping cannot pass a choice, so it stops here instead of showing the choice again every
    // 0.05 s.
    if (isSkipping) StopSkip();
    return;
} 
}
// When no row matches and no '@' or '&' row is reached, nothing on screen changes.
return;
}

/// <summary>
/// Fades the music out over half the duration (only if something is playing), swaps the clip, then
/// fades in to full volume over the other half. The 2 s from UpdateBGM gives 1 s out and 1 s in.
/// Clearing pendingBGM and bgmFadeCoroutine at the end is what lets UpdateBGM treat the clip as
/// already playing.
/// </summary>
private System.Collections.IEnumerator CrossfadeBGM(AudioClip newClip, float duration)
{
    if (newClip == null || audioSource == null)
    {
        yield break;
    }

    float half = duration / 2f;
    float startVolume = audioSource.volume;

    if (audioSource.isPlaying)
    {
        float elapsed = 0f;
        while (elapsed < half)
        {
            elapsed += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0f, Mathf.Clamp01(elapsed / half));
            yield return null;
        }
    }

    // The clip is swapped at volume 0 so the change is silent. The output group is applied again
    // to every newly started clip.
    audioSource.Stop();
    audioSource.clip = newClip;
    audioSource.volume = 0f;
    audioSource.loop = true;
    if (bgmAudioMixerGroup != null)
    {
        audioSource.outputAudioMixerGroup = bgmAudioMixerGroup;
    }
    audioSource.Play();

    float fadeTime = 0f;
    while (fadeTime < half)
    {
        fadeTime += Time.deltaTime;
        audioSource.volume = Mathf.Lerp(0f, 1f, Mathf.Clamp01(fadeTime / half));
        yield return null;
    }

    audioSource.volume = 1f;
    pendingBGM = null;
    bgmFadeCoroutine = null;
}

/// <summary>
/// The file is written only when the index is new, so revisiting lines already read does not
/// rewrite it.
/// </summary>
private void MarkLineAsRead(string chapter, int index)
{
    if (!readFlags.TryGetValue(chapter, out HashSet<int> lines))
    {
        lines = new HashSet<int>();
        readFlags[chapter] = lines;
    }
    if (lines.Add(index))
    {
        SaveReadFlags();
    }
}

/// <summary>
/// Unknown chapters count as unread.
/// </summary>
private bool IsLineRead(string chapter, int index)
{
    return readFlags.TryGetValue(chapter, out HashSet<int> lines) && lines.Contains(index);
}

/// <summary>
/// Writes every chapter with its line list to readFlags.json as indented JSON, replacing the
/// previous contents.
/// </summary>
private void SaveReadFlags()
{
    ReadDB db = new ReadDB();
    foreach (KeyValuePair<string, HashSet<int>> pair in readFlags)
    {
        db.entries.Add(new ReadEntry { chapter = pair.Key, lines = new List<int>(pair.Value) });
    }
    string json = JsonUtility.ToJson(db, true);
    File.WriteAllText(readFilePath, json);
}

/// <summary>
/// Replaces the in-memory flags with the file's contents. A missing file or a missing entries list
/// leaves every chapter unread, and a missing lines list gives that chapter an empty set.
/// </summary>
private void LoadReadFlags()
{
    readFlags.Clear();
    if (!File.Exists(readFilePath))
        return;

    ReadDB db = JsonUtility.FromJson<ReadDB>(File.ReadAllText(readFilePath));
    if (db?.entries == null)
        return;

    foreach (ReadEntry entry in db.entries)
    {
        readFlags[entry.chapter] = new HashSet<int>(entry.lines ?? new List<int>());
    }
    Debug.Log($"[ReadFlags] loaded chapters: {readFlags.Count}");
}

/// <summary>
/// Resolves the next chapter from sceneName. Names ending in H go straight to
/// LoadNextSceneWithFade, which resolves them. In story mode, a name without a trailing S is tried
/// with one added: "chapter3" becomes "chapter3S" when that scene can be loaded, and "chapter3" is
/// loaded otherwise.
/// </summary>
private void LoadNextScene()
{
    string target = (sceneName ?? "").Trim();
    if (string.IsNullOrEmpty(target))
    {
        Debug.LogError("[Scene] sceneName 为空，无法跳转。");
        return;
    }

    if (target.EndsWith("H", StringComparison.OrdinalIgnoreCase))
    {
        StartCoroutine(LoadNextSceneWithFade(target));
        return;
    }

    string nextScene = target;
    if (GetGameMode() == MODE_STORY && !target.EndsWith("S", StringComparison.OrdinalIgnoreCase))
    {
        string storyScene = target + "S";
        if (Application.CanStreamedLevelBeLoaded(storyScene))
        {
            nextScene = storyScene;
        }
    }
    StartCoroutine(LoadNextSceneWithFade(nextScene));
}

/// <summary>
/// Search order for external scene bundles: sp and patches beside the game's data folder, then sp
/// and patches under the per-user data path.
/// </summary>
private static IEnumerable<string> HBundleDirectories()
{
    string gameDir = Path.GetDirectoryName(Application.dataPath);
    if (!string.IsNullOrEmpty(gameDir))
        yield return Path.Combine(gameDir, "sp");
    if (!string.IsNullOrEmpty(gameDir))
        yield return Path.Combine(gameDir, "patches");
    yield return Path.Combine(Application.persistentDataPath, "sp");
    yield return Path.Combine(Application.persistentDataPath, "patches");
}

/// <summary>
/// Returns the path of the first scene, across the bundle files in those folders, whose file name
/// equals sceneName ignoring case, or null if none does. Each bundle is opened once and cached in
/// hSceneBundles. A file named hassets.bundle is skipped, and a file that fails to open is logged
/// and passed over.
/// </summary>
private static string FindHSceneInPatches(string sceneName)
{
    foreach (string dir in HBundleDirectories())
    {
        if (!Directory.Exists(dir))
            continue;

        foreach (string file in Directory.GetFiles(dir, "*.bundle", SearchOption.TopDirectoryOnly))
        {
            if (string.Equals(Path.GetFileName(file), "hassets.bundle", StringComparison.OrdinalIgnoreCase))
                continue;

            if (!hSceneBundles.TryGetValue(file, out AssetBundle bundle) || bundle == null)
            {
                bundle = AssetBundle.LoadFromFile(file);
                if (bundle == null)
                {
                    Debug.LogWarning("[H Patch] 无法读取 Bundle: " + file);
                    continue;
                }
                hSceneBundles[file] = bundle;
            }

            foreach (string scenePath in bundle.GetAllScenePaths())
            {
                if (string.Equals(Path.GetFileNameWithoutExtension(scenePath), sceneName, StringComparison.OrdinalIgnoreCase))
                {
                    Debug.Log("[H Patch] 找到外部场景: " + scenePath);
                    return scenePath;
                }
            }
        }
    }
    return null;
}

/// <summary>
/// Each line shown is appended to the history as "name：text", or as the text alone when there is no
/// name. The separator is a full-width colon.
/// </summary>
public void UpdateText(string _name, string _text)
{
    nameText.text = _name;
    dialogText.text = _text;
    string entry = string.IsNullOrEmpty(_name) ? _text : _name + "：" + _text;
    dialogueHistory.AddDialogue(entry);
}

/// <summary>
/// The shared advance path for the continue button, the scroll wheel, Enter and auto-play. With
/// VoiceInterrupt on, a voice that is still playing is cut off before the next row plays its own.
/// </summary>
public void OnClickNext()
{
    if (interruptImmediate && vocalSource.isPlaying)
    {
        vocalSource.Stop();
    }
    ShowDialogRow();
}

private void EndDialogue()
{
    Debug.Log("End of conversation.");
    StopAutoPlay();
}

/// <summary>
/// Auto-play and skip exclude each other: turning auto-play on stops skip and clears the skip
/// preference. Both preferences are saved so that RestoreAutoStatesNextFrame can resume the mode in
/// the next scene.
/// </summary>
public void ToggleAutoPlay()
{
    if (stoppedByLeftClickFrame == Time.frameCount)
        return;

    if (isAutoPlaying)
    {
        StopAutoPlay();
        PlayerPrefs.SetInt(PREF_AUTOPLAY, 0);
    }
    else
    {
        if (isSkipping) StopSkip();
        PlayerPrefs.SetInt(PREF_SKIP, 0);
        PlayerPrefs.SetInt(PREF_AUTOPLAY, 1);
        StartAutoPlay();
    }
    PlayerPrefs.Save();
}

/// <summary>
/// The button image is made fully opaque and given the on icon, marking the mode as running.
/// </summary>
private void StartAutoPlay()
{
    isAutoPlaying = true;
    autoPlayCoroutine = StartCoroutine(AutoPlayDialogue());
    Color c = autoPlayButton.image.color;
    autoPlayButton.image.color = new Color(c.r, c.g, c.b, 1f);
    autoPlayButton.image.sprite = autoPlayOnIcon;
    autoPlayStatusText.text = Localization.T("ui.status.auto");
    RefreshPlayStatusText();
}

/// <summary>
/// Hides the button image by setting its alpha to 0 rather than swapping the sprite back.
/// </summary>
private void StopAutoPlay()
{
    isAutoPlaying = false;
    if (autoPlayCoroutine != null)
    {
        StopCoroutine(autoPlayCoroutine);
    }
    Color c = autoPlayButton.image.color;
    autoPlayButton.image.color = new Color(c.r, c.g, c.b, 0f);
    autoPlayStatusText.text = "";
    RefreshPlayStatusText();
}

/// <summary>
/// Waits until the current voice finishes plus 0.4 s, or for autotime (at least 0.1 s) when no
/// voice is playing, then advances. isAutoPlaying is checked after each wait, so a stop during the
/// wait never advances. Both autotime and the voice come from the row just shown, so each cycle is
/// timed by the line on screen.
/// </summary>
private IEnumerator AutoPlayDialogue()
{
    while (true)
    {
        if (vocalSource != null && vocalSource.isPlaying)
        {
            yield return new WaitUntil(() => vocalSource == null || !vocalSource.isPlaying || !isAutoPlaying);
            if (!isAutoPlaying)
                yield break;
            yield return new WaitForSeconds(0.4f);
        }
        else
        {
            float wait = Mathf.Max(0.1f, autotime);
            yield return new WaitForSeconds(wait);
        }

        if (!isAutoPlaying)
            yield break;

        OnClickNext();
    }
}

/// <summary>
/// Works like ToggleAutoPlay in reverse: turning skip on stops auto-play and clears the auto-play
/// preference.
/// </summary>
public void ToggleSkip()
{
    if (isSkipping)
    {
        StopSkip();
        PlayerPrefs.SetInt(PREF_SKIP, 0);
    }
    else
    {
        if (isAutoPlaying) StopAutoPlay();
        PlayerPrefs.SetInt(PREF_AUTOPLAY, 0);
        PlayerPrefs.SetInt(PREF_SKIP, 1);
        StartSkip();
    }
    PlayerPrefs.Save();
}

/// <summary>
/// With SkipAll on, skipping refuses to start unless the next line, dialogIndex, is already marked read.
/// </summary>
private void StartSkip()
{
    // Read flags are keyed by the active scene name, the same key ShowDialogRow uses when marking
    // lines.
    string chapter = SceneManager.GetActiveScene().name;
    if (skipAll && !IsLineRead(chapter, dialogIndex))
    {
        Debug.Log($"第一行未读，禁止启动快进 {chapter}-{dialogIndex}");
        return;
    }

    isSkipping = true;
    skipCoroutine = StartCoroutine(SkipDialogue());
    Color c = autoPlayButton.image.color;
    skipButton.image.color = new Color(c.r, c.g, c.b, 1f);
    autoPlayStatusText.text = Localization.T("ui.status.skip");
    RefreshPlayStatusText();
}

/// <summary>
/// Called from inside SkipDialogue as well as from the input handlers and toggles.
/// </summary>
private void StopSkip()
{
    isSkipping = false;
    if (skipCoroutine != null)
    {
        StopCoroutine(skipCoroutine);
    }
    Color c = autoPlayButton.image.color;
    skipButton.image.color = new Color(c.r, c.g, c.b, 0f);
    autoPlayStatusText.text = "";
    RefreshPlayStatusText();
}

/// <summary>
/// Shows a row every 0.05 s, about 20 rows per second. With SkipAll on, it stops as soon as the
/// next row to show is unread, so the first unread line waits for the player. A table with two rows
/// or fewer never skips.
/// </summary>
private IEnumerator SkipDialogue()
{
    string chapter = SceneManager.GetActiveScene().name;
    while (dialogRows.Length > 2)
    {
        ShowDialogRow();
        // Checked after ShowDialogRow, when dialogIndex already holds the next row's index.
        if (skipAll && !IsLineRead(chapter, dialogIndex))
        {
            Debug.Log($"停止快进：遇到未读行 {chapter}-{dialogIndex}");
            StopSkip();
            yield break;
        }
        yield return new WaitForSeconds(0.05f);
    }
    StopSkip();
}

/// <summary>
/// Does nothing when no settings panel was found in Start.
/// </summary>
public void ToggleSettingsPanel()
{
    if (settingPanel != null)
    {
        bool isActive = settingPanel.activeSelf;
        settingPanel.SetActive(!isActive);
    }
}

/// <summary>
/// Adds 30 to the stored value for one of three fixed keys, saves it, and shows the next row. Any
/// other key changes nothing but still advances.
/// </summary>
public void IncreaseAffection(string character)
{
    switch (character)
    {
        case "xingxia":
            xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection") + 30;
            PlayerPrefs.SetInt("xingxiaAffection", xingxiaAffection);
            break;
        case "yuluo":
            yuluoAffection = PlayerPrefs.GetInt("yuluoAffection") + 30;
            PlayerPrefs.SetInt("yuluoAffection", yuluoAffection);
            break;
        case "yeyi":
            yeyiAffection = PlayerPrefs.GetInt("yeyiAffection") + 30;
            PlayerPrefs.SetInt("yeyiAffection", yeyiAffection);
            break;
    }
    PlayerPrefs.Save();
    ShowDialogRow();
}

/// <summary>
/// isDialogueHidden is the inverse of the requested visibility. Update uses it to keep the setting
/// bar hidden and to restore the box on a left click.
/// </summary>
private void SetDialogueVisible(bool visible)
{
    isDialogueHidden = !visible;
    if (dialoguePanel != null) dialoguePanel.SetActive(visible);
    if (nameText != null) nameText.gameObject.SetActive(visible);
    if (dialogText != null) dialogText.gameObject.SetActive(visible);
    if (settingBar != null) settingBar.gameObject.SetActive(visible);
}

/// <summary>
/// With settings open, a right click only closes them. Hiding the box also stops auto-play and
/// skip, so the story does not advance unseen; showing the box again does not restart them.
/// </summary>
private void ToggleDialogueVisibility()
{
    if (settingPanel != null && settingPanel.activeSelf)
    {
        settingPanel.SetActive(false);
        PlayerPrefs.Save();
        return;
    }

    if (!isDialogueHidden)
    {
        if (isAutoPlaying)
        {
            StopAutoPlay();
            PlayerPrefs.SetInt(PREF_AUTOPLAY, 0);
        }
        if (isSkipping)
        {
            StopSkip();
            PlayerPrefs.SetInt(PREF_SKIP, 0);
        }
        PlayerPrefs.Save();
    }
    // Passing the current hidden state flips it: a hidden box becomes visible, and a visible one
    // is hidden.
    SetDialogueVisible(isDialogueHidden);
}

/// <summary>
/// The same pulse as the "net" effect in column 8, for callers outside the table.
/// </summary>
public void TriggerStarPulse()
{
    if (starManager != null)
    {
        starManager.PulseAll(0.25f, 0.35f);
    }
}

public void ToggleStars(bool enable)
{
    if (starManager != null)
    {
        starManager.ToggleStars(enable);
    }
}

/// <summary>
/// Re-reads preferences first cached in Start, so changes made in settings take effect.
/// </summary>
public void ReloadSkipSettings()
{
    skipAll = PlayerPrefs.GetInt("SkipAll", 0) == 1;
}

public void ReloadVoiceSettings()
{
    interruptImmediate = PlayerPrefs.GetInt("VoiceInterrupt", 0) == 1;
}

/// <summary>
/// True only if at least one row of that scene has been shown.
/// </summary>
public bool HasChapterRead(string chapter)
{
    return readFlags.ContainsKey(chapter) && readFlags[chapter].Count > 0;
}

/// <summary>
/// Opens the mode panel, which also serves as the choice panel for '&amp;' rows.
/// </summary>
public void ShowOptions()
{
    modePanel.SetActive(true);
}

/// <summary>
/// Inactive markers are included, so hidden nodes are refreshed too.
/// </summary>
private void RefreshAllStoryNodes()
{
    StoryNodeMarker[] markers = FindObjectsOfType<StoryNodeMarker>(true);
    foreach (StoryNodeMarker marker in markers)
    {
        marker.RefreshState();
    }
    Debug.Log($"[StoryNodeMarker] 已刷新 {markers.Length} 个节点显示状态");
}

/// <summary>
/// Maps the language code to the text and name columns: cn gives 4 and 6, zh 12 and 13, en 10 and
/// 11, jp 14 and 15, and any other code English.
/// </summary>
private void ConfigureLanguageColumns(string lang)
{
    switch (lang)
    {
        case "cn":
            textCol = 4;
            nameCol = 6;
            break;
        case "zh":
            textCol = 12;
            nameCol = 13;
            break;
        case "en":
            textCol = 10;
            nameCol = 11;
            break;
        case "jp":
            textCol = 14;
            nameCol = 15;
            break;
        default:
            textCol = 10;
            nameCol = 11;
            break;
    }
}

/// <summary>
/// Returns the cell at idx. If idx is out of range or the cell is empty, it returns the fallback
/// cell, or "" when that is out of range too. A fallback cell that is itself empty is returned as
/// empty.
/// </summary>
private string SafeCell(string[] cells, int idx, int fallbackIdx)
{
    if (idx >= cells.Length || string.IsNullOrEmpty(cells[idx]))
    {
        if (fallbackIdx >= cells.Length)
            return "";
        return cells[fallbackIdx];
    }
    return cells[idx];
}

/// <summary>
/// Runs until UpdateimgMulti stops it. Every 5.8 to 9.5 s, the closed-eye overlay shows for 0.12 s.
/// It looks for "&lt;key&gt;_eye" and then for the part before '-', so "hero-smile" tries
/// "hero-smile_eye" and then "hero_eye". Without a sprite it keeps waiting and shows nothing.
/// </summary>
private IEnumerator BlinkLoopFor(CharacterSlot slot, string name)
{
    Sprite blink = LoadSprite(name + "_eye");
    if (blink == null)
    {
        string baseName = name.Split('-')[0];
        blink = LoadSprite(baseName + "_eye");
    }

    while (true)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(blinkIntervalMin, blinkIntervalMax));
        if (blink != null && slot.eye != null)
        {
            CGOverlayCropRuntime.SetSprite(slot.eye, blink);
            yield return new WaitForSeconds(blinkCloseDuration);
            CGOverlayCropRuntime.SetSprite(slot.eye, null);
        }
    }
}

/// <summary>
/// Alternates the mouth overlay open for 0.1 s and closed for 0.22 to 0.32 s, about three movements
/// a second. It uses the same "&lt;key&gt;_mouth" then base-name fallback as blinking. A slot
/// without a body sprite returns at once.
/// </summary>
private IEnumerator TalkLoopFor(CharacterSlot slot, string name)
{
    if (slot.body.sprite == null)
        yield break;

    string baseName = name.Split('-')[0];
    Sprite mouth = LoadSprite(name + "_mouth") ?? LoadSprite(baseName + "_mouth");

    while (true)
    {
        if (mouth != null && slot.mouth != null)
        {
            CGOverlayCropRuntime.SetSprite(slot.mouth, mouth);
            yield return new WaitForSeconds(mouthOpenDuration);
            CGOverlayCropRuntime.SetSprite(slot.mouth, null);
            yield return new WaitForSeconds(UnityEngine.Random.Range(mouthPauseRange.x, mouthPauseRange.y));
        }
        else
        {
            yield return null;
        }
    }
}

/// <summary>
/// Character sprites come from "cg/&lt;key&gt;" through the overlay loader and are cached by key.
/// </summary>
private Sprite LoadSprite(string key)
{
    if (spriteCache.TryGetValue(key, out Sprite sp))
        return sp;

    sp = CGOverlayCropRuntime.Load("cg/" + key);
    if (sp != null)
        spriteCache[key] = sp;
    return sp;
}

/// <summary>
/// Tries, in order, a patch sprite under "bg/SP/" registered with the overlay loader, the built-in
/// "bg/SP/" sprite, and then "bg/". The first one found is cached under "bg_" plus the key.
/// </summary>
private Sprite LoadBgSprite(string key)
{
    string cacheKey = "bg_" + key;
    if (spriteCache.TryGetValue(cacheKey, out Sprite sp))
        return sp;

    sp = PatchAssetLoader.LoadSprite("bg/SP/" + key);
    if (sp != null)
        sp = CGOverlayCropRuntime.RegisterExternal(sp, "bg/SP/" + key);
    if (sp == null)
        sp = CGOverlayCropRuntime.Load("bg/SP/" + key);
    if (sp == null)
        sp = CGOverlayCropRuntime.Load("bg/" + key);

    if (sp != null)
        spriteCache[cacheKey] = sp;
    return sp;
}

/// <summary>
/// Returns the part before the first underscore, or the whole name when there is no underscore or
/// the name starts with one.
/// </summary>
private string BaseName(string name)
{
    int index = name.IndexOf('_');
    if (index <= 0)
        return name;
    return name.Substring(0, index);
}

/// <summary>
/// Fills the five slots from scene nodes. The search root defaults to the parent of charcg1, and a
/// node missing under it is looked up across the whole scene. A node's body is a child named
/// charcg, or else the node's own renderer. basePos and baseScale are taken from the body here, so
/// they reflect the layout at Awake.
/// </summary>
private void AutoWireSlots()
{
    if (slots == null || slots.Length != 5)
        slots = new CharacterSlot[5];

    if (slotsRoot == null)
    {
        GameObject first = GameObject.Find("charcg1");
        if (first != null)
            slotsRoot = first.transform.parent;
    }

    for (int i = 0; i < 5; i++)
    {
        Transform node = FindDeep(slotsRoot, SlotNodeNames[i]);
        if (node == null)
            node = GameObject.Find(SlotNodeNames[i])?.transform;

        if (slots[i] == null)
            slots[i] = new CharacterSlot();

        if (node == null)
        {
            Debug.LogWarning("[dialogManager] 未找到节点: " + SlotNodeNames[i]);
            continue;
        }

        slots[i].body = FindSR(node, BodyCandidates) ?? node.GetComponent<SpriteRenderer>();
        slots[i].eye = FindSR(node, EyeCandidates);
        slots[i].mouth = FindSR(node, MouthCandidates);

        if (slots[i].body == null)
            Debug.LogWarning("槽位" + SlotNodeNames[i] + "缺 body");
        else
            slots[i].basePos = slots[i].body.transform.localPosition;

        if (slots[i].eye == null)
            Debug.LogWarning("槽位" + SlotNodeNames[i] + "缺 eye");
        if (slots[i].mouth == null)
            Debug.LogWarning("槽位" + SlotNodeNames[i] + "缺 mouth");

        if (slots[i].body != null)
            slots[i].baseScale = slots[i].body.transform.localScale;
    }

    // The status text is taken from an object named autotext, replacing any inspector value.
    autoPlayStatusText = GameObject.Find("autotext")?.GetComponent<TMP_Text>();
}

/// <summary>
/// Case-insensitive search through all descendants, inactive ones included. The root itself is
/// checked too and is returned first if its name matches.
/// </summary>
private Transform FindDeep(Transform root, string name)
{
    if (root == null)
        return null;

    foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
    {
        if (string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase))
            return child;
    }
    return null;
}

/// <summary>
/// Candidates are tried in order. For each, a direct child is tried before a deep case-insensitive
/// search, and a match without a SpriteRenderer moves on to the next candidate.
/// </summary>
private SpriteRenderer FindSR(Transform root, string[] candidates)
{
    if (root == null)
        return null;

    foreach (string candidate in candidates)
    {
        Transform found = root.Find(candidate) ?? FindDeep(root, candidate);
        if (found != null)
        {
            SpriteRenderer sr = found.GetComponent<SpriteRenderer>();
            if (sr != null)
                return sr;
        }
    }
    return null;
}

/// <summary>
/// Blink loop for a background: index 0 uses "_eye" and index 1 uses "_eye1", with the same
/// fallback to the part before '-'. Without a sprite it still sets and clears the overlay, which
/// shows nothing.
/// </summary>
private IEnumerator BgBlinkLoop(string name, int eyeIndex)
{
    string suffix = eyeIndex == 0 ? "_eye" : $"_eye{eyeIndex}";
    Sprite blink = LoadBgSprite(name + suffix);
    if (blink == null)
    {
        string baseName = name.Split('-')[0];
        blink = LoadBgSprite(baseName + suffix);
    }

    while (true)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(blinkIntervalMin, blinkIntervalMax));
        if (bgEye != null)
        {
            CGOverlayCropRuntime.SetSprite(bgEye, blink);
            yield return new WaitForSeconds(blinkCloseDuration);
            CGOverlayCropRuntime.SetSprite(bgEye, null);
        }
    }
}

/// <summary>
/// Background mouth loop with the same timing as TalkLoopFor; index 0 uses "_mouth" and index 1
/// uses "_mouth1". At the start of each cycle it exits if bgTalkToken no longer equals the token it
/// was given.
/// </summary>
private IEnumerator BgTalkLoop(string name, int mouthIndex, int token)
{
    string suffix = mouthIndex == 0 ? "_mouth" : $"_mouth{mouthIndex}";
    string baseName = name.Split('-')[0];
    Sprite mouth = LoadBgSprite(name + suffix) ?? LoadBgSprite(baseName + suffix);

    while (true)
    {
        if (token != bgTalkToken)
            yield break;

        if (bgMouth != null)
        {
            CGOverlayCropRuntime.SetSprite(bgMouth, mouth);
            yield return new WaitForSeconds(mouthOpenDuration);
            CGOverlayCropRuntime.SetSprite(bgMouth, null);
            yield return new WaitForSeconds(UnityEngine.Random.Range(mouthPauseRange.x, mouthPauseRange.y));
        }
        else
        {
            yield return null;
        }
    }
}

/// <summary>
/// Rebuilds the move layers for a background. Old layers are stopped and destroyed, then one
/// renderer is created for each existing "_move1", "_move2" and "_move3" sprite. Layer 2 sits just
/// above bgDynamic, layer 1 above that, and layer 3 on top. Move1 appears for 2.5 s after waits of
/// 6 to 10 s, move2 for 3.3 s after waits of 1.5 to 3 s, and move3 flickers in bursts.
/// </summary>
public void StartBgMove(string name)
{
    foreach (Coroutine co in bgMoveCos)
    {
        if (co != null)
            StopCoroutine(co);
    }
    bgMoveCos.Clear();

    foreach (SpriteRenderer r in bgMoveRenderers)
    {
        if (r != null)
            Destroy(r.gameObject);
    }
    bgMoveRenderers.Clear();

    Sprite move1 = LoadBgSprite(name + "_move1");
    Sprite move2 = LoadBgSprite(name + "_move2");
    Sprite move3 = LoadBgSprite(name + "_move3");

    if (bgDynamic == null)
        return;

    if (move1 != null)
    {
        SpriteRenderer r1 = CreateBgMoveRenderer(move1);
        r1.sortingOrder = bgDynamic.sortingOrder + 2;
        Coroutine co1 = StartCoroutine(BgMoveLoop(r1, 2.5f, 6f, 10f, 0.5f));
        bgMoveRenderers.Add(r1);
        bgMoveCos.Add(co1);
    }

    if (move2 != null)
    {
        SpriteRenderer r2 = CreateBgMoveRenderer(move2);
        r2.sortingOrder = bgDynamic.sortingOrder + 1;
        Coroutine co2 = StartCoroutine(BgMoveLoop(r2, 3.3f, 1.5f, 3f, 0.39393938f));
        bgMoveRenderers.Add(r2);
        bgMoveCos.Add(co2);
    }

    if (move3 != null)
    {
        SpriteRenderer r3 = CreateBgMoveRenderer(move3);
        r3.sortingOrder = bgDynamic.sortingOrder + 3;
        Coroutine co3 = StartCoroutine(BgMove3Loop(r3));
        bgMoveRenderers.Add(r3);
        bgMoveCos.Add(co3);
    }
}

/// <summary>
/// The new renderer sits beside bgDynamic under the same parent, at the same local position and
/// sorting layer, and starts fully transparent.
/// </summary>
private SpriteRenderer CreateBgMoveRenderer(Sprite sp)
{
    GameObject go = new GameObject(sp.name);
    SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
    sr.sprite = sp;
    go.transform.SetParent(bgDynamic.transform.parent, false);
    go.transform.localPosition = bgDynamic.transform.localPosition;
    sr.sortingLayerID = bgDynamic.sortingLayerID;

    Color c = sr.color;
    c.a = 0f;
    sr.color = c;

    return sr;
}
	
	/// <summary>
	/// Repeats until stopped: stay hidden for a random time in the stay range, then fade in and out
	/// over animDuration. Alpha rises along a quarter sine until riseRatio of the run and falls
	/// along a quarter cosine after it, smoothed. With 2.5 s and 0.5, alpha peaks at 1.25 s.
	/// </summary>
	private System.Collections.IEnumerator BgMoveLoop(SpriteRenderer renderer, float animDuration, float stayMin, float stayMax, float riseRatio = 0.5f)
{
    if (renderer == null) yield break;

    while (true)
    {
        float stay = UnityEngine.Random.Range(stayMin, stayMax);

        Color c = renderer.color;
        c.a = 0f;
        renderer.color = c;

        yield return new WaitForSeconds(stay);

        float t = 0f;
        while (t < animDuration)
        {
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / animDuration);

            float wave;
            if (progress < riseRatio)
                wave = Mathf.Sin((progress / riseRatio) * Mathf.PI * 0.5f);
            else
                wave = Mathf.Cos(((progress - riseRatio) / (1f - riseRatio)) * Mathf.PI * 0.5f);

            float alpha = Mathf.SmoothStep(0f, 1f, wave);

            Color c2 = renderer.color;
            c2.a = alpha;
            renderer.color = c2;

            yield return null;
        }
    }
}
	
/// <summary>
/// Flicker pattern: bursts of 3 to 6 pulses (the int Random.Range excludes 7). Each pulse is a sine
/// bump of 0.48 to 0.68 s with gaps of 0.05 to 0.14 s, and each burst is followed by a pause of 0.3
/// to 0.7 s. The loop exits if its renderer is destroyed.
/// </summary>
private System.Collections.IEnumerator BgMove3Loop(SpriteRenderer renderer)
{
    if (renderer == null) yield break;

    while (true)
    {
        int moveCount = UnityEngine.Random.Range(3, 7);

        for (int i = 0; i < moveCount; i++)
        {
            if (renderer == null) yield break;

            float animDuration = UnityEngine.Random.Range(0.48f, 0.68f);
            float t = 0f;

            while (t < animDuration)
            {
                if (renderer == null) yield break;
                t += Time.deltaTime;
                float progress = Mathf.Clamp01(t / animDuration);

                float eased = Mathf.Sin(progress * Mathf.PI);
                float alpha = Mathf.SmoothStep(0f, 1f, eased);

                Color c = renderer.color;
                c.a = alpha;
                renderer.color = c;

                yield return null;
            }

            Color cFade = renderer.color;
            cFade.a = 0f;
            renderer.color = cFade;

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.05f, 0.14f));
        }

        yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 0.7f));
    }
}
	
	/// <summary>
	/// Skip takes precedence when both preferences are 1. A mode that is already running is stopped
	/// first, so its coroutine is not started twice. With SkipAll on and an unread next line,
	/// StartSkip declines and nothing runs.
	/// </summary>
	private System.Collections.IEnumerator RestoreAutoStatesNextFrame()
	{
    yield return null;

    int autoEnabled = PlayerPrefs.GetInt(PREF_AUTOPLAY, 0);
    int skipEnabled = PlayerPrefs.GetInt(PREF_SKIP, 0);

    if (isAutoPlaying) StopAutoPlay();
    if (isSkipping)    StopSkip();

    if (skipEnabled == 1)
    {
        StartSkip();
    }
    else if (autoEnabled == 1)
    {
        StartAutoPlay();
    }

    RefreshPlayStatusText();
}
	 
	/// <summary>
	/// Handlers are replaced, not added, so repeated calls leave one handler per button. Each
	/// button stores the chosen mode and loads "startS" for story or "start" for puzzle.
	/// </summary>
	void ShowModeSelect(bool show)
	{
		if (modePanel == null) return;
		modePanel.SetActive(show);

		if (!show) return;

		if (modeStoryButton != null)
		{
			modeStoryButton.onClick.RemoveAllListeners();
			modeStoryButton.onClick.AddListener(() => {
			SetGameMode(MODE_STORY);
        	StartCoroutine(LoadNextSceneWithFade("startS"));
			});
		}

		if (modePuzzleButton != null)
		{
			modePuzzleButton.onClick.RemoveAllListeners();
			modePuzzleButton.onClick.AddListener(() => {
			SetGameMode(MODE_PUZZLE);
        	StartCoroutine(LoadNextSceneWithFade("start"));
			});
		}
	}

/// <summary>
/// Applies a choice. With a target scene, the affection change happens at most once per target: a
/// flag named after the scene is set only when a known key changed, so Choose("yuluo", 10, "ch2")
/// adds 10 the first time and nothing afterwards. Without a target, the change applies on every
/// call and the next row is shown; with one, that scene is loaded with a fade.
/// </summary>
public void Choose(string affectionKey, int affectionDelta, string gotoScene)
{
    bool needSingleAdd = !string.IsNullOrEmpty(gotoScene);
    string pref = needSingleAdd ? ("affectionAddedFor" + gotoScene) : null;

    if (!needSingleAdd || PlayerPrefs.GetInt(pref, 0) != 1)
    {
        bool changed = false;

        if (!string.IsNullOrEmpty(affectionKey) && affectionDelta != 0)
        {
            switch (affectionKey)
            {
                case "xingxia":
                    xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection", 0) + affectionDelta;
                    PlayerPrefs.SetInt("xingxiaAffection", xingxiaAffection);
                    changed = true;
                    break;
                case "yuluo":
                    yuluoAffection = PlayerPrefs.GetInt("yuluoAffection", 0) + affectionDelta;
                    PlayerPrefs.SetInt("yuluoAffection", yuluoAffection);
                    changed = true;
                    break;
                case "yeyi":
                    yeyiAffection = PlayerPrefs.GetInt("yeyiAffection", 0) + affectionDelta;
                    PlayerPrefs.SetInt("yeyiAffection", yeyiAffection);
                    changed = true;
                    break;
            }
        }

        if (needSingleAdd && changed) PlayerPrefs.SetInt(pref, 1);
        if (changed) PlayerPrefs.Save();
    }
    else
    {
        // In this branch only the current stored values are logged.
        Debug.Log("好感度已增加过，未再次增加。");
        int yuluoAffection = PlayerPrefs.GetInt("yuluoAffection", 0);
        int xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection", 0);
        int yeyiAffection = PlayerPrefs.GetInt("yeyiAffection", 0);
        Debug.Log("当前雨落好感度: " + yuluoAffection.ToString());
        Debug.Log("当前星夏好感度: " + xingxiaAffection.ToString());
        Debug.Log("当前夜翊好感度: " + yeyiAffection.ToString());
    }

    if (!string.IsNullOrEmpty(gotoScene))
    {
        StartCoroutine(LoadNextSceneWithFade(gotoScene));
        return;
    }
    ShowDialogRow();
}
	
	/// <summary>
	/// Finds the looped sound that should be playing at dialogIndex. Every '#' row with at least 24
	/// cells and an index not above dialogIndex is checked in file order: "se_stop" clears the
	/// candidate and "&lt;key&gt;_loop" sets it. The SE source is then reset and the remaining
	/// loop, if any, is started. Example: loops at rows 5 and 30 and a stop at row 40 give the
	/// row-30 loop at index 35 and silence at 45.
	/// </summary>
	void RestoreLoopSEForCurrentIndex()
{
    string currentLoopSE = null;

    foreach (string row in dialogRows)
    {
        string[] tags = row.Split('\t');

        if (tags.Length > 23 && tags[0].Trim() == "#")
        {
            if (int.TryParse(tags[1], out int lineIndex))
            {
                if (lineIndex > dialogIndex)
                    continue;

                string seCmd = tags[23].Trim();

                if (!string.IsNullOrEmpty(seCmd))
                {
                    if (seCmd == "se_stop")
                    {
                        currentLoopSE = null;
                    }
                    else if (seCmd.EndsWith("_loop"))
                    {
                        currentLoopSE = seCmd;
                    }
                }
            }
        }
    }

    if (seSource != null)
    {
        seSource.Stop();
        seSource.clip = null;
        seSource.loop = false;
    }

    if (!string.IsNullOrEmpty(currentLoopSE))
    {
        HandleSE(currentLoopSE);
        Debug.Log("恢复循环SE: " + currentLoopSE);
    }
}
	
	/// <summary>
	/// Moves fadePanel's alpha linearly between the two values and ends exactly on the target.
	/// Without a panel it ends at once.
	/// </summary>
	IEnumerator FadeCanvasImage(float from, float to, float duration)
    {
if (fadePanel == null)
        {
            yield break;
        }

        Color c = fadePanel.color;
        c.a = from;
        fadePanel.color = c;

        float t = 0f;
        while (t < duration)
        {
            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / duration);
            c.a = Mathf.Lerp(from, to, progress);
            fadePanel.color = c;
            yield return null;
        }

        c.a = to;
        fadePanel.color = c;
    }
	
	/// <summary>
	/// Only one fade started through these two methods runs at a time; starting a new one stops the
	/// previous.
	/// </summary>
	public void FadeInFromBlack(float duration = 1f)
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeCanvasImage(1f, 0f, duration));
    }

    public void FadeOutToBlack(float duration = 1f)
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeCanvasImage(0f, 1f, duration));
    }
	
	/// <summary>
	/// Resolves a scene name, fades to black and loads it. In stream mode, a name ending in H loads
	/// the name without the H. Otherwise a matching scene in an external bundle is used first, then
	/// a built-in scene of that name, then the name without the H. If the result cannot be loaded,
	/// an error is logged and the screen stays as it is.
	/// </summary>
	private System.Collections.IEnumerator LoadNextSceneWithFade(string targetScene)
{
    targetScene = (targetScene ?? "").Trim();
    if (string.IsNullOrEmpty(targetScene))
    {
        Debug.LogError("[Scene] 无效的目标场景名。");
        yield break;
    }

    string resolvedScene;

    if (targetScene.EndsWith("H", StringComparison.OrdinalIgnoreCase))
    {
        string fallbackSceneName = targetScene.Substring(0, targetScene.Length - 1);

        if (PlayerPrefs.GetInt("StreamMode", 0) == 1)
        {
            resolvedScene = fallbackSceneName;
            Debug.Log("[Stream Mode] 跳过 H 场景：" + targetScene);
        }
        else
        {
          	PatchAssetLoader.Initialize();
           
            resolvedScene = FindHSceneInPatches(targetScene);
			Debug.LogError("[H Patch 检查] 目标=" + targetScene + " | 补丁目录=" + Path.Combine(Path.GetDirectoryName(Application.dataPath), "sp") + " | 找到场景=" + (resolvedScene ?? "NULL"));

    if (string.IsNullOrEmpty(resolvedScene) && Application.CanStreamedLevelBeLoaded(targetScene))
    {
        resolvedScene = targetScene;
    }

    if (string.IsNullOrEmpty(resolvedScene))
    {
        resolvedScene = fallbackSceneName;
    }
	}
    }
    else
    {
        resolvedScene = targetScene;
    }

    if (!Application.CanStreamedLevelBeLoaded(resolvedScene))
    {
        Debug.LogError("[Scene] 无法加载目标场景: " + resolvedScene);
        yield break;
    }

    // This fade runs directly rather than through fadeCoroutine, so FadeInFromBlack and
    // FadeOutToBlack cannot stop it.
    yield return StartCoroutine(FadeCanvasImage(0f, 1f, chapterFadeDuration));

    Debug.Log("[Scene] " + targetScene + " -> " + resolvedScene);
    SceneManager.LoadScene(resolvedScene);
}
	
/// <summary>
/// The skip text takes precedence over the auto text; when neither mode runs, the text is cleared.
/// </summary>
void RefreshPlayStatusText()
{
    if (autoPlayStatusText == null)
        return;

    if (isSkipping)
    {
        autoPlayStatusText.text = Localization.T("ui.status.skip");
    }
    else if (isAutoPlaying)
    {
        autoPlayStatusText.text = Localization.T("ui.status.auto");
    }
    else
    {
        autoPlayStatusText.text = "";
    }
}
}
