/*
 * Each test builds the settings prefab in code: a SettingsManager on the root, with every control
 * under Canvas/Panel. The test then drives the dropdowns, sliders and buttons and checks
 * PlayerPrefs, the AudioMixer's exposed parameters, Screen, and the controllers the settings push
 * into. Restart starts a new run of the engine on the same save folder, and a Build after it shows
 * which choices were stored and read back. The settings, mixer and closeButton fields are
 * overwritten by each Build, so after a Restart they refer to the newest copy. Dispose fails any
 * test that let a script throw.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests : TestBase
    {
        // No test may leave an exception thrown inside the scripts.
        public override void Dispose() => Assert.Empty(Host.Exceptions);

        private SettingsManager settings;
        private AudioMixer mixer;
        private Button closeButton;

        /// <summary>
        /// The four volume sliders are built with a maximum of 2, which lets the volume test reach
        /// +6.02 dB; every other slider keeps a maximum of 1.
        /// </summary>
        private static Slider Bar(Transform parent, string name, float max = 1f)
        {
            Slider s = Ui<Slider>(name, parent);
            s.maxValue = max;
            return s;
        }

        // The settings prefab: SettingsManager on its root, the controls under Canvas/Panel.
        private SettingsManager Build()
        {
            GameObject root = new GameObject("Setting");
            // The root stays inactive until every field is assigned, so SettingsManager's Awake
            // only runs at SetActive(true) and sees every reference.
            root.SetActive(false);
            SettingsManager s = root.AddComponent<SettingsManager>();
            Transform p = Ui<RectTransform>("Panel", Ui<RectTransform>("Canvas", s));
            s.settingPanel = p.gameObject;
            s.languageDropdown = Ui<TMP_Dropdown>("language", p);
            s.languageDropdown.AddOptions(new List<string> { "简体中文", "繁體中文", "English", "日本語" });
            s.resolutionDropdown = Ui<TMP_Dropdown>("resolution", p);
            foreach (string volume in new[] { "master", "bgm", "muni", "se" })
                Host.Set(s, volume + "VolumeSlider", Bar(p, volume, 2f));
            s.audioMixer = mixer = new AudioMixer("Mixer");
            s.moveSpeedSlider = Bar(p, "moveSpeed");
            s.moveSpeedValueText = Ui<TextMeshProUGUI>("moveSpeedText", p);
            s.autoPlayIntervalSlider = Bar(p, "autoPlay");
            foreach (string button in new[] { "skipAllOnButton", "skipAllOffButton", "voiceInterruptOnButton", "voiceInterruptOffButton",
                "streamModeButton", "normalModeButton", "dynamicCGOnButton", "dynamicCGOffButton", "effectOnButton", "effectOffButton",
                "pickUpKeyButton", "attackKeyButton", "openDoorKeyButton", "touchKeyButton", "backToTitleButton", "quitGameButton" })
                Host.Set(s, button, Btn(button, p));
            // The reset button goes to no field; the reset test finds it by name.
            Btn("ResetButton", p);
            closeButton = Btn("close", p);
            // The close listener is wired here by the test, just as the other controls are
            // assigned here.
            closeButton.onClick.AddListener(s.ClosesettingPanel);
            root.SetActive(true);
            // One frame lets Start run, which the tests expect to load the saved values into the
            // controls.
            Host.Frames(1);
            return settings = s;
        }

        private static string Label(Button b) => b.GetComponentInChildren<TMP_Text>().text;

        /// <summary>
        /// Fails the test when the mixer has no such exposed parameter, before the value is used.
        /// </summary>
        private float Db(string parameter)
        {
            Assert.True(mixer.GetFloatInternal(parameter, out float value));
            return value;
        }

        // A new run of the game: the engine restarts on the same save folder.
        private static void Restart()
        {
            Host.Reset("TestScene", Application.persistentDataPath);
        }

        [Fact]
        public void TheLanguageDropdownSavesTheChoiceAndReloadsTheScene()
        {
            Build();
            GameObject sceneObject = new GameObject("SceneObject");

            // Index 3 is 日本語. One frame later the scene has been reloaded, which destroys
            // SceneObject while the settings object survives.
            settings.languageDropdown.value = 3;
            Host.Frames(1);
            Assert.True(sceneObject == null);
            Assert.True(settings != null);

            Restart();
            Assert.Equal(3, PlayerPrefs.GetInt("LanguageIndex"));
            // After a restart, the index is read back and the language code stored for index 3 is
            // "jp".
            Assert.Equal("jp", PlayerPrefs.GetString("language"));
            Assert.Equal(3, Build().languageDropdown.value);
        }

        [Theory]
        [InlineData(SystemLanguage.ChineseSimplified, "zh", 1)]
        [InlineData(SystemLanguage.German, "en", 2)]
        public void TheFirstStartPicksTheLanguageFromTheSystem(SystemLanguage system, string code, int index)
        {
            // With no saved choice, Simplified Chinese is expected to give "zh" with index 1, and
            // a language with no entry (German) falls back to "en" with index 2.
            Application.systemLanguageOverride = system;
            Build();

            Assert.Equal(code, PlayerPrefs.GetString("language"));
            Assert.Equal(index, PlayerPrefs.GetInt("LanguageIndex"));
            Assert.Equal(index, settings.languageDropdown.value);
        }

        [Fact]
        public void AnIndexSavedUnderTheOldKeyIsKept()
        {
            // An index stored under the "Language" key is expected to be picked up and copied to
            // "LanguageIndex".
            PlayerPrefs.SetInt("Language", 2);
            Build();

            Assert.Equal(2, settings.languageDropdown.value);
            Assert.Equal(2, PlayerPrefs.GetInt("LanguageIndex"));
        }

        [Fact]
        public void TheResolutionDropdownAppliesAndRestoresTheChoice()
        {
            Build();
            TMP_Dropdown dropdown = settings.resolutionDropdown;
            Assert.Equal(new[] { "Full Screen / 全屏", "1280 x 720", "1600 x 900", "1920 x 1080", "2560 x 1440" },
                dropdown.options.ConvertAll(o => o.text));
            // With nothing saved, the dropdown starts at index 3, which is 1920 x 1080.
            Assert.Equal(3, dropdown.value);

            dropdown.value = 1;
            // Choosing a size applies it in a window. Index 0 below instead gives full screen at
            // 1920 by 1080.
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Restart();
            Assert.Equal(1, Build().resolutionDropdown.value);
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));

            settings.resolutionDropdown.value = 0;
            Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
            Restart();
            Assert.Equal(0, Build().resolutionDropdown.value);
            Assert.True(Screen.fullScreen);
        }

        [Fact]
        public void TheVolumeSlidersSetTheMixerInDecibelsAndAreSaved()
        {
            Build();
            // The expected decibels follow 20·log10(v). The default bgm level gives 20·log10(0.5)
            // ≈ −6.02 dB, a value of 2 gives +6.02, 1 gives 0 and 0.1 gives −20. A value of 0 is
            // expected to give −80 rather than −∞.
            Assert.Equal(-6.02f, Db("BGMVolume"), 2);
            Assert.Equal(0.7f, settings.seVolumeSlider.value);

            settings.masterVolumeSlider.value = 2f;
            settings.bgmVolumeSlider.value = 1f;
            settings.muniVolumeSlider.value = 0.1f;
            settings.seVolumeSlider.value = 0f;

            Assert.Equal(6.02f, Db("MasterVolume"), 2);
            Assert.Equal(0f, Db("BGMVolume"), 2);
            Assert.Equal(-20f, Db("MuniVolume"), 2);
            Assert.Equal(-80f, Db("SEVolume"), 2);
            Restart();
            Build();
            Assert.Equal(0.1f, settings.muniVolumeSlider.value);
            Assert.Equal(6.02f, Db("MasterVolume"), 2);
        }

        [Fact]
        public void TheTogglesAreSavedAndTheDialogueReloadsThem()
        {
            // OpenStory supplies a dialogManager and its background renderer showing the CG bg148,
            // which the toggles below must reach.
            SaveLoadTests.OpenStory();
            Build();
            dialogManager dialog = Object.FindObjectOfType<dialogManager>();
            SpriteRenderer bg = GameObject.Find("bg").GetComponent<SpriteRenderer>();
            Sprite cg = bg.sprite;
            Assert.Equal("bg148", cg.name);

            Click(settings.skipAllOnButton);
            Click(settings.voiceInterruptOnButton);
            Assert.True(Get<bool>(dialog, "skipAll"));
            Assert.True(Get<bool>(dialog, "interruptImmediate"));
            Assert.False(settings.skipAllOnButton.interactable);
            // A selected choice has its own button made non-interactable, and the other button's
            // image becomes fully transparent.
            Assert.Equal(0f, settings.skipAllOffButton.image.color.a);

            Click(settings.streamModeButton);
            // Stream mode must replace the CG sprite, and normal mode must put the same sprite
            // back.
            Assert.NotEqual(cg, bg.sprite);
            Click(settings.normalModeButton);
            Assert.Equal(cg, bg.sprite);
            Click(settings.dynamicCGOffButton);
            settings.autoPlayIntervalSlider.value = 0.8f;
            Click(closeButton);

            Restart();
            Assert.Equal((1, 1, 0, 0, 0.8f), (PlayerPrefs.GetInt("SkipAll"), PlayerPrefs.GetInt("VoiceInterrupt"),
                PlayerPrefs.GetInt("StreamMode"), PlayerPrefs.GetInt("DynamicCG"), PlayerPrefs.GetFloat("AutoPlaySpeed", 0f)));
            Build();
            Assert.False(settings.dynamicCGOffButton.interactable);
            Assert.Equal(0.8f, settings.autoPlayIntervalSlider.value);
            Assert.False(settings.skipAllOnButton.interactable);
        }

        [Fact]
        public void MoveSpeedIsSavedAndAppliedToTheExploreBattleAndHubControllers()
        {
            Build();
            Assert.Equal("1.0x", settings.moveSpeedValueText.text);
            exploreManager explore = Add<exploreManager>("explore");
            BattleManager battle = Add<BattleManager>("battle");
            exploreStart hub = Add<exploreStart>("hub");

            settings.moveSpeedSlider.value = 1.6f;

            Assert.Equal("1.6x", settings.moveSpeedValueText.text);
            // A slider value of 1.6 is expected to show "1.6x" and to set backgroundMoveSpeed to 4
            // on all three controllers that exist when it moves.
            Assert.Equal((4f, 4f, 4f), (explore.backgroundMoveSpeed, battle.backgroundMoveSpeed, hub.backgroundMoveSpeed));
            Click(closeButton);
            Restart();
            Assert.Equal(1.6f, Build().moveSpeedSlider.value);
        }

        [Fact]
        public void TheKeyModeAppliesToEveryControllerWithAKeyMap()
        {
            Build();
            Component[] controllers = { Add<exploreManager>("explore"), Add<BattleManager>("battle"), Add<exploreStart>("hub"), Add<Doordect>("door") };

            // The effect buttons switch the key layout. Off stores KeybindMode 1, and every
            // controller's leftKey becomes LeftArrow; on returns it to A.
            Click(settings.effectOffButton);
            Assert.Equal(1, PlayerPrefs.GetInt("KeybindMode"));
            Assert.All(controllers, c => Assert.Equal(KeyCode.LeftArrow, Get<KeyCode>(c, "leftKey")));
            Assert.False(settings.effectOffButton.interactable);

            Click(settings.effectOnButton);
            Assert.All(controllers, c => Assert.Equal(KeyCode.A, Get<KeyCode>(c, "leftKey")));
        }

        [Fact]
        public void RebindingShowsAnUnderscoreThenSavesAndShowsTheNextKey()
        {
            Build();
            // The default labels are mouse left, mouse right, F and C.
            Assert.Equal(new[] { "LMB", "RMB", "F", "C" }, new[] { Label(settings.pickUpKeyButton), Label(settings.attackKeyButton), Label(settings.openDoorKeyButton), Label(settings.touchKeyButton) });
            Assert.Equal(KeyCode.F, settings.GetKey("OpenDoor"));

            Click(settings.attackKeyButton);
            // While waiting for a key, the button shows "_". A frame has to pass before the key
            // press is read, which is why Frames(1) comes before the Space press.
            Assert.Equal("_", Label(settings.attackKeyButton));
            Host.Frames(1);
            Host.Click(KeyCode.Space);

            Assert.Equal("SPC", Label(settings.attackKeyButton));
            Assert.Equal("Space", PlayerPrefs.GetString("Attack_Key"));
            // The key is stored by its KeyCode name and shown in short form ("SPC"). An action
            // with no binding, such as "Jump", gives KeyCode.None.
            Assert.Equal(KeyCode.Space, settings.GetKey("Attack"));
            Assert.Equal("空格 - 攻击", settings.FormatHint("攻击", settings.GetKey("Attack")));
            Assert.Equal("鼠标左键 - 拾取", settings.FormatHint("拾取", settings.GetKey("PickUp")));
            Assert.Equal(KeyCode.None, settings.GetKey("Jump"));
        }

        [Fact]
        public void ResetReloadsTheStageAndBackToTitleLoadsTheTitleOnce()
        {
            SceneManager.LoadScene("scene1-1");
            Host.Frames(1);
            Build();
            GameObject stageObject = new GameObject("StageObject");

            Click(GameObject.Find("ResetButton").GetComponent<Button>());
            Host.Frames(1);
            // Reset reloads the current scene, which destroys StageObject while staying on
            // scene1-1.
            Assert.True(stageObject == null);
            Assert.Equal("scene1-1", SceneManager.GetActiveScene().name);

            Click(settings.backToTitleButton);
            Host.Frames(1);
            Assert.Equal("startYLif", SceneManager.GetActiveScene().name);
            GameObject titleObject = new GameObject("TitleObject");
            // On the title scene, a second back-to-title press must not reload it, so TitleObject
            // survives.
            Click(settings.backToTitleButton);
            Host.Frames(1);
            Assert.True(titleObject != null);
            Assert.True(settings != null);
        }

        [Fact]
        public void QuitAndCloseSaveTheSettings()
        {
            Build();
            PlayerPrefs.SetInt("SkipAll", 1);
            Click(settings.quitGameButton);
            // Quitting is expected to write PlayerPrefs out to playerprefs.json in the save
            // folder. Closing the panel is also expected to save, as the restart below shows.
            Assert.True(Application.quitCalled);
            Assert.Contains("SkipAll", File.ReadAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json")));

            PlayerPrefs.SetInt("VoiceInterrupt", 1);
            Click(closeButton);
            Assert.False(settings.settingPanel.activeSelf);
            Restart();
            Assert.Equal(1, PlayerPrefs.GetInt("VoiceInterrupt"));
        }

        [Fact]
        public void TheFirstManagerSurvivesSceneLoadsAndLaterCopiesGo()
        {
            SettingsManager first = Build();
            SceneManager.LoadScene("scene1-1");
            Host.Frames(1);
            // The second Build is a later copy. After one frame, the first copy must still be
            // SettingsManager.instance and be the only one left.
            Build();
            Host.Frames(1);

            Assert.Same(first, SettingsManager.instance);
            Assert.Same(first, Assert.Single(Object.FindObjectsOfType<SettingsManager>()));
        }

        // The scene's settings button and its panel under a parent that starts hidden.
        private (Button, GameObject) SettingsButton(bool viaPrefab)
        {
            // Panel and a later sibling "Other" sit under a Canvas that starts hidden, so Panel
            // begins at sibling index 0.
            Transform pre = new GameObject("Setting", typeof(RectTransform)).transform;
            GameObject settingPanel = Ui<Image>("Panel", Ui<RectTransform>("Canvas", pre)).gameObject;
            Ui<Image>("Other", settingPanel.transform.parent);
            settingPanel.transform.parent.gameObject.SetActive(false);
            GameObject go = new GameObject("SettingsButton", typeof(RectTransform));
            // The button object stays inactive until settingPre or settingPanel is set, so its
            // Awake sees the reference.
            go.SetActive(false);
            SimpleSettingsButton button = go.AddComponent<SimpleSettingsButton>();
            if (viaPrefab) button.settingPre = pre.gameObject;
            else button.settingPanel = settingPanel;
            go.SetActive(true);
            Host.Frames(1);
            return (go.GetComponent<Button>(), settingPanel);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheSettingsButtonOrEscTogglesThePanel(bool viaPrefab)
        {
            (Button button, GameObject panel) = SettingsButton(viaPrefab);
            Assert.False(panel.activeInHierarchy);

            Click(button);
            Assert.True(panel.activeInHierarchy);
            // Opening moves the panel behind "Other" to the last of the two siblings, index 1.
            // Escape then toggles it shut and open again.
            Assert.Equal(1, panel.transform.GetSiblingIndex());
            Host.Click(KeyCode.Escape);
            Assert.False(panel.activeInHierarchy);
            Host.Click(KeyCode.Escape);
            Assert.True(panel.activeInHierarchy);
        }

        [Fact]
        public void ASettingsButtonEnabledAgainStillOpensWithOneClick()
        {
            (Button button, GameObject panel) = SettingsButton(false);
            // Disabling and re-enabling the button must not register a second click handler that
            // would undo the first click.
            button.gameObject.SetActive(false);
            button.gameObject.SetActive(true);

            Click(button);
            Assert.True(panel.activeInHierarchy);
        }
    }
}
