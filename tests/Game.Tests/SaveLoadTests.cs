/*
 * Each test builds a story scene in code, then drives the save/load panel with simulated clicks,
 * keys and hover events. It then checks the JSON save files, the JPG thumbnails and the panel
 * texts left in Application.persistentDataPath. OpenStory subscribes a sceneLoaded handler that
 * rebuilds the scene objects on every load, then clones the manager from a registered prefab and
 * loads scene1-1. After that, tests open the panel through the setting bar and act on buttons
 * found by path under the manager's savePanel. Every test must call Open first, because the
 * manager field and everything read through it stay null until then.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SaveLoadTests : TestBase
    {
        // No test may leave an exception thrown inside the scripts.
        public override void Dispose() => Assert.Empty(Host.Exceptions);

        private SaveLoadManager manager;

        /// <summary>
        /// Every Find path is relative to this transform, so "Image/slot2" reaches the second save
        /// button inside the slot container.
        /// </summary>
        private Transform panel => manager.savePanel.transform;

        private static string Data => Application.persistentDataPath;

        /// <summary>
        /// Builds one tab-separated dialogue row of 24 cells, of which only 0, 1, 3, 4, 5 and 6 are
        /// set. string.Join writes the null cells as empty, so Row(1, "乙", "第二句") gives "#", "1",
        /// "", "bg0", "第二句", "2", "乙" followed by 17 empty cells.
        /// </summary>
        private static string Row(int index, string name, string text)
        {
            string[] cells = new string[24];
            cells[0] = "#";
            cells[1] = index.ToString();
            cells[3] = "bg0";
            cells[4] = text;
            cells[5] = (index + 1).ToString();
            cells[6] = name;
            return string.Join("\t", cells);
        }

        // A story scene: bgm, the canvas with its setting bar and texts, the save panel, the fade
        // image and the dialogue (three lines on the CG bg148, then the chapter end) with its history.
        private static void BuildStory()
        {
            new GameObject("bgm").AddComponent<AudioSource>();
            Transform canvas = Ui<RectTransform>("Canvas");
            Transform bar = Ui<RectTransform>("setting bar", canvas);
            foreach (string b in new[] { "savebutton", "loadbutton", "skipbutton", "autobutton", "settingsbutton", "historybutton" })
                Ui<Button>(b, bar);
            Ui<TextMeshProUGUI>("dialogText", canvas);
            Ui<TextMeshProUGUI>("charName", canvas);
            Ui<Image>("FadeImage", canvas);

            // These names and this nesting are the paths the tests pass to Find, such as
            // "Image/Text2" or "confirmPanel/confirmtext".
            Transform panel = Ui<RectTransform>("save Panel", canvas);
            Ui<TextMeshProUGUI>("slText", panel);
            Ui<TextMeshProUGUI>("pageText", panel);
            foreach (string b in new[] { "autoSaveLoadButton", "closebutton", "next", "previous" })
                Ui<Button>(b, panel);
            Transform slots = Ui<RectTransform>("Image", panel);
            // Builds five of each slot control, the same count as the five-element arrays the
            // prefab is given in OpenStory.
            for (int i = 1; i <= 5; i++)
            {
                Ui<Button>("slot" + i, slots);
                Ui<Button>("slot" + i + "lo", slots);
                Ui<TextMeshProUGUI>("Text" + i, slots);
                Ui<RectTransform>("mark" + i, slots);
            }
            Transform confirm = Ui<RectTransform>("confirmPanel", panel);
            Ui<TextMeshProUGUI>("confirmtext", confirm);
            Btn("confirmButton", confirm);
            Btn("cancelButton", confirm);
            Transform preview = Ui<RectTransform>("SavePreview", panel);
            Ui<RawImage>("Image", preview);
            foreach (string t in new[] { "PreviewTime", "PreviewChapter", "PreviewSpeaker" })
                Ui<TextMeshProUGUI>(t, preview);

            DialogueHistory history = Ui<DialogueHistory>("history", canvas);
            history.historyPanel = Ui<RectTransform>("historyPanel", canvas).gameObject;
            GameObject go = new GameObject("dialogManager");
            // The object stays inactive while its fields are filled, so dialogManager's Awake only
            // runs at the SetActive(true) below, with every reference already set.
            go.SetActive(false);
            dialogManager dialog = go.AddComponent<dialogManager>();
            // The script is three spoken lines and then the "@" line; three Returns take the
            // player past all three lines to the chapter end.
            dialog.dialogDataFile = new TextAsset("story", string.Join("\n",
                Row(0, "甲", "第一句"), Row(1, "乙", "第二句"), Row(2, "甲", "第三句"), "@"));
            dialog.BackGround.Add(new Sprite("bg148", new Texture2D(4, 4)));
            dialog.bg = new GameObject("bg").AddComponent<SpriteRenderer>();
            dialog.settingBar = bar.gameObject;
            dialog.dialogueHistory = history;
            // The chapter-end test expects scene2-1 to be the active scene after the last line,
            // which is the name set here.
            dialog.sceneName = "scene2-1";
            go.SetActive(true);
        }

        // The manager made from its prefab (five slots a kind), then the story scene scene1-1
        // loaded; every scene loaded is a story scene, its objects there before the load is heard.
        internal static SaveLoadManager OpenStory()
        {
            // The handler is never removed, so scene1-1 and every later load build a fresh story.
            // Subscribing before LoadScene is what gives scene1-1 its objects.
            SceneManager.sceneLoaded += (scene, mode) => BuildStory();
            GameObject prefab = Host.RegisterPrefab("Prefabs/SaveLoadManager", new GameObject("SaveLoadManager"));
            SaveLoadManager asset = prefab.AddComponent<SaveLoadManager>();
            // The arrays are set on the prefab's component before Instantiate, so the clone
            // receives arrays of the same length.
            Host.Set(asset, "saveSlots", new Button[5]);
            Host.Set(asset, "loadSlots", new Button[5]);
            Host.Set(asset, "slotTexts", new TMP_Text[5]);
            SaveLoadManager manager = Object.Instantiate(prefab).GetComponent<SaveLoadManager>();
            SceneManager.LoadScene("scene1-1");
            // Three frames let the scene load and the new objects' start-up run before the caller
            // looks at the dialogue or the panel.
            Host.Frames(3);
            return manager;
        }

        private void Open()
        {
            manager = OpenStory();
        }

        private T Find<T>(string path) where T : Component
        {
            return panel.Find(path).GetComponent<T>();
        }

        /// <summary>
        /// i is the slot's 1-based position on the current page.
        /// </summary>
        private string SlotText(int i) => Find<TMP_Text>("Image/Text" + i).text;

        /// <summary>
        /// The button is found by its full path from the scene root, and two frames pass after the
        /// click before the caller inspects the panel.
        /// </summary>
        private void ClickBar(string button)
        {
            Click(GameObject.Find("Canvas/setting bar/" + button).GetComponent<Button>());
            Host.Frames(2);
        }

        [Fact]
        public void SavingWritesTheSlotItsThumbnailAndTheCollectedItems()
        {
            Open();
            // One Return moves from 第一句 to 第二句, so the save must record the second line, its
            // speaker and diaIndex 2.
            Host.Click(KeyCode.Return);
            PlayerPrefs.SetInt("yuluoAffection", 9);
            // An item stored under the "FItem_" key prefix as JSON is expected to turn up in the
            // save's collectedItems.
            PlayerPrefs.SetString("FItem_shovel", "{\"itemName\":\"shovel\",\"quantity\":2}");

            ClickBar("savebutton");
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal("存档", Find<TMP_Text>("slText").text);
            Assert.False(Find<Button>("Image/slot2lo").gameObject.activeSelf);
            // Slot 2 on page 1 writes savegame_1.json. Slot 1 is kept for the autosave, so manual
            // files are numbered from the slot position minus one.
            Click(Find<Button>("Image/slot2"));

            GameData data = JsonUtility.FromJson<GameData>(File.ReadAllText(Path.Combine(Data, "savegame_1.json")));
            Assert.Equal(("scene1-1", 2, "第二句", "乙", 9), (data.sceneName, data.diaIndex, data.dialogTextContent, data.dialogSpeakerName, data.yuluoAffection));
            Assert.Equal("shovel", Assert.Single(data.collectedItems).itemName);
            Texture2D thumb = new Texture2D(2, 2);
            Assert.True(thumb.LoadImage(File.ReadAllBytes(Path.Combine(Data, "savethumb_1.jpg"))));
            // Whatever the screen size, the stored thumbnail must decode to 480 by 270.
            Assert.Equal((480, 270), (thumb.width, thumb.height));
            Assert.Contains("第1-1章", SlotText(2));
            Assert.Contains("乙：「第二句」", SlotText(2));
        }

        /// <summary>
        /// Calls the slot's EventTrigger handlers directly with a fresh PointerEventData, standing
        /// in for a pointer entering or leaving the slot.
        /// </summary>
        private void Hover(string slot, bool enter)
        {
            PointerEventData e = new PointerEventData(EventSystem.current);
            EventTrigger trigger = Find<EventTrigger>("Image/" + slot);
            if (enter) ((IPointerEnterHandler)trigger).OnPointerEnter(e);
            else ((IPointerExitHandler)trigger).OnPointerExit(e);
        }

        // Opens the panel in save mode and saves the shown line to a slot of the current page.
        private void SaveTo(string slot)
        {
            ClickBar("savebutton");
            Click(Find<Button>("Image/" + slot));
        }

        /// <summary>
        /// File 0 holds the autosave copy and files 1 and up hold manual saves on the page layout.
        /// </summary>
        private int SavedIndex(int file) =>
            JsonUtility.FromJson<GameData>(File.ReadAllText(Path.Combine(Data, "savegame_" + file + ".json"))).diaIndex;

        [Fact]
        public void AFilledSlotAsksBeforeItIsOverwritten()
        {
            Open();
            SaveTo("slot2");
            // Advancing the dialogue makes the second save's diaIndex (2) differ from the first
            // (1), so the file shows which save survived.
            Host.Click(KeyCode.Return);
            GameObject confirm = panel.Find("confirmPanel").gameObject;
            Assert.False(confirm.activeSelf);

            Click(Find<Button>("Image/slot2"));
            Assert.True(confirm.activeSelf);
            Assert.Equal("覆盖此存档？", Find<TMP_Text>("confirmPanel/confirmtext").text);
            Assert.Equal("覆盖", Find<TMP_Text>("confirmPanel/confirmButton/Text").text);
            Click(Find<Button>("confirmPanel/cancelButton"));
            Assert.False(confirm.activeSelf);
            // Cancelling must leave the first save untouched.
            Assert.Equal(1, SavedIndex(1));

            Click(Find<Button>("Image/slot2"));
            Click(Find<Button>("confirmPanel/confirmButton"));
            Assert.Equal(2, SavedIndex(1));
        }

        [Fact]
        public void EscClosesTheConfirmBoxThenThePanel()
        {
            Open();
            SaveTo("slot2");
            // Clicking the already filled slot again opens the overwrite confirm box; the first
            // Escape must close only that box.
            Click(Find<Button>("Image/slot2"));

            Host.Click(KeyCode.Escape);
            Assert.False(panel.Find("confirmPanel").gameObject.activeSelf);
            Assert.True(panel.gameObject.activeSelf);
            Host.Click(KeyCode.Escape);
            Assert.False(panel.gameObject.activeSelf);
        }

        [Fact]
        public void SlotTextsAndTheHoverPreviewShowTheSave()
        {
            Open();
            Host.Click(KeyCode.Return);
            SaveTo("slot2");
            ClickBar("loadbutton");
            Assert.Equal("读档", Find<TMP_Text>("slText").text);
            // On the load page, slot 1 is labelled as the autosave, while slot 3, never saved,
            // reads "Empty Slot".
            Assert.Equal("<color=#F2ABB4>[自动存档]</color>", SlotText(1));
            Assert.Equal("Empty Slot", SlotText(3));

            Hover("slot2lo", true);
            // The time is checked only for its shape: two two-digit pairs, a space and then
            // hour:minute.
            Assert.Matches(@"^\d\d/\d\d \d\d:\d\d$", Find<TMP_Text>("SavePreview/PreviewTime").text);
            Assert.Equal("第1-1章", Find<TMP_Text>("SavePreview/PreviewChapter").text);
            Assert.Equal("乙：「第二句」", Find<TMP_Text>("SavePreview/PreviewSpeaker").text);
            Assert.Equal(480, Find<RawImage>("SavePreview/Image").texture.width);
            // The mark next to the slot shows only while the pointer is over it, and the exit
            // below hides it and clears the preview.
            Assert.True(panel.Find("Image/mark2").gameObject.activeSelf);

            Hover("slot2lo", false);
            Assert.Equal("", Find<TMP_Text>("SavePreview/PreviewSpeaker").text);
            Assert.Null(Find<RawImage>("SavePreview/Image").texture);
            Assert.False(panel.Find("Image/mark2").gameObject.activeSelf);
        }

        [Fact]
        public void PagesRunFromOneToFifteenAndMapToTheirFiles()
        {
            Open();
            ClickBar("savebutton");
            Button next = Find<Button>("next");
            // Pressing previous on page 1 must stay on page 1 rather than wrap to 15.
            Click(Find<Button>("previous"));
            Assert.Equal("1/15", Find<TMP_Text>("pageText").text);

            Click(next);
            Assert.Equal("2/15", Find<TMP_Text>("pageText").text);
            Click(Find<Button>("Image/slot2"));
            // Page 2, slot 2 maps to file (2 − 1) × 5 + (2 − 1) = 6, while page 1, slot 2 maps to
            // file 1.
            Assert.True(File.Exists(Path.Combine(Data, "savegame_6.json")));
            // No Return was pressed in this test, so the save holds the first line.
            Assert.Contains("第一句", SlotText(2));

            // Twenty presses from page 2 would pass page 15, so the count must stop at 15 and not
            // wrap.
            for (int i = 0; i < 20; i++) Click(next);
            Assert.Equal("15/15", Find<TMP_Text>("pageText").text);
            Assert.Equal("Empty Slot", SlotText(2));
        }

        [Fact]
        public void LoadingASlotRestoresProgressFadesAndResumesAtTheSavedLine()
        {
            Open();
            Host.Click(KeyCode.Return);
            PlayerPrefs.SetInt("yuluoAffection", 9);
            PlayerPrefs.SetInt("xingxiaAffection", 3);
            PlayerPrefs.SetString("FItem_knife", "{\"itemName\":\"knife\",\"quantity\":1}");
            SaveTo("slot2");
            // These values are changed after saving, so the load must restore them.
            // xingxiaAffection, however, is expected to keep its later value 7 rather than the
            // saved 3.
            PlayerPrefs.SetInt("yuluoAffection", 4);
            PlayerPrefs.SetInt("xingxiaAffection", 7);
            PlayerPrefs.DeleteKey("FItem_knife");
            // Moving to another scene means the load must switch back to scene1-1.
            SceneManager.LoadScene("scene2-1");
            Host.Frames(3);

            ClickBar("loadbutton");
            Click(Find<Button>("Image/slot2lo"));
            Assert.Equal("读取此存档？", Find<TMP_Text>("confirmPanel/confirmtext").text);
            Click(Find<Button>("confirmPanel/confirmButton"));
            Host.Frames(10);
            Image fade = GameObject.Find("Canvas/FadeImage").GetComponent<Image>();
            // Ten frames after confirming, the fade is part-way and the old scene is still active:
            // the scene change waits for the fade.
            Assert.InRange(fade.color.a, 0.1f, 0.9f);
            Assert.Equal("scene2-1", SceneManager.GetActiveScene().name);
            Host.Frames(40);

            Assert.Equal("scene1-1", SceneManager.GetActiveScene().name);
            Assert.Equal("第二句", GameObject.Find("Canvas/dialogText").GetComponent<TMP_Text>().text);
            Assert.Equal((9, 7), (PlayerPrefs.GetInt("yuluoAffection"), PlayerPrefs.GetInt("xingxiaAffection")));
            Assert.Contains("knife", PlayerPrefs.GetString("FItem_knife"));
        }

        [Fact]
        public void TheChapterEndAutosavesAndTheAutosaveButtonLoadsIt()
        {
            Open();
            // Three Returns pass all three lines and reach the "@" end, and 60 frames give the
            // chapter-end transition time to finish.
            for (int i = 0; i < 3; i++) Host.Click(KeyCode.Return);
            Host.Frames(60);
            Assert.Equal("scene2-1", SceneManager.GetActiveScene().name);
            Assert.Equal(3, JsonUtility.FromJson<GameData>(File.ReadAllText(Path.Combine(Data, "autosave.json"))).diaIndex);
            // The autosave is written both to autosave.json and as file 0 with its own thumbnail,
            // each with diaIndex 3.
            Assert.Equal(3, SavedIndex(0));
            Assert.True(File.Exists(Path.Combine(Data, "savethumb_0.jpg")));

            // The load and save buttons hide the autosave button; the hub menu opens the panel bare.
            manager.OnClickLoad();
            // The autosave tag is followed by a space and then the save's summary, here the last
            // line spoken before the end.
            Assert.StartsWith("<color=#F2ABB4>[自动存档]</color> ", SlotText(1));
            Assert.Contains("甲：「第三句」", SlotText(1));
            Click(Find<Button>("autoSaveLoadButton"));
            Host.Frames(60);
            Assert.Equal("scene1-1", SceneManager.GetActiveScene().name);
            Assert.Equal("第三句", GameObject.Find("Canvas/dialogText").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void ASecondManagerFromThePrefabGivesWayToTheOneThatSurvived()
        {
            Open();
            // Another copy of the same prefab is spawned after the first has survived the scene
            // load. One frame later only the first copy may remain.
            Object.Instantiate(Resources.Load<GameObject>("Prefabs/SaveLoadManager"));
            Host.Frames(1);

            Assert.Same(manager, Assert.Single(Object.FindObjectsOfType<SaveLoadManager>()));
        }

        [Fact]
        public void ManualSavesNeverTakeTheAutosaveSlotAndEmptySlotsAskNothing()
        {
            Open();
            ClickBar("savebutton");
            // onClick is invoked directly, which runs the listeners even though the button is not
            // interactable. The test therefore checks that slot 1 still writes nothing.
            Find<Button>("Image/slot1").onClick.Invoke();
            Assert.False(Find<Button>("Image/slot1").interactable);
            Assert.False(File.Exists(Path.Combine(Data, "savegame_0.json")));

            ClickBar("loadbutton");
            Assert.False(Find<Button>("Image/slot3lo").interactable);
            // An empty load slot is also invoked directly and must not open the confirm box.
            Find<Button>("Image/slot3lo").onClick.Invoke();
            Assert.False(panel.Find("confirmPanel").gameObject.activeSelf);
        }
    }
}
