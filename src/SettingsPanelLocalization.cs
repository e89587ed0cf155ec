/*
 * Fills the labels of a settings panel with localized strings: each serialized label field is
 * paired with one key passed to Localization.T, and the returned string replaces the label's text.
 * The labels are written once from Start and again whenever RefreshTexts is called, so a language
 * switch elsewhere can re-run it to update the panel in place.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Holds only inspector references and keeps no state of its own, so each refresh simply overwrites
/// the same labels again.
/// </summary>
public class SettingsPanelLocalization : MonoBehaviour
{
    /// <summary>
    /// Every label is optional: a field left empty in the inspector is skipped by RefreshTexts
    /// rather than raising an error, so one script can serve panel variants that lack some rows.
    /// </summary>
    public TextMeshProUGUI languageText;
    public TextMeshProUGUI graphicsText;
    public TextMeshProUGUI masterVolumeText;
    public TextMeshProUGUI bgmVolumeText;
    public TextMeshProUGUI charVolumeText;
    public TextMeshProUGUI seVolumeText;
    public TextMeshProUGUI resetStageText;
    public TextMeshProUGUI controlsTitleText;
    public TextMeshProUGUI quickSkipTitleText;
    public TextMeshProUGUI voiceSkipTitleText;
    public TextMeshProUGUI moveSpeedTitleText;
    public TextMeshProUGUI returnTitleText;
    public TextMeshProUGUI quitGameText;
    public TextMeshProUGUI wsadText;
    public TextMeshProUGUI arrowText;
    public TextMeshProUGUI pickupText;
    public TextMeshProUGUI openDoorText;
    public TextMeshProUGUI attackText;
    public TextMeshProUGUI interactText;
    public TextMeshProUGUI skipReadText;
    public TextMeshProUGUI skipAllText;
    public TextMeshProUGUI skipNowText;
    public TextMeshProUGUI skipLineText;
    public TextMeshProUGUI gameModeTitleText;
    public TextMeshProUGUI streamModeText;
    public TextMeshProUGUI normalModeText;
    public TextMeshProUGUI autoPlayIntervalText;
    public TextMeshProUGUI dynamicCGTitleText;
    public TextMeshProUGUI dynamicCGOnText;
    public TextMeshProUGUI dynamicCGOffText;
    
    /// <summary>
    /// Start runs after every Awake in the scene, so localization setup done in an Awake elsewhere
    /// has already run before the first lookup here.
    /// </summary>
    void Start()
    {
        RefreshTexts();
    }
    
    /// <summary>
    /// Public so a language-change handler or a UI event can call it; each label is checked for
    /// null and then given the string returned for its key. Two labels use keys outside the
    /// ui.settings group (the return title and quit game), so renaming keys must cover those too.
    /// </summary>
    public void RefreshTexts()
    {
        if (languageText != null) languageText.text = Localization.T("ui.settings.language");
        if (graphicsText != null) graphicsText.text = Localization.T("ui.settings.graphics");
        if (masterVolumeText != null) masterVolumeText.text = Localization.T("ui.settings.master_volume");
        if (bgmVolumeText != null) bgmVolumeText.text = Localization.T("ui.settings.bgm_volume");
        if (charVolumeText != null) charVolumeText.text = Localization.T("ui.settings.char_volume");
        if (seVolumeText != null) seVolumeText.text = Localization.T("ui.settings.se_volume");
        if (resetStageText != null) resetStageText.text = Localization.T("ui.settings.reset_stage");
        if (controlsTitleText != null) controlsTitleText.text = Localization.T("ui.settings.controls");
        if (quickSkipTitleText != null) quickSkipTitleText.text = Localization.T("ui.settings.quick_skip");
        if (voiceSkipTitleText != null) voiceSkipTitleText.text = Localization.T("ui.settings.voice_skip");
        if (moveSpeedTitleText != null) moveSpeedTitleText.text = Localization.T("ui.settings.move_speed");
        if (returnTitleText != null) returnTitleText.text = Localization.T("ui.return.title");
        if (quitGameText != null) quitGameText.text = Localization.T("ui.quit.game");
        if (gameModeTitleText != null) gameModeTitleText.text = Localization.T("ui.settings.game_mode");
        if (streamModeText != null) streamModeText.text = Localization.T("ui.settings.stream_mode");
        if (normalModeText != null) normalModeText.text = Localization.T("ui.settings.normal_mode");
        if (autoPlayIntervalText != null) autoPlayIntervalText.text = Localization.T("ui.settings.auto_play_interval");
        if (dynamicCGTitleText != null) dynamicCGTitleText.text = Localization.T("ui.settings.dynamic_cg");
        if (dynamicCGOnText != null) dynamicCGOnText.text = Localization.T("ui.settings.dynamic_cg_on");
        if (dynamicCGOffText != null) dynamicCGOffText.text = Localization.T("ui.settings.dynamic_cg_off");
        
        // The control and skip labels follow; their order relative to the block above does not
        // matter because every assignment is independent.
        if (wsadText != null) wsadText.text = Localization.T("ui.settings.wsad");
        if (arrowText != null) arrowText.text = Localization.T("ui.settings.arrows");
        if (pickupText != null) pickupText.text = Localization.T("ui.settings.pickup");
        if (openDoorText != null) openDoorText.text = Localization.T("ui.settings.open_door");
        if (attackText != null) attackText.text = Localization.T("ui.settings.attack");
        if (interactText != null) interactText.text = Localization.T("ui.settings.interact");
        if (skipReadText != null) skipReadText.text = Localization.T("ui.settings.skip_read");
        if (skipAllText != null) skipAllText.text = Localization.T("ui.settings.skip_all");
        if (skipNowText != null) skipNowText.text = Localization.T("ui.settings.skip_now");
        if (skipLineText != null) skipLineText.text = Localization.T("ui.settings.skip_line");
    }
}
