/*
 * Keeps one persistent settings object that stores player options in PlayerPrefs and applies them
 * to the audio mixer, the screen, and the managers of the scene that is currently loaded. On
 * Awake, InitializeSettings connects each control to its setter and then shows the saved values.
 * Most saved values are loaded with SetValueWithoutNotify, so loading does not save them again or
 * trigger scene reloads. Setters write PlayerPrefs first and then call dialogManager,
 * exploreManager, BattleManager, exploreStart or Doordect, using FindObjectOfType to reach
 * whichever of them exist right now. Key rebinding happens in two steps: a button click stores an
 * action name in waitingForKey, and Update then polls for the next pressed key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake that finds it empty; every later copy destroys its own GameObject.
    /// </summary>
    public static SettingsManager instance;
    public GameObject settingPanel;

    [Header("Language Settings")]
    public TMP_Dropdown languageDropdown;
    /// <summary>
    /// The dropdown index is used as an index into this array, so option order must match these
    /// entries. SetLanguage and EnsureLanguageDefault both read it.
    /// </summary>
    [SerializeField] private string[] languageCodes = { "cn", "zh", "en", "jp" };
    [SerializeField] private RectTransform bottomBlackBar; // 底部黑条

    [Header("Resolution Settings")]
    public TMP_Dropdown resolutionDropdown;
    /// <summary>
    /// Dropdown option 0 is full screen, so option i+1 shows resolutions[i]. The saved
    /// ResolutionIndex refers to this array, not to the dropdown.
    /// </summary>
    private Resolution[] resolutions;

    [Header("Volume Settings")]
    public Slider masterVolumeSlider;
    public Slider bgmVolumeSlider;
    public Slider muniVolumeSlider;
    public Slider seVolumeSlider;
    public AudioMixer audioMixer;

    [Header("Movement Speed Settings")]
    public Slider moveSpeedSlider;
    public TMP_Text moveSpeedValueText;

    [Header("Skip Settings")]
    public Button skipAllOnButton;
    public Button skipAllOffButton;

    [Header("Voice Interruption Settings")]
    public Button voiceInterruptOnButton;
    public Button voiceInterruptOffButton;

    [Header("Stream Mode")]
    public Button streamModeButton;
    public Button normalModeButton;

    [Header("Auto Play Interval")]
    public Slider autoPlayIntervalSlider;

    [Header("Dynamic CG")]
    public Button dynamicCGOnButton;
    public Button dynamicCGOffButton;

    [Header("Key Settings")]
    public Button effectOnButton;   // WASD
    public Button effectOffButton;  // Arrow Keys
    public Button resetButton;  // Reset Execution

    [Header("Custom Key Bindings")]
    public bool enableCustomKeys = true;
    public Button pickUpKeyButton;
    public Button attackKeyButton;
    public Button openDoorKeyButton;
    public Button touchKeyButton;

    [Header("Scene Navigation")]
    public Button backToTitleButton;
    public Button quitGameButton;

    /// <summary>
    /// Null or empty means no rebind is pending. Otherwise it holds an action name such as
    /// "Attack", and Update waits for the next key press.
    /// </summary>
    private string waitingForKey = null;
    /// <summary>
    /// Maps each action name to its button. The action name is also the prefix of its PlayerPrefs
    /// key, "&lt;name&gt;_Key". It is only built when enableCustomKeys is true, and StartKeyRebind,
    /// LoadCustomKey and Update index into it directly.
    /// </summary>
    private Dictionary<string, Button> keyButtons;

    private float designWidth;
    private float designHeight;
    private bool sizeCached = false;

    const string PREF_GAMEMODE = "GameMode";

    void Awake()
    {

        // Only the first instance is marked DontDestroyOnLoad, so the same panel and its listeners
        // survive later scene loads.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        InitializeSettings();
    }

    void InitializeSettings()
    {
        // The listener is attached before the saved index is shown. That is fine because
        // LoadLanguageSetting uses SetValueWithoutNotify; a notifying set would call SetLanguage,
        // which reloads the scene.
        languageDropdown.onValueChanged.AddListener(SetLanguage);
        LoadLanguageSetting();
        // Runs after the load and only changes anything on a first launch, when neither language
        // key exists yet.
        EnsureLanguageDefault();

        resolutions = new Resolution[]
        {
                new Resolution { width = 1280, height = 720 },
                new Resolution { width = 1600, height = 900 },
                new Resolution { width = 1920, height = 1080 },
                new Resolution { width = 2560, height = 1440 },
        };

        resolutionDropdown.ClearOptions();
        List<string> options = new List<string>();
        // This entry sits in front of the resolutions, which is why every resolution option is one
        // higher than its array index.
        options.Add("Full Screen / 全屏");
        for (int i = 0; i < resolutions.Length; i++)
        {
            options.Add($"{resolutions[i].width} x {resolutions[i].height}");
        }
        resolutionDropdown.AddOptions(options);

        
        // A saved full-screen flag takes precedence over the saved resolution index.
        if (PlayerPrefs.GetInt("Fullscreen", 0) == 1)
        {
            resolutionDropdown.SetValueWithoutNotify(0);
            EnterFullscreenMode();
        }
        else
        {
            
            // The default of 2 selects 1920 x 1080. That is shown as dropdown value 3 and applied
            // as a window.
            int savedResIndex = PlayerPrefs.GetInt("ResolutionIndex", 2);
            resolutionDropdown.SetValueWithoutNotify(savedResIndex + 1);
            ApplyResolution(savedResIndex, false);
        }

        // The listener is attached only after the startup selection has been set and applied.
        resolutionDropdown.onValueChanged.AddListener(OnResolutionDropdownChanged);

        // All four sliders go through the clamped setters. Their saved values are applied one
        // frame later by LoadVolumeSettings.
        masterVolumeSlider.onValueChanged.AddListener(SetMasterVolume);
        bgmVolumeSlider.onValueChanged.AddListener(SetBGMVolume);
        muniVolumeSlider.onValueChanged.AddListener(SetMuniVolume);
        seVolumeSlider.onValueChanged.AddListener(SetSEVolume);
        StartCoroutine(LoadVolumeSettings());

        skipAllOnButton.onClick.AddListener(() => SetSkipAll(true));
        skipAllOffButton.onClick.AddListener(() => SetSkipAll(false));
        LoadSkipSettings();

        voiceInterruptOnButton.onClick.AddListener(() => SetVoiceInterrupt(true));
        voiceInterruptOffButton.onClick.AddListener(() => SetVoiceInterrupt(false));
        LoadVoiceInterruptSettings();

        // These buttons and the ones below are optional and null-checked, unlike the skip and
        // voice buttons, which must be assigned.
        if (streamModeButton != null)
            streamModeButton.onClick.AddListener(() => SetStreamMode(true));
        if (normalModeButton != null)
            normalModeButton.onClick.AddListener(() => SetStreamMode(false));


        if (autoPlayIntervalSlider != null)
        {
            // The slider works on a 0 to 1 scale, and SetAutoPlayInterval stores the raw slider
            // value under "AutoPlaySpeed" (default 0.5).
            autoPlayIntervalSlider.minValue = 0f;
            autoPlayIntervalSlider.maxValue = 1f;
            autoPlayIntervalSlider.wholeNumbers = false;
            autoPlayIntervalSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat("AutoPlaySpeed", 0.5f));
            autoPlayIntervalSlider.onValueChanged.AddListener(SetAutoPlayInterval);
        }

        if (dynamicCGOnButton != null)
            dynamicCGOnButton.onClick.AddListener(() => SetDynamicCG(true));
        if (dynamicCGOffButton != null)
            dynamicCGOffButton.onClick.AddListener(() => SetDynamicCG(false));
        // Draws the stream-mode and dynamic CG buttons from PlayerPrefs. The click handlers call
        // the same method after saving.
        RefreshNewSettingsUI();

        // These two buttons switch the keybind mode. LoadKeybindSettings then reapplies the saved
        // mode, which also writes it back.
        effectOnButton.onClick.AddListener(() => SetKeybindMode(KeybindMode.WASD));
        effectOffButton.onClick.AddListener(() => SetKeybindMode(KeybindMode.ArrowKeys));
        LoadKeybindSettings();

        // Speed is applied to the managers before the slider exists in range. The range is set
        // next, and then value is assigned while the listener is attached. If that assignment
        // changes the slider, SetMoveSpeed runs with the clamped value. Example: a saved 3.0 is
        // applied once, then clamped to 2.0, then saved and applied again as 2.0.
        float savedSpeed = PlayerPrefs.GetFloat("MoveSpeed", 1.0f);
        ApplyMoveSpeed(savedSpeed);
        moveSpeedSlider.minValue = 0.6f;
        moveSpeedSlider.maxValue = 2.0f;
        moveSpeedSlider.onValueChanged.AddListener(SetMoveSpeed);
        moveSpeedSlider.value = PlayerPrefs.GetFloat("MoveSpeed", 1.0f);
        moveSpeedSlider.SetValueWithoutNotify(PlayerPrefs.GetFloat("MoveSpeed", 1.0f));
        // Shows one decimal, for example 1.0 becomes "1.0x".
        moveSpeedValueText.text = $"{moveSpeedSlider.value:F1}x";

        // Looks the reset button up by name in the scene that is loaded during Awake, replacing
        // the inspector reference. Scenes loaded later are not searched again.
        GameObject resetGO = GameObject.Find("ResetButton");
        if (resetGO != null)
        {
            resetButton = resetGO.GetComponent<Button>();
            resetButton.onClick.AddListener(ResetCurrentScene);
            Debug.Log("ResetButton found and listener added.");
        }
        else
        {
            Debug.LogWarning("ResetButton not found in scene!");
        }

        if (enableCustomKeys)
        {
            keyButtons = new Dictionary<string, Button>
            {
            { "PickUp", pickUpKeyButton },
            { "Attack", attackKeyButton },
            { "OpenDoor", openDoorKeyButton },
            { "Touch", touchKeyButton }
            };

            // Only sets the button labels, using the stored key or the given default when nothing
            // is saved.
            LoadCustomKey("PickUp", KeyCode.Mouse0);
            LoadCustomKey("Attack", KeyCode.Mouse1);
            LoadCustomKey("OpenDoor", KeyCode.F);
            LoadCustomKey("Touch", KeyCode.C);

            // Writes the defaults so that GetKey, which has no fallback of its own, returns real
            // keys before the player rebinds anything.
            if (!PlayerPrefs.HasKey("PickUp_Key")) PlayerPrefs.SetString("PickUp_Key", KeyCode.Mouse0.ToString());
            if (!PlayerPrefs.HasKey("Attack_Key")) PlayerPrefs.SetString("Attack_Key", KeyCode.Mouse1.ToString());
            if (!PlayerPrefs.HasKey("OpenDoor_Key")) PlayerPrefs.SetString("OpenDoor_Key", KeyCode.F.ToString());
            if (!PlayerPrefs.HasKey("Touch_Key")) PlayerPrefs.SetString("Touch_Key", KeyCode.C.ToString());
            PlayerPrefs.Save();

            pickUpKeyButton.onClick.AddListener(() => StartKeyRebind("PickUp"));
            attackKeyButton.onClick.AddListener(() => StartKeyRebind("Attack"));
            openDoorKeyButton.onClick.AddListener(() => StartKeyRebind("OpenDoor"));
            touchKeyButton.onClick.AddListener(() => StartKeyRebind("Touch"));
        }

        if (backToTitleButton != null)
        {
            backToTitleButton.onClick.AddListener(BackToTitleScene);
        }

        if (quitGameButton != null)
        {
            quitGameButton.onClick.AddListener(QuitGame);
        }
    }

    void Update()
    {
        // Polling only happens while a rebind is pending. Each frame checks every KeyCode value,
        // and the first one pressed in enum order wins, mouse buttons included.
        if (!string.IsNullOrEmpty(waitingForKey))
        {
            foreach (KeyCode key in System.Enum.GetValues(typeof(KeyCode)))
            {
                if (Input.GetKeyDown(key))
                {
                    // The key is stored by its enum name so GetKey can parse it back with
                    // Enum.TryParse.
                    PlayerPrefs.SetString(waitingForKey + "_Key", key.ToString());

                    keyButtons[waitingForKey].GetComponentInChildren<TMP_Text>().text = FormatKeyName(key.ToString());

                    // Clearing the name before break ends the rebind, so the same key press is not
                    // caught on later frames.
                    waitingForKey = null;
                    PlayerPrefs.Save();
                    break;
                }
            }
        }

        // Called every frame, whether or not a rebind is pending.
        ApplyCameraAspectRatio();
    }

    public void SetLanguage(int languageIndex)
    {
        if (languageCodes == null || languageCodes.Length == 0)
        {
            languageCodes = new string[] { "cn", "zh", "en", "jp" };
        }
        // An out-of-range index falls back to 0. With the default array, index 7 becomes 0, which
        // is "cn".
        if (languageIndex < 0 || languageIndex >= languageCodes.Length) languageIndex = 0;
        string langCode = languageCodes[languageIndex];

        PlayerPrefs.SetInt("LanguageIndex", languageIndex);
        // Both the index and the code are stored. The active scene is then reloaded so its content
        // is rebuilt under the new language, while this object survives the reload.
        PlayerPrefs.SetString("language", langCode);
        PlayerPrefs.Save();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LoadLanguageSetting()
    {
        // Moves an older "Language" int into "LanguageIndex", but only when the newer key is
        // absent.
        if (!PlayerPrefs.HasKey("LanguageIndex") && PlayerPrefs.HasKey("Language"))
        {
            PlayerPrefs.SetInt("LanguageIndex", PlayerPrefs.GetInt("Language", 0));
            PlayerPrefs.Save();
        }
        int savedLanguage = PlayerPrefs.GetInt("LanguageIndex", 0);
        languageDropdown.SetValueWithoutNotify(savedLanguage);
    }

    void OnResolutionDropdownChanged(int index)
    {
        // Example: option 3 maps to resolutions[2], so 1920 x 1080 is applied as a window.
        if (index == 0)
        {
            EnterFullscreenMode();
        }
        else
        {
            ApplyResolution(index - 1, false);
        }
    }

    void ApplyResolution(int resIndex, bool isFull)
    {
        // resIndex must be 0 to 3. Both callers pass a dropdown value minus one or a saved index.
        Resolution res = resolutions[resIndex];
        Screen.SetResolution(res.width, res.height, isFull);
        PlayerPrefs.SetInt("ResolutionIndex", resIndex);
        // Every shown caller passes false, so choosing a resolution also clears the saved
        // full-screen flag.
        PlayerPrefs.SetInt("Fullscreen", isFull ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void EnterFullscreenMode()
    {
        // Uses Screen.currentResolution, which in windowed mode reports the display's resolution,
        // and applies it as borderless full-screen window. ResolutionIndex is left as it was.
        Resolution currentRes = Screen.currentResolution;
        Screen.SetResolution(currentRes.width, currentRes.height, FullScreenMode.FullScreenWindow);

        PlayerPrefs.SetInt("Fullscreen", 1);
        PlayerPrefs.Save();
        // Waits until the end of the frame so the camera adjustment runs after the screen change
        // has taken effect.
        StartCoroutine(RefreshCameraFrame());
    }

    IEnumerator RefreshCameraFrame()
    {
        yield return new WaitForEndOfFrame();
        ApplyCameraAspectRatio();
    }

    public void SetMasterVolume(float volume)
    {
        // The 0.0001 floor keeps Log10 away from zero, which would give minus infinity. Examples
        // of the linear-to-decibel conversion: 1 gives 0 dB, 0.5 about -6 dB, 2 about +6 dB, and
        // 0.0001 gives -80 dB.
        volume = Mathf.Clamp(volume, 0.0001f, 2f); // 确保范围安全
        // The mixer must expose a parameter with exactly this name; the same applies to each
        // setter below.
        audioMixer.SetFloat("MasterVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("MasterVolume", volume);
        PlayerPrefs.Save();
    }

    void SetBGMVolume(float volume)
    {
        volume = Mathf.Clamp(volume, 0.0001f, 2f);
        audioMixer.SetFloat("BGMVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("BGMVolume", volume);
        PlayerPrefs.Save();
    }

    void SetSEVolume(float volume)
    {
        volume = Mathf.Clamp(volume, 0.0001f, 2f);
        audioMixer.SetFloat("SEVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("SEVolume", volume);
        PlayerPrefs.Save();
    }

    void SetMuniVolume(float volume)
    {
        volume = Mathf.Clamp(volume, 0.0001f, 2f);
        audioMixer.SetFloat("MuniVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("MuniVolume", volume);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Uses the same decibel conversion but without a clamp. It writes the pref without Save, so
    /// the value reaches disk on the next Save call, for example in ClosesettingPanel or QuitGame.
    /// </summary>
    void SetYuluoVolume(float volume)
    {
        audioMixer.SetFloat("YuluoVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("YuluoVolume", volume);
    }

    /// <summary>
    /// Same conversion as above, but this one does call Save.
    /// </summary>
    void SetXingxiaVolume(float volume)
    {
        audioMixer.SetFloat("XingxiaVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("XingxiaVolume", volume);
        PlayerPrefs.Save();
    }

    void SetHuVolume(float volume)
    {
        audioMixer.SetFloat("HuVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("HuVolume", volume);
    }

    void SetOthersVolume(float volume)
    {
        audioMixer.SetFloat("OthersVolume", Mathf.Log10(volume) * 20);
        PlayerPrefs.SetFloat("OthersVolume", volume);
    }

    /// <summary>
    /// Sliders are set without notify first, and then each setter is called directly. That way the
    /// mixer and PlayerPrefs receive the clamped values even when a slider would not change.
    /// </summary>
    IEnumerator LoadVolumeSettings()
    {
        yield return null; // 等待这一帧结束，确保 AudioMixer 准备好

        // Default levels: master 1.0, BGM 0.5, Muni 0.7, SE 0.7.
        float masterVol = PlayerPrefs.GetFloat("MasterVolume", 1.0f);
        float bgmVol = PlayerPrefs.GetFloat("BGMVolume", 0.5f);
        float muniVol = PlayerPrefs.GetFloat("MuniVolume", 0.7f);
        float seVol = PlayerPrefs.GetFloat("SEVolume", 0.7f);

        Debug.Log($"[Init] Master: {masterVol}, BGM: {bgmVol}, Muni: {muniVol}");

        masterVolumeSlider.SetValueWithoutNotify(masterVol);
        bgmVolumeSlider.SetValueWithoutNotify(bgmVol);
        muniVolumeSlider.SetValueWithoutNotify(muniVol);
        seVolumeSlider.SetValueWithoutNotify(seVol);

        SetMasterVolume(masterVol);
        SetBGMVolume(bgmVol);
        SetMuniVolume(muniVol);
        SetSEVolume(seVol);
    }

    void SetSkipRead(bool isOn)
    {
        PlayerPrefs.SetInt("SkipRead", isOn ? 1 : 0);
    }

    /// <summary>
    /// The stored flag takes effect in a dialogManager through ReloadSkipSettings when one exists;
    /// otherwise only the pref changes, and it is not saved here.
    /// </summary>
    void SetSkipAll(bool isOn)
    {
        PlayerPrefs.SetInt("SkipAll", isOn ? 1 : 0);

        dialogManager dialogManager = FindObjectOfType<dialogManager>();
        if (dialogManager != null)
        {
            dialogManager.ReloadSkipSettings();
        }

        // The chosen button becomes opaque and unclickable, while the other becomes transparent
        // but stays clickable. Together they act as a single toggle.
        if (isOn)
        {
            skipAllOnButton.interactable = false;
            skipAllOffButton.interactable = true;
            SetButtonOpacity(skipAllOnButton.image, 1f);
            SetButtonOpacity(skipAllOffButton.image, 0f);
        }
        else
        {
            skipAllOnButton.interactable = true;
            skipAllOffButton.interactable = false;
            SetButtonOpacity(skipAllOnButton.image, 0f);
            SetButtonOpacity(skipAllOffButton.image, 1f);
        }
    }

    /// <summary>
    /// Only redraws the toggle from PlayerPrefs and does not notify any dialogManager.
    /// </summary>
    void LoadSkipSettings()
    {
        if (PlayerPrefs.GetInt("SkipAll", 0) == 1)
        {
            skipAllOnButton.interactable = false;
            skipAllOffButton.interactable = true;
            SetButtonOpacity(skipAllOnButton.image, 1f);
            SetButtonOpacity(skipAllOffButton.image, 0f);
        }
        else
        {
            skipAllOnButton.interactable = true;
            skipAllOffButton.interactable = false;
            SetButtonOpacity(skipAllOnButton.image, 0f);
            SetButtonOpacity(skipAllOffButton.image, 1f);
        }
    }

    /// <summary>
    /// Same two-button toggle as skip, with dialogManager.ReloadVoiceSettings called when a
    /// dialogManager is present.
    /// </summary>
    void SetVoiceInterrupt(bool isOn)
    {
        PlayerPrefs.SetInt("VoiceInterrupt", isOn ? 1 : 0);

        dialogManager dialogManager = FindObjectOfType<dialogManager>();
        if (dialogManager != null)
        {
            dialogManager.ReloadVoiceSettings();
        }

        if (isOn)
        {
            voiceInterruptOnButton.interactable = false;
            voiceInterruptOffButton.interactable = true;
            SetButtonOpacity(voiceInterruptOnButton.image, 1f);
            SetButtonOpacity(voiceInterruptOffButton.image, 0f);
        }
        else
        {
            voiceInterruptOnButton.interactable = true;
            voiceInterruptOffButton.interactable = false;
            SetButtonOpacity(voiceInterruptOnButton.image, 0f);
            SetButtonOpacity(voiceInterruptOffButton.image, 1f);
        }
    }

    void LoadVoiceInterruptSettings()
    {
        if (PlayerPrefs.GetInt("VoiceInterrupt", 0) == 1)
        {
            voiceInterruptOnButton.interactable = false;
            voiceInterruptOffButton.interactable = true;
            SetButtonOpacity(voiceInterruptOnButton.image, 1f);
            SetButtonOpacity(voiceInterruptOffButton.image, 0f);
        }
        else
        {
            voiceInterruptOnButton.interactable = true;
            voiceInterruptOffButton.interactable = false;
            SetButtonOpacity(voiceInterruptOnButton.image, 0f);
            SetButtonOpacity(voiceInterruptOffButton.image, 1f);
        }
    }


    /// <summary>
    /// Styles the same effectOn and effectOff buttons that the keybind mode uses, and stores
    /// "EffectEnabled" without Save.
    /// </summary>
    void SetEffect(bool isOn)
    {
        PlayerPrefs.SetInt("EffectEnabled", isOn ? 1 : 0);

        if (isOn)
        {
            EnableEffects();

            effectOnButton.interactable = false;
            effectOffButton.interactable = true;
            SetButtonOpacity(effectOnButton.image, 1f);
            SetButtonOpacity(effectOffButton.image, 0f);
        }
        else
        {
            DisableEffects();

            effectOnButton.interactable = true;
            effectOffButton.interactable = false;
            SetButtonOpacity(effectOnButton.image, 0f);
            SetButtonOpacity(effectOffButton.image, 1f);
        }
    }

    void LoadEffectSettings()
    {
        // A missing key counts as enabled.
        if (PlayerPrefs.GetInt("EffectEnabled", 1) == 1)
        {
            effectOnButton.interactable = false;
            effectOffButton.interactable = true;
            SetButtonOpacity(effectOnButton.image, 1f);
            SetButtonOpacity(effectOffButton.image, 0f);
            EnableEffects();
        }
        else
        {
            effectOnButton.interactable = true;
            effectOffButton.interactable = false;
            SetButtonOpacity(effectOnButton.image, 0f);
            SetButtonOpacity(effectOffButton.image, 1f);
            DisableEffects();
        }
    }

    void EnableEffects()
    {
        Debug.Log("Effects Enabled");
    }

    void DisableEffects()
    {
        Debug.Log("Effects Disabled");
    }

    /// <summary>
    /// Color is a struct, so it is copied, its alpha changed, and then assigned back; RGB stays the
    /// same.
    /// </summary>
    void SetButtonOpacity(Image buttonImage, float opacity)
    {
        Color color = buttonImage.color;
        color.a = opacity;
        buttonImage.color = color;
    }

    /// <summary>
    /// Saves the flag, redraws both toggles, and asks any present dialogManager to redraw its
    /// background.
    /// </summary>
    public void SetStreamMode(bool enabled)
    {
        PlayerPrefs.SetInt("StreamMode", enabled ? 1 : 0);
        PlayerPrefs.Save();
        RefreshNewSettingsUI();

        dialogManager dm = FindObjectOfType<dialogManager>();
        if (dm != null)
            dm.RefreshCurrentBackground();
    }

    public void SetAutoPlayInterval(float value)
    {
        PlayerPrefs.SetFloat("AutoPlaySpeed", value);
        PlayerPrefs.Save();
    }

    public void SetDynamicCG(bool enabled)
    {
        PlayerPrefs.SetInt("DynamicCG", enabled ? 1 : 0);
        PlayerPrefs.Save();
        RefreshNewSettingsUI();

        dialogManager dm = FindObjectOfType<dialogManager>();
        if (dm != null)
            dm.RefreshCurrentBackground();
    }

    /// <summary>
    /// Defaults are stream mode off and dynamic CG on. With no prefs, Normal and DynamicCG-on are
    /// opaque and unclickable, while their partners are transparent and clickable.
    /// </summary>
    void RefreshNewSettingsUI()
    {
        bool streamEnabled = PlayerPrefs.GetInt("StreamMode", 0) == 1;
        bool dynamicCG = PlayerPrefs.GetInt("DynamicCG", 1) == 1;

        if (streamModeButton != null)
        {
            SetButtonOpacity(streamModeButton.image, streamEnabled ? 1f : 0f);
            streamModeButton.interactable = !streamEnabled;
        }
        if (normalModeButton != null)
        {
            SetButtonOpacity(normalModeButton.image, streamEnabled ? 0f : 1f);
            normalModeButton.interactable = streamEnabled;
        }
        if (dynamicCGOnButton != null)
        {
            SetButtonOpacity(dynamicCGOnButton.image, dynamicCG ? 1f : 0f);
            dynamicCGOnButton.interactable = !dynamicCG;
        }
        if (dynamicCGOffButton != null)
        {
            SetButtonOpacity(dynamicCGOffButton.image, dynamicCG ? 0f : 1f);
            dynamicCGOffButton.interactable = dynamicCG;
        }
    }

    /// <summary>
    /// Saves before hiding, which flushes setters that only called PlayerPrefs.Set.
    /// </summary>
    public void ClosesettingPanel()
    {
        PlayerPrefs.Save();
        settingPanel.SetActive(false);
    }

    /// <summary>
    /// Updates the label, stores the speed without Save, and pushes it to the managers.
    /// </summary>
    void SetMoveSpeed(float speed)
    {
        moveSpeedValueText.text = $"{speed:F1}x";
        PlayerPrefs.SetFloat("MoveSpeed", speed);
        ApplyMoveSpeed(speed);
    }

    void ApplyMoveSpeed(float speed)
    {
        // Base speed is 2.5, so the slider range 0.6 to 2.0 gives 1.5 to 5.0.
        float moveSpeed = 2.5f * speed;

        // Only objects present at call time are updated; a scene loaded later is not updated here.
        exploreManager explorer = FindObjectOfType<exploreManager>();
        if (explorer != null) explorer.backgroundMoveSpeed = moveSpeed;

        BattleManager battle = FindObjectOfType<BattleManager>();
        if (battle != null) battle.backgroundMoveSpeed = moveSpeed;

        exploreStart start = FindObjectOfType<exploreStart>();
        if (start != null) start.backgroundMoveSpeed = moveSpeed;
    }

    public void ResetCurrentScene()
    {
        // Any Doordect state is cleared before the active scene is reloaded by name.
        Doordect doordect = FindObjectOfType<Doordect>();
        if (doordect != null) doordect.ClearGameState();

        Scene currentScene = SceneManager.GetActiveScene();
        SceneManager.LoadScene(currentScene.name);
    }

    void SetKeybindMode(KeybindMode mode)
    {
        // The pref is written before ApplyKeybinds, whose calls pass no mode to the managers. It
        // is not saved here.
        PlayerPrefs.SetInt("KeybindMode", (int)mode);

        if (mode == KeybindMode.WASD)
        {
            effectOnButton.interactable = false;
            effectOffButton.interactable = true;
            SetButtonOpacity(effectOnButton.image, 1f);
            SetButtonOpacity(effectOffButton.image, 0f);
            ApplyKeybinds(KeybindMode.WASD);
        }
        else
        {
            effectOnButton.interactable = true;
            effectOffButton.interactable = false;
            SetButtonOpacity(effectOnButton.image, 0f);
            SetButtonOpacity(effectOffButton.image, 1f);
            ApplyKeybinds(KeybindMode.ArrowKeys);
        }
    }

    void LoadKeybindSettings()
    {
        // A missing key reads as enum value 0. Passing the mode to SetKeybindMode writes it back
        // and applies it.
        KeybindMode savedMode = (KeybindMode)PlayerPrefs.GetInt("KeybindMode", 0);
        SetKeybindMode(savedMode);
    }

    void ApplyKeybinds(KeybindMode mode)
    {
        exploreManager exploreManager = FindObjectOfType<exploreManager>();
        if (exploreManager != null)
            exploreManager.ApplyKeybindMap();

        BattleManager battleManager = FindObjectOfType<BattleManager>();
        if (battleManager != null)
            battleManager.ApplyKeybindMap();

        exploreStart exploreStart = FindObjectOfType<exploreStart>();
        if (exploreStart != null)
            exploreStart.ApplyKeybindMap();

        Doordect Doordect = FindObjectOfType<Doordect>();
        if (Doordect != null)
            Doordect.ApplyKeybindMap();
    }

    /// <summary>
    /// Shows "_" until Update catches a key and writes the formatted name in its place.
    /// </summary>
    void StartKeyRebind(string keyName)
    {
        waitingForKey = keyName;
        keyButtons[keyName].GetComponentInChildren<TMP_Text>().text = "_";
    }

    void LoadCustomKey(string keyName, KeyCode defaultKey)
    {
        string savedKey = PlayerPrefs.GetString(keyName + "_Key", defaultKey.ToString());
        keyButtons[keyName].GetComponentInChildren<TMP_Text>().text = FormatKeyName(savedKey);
    }

    /// <summary>
    /// A missing or unparsable entry yields KeyCode.None, so callers can see that no binding
    /// exists.
    /// </summary>
    public KeyCode GetKey(string keyName)
    {
        KeyCode result;
        if (System.Enum.TryParse(PlayerPrefs.GetString(keyName + "_Key", ""), out result))
        {
            return result;
        }
        return KeyCode.None;
    }

    void EnsureLanguageDefault()
    {
        // Only runs when the player has never chosen a language.
        if (PlayerPrefs.HasKey("language") || PlayerPrefs.HasKey("LanguageIndex"))
            return;

        string langCode;
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                langCode = "zh";
                break;
            case SystemLanguage.ChineseTraditional:
                langCode = "cn";
                break;
            case SystemLanguage.Japanese:
                langCode = "jp";
                break;
            default:
                langCode = "en";
                break;
        }

        // Stays 0 when the detected code is not in the array. With the default array, a Japanese
        // system gives "jp" at index 3, and any other unlisted language gives "en" at index 2.
        int langIndex = 0;
        if (languageCodes == null || languageCodes.Length == 0)
        {
            languageCodes = new string[] { "zh", "cn", "en", "jp" };
        }
        for (int i = 0; i < languageCodes.Length; i++)
        {
            if (languageCodes[i] == langCode)
            {
                langIndex = i;
                break;
            }
        }

        PlayerPrefs.SetString("language", langCode);
        PlayerPrefs.SetInt("LanguageIndex", langIndex);
        PlayerPrefs.Save();
        // Uses the no-notify setter so setting the default does not trigger SetLanguage and a
        // scene reload.
        languageDropdown.SetValueWithoutNotify(langIndex);
    }

    /// <summary>
    /// Turns common keys into short labels and upper-cases everything else. For example, "Mouse0"
    /// becomes "LMB" and "Alpha1" becomes "ALPHA1".
    /// </summary>
    private string FormatKeyName(string keyStr)
    {
        switch (keyStr)
        {
            case "Mouse0": return "LMB";
            case "Mouse1": return "RMB";
            case "Mouse2": return "MMB";
            case "Space": return "SPC";
            case "LeftShift":
            case "RightShift": return "SHIFT";
            case "Return": return "ENT";
            case "LeftControl":
            case "RightControl": return "CTRL";
            case "LeftAlt":
            case "RightAlt": return "ALT";

            default: return keyStr.ToUpper();
        }
    }


    /// <summary>
    /// Same mapping through Localization.T translation keys, and it also covers KeypadEnter and
    /// Escape.
    /// </summary>
    private string FormatKeyNameLocalized(string keyStr) {
        switch (keyStr) {
            case "Mouse0": return Localization.T("key.mouse_left");
            case "Mouse1": return Localization.T("key.mouse_right");
            case "Mouse2": return Localization.T("key.mouse_middle");
            case "Space": return Localization.T("key.space");
            case "LeftShift":
            case "RightShift": return Localization.T("key.shift");
            case "LeftControl":
            case "RightControl": return Localization.T("key.ctrl");
            case "LeftAlt":
            case "RightAlt": return Localization.T("key.alt");
            case "Return":
            case "KeypadEnter": return Localization.T("key.enter");
            case "Escape": return Localization.T("key.esc");
            default: return keyStr.ToUpper();
        }
    }


    /// <summary>
    /// Puts the key label before the action. For example, KeyCode.F with "Open" gives "F - Open".
    /// </summary>
    public string FormatHint(string action, KeyCode key) {
        return FormatKeyNameLocalized(key.ToString()) + " - " + action;
    }

    public void BackToTitleScene()
    {
        // Does nothing when the title scene is already active, and saves prefs before leaving
        // otherwise.
        if (SceneManager.GetActiveScene().name == "startYLif")
            return;
        PlayerPrefs.Save();
        SceneManager.LoadScene("startYLif");
    }

    void OnEnable()
    {
        // Subscribe and unsubscribe are paired so a disabled or destroyed instance stops receiving
        // scene-load events.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // The coroutine runs on this persistent object, so it survives the scene change that
        // triggered it.
        StartCoroutine(DelayApply());
    }

    System.Collections.IEnumerator DelayApply()
    {
        // Waits until the end of the first frame of the new scene before adjusting the camera.
        yield return new WaitForEndOfFrame();
        ApplyCameraAspectRatio();
    }

    void ApplyCameraAspectRatio()
    {
    }

    public void QuitGame()
    {
        // Flushes prefs first. Application.Quit has no effect in the editor.
        PlayerPrefs.Save();
        Application.Quit();
    }
}
