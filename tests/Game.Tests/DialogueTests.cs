/*
 * Builds a story scene by hand and plays shipped dialogue scripts through dialogManager. The tests
 * cover line display, languages, resuming a save, and advancing by key, scroll or auto-play. They
 * also cover skipping with its autosave and scene load, hiding, Escape, the backlog and history
 * tree, stream mode, voice interruption, bundle scenes, options, the prologue's mode choice and
 * dialogManagerLevel. BuildStory loads the scene, creates every object, and writes dialogManager's
 * private fields by name while it is inactive. It then activates the manager and steps two frames.
 * PatchAssetLoader's static state is wiped before and after each test.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // A story scene as the game's scenes hold it, playing a shipped script from src/Resources/dialogue.
    public abstract class StorySceneTest : TestBase
    {
        /// <summary>
        /// Set by BuildStory. A test that calls BuildStory twice finds the second build's objects
        /// here.
        /// </summary>
        protected dialogManager dm;
        protected SaveLoadManager save;
        protected ScreenFlash flash;
        protected StarManager stars;
        protected UIAnim heart;
        protected Camera cam;
        protected AudioSource bgm, se, voice;
        protected SpriteRenderer bg, bgEye, bgMouth, bgDynamic;
        protected GameObject dialoguePanel, settingsPanel, modePanel, historyPanel, treePanel;
        protected Button skip, auto, historyButton, treeButton, historyClose, treeClose, storyButton, puzzleButton;
        protected TMP_Text dialogText, nameText, statusText, memText, historyText;
        protected ScrollRect historyScroll;
        /// <summary>
        /// Three named sprites for the heart's UIAnim, so the heart test can tell by reference
        /// which frame is showing.
        /// </summary>
        protected Sprite[] heartFrames = { new Sprite("heart0", null), new Sprite("heart1", null), new Sprite("heart2", null) };

        protected StorySceneTest()
        {
            FreshRun();
        }

        /// <summary>
        /// Clearing buildScenes keeps scenes one test registers from reaching the next test.
        /// </summary>
        public override void Dispose()
        {
            FreshRun();
            Application.buildScenes.Clear();
        }

        // A new run of the game starts without a patch bundle looked up.
        private static void FreshRun()
        {
            // Walks PatchAssetLoader's private static fields. Constants are skipped because they
            // can't be written, dictionary caches are emptied in place, bools go back to false and
            // everything else goes to null.
            foreach (FieldInfo f in typeof(PatchAssetLoader).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            {
                if (f.IsLiteral) continue;
                if (f.GetValue(null) is System.Collections.IDictionary cache) cache.Clear();
                else f.SetValue(null, f.FieldType == typeof(bool) ? false : null);
            }
        }

        protected static SpriteRenderer SR(string name, Component parent = null)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go.AddComponent<SpriteRenderer>();
        }

        protected static Sprite Res(string path)
        {
            return Resources.Load<Sprite>(path);
        }

        /// <summary>
        /// Writes a zip at file holding the given entry paths. A .wav entry gets the bytes of
        /// voice/scene1-1/v0.wav, a .unity entry stays empty, and any other entry gets bg/bg0.png,
        /// all read from the Resources folder beside the test binaries.
        /// </summary>
        protected static void WriteBundle(string file, params string[] entries)
        {
            // Creates the sp folder first, so the zip can be made inside it.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create);
            foreach (string entry in entries)
            {
                using Stream s = zip.CreateEntry(entry).Open();
                string source = Path.Combine(System.AppContext.BaseDirectory, "Resources", entry.EndsWith(".wav") ? "voice/scene1-1/v0.wav" : "bg/bg0.png");
                if (!entry.EndsWith(".unity")) s.Write(File.ReadAllBytes(source));
            }
        }


        /// <summary>
        /// A Return key click, the advance most tests use.
        /// </summary>
        protected static void Enter() => Host.Click(KeyCode.Return);

        /// <summary>
        /// Finds a part of character slot i (1 to 5) under its charcgN node. With no part given, it
        /// returns the slot's body renderer.
        /// </summary>
        protected static SpriteRenderer Slot(int i, string part = "charcg") => GameObject.Find("charcg" + i + "/" + part).GetComponent<SpriteRenderer>();

        /// <summary>
        /// scene becomes the loaded scene, script names the TextAsset under dialogue, next is
        /// handed to dialogManager as sceneName, and resumeAt becomes the saved line to start from.
        /// </summary>
        protected void BuildStory(string scene = "scene1-1", string script = "story", string next = "scene1-2", int resumeAt = 0)
        {
            SceneManager.LoadScene(scene);
            // One frame lets the scene load finish before objects are created in it.
            Host.Frames(1);
            GameObject dmObject = new GameObject("dialogManager");
            // The manager stays inactive until every field is written, so its startup sees the
            // whole rig.
            dmObject.SetActive(false);
            dm = dmObject.AddComponent<dialogManager>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            cam = new GameObject("Main Camera").AddComponent<Camera>();
            bgm = new GameObject("bgm").AddComponent<AudioSource>();
            se = new GameObject("se").AddComponent<AudioSource>();
            voice = new GameObject("voice").AddComponent<AudioSource>();
            bg = SR("bg");
            bgEye = SR("bgeye", bg);
            bgMouth = SR("bgmouth", bg);
            bgDynamic = SR("bgdynamic", bg);
            Transform chars = new GameObject("chars").transform;
            // Five character slots, each with body, eye and mouth renderers for the script's
            // portraits and overlays.
            for (int i = 1; i <= 5; i++)
            {
                Transform node = new GameObject("charcg" + i).transform;
                node.SetParent(chars, false);
                SR("charcg", node);
                SR("chareye", node);
                SR("charmouth", node);
            }

            RectTransform canvas = Ui<RectTransform>("Canvas", null);
            canvas.gameObject.AddComponent<Canvas>();
            GameObject bar = Ui<RectTransform>("setting bar", canvas).gameObject;
            skip = Btn("skipbutton", bar.transform);
            auto = Btn("autobutton", bar.transform);
            Button settingsButton = Btn("settingsbutton", bar.transform);
            historyButton = Btn("historybutton", bar.transform);
            treeButton = Btn("historytree", bar.transform);
            dialogText = Ui<TextMeshProUGUI>("dialogText", canvas);
            nameText = Ui<TextMeshProUGUI>("charName", canvas);
            statusText = Ui<TextMeshProUGUI>("autotext", canvas);
            memText = Ui<TextMeshProUGUI>("memtxt", canvas);
            dialoguePanel = Ui<Image>("dialogPanel", canvas).gameObject;
            Image fade = Ui<Image>("fade", canvas);
            heart = Ui<Image>("heart", canvas).gameObject.AddComponent<UIAnim>();
            heart.frames = heartFrames;
            modePanel = Ui<Image>("modePanel", canvas).gameObject;
            storyButton = Btn("story", modePanel.transform);
            puzzleButton = Btn("puzzle", modePanel.transform);
            historyPanel = Ui<Image>("history", canvas).gameObject;
            historyClose = Btn("closebutton", historyPanel.transform);
            historyText = Ui<TextMeshProUGUI>("text", historyPanel.transform);
            historyScroll = Ui<ScrollRect>("scroll", historyPanel.transform);
            treePanel = Ui<Image>("tree", canvas).gameObject;
            treeClose = Btn("close", treePanel.transform);

            // DialogueHistory and HistoryTreeUI get their panels and buttons through Host.Set,
            // which writes a field by name.
            DialogueHistory history = new GameObject("DialogueHistory").AddComponent<DialogueHistory>();
            Host.Set(history, "historyPanel", historyPanel);
            Host.Set(history, "historyText", historyText);
            HistoryTreeUI tree = new GameObject("HistoryTree").AddComponent<HistoryTreeUI>();
            Host.Set(tree, "historyTreePanel", treePanel);
            Host.Set(tree, "closeTreeButton", treeClose);
            GameObject settings = new GameObject("Settings");
            settingsPanel = Ui<Image>("Panel", Ui<Canvas>("Canvas", settings.transform)).gameObject;

            GameObject effects = new GameObject("ScreenFlash");
            PostProcessVolume volume = effects.AddComponent<PostProcessVolume>();
            flash = effects.AddComponent<ScreenFlash>();
            Host.Set(flash, "volume", volume);
            Host.Set(flash, "flashSprite", SR("flash"));
            stars = new GameObject("Stars").AddComponent<StarManager>();
            // Three stars drawn with bg0, with minAlpha equal to maxAlpha so every star's base
            // alpha is always 0.5.
            Host.Set(stars, "starSprite", Res("bg/bg0"));
            Host.Set(stars, "starCount", 3);
            Host.Set(stars, "minAlpha", 0.5f);
            Host.Set(stars, "maxAlpha", 0.5f);
            // Reuses a SaveLoadManager already present, so resumeAt lands on the instance the
            // manager reads.
            save = Object.FindObjectOfType<SaveLoadManager>() ?? new GameObject("SaveLoadManager").AddComponent<SaveLoadManager>();
            save.savedDialogIndex = resumeAt;

            // Keys are dialogManager's field names. BackGround index 0 is bg0 and 1 is bg109.
            // seClips index 0 is the looping se0 and 1 is the one-shot se1.
            Dictionary<string, object> fields = new Dictionary<string, object>
            {
                ["dialogDataFile"] = Resources.Load<TextAsset>("dialogue/" + script),
                ["bg"] = bg, ["bgEye"] = bgEye, ["bgMouth"] = bgMouth, ["bgDynamic"] = bgDynamic,
                ["vocalSource"] = voice, ["dialoguePanel"] = dialoguePanel, ["settingBar"] = bar,
                ["dialogueHistory"] = history, ["settingPre"] = settings, ["fadePanel"] = fade, ["memtxt"] = memText,
                ["modePanel"] = modePanel, ["modeStoryButton"] = storyButton, ["modePuzzleButton"] = puzzleButton,
                ["BackGround"] = new List<Sprite> { Res("bg/bg0"), Res("bg/bg109") },
                ["bgmClips"] = new List<AudioClip> { new AudioClip("bgm0") },
                ["seClips"] = new List<AudioClip> { new AudioClip("se0"), new AudioClip("se1") },
                ["sceneName"] = next,
            };
            foreach (KeyValuePair<string, object> field in fields) Host.Set(dm, field.Key, field.Value);
            dmObject.SetActive(true);
            // Two frames run the manager's startup and show the first line, with its pictures and
            // sounds, before BuildStory returns.
            Host.Frames(2);
        }
    }

    public class DialogueTests : StorySceneTest
    {
        [Fact]
        public void TheFirstLineShowsWithItsPicturesSoundsAndMemoryTextAndIsMarkedRead()
        {
            BuildStory();

            Assert.Equal("A", nameText.text);
            Assert.Equal("cn0", dialogText.text);
            Assert.Equal("bg0", bg.sprite.name);
            Assert.Equal("a", Slot(3).sprite.name);
            Assert.Equal("b", Slot(1).sprite.name);
            Assert.True(bgm.isPlaying && bgm.clip.name == "bgm0");
            Assert.True(voice.isPlaying && voice.clip.name == "v0");
            Assert.True(se.isPlaying && se.loop && se.clip.name == "se0");
            // The memory text and the CG_bg0 unlock are written on showing the first line, with no
            // input.
            Assert.Equal("45%", memText.text);
            Assert.Equal(1, PlayerPrefs.GetInt("CG_bg0"));
            // readFlags.json in persistent data holds per-chapter lists of read line indices.
            // After one line, scene1-1 lists only 0.
            var read = JsonUtility.FromJson<dialogManager.ReadDB>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "readFlags.json")));
            Assert.Equal("scene1-1", read.entries[0].chapter);
            Assert.Equal(new List<int> { 0 }, read.entries[0].lines);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData("en", "A-en", "en0")]
        [InlineData("zh", "A-zh", "zh0")]
        [InlineData("jp", "A-jp", "jp0")]
        public void NameAndTextComeFromTheChosenLanguagesColumns(string language, string name, string text)
        {
            // The language is read at startup, so it has to be stored before BuildStory.
            PlayerPrefs.SetString("language", language);
            BuildStory();

            Assert.Equal(name, nameText.text);
            Assert.Equal(text, dialogText.text);
        }

        [Theory]
        [InlineData(5, "cn4", true)]
        [InlineData(10, "cn9", false)]
        public void ALoadResumesAtTheSavedLineWithTheLoopingSoundThenPlaying(int saved, string text, bool loopSound)
        {
            // resumeAt 5 shows cn4 and 10 shows cn9. savedDialogIndex reads 0 afterwards, so a
            // saved index is used for one start only.
            BuildStory(resumeAt: saved);

            Assert.Equal(text, dialogText.text);
            Assert.Equal(0, save.savedDialogIndex);
            // At cn4 the looping se0 from earlier lines is playing. At cn9, past the line that
            // stops it, it is not.
            Assert.Equal(loopSound, se.isPlaying && se.clip.name == "se0");
        }

        [Fact]
        public void EnterAndScrollingDownAdvanceButScrollsCloseTogetherCountOnce()
        {
            BuildStory();
            Enter();
            Assert.Equal("cn1", dialogText.text);

            // Two scroll-down ticks on consecutive frames advance one line only. After 12 quiet
            // frames a tick counts again, so the gap that merges ticks is more than 1 frame and at
            // most 13.
            Host.Scroll = new Vector2(0f, -1f);
            Host.Frames(1);
            Host.Scroll = new Vector2(0f, -1f);
            Host.Frames(1);
            Assert.Equal("cn2", dialogText.text);

            Host.Frames(12);
            Host.Scroll = new Vector2(0f, -1f);
            Host.Frames(1);
            Assert.Equal("cn3", dialogText.text);
        }

        [Fact]
        public void AutoPlayWaitsForTheVoiceThenAdvancesUntilALeftClick()
        {
            BuildStory();
            auto.onClick.Invoke();
            Assert.Equal("自动播放中", statusText.text);

            // After 60 frames the first line has not moved, as auto-play waits for its voice. By
            // 100 frames it has advanced once.
            Host.Frames(60);
            Assert.Equal("cn0", dialogText.text);
            Host.Frames(40);
            Assert.Equal("cn1", dialogText.text);

            // A left click turns auto-play off: 120 more frames leave the text on cn1, the label
            // blank and AutoPlayEnabled stored as 0.
            Host.Click(KeyCode.Mouse0);
            Host.Frames(120);
            Assert.Equal("cn1", dialogText.text);
            Assert.Equal("", statusText.text);
            Assert.Equal(0, PlayerPrefs.GetInt("AutoPlayEnabled"));
        }

        [Theory]
        [InlineData("scene1-1", 0, "scene1-2", true)]
        [InlineData("scene1-1", 1, "scene1-2S", true)]
        [InlineData("defeat1", 0, "scene1-2", false)]
        [InlineData("start", 0, "scene1-2", false)]
        [InlineData("prologue", 0, "scene1-2", false)]
        public void SkippingRunsToTheChapterEndWhichAutosavesAndLoadsTheNextScene(string scene, int mode, string next, bool autosaves)
        {
            // GameMode 1 makes the chapter end load the S variant of the next scene.
            PlayerPrefs.SetInt("GameMode", mode);
            BuildStory(scene);
            skip.onClick.Invoke();
            Assert.Equal("快进中", statusText.text);

            Host.Frames(60);

            Assert.Equal(next, Scene);
            string autosave = Path.Combine(Application.persistentDataPath, "autosave.json");
            Assert.Equal(autosaves, File.Exists(autosave));
            Assert.Equal(autosaves, File.Exists(Path.Combine(Application.persistentDataPath, "savegame_0.json")));
            // Only scene1-1 autosaves, writing both autosave.json and savegame_0.json. The
            // autosave names the chapter just finished, not the one being loaded.
            if (autosaves) Assert.Equal(scene, JsonUtility.FromJson<GameData>(File.ReadAllText(autosave)).sceneName);
        }

        [Fact]
        public void WithSkipAllSkippingStopsBeforeTheFirstUnreadLine()
        {
            BuildStory();
            Enter();
            Enter();
            Enter();
            Assert.Equal("cn3", dialogText.text);

            // The second build starts the scene again. Read flags from the first run persist on
            // disk, so scene1-1 counts as read and scene1-2 does not.
            BuildStory();
            Assert.True(dm.HasChapterRead("scene1-1"));
            Assert.False(dm.HasChapterRead("scene1-2"));
            PlayerPrefs.SetInt("SkipAll", 1);
            // SkipAll reaches the manager only through ReloadSkipSettings, so it is stored first
            // and then reloaded.
            dm.ReloadSkipSettings();
            skip.onClick.Invoke();
            Host.Frames(30);

            Assert.Equal("cn3", dialogText.text);
            Assert.Equal("", statusText.text);
            var read = JsonUtility.FromJson<dialogManager.ReadDB>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "readFlags.json")));
            // The list still ends at 3, so skipping halted on the last read line and marked
            // nothing new.
            Assert.Equal(new List<int> { 0, 1, 2, 3 }, read.entries[0].lines);
        }

        [Fact]
        public void HoldingCtrlSkipsOnlyWhileHeld()
        {
            BuildStory();
            // Eight held frames skip several lines. One frame after release the text stops moving,
            // and SkipEnabled stays 0, so holding Ctrl never switches on the lasting skip mode.
            Host.Press(KeyCode.LeftControl);
            Host.Frames(8);
            Host.Release(KeyCode.LeftControl);
            Host.Frames(1);
            string reached = dialogText.text;
            Host.Frames(30);

            Assert.NotEqual("cn0", reached);
            Assert.Equal(reached, dialogText.text);
            Assert.Equal(0, PlayerPrefs.GetInt("SkipEnabled"));
        }

        [Fact]
        public void RightClickHidesTheDialogueAndARightOrLeftClickShowsIt()
        {
            BuildStory();
            Host.Click(KeyCode.Mouse1);
            Assert.False(dialoguePanel.activeSelf || dialogText.gameObject.activeSelf || nameText.gameObject.activeSelf);
            Host.Click(KeyCode.Mouse1);
            Assert.True(dialoguePanel.activeSelf && dialogText.gameObject.activeSelf);

            Host.Click(KeyCode.Mouse1);
            // A left click while the dialogue is hidden also brings back the panel and name.
            Host.Click(KeyCode.Mouse0);
            Assert.True(dialoguePanel.activeSelf && nameText.gameObject.activeSelf);
        }

        [Fact]
        public void EscapeClosesTheTopmostPanelOrElseOpensTheSettings()
        {
            BuildStory();
            Host.Click(KeyCode.Escape);
            Assert.True(settingsPanel.activeSelf);
            Host.Click(KeyCode.Escape);
            Assert.False(settingsPanel.activeSelf);

            // With the history or tree panel open, Escape closes that panel instead of opening the
            // settings, so settings stay closed here.
            historyButton.onClick.Invoke();
            Host.Click(KeyCode.Escape);
            Assert.False(historyPanel.activeSelf);
            treeButton.onClick.Invoke();
            Host.Click(KeyCode.Escape);
            Assert.False(treePanel.activeSelf);
            Assert.False(settingsPanel.activeSelf);
        }

        [Fact]
        public void TheBacklogListsEveryLineShownAndOpensAtTheBottom()
        {
            BuildStory();
            Enter();
            Enter();
            // The scroll is moved to the top so the test can see opening the backlog bring it down
            // to 0.
            historyScroll.verticalNormalizedPosition = 1f;

            historyButton.onClick.Invoke();
            Assert.True(historyPanel.activeSelf);
            // Each shown line is written as name, the full-width colon and text, with a blank line
            // between lines. The third line has no name, so only its text appears.
            Assert.Equal("A：cn0\n\nA：cn1\n\ncn2", historyText.text);
            Assert.Equal(0f, historyScroll.verticalNormalizedPosition);

            historyClose.onClick.Invoke();
            Assert.False(historyPanel.activeSelf);
            // A scroll-up tick reopens the closed backlog.
            Host.Scroll = new Vector2(0f, 1f);
            Host.Frames(1);
            Assert.True(historyPanel.activeSelf);
        }

        [Fact]
        public void TheHistoryTreeOpensFromItsButtonAndClosesFromItsCloseButton()
        {
            BuildStory();
            treeButton.onClick.Invoke();
            Assert.True(treePanel.activeSelf);
            treeClose.onClick.Invoke();
            Assert.False(treePanel.activeSelf);
        }

        [Fact]
        public void StreamModeHidesAListedCgUntilTheSettingIsTurnedOff()
        {
            PlayerPrefs.SetInt("StreamMode", 1);
            BuildStory();
            Enter();
            Enter();
            // With stream mode on, the second line's bg109 shows as bgstream and CG_bg109 stays
            // locked.
            Assert.Equal("bgstream", bg.sprite.name);
            Assert.Equal(0, PlayerPrefs.GetInt("CG_bg109"));

            PlayerPrefs.SetInt("StreamMode", 0);
            // RefreshCurrentBackground reapplies the current line's background under the new
            // setting, which shows bg109 and unlocks its CG.
            dm.RefreshCurrentBackground();
            Assert.Equal("bg109", bg.sprite.name);
            Assert.Equal(1, PlayerPrefs.GetInt("CG_bg109"));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void WithVoiceInterruptAdvancingStopsTheVoice(int interrupt, bool stillPlaying)
        {
            BuildStory();
            // VoiceInterrupt is stored after BuildStory and picked up by ReloadVoiceSettings. 1
            // stops the first line's voice on advance; 0 leaves it playing.
            PlayerPrefs.SetInt("VoiceInterrupt", interrupt);
            dm.ReloadVoiceSettings();
            Enter();

            Assert.Equal(stillPlaying, voice.isPlaying);
        }

        [Theory]
        [InlineData(true, 0, "scene1-2H")]
        [InlineData(false, 0, "scene1-2")]
        [InlineData(true, 1, "scene1-2")]
        public void AnHSceneLoadsFromAnExternalBundleWhereOneIsPresent(bool bundle, int streamMode, string loaded)
        {
            // Only scene1-1 and scene1-2 are build scenes. scene1-2H exists only as an entry in
            // the h1.bundle zip when bundle is true.
            Application.buildScenes.UnionWith(new[] { "scene1-1", "scene1-2" });
            if (bundle) WriteBundle(Path.Combine(Application.persistentDataPath, "sp", "h1.bundle"), "Assets/H/scene1-2H.unity");
            PlayerPrefs.SetInt("StreamMode", streamMode);
            // resumeAt 10 starts on the last line, so one Enter ends the chapter. With stream mode
            // 1, scene1-2 loads even when the bundle is present.
            BuildStory(next: "scene1-2H", resumeAt: 10);

            Enter();
            Host.Frames(40);

            Assert.Equal(loaded, Scene);
        }

        [Fact]
        public void AnOptionAddsItsAffectionOnlyOnceAndLoadsItsScene()
        {
            // Both runs share PlayerPrefs. Affection is still 10 after the second pick, so the
            // option adds nothing the second time.
            for (int replay = 0; replay < 2; replay++)
            {
                BuildStory(script: "options");
                Enter();
                Enter();
                Assert.True(modePanel.activeSelf);

                // The option button is created here and wired to OptionAction.Run. Clicking it
                // closes the options panel at once, and the scene loads within 40 frames.
                Button button = Btn("option", modePanel.transform);
                OptionAction option = button.gameObject.AddComponent<OptionAction>();
                option.dm = dm;
                option.affectionKey = "yuluo";
                option.affectionDelta = 10;
                option.gotoScene = "scene2-1";
                option.optionsPanel = modePanel;
                button.onClick.AddListener(option.Run);
                button.onClick.Invoke();
                Assert.False(modePanel.activeSelf);
                Host.Frames(40);

                Assert.Equal("scene2-1", Scene);
                Assert.Equal(10, PlayerPrefs.GetInt("yuluoAffection"));
            }
        }

        [Theory]
        [InlineData(true, 1, "startS")]
        [InlineData(false, 0, "start")]
        public void InThePrologueTheModeButtonsSetTheModeAndLoadTheStart(bool story, int mode, string scene)
        {
            BuildStory("prologue", "options");
            Enter();
            Enter();
            Assert.True(modePanel.activeSelf);

            (story ? storyButton : puzzleButton).onClick.Invoke();
            Host.Frames(40);

            // The -1 default proves the buttons wrote GameMode: 1 for story, 0 for puzzle, each
            // loading its own start scene.
            Assert.Equal(mode, PlayerPrefs.GetInt("GameMode", -1));
            Assert.Equal(scene, Scene);
        }

        [Fact]
        public void TheLevelDialogueShowsRowsFromTheSavedIndexWithEachSpeakersPortrait()
        {
            // dialogIndex 1 makes dialogManagerLevel start at row 1 of the level script.
            PlayerPrefs.SetInt("dialogIndex", 1);
            GameObject go = new GameObject("dialog");
            // The object stays inactive until its fields and the next button's listener are in
            // place.
            go.SetActive(false);
            dialogManagerLevel level = go.AddComponent<dialogManagerLevel>();
            List<Sprite> portraits = new List<Sprite> { new Sprite("p0", null), new Sprite("p1", null), new Sprite("p2", null) };
            SpriteRenderer image = SR("portrait");
            Button next = Btn("next", null);
            level.dialogDataFile = Resources.Load<TextAsset>("dialogue/level");
            level.sprites = portraits;
            level.image = image;
            level.nameText = Ui<TextMeshProUGUI>("name", null);
            level.dialogText = Ui<TextMeshProUGUI>("text", null);
            next.onClick.AddListener(level.OnClickNext);
            go.SetActive(true);
            Host.Frames(1);

            Assert.Equal("空城樱舞", level.nameText.text);
            Assert.Equal("l1", level.dialogText.text);
            // Each row's portrait comes from sprites by its speaker: row 1 uses portraits[1], and
            // row 2 uses portraits[2].
            Assert.Same(portraits[1], image.sprite);
            next.onClick.Invoke();
            Assert.Equal("???", level.nameText.text);
            Assert.Equal("l2", level.dialogText.text);
            Assert.Same(portraits[2], image.sprite);
        }
    }
}
