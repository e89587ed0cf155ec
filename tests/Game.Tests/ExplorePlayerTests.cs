using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // An exploration scene: the player (Doordect, HealthManager, ItemUsageManager, its Animator) and its canvas,
    // with the settings object carried over from the title holding the player's key bindings.
    public abstract class ExploreScene : TestBase
    {
        protected Doordect player;
        protected HealthManager health;
        protected ItemUsageManager usage;
        protected Animator body;
        protected Button[] slots;
        protected Button use, delete;
        protected TextMeshProUGUI interaction, full, thought, itemName, itemDesc, tPanelText;
        protected GameObject itemPanel, nextPanel, codePanel, bubble, tPanel;
        protected Image aki;
        protected TMP_InputField code;

        protected static T Ui<T>(string name, Component parent = null) where T : Component
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        protected static void Wire(object target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2) Host.Set(target, (string)fields[i], fields[i + 1]);
        }

        // The persistent settings object from the title, with the saved bindings E (pick up), F (doors), C (touch).
        protected static void BindKeys()
        {
            PlayerPrefs.SetString("PickUp_Key", "E");
            PlayerPrefs.SetString("OpenDoor_Key", "F");
            PlayerPrefs.SetString("Touch_Key", "C");
            PlayerPrefs.SetString("Attack_Key", "Mouse1");
            GameObject settings = new GameObject("SettingsManager");
            settings.SetActive(false);
            SettingsManager.instance = settings.AddComponent<SettingsManager>();
            exploreManager.isExternalAnimationPlaying = false;
        }

        protected static string Hint(string key, string action)
        {
            return SettingsManager.instance.FormatHint(Localization.T(action), SettingsManager.instance.GetKey(key));
        }

        // Builds the scene; the test adds what else its scene holds, then runs the first frame.
        protected void BuildPlayer(int slotCount = 3)
        {
            BindKeys();
            new GameObject("ScreenFlash").AddComponent<ScreenFlash>();
            Canvas canvas = Ui<Canvas>("Canvas");
            Image list = Ui<Image>("item list", canvas);
            Ui<Image>("listimage", list);
            slots = new Button[slotCount];
            for (int i = 0; i < slotCount; i++)
            {
                slots[i] = Ui<Button>("slot" + i, list);
                Ui<Image>("icon", slots[i]);
            }
            GameObject go = new GameObject("Player", typeof(Rigidbody2D), typeof(BoxCollider2D));
            go.tag = "Player";
            body = go.AddComponent<Animator>();
            health = go.AddComponent<HealthManager>();
            nextPanel = Ui<Image>("nextlevel", canvas).gameObject;
            Ui<TextMeshProUGUI>("text", nextPanel.transform);
            Wire(health, "isPlayer", true, "healthBar", Ui<Slider>("hp", canvas), "healthText", Ui<TextMeshProUGUI>("hpText", canvas),
                "nextlevelPanel", nextPanel, "dangerStatusIcon", new Sprite("danger", new Texture2D(1, 1)));
            full = Ui<TextMeshProUGUI>("full", canvas);
            usage = go.AddComponent<ItemUsageManager>();
            Wire(usage, "fullText", full);
            player = go.AddComponent<Doordect>();
            itemPanel = Ui<Image>("itemDetails", canvas).gameObject;
            codePanel = Ui<Image>("passwordPanel", canvas).gameObject;
            use = Ui<Button>("use", itemPanel.transform);
            Ui<TextMeshProUGUI>("label", use);
            delete = Ui<Button>("delete", itemPanel.transform);
            aki = Ui<Image>("aki", canvas);
            bubble = Ui<Image>("bubble", canvas).gameObject;
            tPanel = Ui<Image>("tPanel", canvas).gameObject;
            Wire(player, "interactionText", interaction = Ui<TextMeshProUGUI>("interaction", canvas), "fullText", full,
                "nextlevelPanel", nextPanel, "itemDetailsPanel", itemPanel, "passwordPanel", codePanel,
                "passwordInputField", code = Ui<TMP_InputField>("code", codePanel.transform),
                "useButton", use, "deleteButton", delete, "closeButton", Ui<Button>("close", itemPanel.transform),
                "itemDetailsImage", Ui<Image>("image", itemPanel.transform),
                "itemDetailsDescription", itemName = Ui<TextMeshProUGUI>("name", itemPanel.transform),
                "itemDetailsLongDescription", itemDesc = Ui<TextMeshProUGUI>("desc", itemPanel.transform),
                "akiIcon", aki, "thoughtBubble", bubble, "thoughtText", thought = Ui<TextMeshProUGUI>("thought", bubble.transform),
                "tPanel", tPanel, "tPanelText", tPanelText = Ui<TextMeshProUGUI>("tText", tPanel.transform),
                "usefulRingSprite", new Sprite("ring", new Texture2D(1, 1)), "sceneName", "nextScene");
        }

        // An object of the scene with a trigger box, at x along the player's floor.
        protected static GameObject Place(string name, string tag = "Item", float x = 0f)
        {
            GameObject go = new GameObject(name, typeof(BoxCollider2D));
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.AddComponent<SpriteRenderer>().sprite = new Sprite(name, new Texture2D(1, 1));
            go.tag = tag;
            go.transform.position = new Vector3(x, 0f, 0f);
            return go;
        }

        // Walks onto a new item and presses the pick-up key.
        protected GameObject Take(string name, string tag = "Item")
        {
            GameObject item = Place(name, tag, player.transform.position.x);
            Host.Frames(1);
            Host.Click(KeyCode.E);
            Host.Frames(1);
            return item;
        }

        // Opens the slot with its number key and clicks Use, then waits out the use cooldown.
        protected void Use(int slot)
        {
            Host.Click(KeyCode.Alpha1 + slot);
            use.onClick.Invoke();
            Host.Frames(50);
        }

        protected Sprite Slot(int i)
        {
            return slots[i].transform.Find("icon").GetComponent<Image>().sprite;
        }

        protected static void Walk(GameObject who, float x)
        {
            who.transform.position = new Vector3(x, who.transform.position.y, 0f);
            Host.Frames(1);
        }
    }

    public class ExplorePlayerTests : ExploreScene
    {
        [Fact]
        public void PickUpFillsTheFirstFreeSlotCountsFItemsAndSaysWhenFull()
        {
            BuildPlayer(2);
            Host.Frames(1);
            GameObject ladder = Place("小梯子", "FItem");
            Host.Frames(1);
            Assert.Equal(Hint("PickUp", "ui.pickup"), interaction.text);
            Host.Click(KeyCode.E);
            Host.Frames(1);

            Assert.True(ladder == null);
            Assert.Equal("小梯子", Slot(0).name);
            Assert.Equal(1f, slots[0].transform.Find("icon").GetComponent<Image>().color.a);
            Assert.NotNull(slots[0].transform.Find("UsefulRingUI"));
            Assert.Equal(Localization.T("ui.task.usefulhint"), tPanelText.text);
            Assert.Equal(1, JsonUtility.FromJson<ItemData>(PlayerPrefs.GetString("FItem_小梯子")).quantity);

            Take("神秘古画");
            GameObject third = Take("酒精");
            Assert.True(third != null);
            Assert.Equal(Localization.T("ui.inventory_full"), full.text);
            Assert.Null(slots[1].transform.Find("UsefulRingUI"));
            Assert.False(PlayerPrefs.HasKey("FItem_神秘古画"));

            Host.Click(KeyCode.Alpha2);
            Assert.True(itemPanel.activeSelf);
            Assert.Equal("神秘古画", itemName.text);
            slots[0].onClick.Invoke();
            Assert.Equal("小梯子", itemName.text);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData("ItemTop", KeyCode.W, true)]
        [InlineData("ItemTop", KeyCode.None, false)]
        [InlineData("FItemBottom", KeyCode.S, true)]
        [InlineData("ItemBottom", KeyCode.W, false)]
        public void TopAndBottomItemsNeedUpOrDownHeld(string tag, KeyCode held, bool taken)
        {
            BuildPlayer();
            Host.Frames(1);
            Host.Press(held);
            Take("伤药", tag);
            Assert.Equal(taken, Slot(0) != null);
        }

        [Fact]
        public void TheItemPanelReadsTheItemListInTheChosenLanguageAndClosesOnEscOrRightClick()
        {
            PlayerPrefs.SetString("language", "en");
            BuildPlayer();
            Host.Frames(1);
            Place("小梯子");
            Host.Frames(1);
            Assert.True(bubble.activeSelf);
            Assert.Equal("This is: Small ladder.", thought.text);
            Host.Click(KeyCode.E);
            Host.Click(KeyCode.Alpha1);

            Assert.Equal("Small ladder", itemName.text);
            Assert.Equal("Use it to stand higher and reach items up high", itemDesc.text);
            Assert.Equal(Localization.T("ui.use_item"), use.GetComponentInChildren<TextMeshProUGUI>().text);
            Host.Click(KeyCode.Escape);
            Assert.False(itemPanel.activeSelf);
            Host.Click(KeyCode.Alpha1);
            Host.Click(KeyCode.Mouse1);
            Assert.False(itemPanel.activeSelf);
        }

        [Fact]
        public void UseTakeBackAndDeleteWorkFromTheItemPanel()
        {
            BuildPlayer();
            Host.RegisterPrefab("小梯子", new GameObject("小梯子"));
            new GameObject("background");
            Host.Frames(1);
            Take("小梯子", "FItem");
            Take("小梯子", "FItem");

            Use(0);
            Assert.False(itemPanel.activeSelf);
            Assert.NotNull(GameObject.Find("小梯子(Clone)"));
            Host.Click(KeyCode.Alpha1);
            Assert.Equal(Localization.T("ui.take_back"), use.GetComponentInChildren<TextMeshProUGUI>().text);
            use.onClick.Invoke();
            Host.Frames(50);
            Assert.Null(GameObject.Find("小梯子(Clone)"));

            Host.Click(KeyCode.Alpha1);
            delete.onClick.Invoke();
            Assert.Null(Slot(0));
            Assert.False(itemPanel.activeSelf);
            Assert.Equal(1, JsonUtility.FromJson<ItemData>(PlayerPrefs.GetString("FItem_小梯子")).quantity);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void StoolsCannotBeUsedInTheAir()
        {
            BuildPlayer();
            Host.RegisterPrefab("小板凳", new GameObject("小板凳"));
            new GameObject("background");
            Host.Frames(1);
            Take("小板凳");
            Host.Press(KeyCode.W);
            Use(0);
            Assert.Equal(Localization.T("ui.cannot_use_in_air"), full.text);
            Assert.Null(GameObject.Find("小板凳(Clone)"));
        }
    }
}
