/*
 * Tests the title side: the notice screens, title menus, chapter jump, CG gallery and localized
 * panels, all built on TitleSceneBase, which assembles scene objects as the scene files would.
 * Make and Filled create an inactive object, add the script, optionally give each public UI field
 * a fresh child element, and apply name/value pairs through Host.Set. Only then do they activate
 * the object, so the script's Awake already sees its references. Tests then set PlayerPrefs or a
 * read-flags file, step frames or fake input through Host, and check the active scene, panel
 * visibility and saved preferences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Scene pieces the title-side tests share.
    public abstract class TitleSceneBase : TestBase
    {

        // An object whose script reads its fields in Awake: made inactive, fields set as the scene
        // file sets them, then activated.
        protected static T Make<T>(string name, params object[] fields) where T : Component
        {
            return (T)Build(typeof(T), name, false, fields);
        }

        // The same with every UI reference of the script filled with a fresh element of its type.
        protected static Component Filled(Type type, string name, params object[] fields)
        {
            return Build(type, name, true, fields);
        }

        /// <summary>
        /// Shared by Make and Filled. Fields must come in name/value pairs, and an odd count throws
        /// when the last name has no value.
        /// </summary>
        private static Component Build(Type type, string name, bool fill, object[] fields)
        {
            GameObject go = new GameObject(name);
            // The object stays inactive while it is wired, so the script's Awake runs only at
            // SetActive(true), after every field is set.
            go.SetActive(false);
            Component c = go.AddComponent(type);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                // TMP_Text is abstract, so such fields get the concrete TextMeshProUGUI that
                // AddComponent can create.
                Type t = f.FieldType == typeof(TMP_Text) ? typeof(TextMeshProUGUI) : f.FieldType;
                // GameObjects, numbers and strings are never filled; only UIBehaviour types such
                // as Image, Slider or Button get an element.
                if (!fill || !typeof(UIBehaviour).IsAssignableFrom(t)) continue;
                // Buttons come from Btn, and any other element is added to a RectTransform child
                // named after the field under the script's object.
                f.SetValue(c, t == typeof(Button) ? Btn(f.Name, c) : Ui<RectTransform>(f.Name, c).gameObject.AddComponent(t));
            }
            // The explicit pairs are set after the fill, so they replace a filled element, as with
            // the bunny's tooltipPanel.
            for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
            go.SetActive(true);
            return c;
        }

        // The setting prefab's instance: its panel at Canvas/Panel.
        protected static GameObject SettingPre(out GameObject panel)
        {
            GameObject pre = new GameObject("setting");
            Transform canvas = Ui<Canvas>("Canvas", pre.transform).transform;
            panel = Ui<Image>("Panel", canvas).gameObject;
            return pre;
        }

        // The save manager (its slot arrays sized 5 as in its prefab) with its "save Panel" (mode
        // label and five slot texts).
        protected static GameObject SavePanel(out SaveLoadManager manager)
        {
            GameObject panel = Ui<Image>("save Panel").gameObject;
            Ui<TextMeshProUGUI>("slText", panel.transform);
            Transform image = Ui<Image>("Image", panel.transform).transform;
            for (int i = 1; i <= 5; i++) Ui<TextMeshProUGUI>("Text" + i, image);
            // The panel is built first, so it already exists when the manager is activated.
            manager = Make<SaveLoadManager>("SaveLoadManager", "saveSlots", new Button[5], "loadSlots", new Button[5], "slotTexts", new TMP_Text[5]);
            return panel;
        }

        // The story scene's dialogManager (it needs the "bgm" source).
        protected static dialogManager Dialog()
        {
            // The audio source is created first, so it already exists when the dialogManager is
            // added.
            new GameObject("bgm").AddComponent<AudioSource>();
            return Add<dialogManager>("dialogManager");
        }

        // The settings prefab the hub and menus hold (SettingsManager with all its controls).
        protected static SettingsManager Settings()
        {
            // Every control is filled, and only the mixer is supplied.
            return (SettingsManager)Filled(typeof(SettingsManager), "SettingsManager", "audioMixer", new AudioMixer("Mixer"));
        }
    }

    public class TitleMenuTests : TitleSceneBase
    {
        [Fact]
        public void NoticeGoesToThePrologueOnAKeyTheFirstTime()
        {
            // On a first run there is no HasSeenPrologue, and the settings prefab's panel is
            // hidden on start.
            Make<NoticeAutoSkip>("Notice", "settingPre", SettingPre(out GameObject panel));
            Host.Frames(1);
            Assert.False(panel.activeSelf);

            // Any key goes to the prologue and marks it seen, so later runs take the timed path.
            Host.Click(KeyCode.Space);
            Host.Frames(1);

            Assert.Equal("prologue", Scene);
            Assert.Equal(1, PlayerPrefs.GetInt("HasSeenPrologue", 0));
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(0, "start")]
        [InlineData(1, "startS")]
        public void NoticeAfterItsWaitGoesToTheTitleOfTheSavedMode(int mode, string title)
        {
            PlayerPrefs.SetInt("HasSeenPrologue", 1);
            PlayerPrefs.SetInt("GameMode", mode);
            Make<NoticeAutoSkip>("Notice", "autoSkipTime", 2f);

            // Ten 0.15-second frames make 1.5 s, short of the 2 s wait; five more frames reach
            // 2.25 s and pass it.
            Host.Frames(10, 0.15f);
            Assert.Equal("TestScene", Scene);
            Host.Frames(5, 0.15f);

            Assert.Equal(title, Scene);
        }

        [Theory]
        [InlineData(0, "endYLif", "startYLif")]
        [InlineData(1, "startYLif", "startYLif")]
        public void YlNoticeGoesToTheStartMenuOrOnceClearedToTheLastMenu(int cleared, string last, string target)
        {
            // Before clearing, the start menu wins even over a saved "endYLif"; once cleared, the
            // saved menu is followed.
            PlayerPrefs.SetInt("YLIF_Cleared", cleared);
            PlayerPrefs.SetString("YLIF_LastMenu", last);
            Make<NoticeylSkip>("Notice", "settingPre", SettingPre(out GameObject panel));

            Host.Click(KeyCode.Return);
            Host.Frames(1);

            Assert.False(panel.activeSelf);
            Assert.Equal(target, Scene);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void MenuSwitcherAppearsOnceClearedAndSwapsTheMenusSavingTheChoice()
        {
            // Starting in startYLif, a click goes to endYLif and saves it as YLIF_LastMenu.
            Host.Reset("startYLif");
            PlayerPrefs.SetInt("YLIF_Cleared", 1);
            Button button = Btn("SwitchButton");
            Make<MenuSwitcher>("Switcher", "switchButton", button);
            Host.Frames(1);
            Assert.True(button.gameObject.activeSelf);

            button.onClick.Invoke();
            Host.Frames(1);

            Assert.Equal("endYLif", Scene);
            Assert.Equal("endYLif", PlayerPrefs.GetString("YLIF_LastMenu", ""));
            // A fresh switcher built for the new scene switches back.
            button = Btn("SwitchButton");
            Make<MenuSwitcher>("Switcher", "switchButton", button);
            Host.Frames(1);
            button.onClick.Invoke();
            Host.Frames(1);
            Assert.Equal("startYLif", Scene);
        }

        [Fact]
        public void MenuSwitcherStaysHiddenBeforeTheRouteIsCleared()
        {
            Host.Reset("startYLif");
            Button button = Btn("SwitchButton");
            MenuSwitcher switcher = Make<MenuSwitcher>("Switcher", "switchButton", button);
            Host.Frames(1);

            Assert.False(button.gameObject.activeSelf);
            // Calling SwitchMenu directly also does nothing before clearing, not only the hidden
            // button.
            switcher.SwitchMenu();
            Host.Frames(1);
            Assert.Equal("startYLif", Scene);
        }

        private Image[] fades;

        /// <summary>
        /// Either panel may be left null by tests that don't use it; the three fade images are
        /// Chinese, English and Japanese, in that order.
        /// </summary>
        private StartHubMenu HubMenu(GameObject settingPre = null, GameObject loadPanel = null)
        {
            fades = new[] { Ui<Image>("FadeCN"), Ui<Image>("FadeEN"), Ui<Image>("FadeJP") };
            StartHubMenu menu = Make<StartHubMenu>("StartHubMenu", "fadeImage", fades[0], "fadeImageEnglish", fades[1],
                "fadeImageJapanese", fades[2], "loadPanel", loadPanel, "settingPre", settingPre);
            Host.Frames(1);
            return menu;
        }

        [Theory]
        [InlineData("cn", 0)]
        [InlineData("en", 1)]
        [InlineData(" JP ", 2)]
        [InlineData("fr", 1)]
        public void NewGameFadesTheSavedLanguagesImageThenLoadsItsScene(string language, int image)
        {
            // " JP " shows the code is trimmed and compared without regard to case, and "fr" falls
            // back to English, image 1.
            PlayerPrefs.SetString("language", language);
            StartHubMenu menu = HubMenu();
            Assert.All(fades, f => Assert.Equal(0f, f.color.a));

            menu.Btn_NewGame();
            // After 60 frames only the chosen image is opaque and catches raycasts, blocking the
            // menu; the scene loads 110 frames later.
            Host.Frames(60);

            for (int i = 0; i < 3; i++) Assert.Equal(i == image ? 1f : 0f, fades[i].color.a);
            Assert.True(fades[image].raycastTarget);
            Assert.Equal("TestScene", Scene);
            Host.Frames(110);
            Assert.Equal("Scene1-1", Scene);
        }

        [Fact]
        public void LoadOpensTheSaveManagersPanelInLoadModeAndEscClosesIt()
        {
            GameObject savePanel = SavePanel(out SaveLoadManager manager);
            StartHubMenu menu = HubMenu(loadPanel: savePanel);
            Assert.False(savePanel.activeSelf);

            // Opens the save panel in load mode, so its slText shows the localized load label.
            menu.Btn_OpenLoad();
            Host.Frames(1);

            Assert.True(savePanel.activeSelf);
            Assert.Equal(Localization.T("ui.button.load"), savePanel.transform.Find("slText").GetComponent<TMP_Text>().text);
            // Escape closes the panel without any further frame.
            Host.Click(KeyCode.Escape);
            Assert.False(savePanel.activeSelf);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void SettingsTogglesItsPanelEscClosesItAndQuitQuits()
        {
            StartHubMenu menu = HubMenu(SettingPre(out GameObject panel));
            Assert.False(panel.activeSelf);

            // Btn_OpenSettings opens the setting prefab's Canvas/Panel and ToggleSettingsPanel
            // flips it.
            menu.Btn_OpenSettings();
            Assert.True(panel.activeSelf);
            menu.ToggleSettingsPanel();
            Assert.False(panel.activeSelf);
            menu.Btn_OpenSettings();
            Host.Click(KeyCode.Escape);
            Assert.False(panel.activeSelf);

            menu.Btn_Quit();
            // Quit is seen through Application.quitCalled.
            Assert.True(Application.quitCalled);
        }

        [Theory]
        [InlineData("Level2", "Level2S", 1)]
        [InlineData("Level2S", "Level2", 0)]
        public void SceneToggleSwitchesToTheOtherVariantAndSavesTheMode(string from, string to, int mode)
        {
            // Each variant switches to the other, and GameMode saves 1 for the S variant and 0 for
            // the plain one.
            Host.Reset(from);
            Add<SceneToggle>("Toggle").ToggleScene();
            Host.Frames(1);

            Assert.Equal(to, Scene);
            Assert.Equal(mode, PlayerPrefs.GetInt("GameMode", -1));
        }

        [Fact]
        public void ChapterAsksToConfirmOnlyWhenReadAndYesLoadsIt()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "readFlags.json"),
                "{\"entries\":[{\"chapter\":\"scene2-1\",\"lines\":[3]}]}");
            Dialog();
            Transform root = new GameObject("Chapters").transform;
            // Chapter buttons are named after their scenes and are found under scanRoot.
            Button read = Btn("scene2-1", root), unread = Btn("scene3-1", root);
            GameObject panel = Ui<Image>("ConfirmPanel").gameObject;
            TMP_Text text = Ui<TextMeshProUGUI>("ConfirmText", panel.transform);
            Button yes = Btn("Yes", panel.transform), no = Btn("No", panel.transform);
            Make<ChapterJump>("ChapterJump", "confirmPanel", panel, "confirmText", text, "yesButton", yes, "noButton", no, "scanRoot", root);
            Assert.False(panel.activeSelf);

            // An unread chapter never shows the confirm panel.
            unread.onClick.Invoke();
            Assert.False(panel.activeSelf);
            read.onClick.Invoke();
            Assert.True(panel.activeSelf);
            // The prompt is the confirm line above the chapter's localized name, and the Yes
            // button's label is localized too.
            Assert.Equal(Localization.T("ui.confirm_jump") + "\n" + Localization.T("scene2-1"), text.text);
            Assert.Equal(Localization.T("Yes"), yes.GetComponentInChildren<TMP_Text>().text);
            no.onClick.Invoke();
            Assert.False(panel.activeSelf);

            // Yes loads the chapter on the next frame.
            read.onClick.Invoke();
            yes.onClick.Invoke();
            Host.Frames(1);
            Assert.Equal("scene2-1", Scene);
        }

        private CGGalleryManager gallery;
        private Button preview;
        private Transform grid;

        private static Sprite Cg(string name) => new Sprite(name, null);

        // 13 covers (two pages); cover 0 has variants a (unlocked), b (locked) and c (unlocked).
        private void BuildGallery()
        {
            // Only the value 1 unlocks, so CG_b, set to 2, stays locked.
            PlayerPrefs.SetInt("CG_a", 1);
            PlayerPrefs.SetInt("CG_c", 1);
            PlayerPrefs.SetInt("CG_b", 2);
            GameObject tile = new GameObject("CGItem", typeof(Image), typeof(Button), typeof(CanvasGroup));
            // The tile becomes the prefab the gallery instantiates for each cover.
            Host.RegisterPrefab(null, tile);
            var covers = new List<Sprite>();
            for (int i = 0; i < 13; i++) covers.Add(Cg("cover" + i));
            var group = new CGGalleryManager.CGGroup();
            foreach (string key in new[] { "a", "b", "c" })
                group.variants.Add(new CGGalleryManager.CGVariant { bgKey = " " + key, sprite = Cg("cg_" + key) });
            var locked = new CGGalleryManager.CGGroup();
            // The second cover's only variant, z, has no saved flag, so its tile is locked.
            locked.variants.Add(new CGGalleryManager.CGVariant { bgKey = "z", sprite = Cg("cg_z") });
            grid = Ui<Image>("Grid").transform;
            preview = Btn("Preview");
            gallery = Make<CGGalleryManager>("Gallery", "cgGrid", grid, "cgItemPrefab", tile,
                "prevPageButton", Btn("Prev"), "nextPageButton", Btn("Next"),
                "pageText", Ui<TextMeshProUGUI>("Page"), "previewPanel", preview,
                "cgCovers", covers, "cgGroups", new List<CGGalleryManager.CGGroup> { group, locked });
            // The gallery's own object serves as its panel and is set after activation.
            Host.Set(gallery, "galleryPanel", gallery.gameObject);
            Host.Frames(1);
        }

        private GameObject TileAt(int i) => Get<List<GameObject>>(gallery, "items")[i];

        [Fact]
        public void GalleryLightsUnlockedTilesAndThePreviewStepsThroughUnlockedVariants()
        {
            BuildGallery();
            // 13 covers at 12 per page make two pages.
            Assert.Equal("1/2", Get<TMP_Text>(gallery, "pageText").text);
            Assert.Equal(1f, TileAt(0).GetComponent<CanvasGroup>().alpha);
            // A locked tile is dimmed to 0.3 alpha and cannot be clicked.
            Assert.Equal(0.3f, TileAt(1).GetComponent<CanvasGroup>().alpha);
            Assert.False(TileAt(1).GetComponent<Button>().interactable);

            TileAt(0).GetComponent<Button>().onClick.Invoke();
            Assert.True(preview.gameObject.activeSelf);
            Assert.Equal("cg_a", preview.image.sprite.name);
            // Preview clicks skip the locked b and close after the last unlocked variant.
            preview.onClick.Invoke();
            Assert.Equal("cg_c", preview.image.sprite.name);
            preview.onClick.Invoke();
            Assert.False(preview.gameObject.activeSelf);

            Get<Button>(gallery, "nextPageButton").onClick.Invoke();
            Assert.Equal("2/2", Get<TMP_Text>(gallery, "pageText").text);
            // Page 2 shows only cover 12 in the first tile, and the rest are hidden.
            Assert.Equal("cover12", TileAt(0).GetComponent<Image>().sprite.name);
            Assert.False(TileAt(1).activeSelf);
        }

        [Fact]
        public void GalleryRightClickOrEscClosesThePreviewThenEscClosesTheGallery()
        {
            BuildGallery();
            Button tile = TileAt(0).GetComponent<Button>();

            tile.onClick.Invoke();
            // Right click or Escape closes only the preview, and the gallery stays open.
            Host.Click(KeyCode.Mouse1);
            Assert.False(preview.gameObject.activeSelf);
            tile.onClick.Invoke();
            Host.Click(KeyCode.Escape);
            Assert.False(preview.gameObject.activeSelf);
            Assert.True(gallery.gameObject.activeSelf);

            // With no preview open, Escape closes the gallery itself.
            Host.Click(KeyCode.Escape);
            Assert.False(gallery.gameObject.activeSelf);
        }

        [Fact]
        public void CloseButtonHidesItsPanel()
        {
            GameObject panel = Ui<Image>("Popup").gameObject;
            CloseButton close = Add<CloseButton>("Close");
            close.panelToClose = panel;

            close.ClosePanel();

            Assert.False(panel.activeSelf);
        }

        [Fact]
        public void SteamButtonOpensTheStorePage()
        {
            Add<OpenSteamPage>("Steam").OpenQuadrangleSteam();

            // The URL is checked only by its store prefix.
            Assert.StartsWith("https://store.steampowered.com/app/", Application.lastOpenedUrl);
        }

        [Fact]
        public void BunnyHoverSwapsTheIconsAndShowsTheTooltipAndAClickOpensTheSurvey()
        {
            // Filled provides the icons and tooltip text, while the tooltip panel is given
            // explicitly.
            var bunny = (BunnySurveyButton)Filled(typeof(BunnySurveyButton), "Bunny", "tooltipPanel", Ui<Image>("Tooltip").gameObject);
            Host.Frames(1);
            Assert.False(bunny.tooltipPanel.activeSelf);
            // On start the tooltip text is set from surveyTooltip, and the panel stays hidden
            // until hover.
            Assert.Equal(bunny.surveyTooltip, bunny.tooltipText.text);

            // The pointer handlers run with null event data.
            bunny.OnPointerEnter(null);
            Assert.True(bunny.tooltipPanel.activeSelf);
            Assert.True(bunny.heartIcon.gameObject.activeSelf);
            Assert.False(bunny.brokenIcon.gameObject.activeSelf);
            bunny.OnPointerExit(null);
            Assert.False(bunny.tooltipPanel.activeSelf);
            Assert.True(bunny.brokenIcon.gameObject.activeSelf);

            // A click opens surveyURL.
            bunny.OnPointerClick(null);
            Assert.Equal(bunny.surveyURL, Application.lastOpenedUrl);
        }

        [Theory]
        [InlineData(typeof(SettingsPanelLocalization), "languageText", "en", "Language")]
        [InlineData(typeof(SettingsPanelLocalization), "returnTitleText", "jp", "タイトルへ戻る")]
        [InlineData(typeof(PassPanelLocalization), "cluetext", "en", "Clue found")]
        [InlineData(typeof(BattleSelectPanelLocalization), "titleText", "en", "Select Items")]
        public void PanelLabelsComeFromTheCsvInTheChosenLanguage(Type panel, string field, string language, string expected)
        {
            // The language is set before the panel wakes, so its labels are filled in that
            // language.
            Localization.Init(language);
            Component c = Filled(panel, "Panel");
            // Only panels with a taskText field get a key there, set before the first frame so the
            // panel translates it.
            TMP_Text task = c.GetType().GetField("taskText")?.GetValue(c) as TMP_Text;
            if (task != null) task.text = "ui.next.demo";
            Host.Frames(1);

            Assert.Equal(expected, Get<TMP_Text>(c, field).text);
            // No label may be left empty or still holding a raw "ui." key.
            foreach (TMP_Text label in c.GetComponentsInChildren<TMP_Text>())
                Assert.False(label.text.StartsWith("ui.") || label.text == "", label.name + ": " + label.text);
            if (task != null) Assert.Equal(Localization.T("ui.next.demo"), task.text);
        }
    }
}
