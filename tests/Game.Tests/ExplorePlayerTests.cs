/*
 * Tests exploration of a level through a scene base that builds the player, its canvas, the
 * explore manager and the puzzle. Each test first calls BuildPlayer, optionally BuildManager or
 * BuildPuzzle, and places tagged objects. Only then does it run the first frame, because the
 * components read their assigned fields when they start. Tagged trigger boxes near the player
 * drive its prompts, pick-ups, doors, touches and damage. The assertions read the texts, panels,
 * PlayerPrefs records, background position and animator state that result. The player's health
 * starts at 100 in these tests, and panels that load a scene do so about 125 frames later.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// An exploration scene: the player (Doordect, HealthManager, ItemUsageManager, its Animator) and its canvas,
// with the settings object carried over from the title holding the player's key bindings.
public abstract class ExploreScene : TestBase
{
    /// <summary>
    /// These are the objects that BuildPlayer creates and assigns; the tests read them directly in
    /// their assertions.
    /// </summary>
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

    // The persistent settings object from the title, with the saved bindings E (pick up), F (doors), C (touch).
    protected static void BindKeys()
    {
        // The touch key is stored as its own PlayerPrefs entry. The other three bindings go
        // through the carried-over settings object.
        PlayerPrefs.SetString("Touch_Key", "C");
        CarriedSettings("E", "F", "Mouse1");
        // The flag is static and outlives a single test. Clearing it stops an animation flag left
        // by an earlier test from blocking this test's input.
        exploreManager.isExternalAnimationPlaying = false;
    }

    /// <summary>
    /// Builds a prompt the same way the game's settings object does. The expected text therefore
    /// follows the current language and the bound key, for example the pick-up hint showing E.
    /// </summary>
    protected static string Hint(string key, string action) => SettingsManager.instance.FormatHint(Localization.T(action), SettingsManager.instance.GetKey(key));

    // Builds the scene; the test adds what else its scene holds, then runs the first frame.
    protected void BuildPlayer(int slotCount = 3)
    {
        BindKeys();
        new GameObject("ScreenFlash").AddComponent<ScreenFlash>();
        Canvas canvas = Ui<Canvas>("Canvas");
        Image list = Ui<Image>("item list", canvas);
        Ui<Image>("listimage", list);
        // Each slot is a button under "item list" with an "icon" child. Slot(i) reads the sprite
        // from that child.
        slots = new Button[slotCount];
        for (int i = 0; i < slotCount; i++)
        {
            slots[i] = Ui<Button>("slot" + i, list);
            Ui<Image>("icon", slots[i]);
        }
        // The player needs a Rigidbody2D and a BoxCollider2D so that trigger boxes fire on it, and
        // it needs the "Player" tag.
        GameObject go = new GameObject("Player", typeof(Rigidbody2D), typeof(BoxCollider2D));
        go.tag = "Player";
        body = go.AddComponent<Animator>();
        health = go.AddComponent<HealthManager>();
        nextPanel = Ui<Image>("nextlevel", canvas).gameObject;
        Ui<TextMeshProUGUI>("text", nextPanel.transform);
        // The same "nextlevel" panel goes to both HealthManager and Doordect, so level-end and
        // door tests can check one object. The danger sprite is what the thought icon shows at low
        // health.
        Set(health, "isPlayer", true, "healthBar", Ui<Slider>("hp", canvas), "healthText", Ui<TextMeshProUGUI>("hpText", canvas),
            "nextlevelPanel", nextPanel, "dangerStatusIcon", new Sprite("danger", new Texture2D(1, 1)));
        full = Ui<TextMeshProUGUI>("full", canvas);
        usage = go.AddComponent<ItemUsageManager>();
        Set(usage, "fullText", full);
        player = go.AddComponent<Doordect>();
        itemPanel = Ui<Image>("itemDetails", canvas).gameObject;
        codePanel = Ui<Image>("passwordPanel", canvas).gameObject;
        use = Ui<Button>("use", itemPanel.transform);
        Ui<TextMeshProUGUI>("label", use);
        delete = Ui<Button>("delete", itemPanel.transform);
        aki = Ui<Image>("aki", canvas);
        bubble = Ui<Image>("bubble", canvas).gameObject;
        tPanel = Ui<Image>("tPanel", canvas).gameObject;
        // The scene to load next is "nextScene". The collect-item and password-door tests assert
        // that name.
        Set(player, "interactionText", interaction = Ui<TextMeshProUGUI>("interaction", canvas), "fullText", full,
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
        // The item is placed on the player's current x so that its box overlaps the player. The
        // frame before the key press lets the overlap register, and the frame after it lets the
        // pick-up finish.
        GameObject item = Place(name, tag, player.transform.position.x);
        Host.Frames(1);
        Host.Click(KeyCode.E);
        Host.Frames(1);
        return item;
    }

    // Opens the slot with its number key and clicks Use, then waits out the use cooldown.
    protected void Use(int slot)
    {
        // KeyCode.Alpha1 + slot maps slot 0 to key 1, slot 1 to key 2, and so on.
        Host.Click(KeyCode.Alpha1 + slot);
        use.onClick.Invoke();
        Host.Frames(50);
    }

    /// <summary>
    /// These are set only by BuildManager, and tests that skip it leave them null.
    /// </summary>
    protected exploreManager manager;
    protected Transform background;
    protected TextMeshProUGUI floorText;
    protected Button settingsButton, hintButton;
    protected GameObject settingPanel, helpPanel;

    // The explore manager walking the player's animator over the background; clips 0, 13, 16 and 22 are
    // idle, down, up and walk.
    protected void BuildManager()
    {
        string[] clips = new string[23];
        // Every other index gets a name of the form "clip" plus its number. For example, index 5
        // becomes "clip5", and 13 becomes "down".
        for (int i = 0; i < clips.Length; i++) clips[i] = i == 0 ? "Idle" : i == 13 ? "down" : i == 16 ? "up" : i == 22 ? "walk" : "clip" + i;
        body.runtimeAnimatorController = new RuntimeAnimatorController("player", clips);
        // A "background" the test created earlier is reused, so item clones and the manager's
        // scrolling share one parent.
        background = (GameObject.Find("background") ?? new GameObject("background")).transform;
        Canvas canvas = Ui<Canvas>("SettingCanvas");
        settingPanel = Ui<Image>("Panel", Ui<Canvas>("Canvas", canvas)).gameObject;
        manager = new GameObject("exploreManager").AddComponent<exploreManager>();
        Set(manager, "characters", new[] { body }, "backgroundParent", background, "settingPre", canvas.gameObject,
            "settingsButton", settingsButton = Ui<Button>("settings"), "hintButton", hintButton = Ui<Button>("hint"),
            "helpPanel", helpPanel = Ui<Image>("help").gameObject, "floorText", floorText = Ui<TextMeshProUGUI>("floor"));
    }

    // The 4x4 puzzle with its tile prefab; its tiles come from manual_positions_38 and the "puzzle" sheet.
    protected static PuzzleManager BuildPuzzle()
    {
        GameObject tile = new GameObject("tile", typeof(SpriteRenderer));
        tile.AddComponent<PuzzleTile>();
        Host.RegisterPrefab(null, tile);
        PuzzleManager puzzle = new GameObject("Puzzle").AddComponent<PuzzleManager>();
        Host.Set(puzzle, "tilePrefab", tile);
        return puzzle;
    }

    /// <summary>
    /// Returns the sprite name of the tile at column x and row y, found by the child name
    /// "Tile_x_y".
    /// </summary>
    protected static string TileSprite(PuzzleManager puzzle, int x, int y) => puzzle.transform.Find("Tile_" + x + "_" + y).GetComponent<SpriteRenderer>().sprite.name;

    protected Sprite Slot(int i) => slots[i].transform.Find("icon").GetComponent<Image>().sprite;

    protected static void Walk(GameObject who, float x)
    {
        // Only x changes; y is kept and z is set to 0. One frame then runs so that trigger enter
        // and exit events update the prompts.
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
        // An "FItem" is a counted item: picking one up saves a JSON record under "FItem_" plus its
        // name, adds the useful ring to its slot and sets the task text.
        GameObject ladder = Place("小梯子", "FItem");
        Host.Frames(1);
        Assert.Equal(Hint("PickUp", "ui.pickup"), interaction.text);
        Host.Click(KeyCode.E);
        Host.Frames(1);

        Assert.True(ladder == null);
        Assert.Equal("小梯子", Slot(0).name);
        Assert.NotNull(slots[0].transform.Find("UsefulRingUI"));
        Assert.Equal(Localization.T("ui.task.usefulhint"), tPanelText.text);
        Assert.Equal(1, JsonUtility.FromJson<ItemData>(PlayerPrefs.GetString("FItem_小梯子")).quantity);

        Take("神秘古画");
        // With both slots full, the third item stays in the scene and the full message shows. The
        // second item has the plain "Item" tag, so it gets no ring and no saved record.
        GameObject third = Take("酒精");
        Assert.True(third != null);
        Assert.Equal(Localization.T("ui.inventory_full"), full.text);
        Assert.Null(slots[1].transform.Find("UsefulRingUI"));
        Assert.False(PlayerPrefs.HasKey("FItem_神秘古画"));

        Host.Click(KeyCode.Alpha2);
        // Key 2 opens the details of slot 1. Clicking slot 0 while the panel is open switches it
        // to that item.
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
        // KeyCode.None holds nothing. "ItemTop" needs W held, and "FItemBottom" needs S. A bottom
        // item is not taken while W is held.
        Host.Press(held);
        Take("伤药", tag);
        Assert.Equal(taken, Slot(0) != null);
    }

    [Fact]
    public void TheItemPanelReadsTheItemListInTheChosenLanguageAndClosesOnEscOrRightClick()
    {
        // The language is set before the player is built, so the thought text and the item details
        // come out in English.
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
        // Mouse1 is the bound back key, so a right click closes the panel as Esc does.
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
        // Two copies of the same counted item stack into slot 0.
        Take("小梯子", "FItem");

        Use(0);
        // Use places a clone of the registered prefab and closes the panel. Reopening the slot
        // then relabels the button as "take back".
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
        // After delete the slot is empty, and the saved record still reads a quantity of 1.
        Assert.Equal(1, JsonUtility.FromJson<ItemData>(PlayerPrefs.GetString("FItem_小梯子")).quantity);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void WalkingScrollsTheBackgroundAndPlaysTheMoveAnimations()
    {
        BuildPlayer();
        BuildManager();
        Host.Frames(1);
        Assert.Equal("Idle", body.currentState);
        Host.Press(KeyCode.D);
        Host.Frames(30);
        Assert.Equal("walk", body.currentState);
        // Holding D for 30 frames scrolls the background the opposite way, to -1.25, which is
        // about 0.042 units a frame. Holding A for 30 frames brings it back to 0 and flips the
        // body's x scale negative.
        Assert.Equal(-1.25f, background.position.x, 2);
        Host.Release(KeyCode.D);
        Host.Press(KeyCode.A);
        Host.Frames(30);
        Assert.Equal(0f, background.position.x, 2);
        Assert.True(body.transform.localScale.x < 0f);
        Host.Release(KeyCode.A);
        Host.Press(KeyCode.W);
        Host.Frames(1);
        // Holding W or S for one frame plays "up" or "down". Releasing both returns to "Idle".
        Assert.Equal("up", body.currentState);
        Host.Release(KeyCode.W);
        Host.Press(KeyCode.S);
        Host.Frames(1);
        Assert.Equal("down", body.currentState);
        Host.Release(KeyCode.S);
        Host.Frames(1);
        Assert.Equal("Idle", body.currentState);
    }

    [Theory]
    [InlineData("rightwall", KeyCode.D)]
    [InlineData("leftwall", KeyCode.A)]
    [InlineData("exitdoor", KeyCode.D)]
    public void WallsAndDoorsStopTheWalkOnTheirSide(string tag, KeyCode key)
    {
        BuildPlayer();
        BuildManager();
        GameObject wall = Place("wall", tag);
        Host.Frames(1);
        Host.Press(key);
        Host.Frames(30);
        // A wall box over the player blocks walking toward its side, so the background stays at 0.
        // Once the wall is moved to x = 5, the same key scrolls again. An "exitdoor" blocks
        // walking right, as "rightwall" does.
        Assert.Equal(0f, background.position.x);
        Walk(wall, 5f);
        Host.Frames(10);
        Assert.NotEqual(0f, background.position.x);
    }

    [Fact]
    public void ShiftAtASideDoorSwitchesFloorsAndShowsTheFloorTitle()
    {
        BuildPlayer();
        BuildManager();
        Host.Frames(1);
        Assert.Equal(manager.background1name, floorText.text);
        Place("door", "rightdoor");
        Host.Frames(1);
        Assert.Equal(Localization.T("ui.press_to_switch"), interaction.text);
        Host.Click(KeyCode.LeftShift);
        // Shift at a side door moves the background to y = -7 for the second floor and shows that
        // floor's name. The name hides after 151 frames, and a second Shift returns to y = 0 and
        // the first floor's name.
        Assert.Equal(-7f, background.position.y);
        Assert.Equal(manager.background2name, floorText.text);
        Host.Frames(151);
        Assert.False(floorText.gameObject.activeSelf);
        Host.Click(KeyCode.LeftShift);
        Assert.Equal(0f, background.position.y);
        Assert.Equal(manager.background1name, floorText.text);
    }

    [Theory]
    [InlineData("librarydoor", "ui.enter.library", true)]
    [InlineData("labdoor", "ui.enter.lab", true)]
    [InlineData("backdoor", "ui.exit", false)]
    public void InsideDoorsPromptByNameAndTheDoorKeyGoesThrough(string door, string prompt, bool canWalkOn)
    {
        BuildPlayer();
        BuildManager();
        Host.Frames(1);
        Place(door, "insidedoor");
        Host.Frames(1);
        Assert.Equal(Hint("OpenDoor", prompt), interaction.text);
        // Only "backdoor" stops walking right while the player is at it.
        Assert.Equal(canWalkOn, player.canMoveRight);
        Host.Click(KeyCode.F);
        // Going through an inside door moves the background to y = -14 and marks the player as
        // inside.
        Assert.Equal(-14f, background.position.y);
        Assert.True(player.inside);
    }

    [Fact]
    public void TheEventDoorOpensOnlyWithEveryListedItemAndAddsTheAffection()
    {
        PlayerPrefs.SetInt("yuluoAffection", 40);
        BuildPlayer();
        Set(player, "itemsToCollect", new List<string> { "基地钥匙" }, "HasEventDoor", true,
            "eventsceneName", "Scene2-9-1");
        Host.Frames(1);
        Place("gate", "eventdoor", 5f);
        Walk(player.gameObject, 5f);
        // The event door stays shut while an item on its list is missing, so F does not open the
        // level-end panel.
        Assert.Equal(Localization.T("ui.lack_item"), interaction.text);
        Assert.Equal(Localization.T("thought.lack_item"), thought.text);
        Host.Click(KeyCode.F);
        Assert.False(nextPanel.activeSelf);

        Take("基地钥匙");
        Assert.Equal(Hint("OpenDoor", "ui.enter_gate"), interaction.text);
        Host.Click(KeyCode.F);
        Assert.True(nextPanel.activeSelf);
        Host.Frames(125);
        Assert.Equal("Scene2-9-1", SceneManager.GetActiveScene().name);
        // Opening the event door adds 20 affection, from 40 to 60. It also stores 1 under a key
        // made from "affectionAddedForScene" plus the event scene's name.
        Assert.Equal(60, PlayerPrefs.GetInt("yuluoAffection"));
        Assert.Equal(1, PlayerPrefs.GetInt("affectionAddedForScene2-9-1"));
    }

    [Fact]
    public void CollectingTheLevelsItemsShowsThePopupAndLoadsTheNextScene()
    {
        BuildPlayer();
        Set(player, "itemsToCollect", new List<string> { "员工证", "值班表" });
        Host.Frames(1);
        Take("员工证");
        Assert.False(nextPanel.activeSelf);
        Take("值班表");
        // The panel opens only when the last listed item is collected.
        Assert.True(nextPanel.activeSelf);
        Host.Frames(125);
        Assert.Equal("nextScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void APasswordDoorOpensTheKeypadAndTheRightCodeOpensTheDoor()
    {
        BuildPlayer();
        Host.Frames(1);
        Place("door", "psdoor");
        Host.Frames(1);
        Assert.Equal(Hint("OpenDoor", "ui.enter_password"), interaction.text);
        Host.Click(KeyCode.F);
        Assert.True(codePanel.activeSelf);
        // The code field starts as four dashes. Digits fill it from the right: 8 then 5 gives
        // "--85".
        Assert.Equal("----", code.text);
        player.OnNumberButtonClicked("8");
        player.OnNumberButtonClicked("5");
        Assert.Equal("--85", code.text);
        foreach (string digit in new[] { "1", "8", "9" }) player.OnNumberButtonClicked(digit);
        // After 8, 5, 1 and 8 the field is full with "8518", and the fifth digit, 9, is ignored.
        Assert.Equal("8518", code.text);
        player.OnEnterButtonClicked();
        Assert.False(codePanel.activeSelf);
        Assert.True(nextPanel.activeSelf);
        Host.Frames(125);
        Assert.Equal("nextScene", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("door", "psdoor", "1234", 100, false)]
    [InlineData("door", "Fakepsdoor", "8518", 90, false)]
    [InlineData("storagedoor", "insidedoor", "1234", 70, false)]
    [InlineData("storagedoor", "insidedoor", "8518", 100, true)]
    public void WrongCodesAndFakeDoorsHurtAndTheStorageOpensInPlace(string name, string tag, string digits, int hp, bool storageOpen)
    {
        BuildPlayer();
        Host.Frames(1);
        Place(name, tag);
        Host.Frames(1);
        Host.Click(KeyCode.F);
        foreach (char digit in digits) player.OnNumberButtonClicked(digit.ToString());
        player.OnEnterButtonClicked();
        Host.Frames(1);
        // A wrong code at a password door costs nothing, leaving 100. A fake door hurts even with
        // the right code, leaving 90. A wrong storage code leaves 70.
        Assert.Equal(hp, health.currentHealth);
        Assert.Equal(storageOpen, player.caninside);
        // The right storage code opens the storage in place: the player can go inside and is
        // prompted to enter, and no level-end panel opens.
        if (storageOpen) Assert.Equal(Hint("OpenDoor", "ui.enter.storage"), interaction.text);
        else Assert.Equal(Localization.T("ui.seems_wrong"), full.text);
        Assert.False(nextPanel.activeSelf);
    }

    [Fact]
    public void AHurtPlaysTheHitAnimationAndHoldsTheWalk()
    {
        BuildPlayer();
        BuildManager();
        Host.Frames(1);
        Place("door", "Fakepsdoor");
        Host.Frames(1);
        Host.Click(KeyCode.F);
        // Entering an empty code at a fake door hurts the player, which plays "hit light".
        player.OnEnterButtonClicked();
        Assert.Equal("hit light", body.currentState);
        Host.Press(KeyCode.D);
        Host.Frames(20);
        // While the hit animation plays, holding D does not scroll for 20 frames. By 35 frames the
        // walk has resumed.
        Assert.Equal(0f, background.position.x);
        Host.Frames(15);
        Assert.Equal("walk", body.currentState);
        Assert.True(background.position.x < 0f);
    }

    [Fact]
    public void TouchingInOrderMovesThePuzzleAndShowsTheHiddenItem()
    {
        BuildPlayer();
        PuzzleManager puzzle = BuildPuzzle();
        GameObject hidden = Place("hiddenKey", "FItem", 20f);
        Place("rabbitLeft", "TouchItem", 3f);
        Place("rabbitDown", "TouchItem", 6f);
        Set(player, "touchOrder", new List<string> { "rabbitLeft", "rabbitDown" }, "HiddleFitem", "hiddenKey");
        Host.Frames(1);
        Assert.False(hidden.activeSelf);
        Walk(player.gameObject, 3f);
        Assert.Equal(Hint("Touch", "ui.touch_item"), interaction.text);
        Host.Click(KeyCode.C);
        // The first correct touch moves the puzzle, so tile (0, 0) now shows "puzzle_1".
        Assert.Equal("puzzle_1", TileSprite(puzzle, 0, 0));
        // The player walks through x = 4.5 between the two rabbits on the way from the first to
        // the second.
        Walk(player.gameObject, 4.5f);
        Walk(player.gameObject, 6f);
        Host.Click(KeyCode.C);
        Assert.True(hidden.activeSelf);
        Assert.Equal(Localization.T("ui.task.touch_success"), tPanelText.text);
        Assert.Equal(Localization.T("thought.touch_success"), thought.text);
        // Touching in the right order costs no health and reveals the hidden counted item.
        Assert.Equal(100, health.currentHealth);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AWrongTouchHurtsAndTheThoughtIconFollowsHealth()
    {
        BuildPlayer();
        Place("rabbitDown", "TouchItem");
        Place("伤药", "Item", 5f);
        Set(player, "touchOrder", new List<string> { "rabbitLeft", "rabbitDown" });
        Host.Frames(1);
        // Touching the second rabbit first breaks the order and costs 30 health, from 100 to 70.
        Host.Click(KeyCode.C);
        Assert.Equal(70, health.currentHealth);
        Assert.Equal(Localization.T("thought.wrong_order"), thought.text);
        Walk(player.gameObject, 5f);
        Assert.Equal("这是伤药。", thought.text);
        // At 70 health the thought icon is the normal portrait. After a second wrong touch brings
        // health to 40, it is the danger sprite.
        Assert.Equal("秋木匿icon", aki.sprite.name);
        Walk(player.gameObject, 0f);
        Assert.False(bubble.activeSelf);
        Host.Click(KeyCode.C);
        Assert.Equal(40, health.currentHealth);
        Walk(player.gameObject, 5f);
        Assert.Equal("danger", aki.sprite.name);
    }

    [Fact]
    public void TheBadgeTurnsPasswordDoorsIntoInsideDoorsUntilItIsDeleted()
    {
        BuildPlayer();
        Host.Frames(1);
        GameObject door = Place("labdoor", "psdoor", 5f);
        GameObject fake = Place("fake", "Fakepsdoor", 10f);
        Take("badge");
        // Picking up the badge retags every password door and fake door as an inside door.
        // Deleting the badge restores the original tags.
        Assert.Equal("insidedoor", door.tag);
        Assert.Equal("insidedoor", fake.tag);
        Walk(player.gameObject, 5f);
        Assert.Equal(Hint("OpenDoor", "ui.enter.lab"), interaction.text);
        Assert.True(player.caninside);
        Host.Click(KeyCode.Alpha1);
        delete.onClick.Invoke();
        Assert.Equal("psdoor", door.tag);
        Assert.Equal("Fakepsdoor", fake.tag);
    }

    [Fact]
    public void TheSettingsAndHintButtonsOpenTheirPanelsAndEscClosesThem()
    {
        BuildPlayer();
        BuildManager();
        Host.Frames(1);
        Assert.False(settingPanel.activeSelf);
        settingsButton.onClick.Invoke();
        hintButton.onClick.Invoke();
        Assert.True(settingPanel.activeSelf);
        Assert.True(helpPanel.activeSelf);
        Host.Click(KeyCode.Escape);
        Assert.False(settingPanel.activeSelf);
        Assert.False(helpPanel.activeSelf);
    }

    [Fact]
    public void TheExploreManagerStartsTheCountdownWhichLoadsTheNextSceneAtZero()
    {
        BuildPlayer();
        CountdownTimer timer = new GameObject("Countdown").AddComponent<CountdownTimer>();
        TextMeshProUGUI shown = Ui<TextMeshProUGUI>("time");
        GameObject timeUp = Ui<Image>("timeUp").gameObject;
        Set(timer, "countdownTime", 3f, "nextSceneName", "afterTime", "countdownText", shown, "nextlevelPanel", timeUp);
        BuildManager();
        Host.Frames(1);
        // The countdown starts from 3 and drops to "2" after 60 frames.
        Assert.Equal("3", shown.text);
        Host.Frames(60);
        Assert.Equal("2", shown.text);
        Host.Frames(125);
        // After 186 frames in all, the display reads "0" and the time-up panel is shown. A further
        // 125 frames load the named scene.
        Assert.True(timeUp.activeSelf);
        Assert.Equal("0", shown.text);
        Host.Frames(125);
        Assert.Equal("afterTime", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(typeof(DoorController))]
    [InlineData(typeof(Behaviourtalk))]
    public void ALeftClickFloatsTheBodyUpAndItComesDownOntoTheFloor(System.Type type)
    {
        // The floor's box sits at y = -1 and carries the "Floor" tag, which the body lands on.
        GameObject floor = new GameObject("Floor", typeof(BoxCollider2D));
        floor.tag = "Floor";
        floor.transform.position = new Vector3(0f, -1f, 0f);
        GameObject body = new GameObject("Body", typeof(Rigidbody2D), typeof(BoxCollider2D), type);
        Host.Frames(1);
        Host.Click(KeyCode.Mouse0);
        Host.Frames(5);
        Assert.True(body.transform.position.y > 0.05f);
        Host.Frames(60);
        // A left click lifts the body above y = 0.05 within 5 frames. By 65 frames it rests back
        // at y = 0, and it stays there 30 frames later.
        Assert.Equal(0f, body.transform.position.y, 3);
        Host.Frames(30);
        Assert.Equal(0f, body.transform.position.y, 3);
        Assert.Empty(Host.Exceptions);
    }
}
