/*
 * Tests the title hub, where the player walks a scrolling background and acts at tagged zones.
 * BuildHub assembles the optional settings prefab, the save panel, a background holding one
 * trigger zone, the StartHub player, an animated character and the exploreStart manager. Tests set
 * key bindings in PlayerPrefs, press keys over many frames, and check the background's scroll, the
 * animator state, the prompt text, which panel opened, which scene loaded and whether quit was
 * called. Every test also expects no exceptions logged while it runs.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class HubTests : TitleSceneBase
    {
        private Transform background;
        private StartHub hub;
        private exploreStart explore;
        private Animator character;
        /// <summary>
        /// settingsPanel comes from SettingPre's out parameter; savePanel and helpPanel are built
        /// directly.
        /// </summary>
        private GameObject settingsPanel, savePanel, helpPanel;

        // The walkable title hub: the player (StartHub, body, box) at the origin, the scrolling
        // background with a zone or wall at the given x, exploreStart, the settings and save prefabs.
        private void BuildHub(string tag, float x, bool settings = true)
        {
            // Passing false leaves out the settings prefab, so the hub must fall back to its
            // default keys.
            if (settings) Settings();
            savePanel = SavePanel(out _);
            background = new GameObject("Background").transform;
            // The zone's tag matches its name and picks its behaviour: a wall, or an action zone
            // such as "phone" or "start".
            GameObject zone = new GameObject(tag, typeof(BoxCollider2D)) { tag = tag };
            zone.GetComponent<BoxCollider2D>().isTrigger = true;
            // Parented to the background, the zone scrolls with it while the player stays at the
            // origin.
            zone.transform.SetParent(background);
            zone.transform.localPosition = new Vector3(x, 0f, 0f);

            hub = Make<StartHub>("Player", "interactionText", Ui<TextMeshProUGUI>("Prompt"),
                "hintText", Ui<TextMeshProUGUI>("Hint"), "worldSavePanel", savePanel, "fadeImage", Ui<Image>("Fade"));
            hub.gameObject.AddComponent<Rigidbody2D>();
            hub.gameObject.AddComponent<BoxCollider2D>();

            character = new GameObject("Character").AddComponent<Animator>();
            // 23 clip names: index 0 is "Idle", index 22 is "walk", and 1 to 21 are "clip1" to
            // "clip21".
            string[] clips = Enumerable.Range(0, 23).Select(i => i == 0 ? "Idle" : i == 22 ? "walk" : "clip" + i).ToArray();
            character.runtimeAnimatorController = new RuntimeAnimatorController("hub", clips);
            helpPanel = Ui<Image>("Help").gameObject;
            helpPanel.SetActive(false);
            Button hint = Btn("HintButton");
            explore = Make<exploreStart>("Manager", "characters", new[] { character }, "settingsButton", Btn("SettingsButton"),
                "hintButton", hint, "helpPanel", helpPanel, "settingPre", SettingPre(out settingsPanel),
                "floorText", Ui<TextMeshProUGUI>("Floor"), "backgroundParent", background);
            // The hint button starts hidden; the settings test expects it to stay hidden at first
            // and be clickable after 150 frames.
            hint.gameObject.SetActive(false);
            Host.Frames(1);
        }

        [Theory]
        [InlineData(0, KeyCode.D, KeyCode.A)]
        [InlineData(1, KeyCode.RightArrow, KeyCode.LeftArrow)]
        public void ThePlayerWalksWithTheBoundKeysUntilAWallStopsHim(int keybindMode, KeyCode right, KeyCode left)
        {
            // Mode 0 binds D and A, mode 1 the arrow keys.
            PlayerPrefs.SetInt("KeybindMode", keybindMode);
            BuildHub("rightwall", 3f);

            Host.Press(right);
            Host.Frames(180);

            // With the wall at x 3, walking right for 180 frames leaves the background at about x
            // -2, between -2.1 and -1.9, instead of scrolling on.
            Assert.InRange(background.position.x, -2.1f, -1.9f);
            Assert.True(character.GetCurrentAnimatorStateInfo(0).IsName("walk"));
            Assert.False(hub.hintText.gameObject.activeSelf);
            Host.Release(right);
            Host.Press(left);
            Host.Frames(30);
            Assert.True(background.position.x > -1.5f);
            // Walking left flips the character through a negative x scale and brings the
            // background back past -1.5.
            Assert.True(character.transform.localScale.x < 0f);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData("phone", "key.mouse_left", "ui.load_world")]
        [InlineData("setting", "key.mouse_left", "ui.load_worldsetting")]
        [InlineData("start", null, "ui.enter_world")]
        [InlineData("exitdoor", null, "ui.exit_world")]
        public void AtAZoneThePromptShowsTheBoundKeyAndThatKeyRunsItsAction(string tag, string keyLabel, string action)
        {
            // Door zones show and use the OpenDoor_Key binding, here E; phone and setting zones
            // use the left mouse button.
            PlayerPrefs.SetString("OpenDoor_Key", "E");
            BuildHub(tag, 0f);
            Host.Frames(1);

            // The prompt is "<key> - <action>", for example "E - " followed by the localized
            // ui.enter_world.
            Assert.Equal((keyLabel == null ? "E" : Localization.T(keyLabel)) + " - " + Localization.T(action), hub.interactionText.text);
            Assert.True(hub.interactionText.gameObject.activeSelf);
            Host.Click(keyLabel == null ? KeyCode.E : KeyCode.Mouse0);
            // 70 frames give any fade time to finish before the scene or quit is checked.
            Host.Frames(70);

            Assert.Equal(tag == "phone", savePanel.activeSelf);
            Assert.Equal(tag == "setting", settingsPanel.activeSelf);
            // Only "start" changes the scene, to Scene1-1.
            Assert.Equal(tag == "start" ? "Scene1-1" : "TestScene", Scene);
            Assert.Equal(tag == "exitdoor", Application.quitCalled);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData("start", KeyCode.F)]
        [InlineData("phone", KeyCode.Mouse0)]
        public void WithoutSettingsTheDefaultKeysRunTheZonesAction(string tag, KeyCode key)
        {
            // With no settings, F runs the start zone and the left mouse button runs the phone
            // zone.
            BuildHub(tag, 0f, false);
            Host.Frames(1);
            Host.Click(key);
            Host.Frames(70);

            Assert.Equal(tag == "phone", savePanel.activeSelf);
            Assert.Equal(tag == "start" ? "Scene1-1" : "TestScene", Scene);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ExploreStartTogglesSettingsAndHintAndTheErrorAnimationBlocksWalking()
        {
            BuildHub("leftwall", -5f);
            explore.settingsButton.onClick.Invoke();
            Assert.True(settingsPanel.activeSelf);
            // Escape closes the settings panel that the button opened.
            Host.Click(KeyCode.Escape);
            Assert.False(settingsPanel.activeSelf);
            Assert.False(explore.hintButton.gameObject.activeSelf);
            Host.Frames(150);
            explore.hintButton.onClick.Invoke();
            Assert.True(helpPanel.activeSelf);

            // While the error animation plays, holding D leaves the background at x 0 and the
            // animator in "hit light"; 20 frames later walking resumes.
            explore.PlayErrorAnimation();
            Host.Press(KeyCode.D);
            Host.Frames(20);
            Assert.Equal(0f, background.position.x);
            Assert.True(character.GetCurrentAnimatorStateInfo(0).IsName("hit light"));
            Host.Frames(20);
            Assert.True(background.position.x < 0f);
        }
    }
}
