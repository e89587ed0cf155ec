/*
 * Builds the battle scene object by object and drives it frame by frame to check fighting, floor
 * switching, the ultimate, the item grid, defeat and victory. Every test calls BattleScene.Build
 * first, then adds enemies with Enemy, fills slots with Slot or Equip, and advances time through
 * Host frames, key clicks and button invokes. Enemy reads player and Equip reads bone, so both
 * need Build to have run. PlayerPrefs written before Build are already there when the scripts
 * start. Dispose fails a test on any recorded script exception, even when its assertions passed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

/// <summary>
/// The battle scene as its scripts look it up: the fighter "muniCharacter" (battledect, its
/// health, body and weapon bone), BattleManager and its panels, the countdown, the managers,
/// the main camera; enemies are added per test. SettingsManager comes from an earlier scene:
/// its instance and the key bindings its first start saves.
/// </summary>
public abstract class BattleScene : TestBase
{
    /// <summary>
    /// Set by Build and read by tests and helpers; each stays null until Build runs.
    /// </summary>
    protected battledect player;
    protected HealthManager playerHealth;
    protected Animator fighter;
    protected Transform background, bone;
    /// <summary>
    /// Five item slots with their cooldown overlays; the tests put an item in slot 0 and press
    /// Alpha1, and press Alpha2 for the item placed in slot 1.
    /// </summary>
    protected Button[] slots = new Button[5];
    protected Image[] cooldowns = new Image[5];
    protected Image qIcon, flash, aki, statusIcon;
    protected CanvasGroup hud, itemSelection;
    protected Button startButton, settingsButton;
    protected GameObject settingsPanel, nextPanel, passwordPanel, itemPanel, bubble, ear, camera;
    protected TextMeshProUGUI floorText, interaction, thought, itemName, itemDesc, countdown;
    protected TMP_InputField password;
    protected LineRenderer playerLine, swordLine;
    protected ColorGrading grading;
    /// <summary>
    /// One shared instance, so a test can check by reference that the status icon switched to it.
    /// </summary>
    protected Sprite danger = new Sprite("danger", new Texture2D(1, 1));

    // What the scripts threw inside messages and coroutines fails the test.
    public override void Dispose() => Assert.Empty(Host.Exceptions);

    protected static TextMeshProUGUI Text(string name) => Ui<TextMeshProUGUI>(name);
    /// <summary>
    /// A RectTransform lets the object sit in a UI hierarchy like the panels it stands for.
    /// </summary>
    protected static GameObject Go(string name) => new GameObject(name, typeof(RectTransform));

    /// <summary>
    /// The child text is where a popup's result message is later read through
    /// GetComponentInChildren.
    /// </summary>
    protected static GameObject Panel(string name)
    {
        GameObject panel = Go(name);
        Text(name + "Text").transform.SetParent(panel.transform);
        return panel;
    }

    // Clip 0 idle, 2 and 14 actions, 5 hit, 7 lying, 21 down, 22 walk.
    protected static Animator Body(string name, Transform parent)
    {
        // 23 entries, so every clip index 0 to 22 exists before the named ones are overwritten.
        string[] clips = Array.ConvertAll(new int[23], _ => "");
        for (int i = 0; i < clips.Length; i++) clips[i] = "clip" + i;
        clips[0] = "Idle"; clips[5] = "Hit"; clips[7] = "LieDown"; clips[21] = "Down"; clips[22] = "Walk";
        Animator a = new GameObject(name).AddComponent<Animator>();
        a.transform.SetParent(parent, false);
        // The controller offers the clip names as states and a single parameter, "dead".
        a.runtimeAnimatorController = new RuntimeAnimatorController(name, clips, new[] { "dead" });
        return a;
    }

    /// <summary>
    /// Triggers by default; only the fighter's own box is built solid.
    /// </summary>
    protected static BoxCollider2D Box(GameObject go, float size, bool trigger = true)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// Parent is set before position, so the position given is world space; under the background at
    /// the origin it equals the local one.
    /// </summary>
    protected static GameObject Thing(string name, string tag, Vector3 at, Transform parent = null)
    {
        GameObject go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent);
        go.transform.position = at;
        return go;
    }

    /// <summary>
    /// UI names derive from the owner, e.g. "WolfBar", "WolfHP" and "WolfPopup", so each health has
    /// its own bar, text and popup.
    /// </summary>
    protected static HealthManager Health(GameObject go, bool isPlayer)
    {
        HealthManager h = go.AddComponent<HealthManager>();
        Set(h, "isPlayer", isPlayer, "healthBar", Ui<Slider>(go.name + "Bar"), "healthText", Text(go.name + "HP"), "nextlevelPanel", Panel(go.name + "Popup"));
        return h;
    }

    protected void Build()
    {
        // The tests press F at an inside door and Mouse1 to attack, so those bindings are among
        // the saved ones.
        CarriedSettings("Mouse0", "F", "Mouse1");

        // z of -10 keeps the camera in front of the 2D scene; the MainCamera tag lets the scripts
        // find it as the main camera.
        camera = Thing("Main Camera", "MainCamera", new Vector3(0f, 0f, -10f));
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();
        PostProcessVolume volume = Add<PostProcessVolume>("Volume");
        // Grading is taken from the volume's profile so tests can watch its color filter, which
        // stays white until health reaches 60.
        volume.profile.TryGetSettings(out grading);
        Set(Add<ScreenFlash>("ScreenFlash"), "volume", volume);
        Add<WeaponDamageManager>("WeaponDamageManager");
        Add<WeaponEffectManager>("WeaponEffectManager");
        Set(Add<UltimateFlashEffect>("UltimateFlash"), "flashImage", flash = Ui<Image>("Flash"));
        // Starts hidden; the ultimate shows it and it hides again once the ultimate ends.
        flash.gameObject.SetActive(false);

        // The fighter stands at the origin, so enemy x positions double as distances, e.g. a wolf
        // at 2 is two units away.
        GameObject muni = Thing("muniCharacter", "Player", Vector3.zero);
        muni.AddComponent<Rigidbody2D>();
        // A solid box, unlike the trigger boxes of weapons and enemies, so their triggers register
        // against the fighter.
        Box(muni, 1f, false);
        // Half a unit to the right of the fighter and a child of it, so it follows the fighter; an
        // enemy at x 1 with a one-unit box overlaps it once Equip gives it a box.
        bone = Thing("bone_15", "PlayerWeapon", new Vector3(0.5f, 0f, 0f), muni.transform).transform;
        bone.gameObject.AddComponent<SpriteRenderer>();
        playerHealth = Health(muni, true);
        Set(playerHealth, "defeatScene", "Defeat", "hairEar", ear = new GameObject("Ear"),
            "playerStatusIcon", statusIcon = Ui<Image>("StatusIcon"), "dangerStatusIcon", danger);
        playerLine = muni.AddComponent<LineRenderer>();
        player = muni.AddComponent<battledect>();
        for (int i = 0; i < 5; i++)
        {
            slots[i] = Ui<Image>("Slot" + i).gameObject.AddComponent<Button>();
            cooldowns[i] = Ui<Image>("Cooldown" + i);
        }
        // Set takes name and value pairs, assigning each value to the named member of the script.
        Set(player, "itemButtons", slots, "cooldownImages", cooldowns, "listTransform", Go("List").transform,
            "bone15", bone, "lineRenderer", playerLine, "interactionText", interaction = Text("Interaction"),
            "passwordPanel", passwordPanel = Go("PasswordPanel"), "passwordInputField", password = Ui<TMP_InputField>("Password"),
            "nextlevelPanel", nextPanel = Panel("NextLevel"), "itemDetailsPanel", itemPanel = Go("ItemDetails"),
            "itemDetailsImage", Ui<Image>("ItemImage"), "itemDetailsDescription", itemName = Text("ItemName"),
            "itemDetailsLongDescription", itemDesc = Text("ItemDesc"), "akiIcon", aki = Ui<Image>("AkiIcon"),
            "defaultAkiSprite", new Sprite("aki", new Texture2D(1, 1)), "thoughtBubble", bubble = Go("Bubble"),
            "thoughtText", thought = Text("Thought"));

        // Nested as SettingPre, Canvas, Panel; only settingPre is handed to BattleManager, yet the
        // settings test watches this panel toggle through that hierarchy.
        GameObject settingPre = new GameObject("SettingPre");
        settingsPanel = Go("Panel");
        settingsPanel.transform.SetParent(new GameObject("Canvas").transform);
        settingsPanel.transform.parent.SetParent(settingPre.transform);
        GameObject selection = Go("ItemSelection");
        // The fighter's body has no parent, so its state is read directly from the fighter field.
        Set(Add<BattleManager>("BattleManager"), "characters", new[] { fighter = Body("Character1", null) },
            "backgroundParent", background = new GameObject("Background").transform,
            "floorText", floorText = Text("FloorText"), "background1name", "一楼", "background2name", "二楼",
            "uiPanelsToDisable", new[] { hud = Ui<CanvasGroup>("Hud") }, "itemSelectionPanelObj", selection,
            "itemSelectionPanel", itemSelection = selection.AddComponent<CanvasGroup>(),
            "startBattleButton", startButton = Ui<Button>("StartBattle"), "settingsButton", settingsButton = Ui<Button>("SettingsButton"),
            "settingPre", settingPre, "qSkillIcon", qIcon = Ui<Image>("qicon"), "playerTransform", muni.transform,
            "swordPrefab", Host.RegisterPrefab(null, new GameObject("Sword")),
            "lineRenderer", swordLine = new GameObject("SwordLine").AddComponent<LineRenderer>());
        // After the start button plus 90 frames the countdown reads 29, and its own TimeUp popup
        // is separate from the fighter's.
        Set(Add<CountdownTimer>("Countdown"), "countdownText", countdown = Text("CountdownText"), "nextlevelPanel", Panel("TimeUp"));
    }

    // An enemy as the battle holds one: tagged "enemy", a body, a trigger box, its health and
    // the script T that moves its animated body toward the fighter.
    protected T Enemy<T>(string name, float x, float size = 1f) where T : MonoBehaviour
    {
        // On the ground line at x, under the "enemy" tag.
        GameObject go = Thing(name, "enemy", new Vector3(x, 0f, 0f));
        go.AddComponent<Rigidbody2D>();
        Box(go, size);
        Health(go, false);
        T script = go.AddComponent<T>();
        // The body is a child, so State finds its animator, and the fighter is the target it moves
        // toward.
        Set(script, "characters", new[] { Body(name + "Body", go.transform) }, "target", player.transform);
        return script;
    }

    /// <summary>
    /// The slot's sprite is loaded by item name, and that name is what identifies the item to the
    /// scripts.
    /// </summary>
    protected void Slot(int index, string item) => slots[index].image.sprite = Resources.Load<Sprite>(item);

    /// <summary>
    /// Null while the animator has played nothing, as for an enemy before the battle starts.
    /// </summary>
    protected static string State(Component c) => c.GetComponentInChildren<Animator>().currentState;
}

public class BattleTests : BattleScene
{
    [Fact]
    public void StartBattleLiftsTheItemGateAndSetsTheBattleGoing()
    {
        Build();
        WolfManager wolf = Enemy<WolfManager>("Wolf", 6f);
        // One frame lets every Start run, opening the item selection and locking the HUD.
        Host.Frames(1);
        Assert.True(itemSelection.interactable);
        Assert.False(hud.interactable);
        Assert.Equal("一楼", floorText.text);
        // D is held before the start, and for 30 frames the background stays at 0 and the wolf
        // stays still.
        Host.Press(KeyCode.D);
        Host.Frames(30);
        Assert.Equal(0f, background.position.x);
        Assert.Null(State(wolf));

        // After the click the selection object is gone, the HUD is open, the still-held D has
        // scrolled the background more than 3 units left, and the wolf has begun animating.
        startButton.onClick.Invoke();
        Host.Frames(90);

        Assert.True(hud.interactable);
        Assert.False(itemSelection.interactable);
        Assert.False(GameObject.Find("ItemSelection"));
        Assert.True(background.position.x < -3f);
        Assert.NotNull(State(wolf));
        Assert.Equal("29", countdown.text);
    }

    [Fact]
    public void ShiftAtAStairDoorAndTheOpenDoorKeyAtAnInsideDoorSwitchFloors()
    {
        Build();
        // The stairs reach both floors.
        Box(Thing("Stairs", "rightdoor", new Vector3(0f, 3.5f, 0f), background), 1f).size = new Vector2(1f, 9f);
        // Seven units down: when the background is later raised to y 7 this door lands at the
        // origin on the fighter.
        Box(Thing("librarydoor", "insidedoor", new Vector3(0f, -7f, 0f), background), 1f);
        // Two frames let the trigger contact register and the prompt update.
        Host.Frames(2);
        Assert.Equal("按Shift切换", interaction.text);

        Host.Click(KeyCode.LeftShift);
        Host.Frames(2);
        // Shift moves the background between y 0 and -7, and the floor text follows.
        Assert.Equal(-7f, background.position.y);
        Assert.Equal("二楼", floorText.text);
        Host.Click(KeyCode.LeftShift);
        Host.Frames(2);
        Assert.Equal(0f, background.position.y);
        Assert.Equal("一楼", floorText.text);

        background.position = new Vector3(0f, 7f, 0f);
        Host.Frames(2);
        Assert.Equal("F - 进入图书馆", interaction.text);
        Host.Click(KeyCode.F);
        // F switches floors within the same click, with no frames between.
        Assert.Equal(-7f, background.position.y);
        Assert.Equal("二楼", floorText.text);
        // After 300 frames the floor text has hidden itself.
        Host.Frames(300);
        Assert.False(floorText.gameObject.activeSelf);
    }

    [Fact]
    public void EveryThirdAttackPlaysTheLightsabersComboWhoseSwordLinesHurtEnemies()
    {
        Build();
        // A 40-unit box reaches the fighter and the sword lines, so every hit lands.
        HealthManager wolf = Enemy<WolfManager>("Wolf", 2f, 40f).GetComponent<HealthManager>();
        Slot(0, "量子光剑");
        Host.Frames(1);
        Host.Click(KeyCode.Alpha1);

        // 20 frames between clicks; the first two clicks play basicAttack and the third plays
        // QuantumCombo.
        for (int i = 0; i < 3; i++)
        {
            Host.Frames(20);
            Host.Click(KeyCode.Mouse1);
            Assert.Equal(i < 2 ? "basicAttack" : "QuantumCombo", fighter.currentState);
        }
        // The basic swings have taken the wolf from 100 to 97.
        Assert.Equal(97, wolf.currentHealth);
        // The fighter's line runs from the fighter at the origin to the wolf at x 2.
        Assert.Equal(new[] { Vector3.zero, new Vector3(2f, 0f, 0f) }, playerLine.positions);
        Host.Frames(40);
        Assert.True(swordLine.enabled);
        Assert.Equal(4, swordLine.positionCount);
        Host.Frames(40);

        // The sword lines took another 15, from 97 to 82, then were disabled and their sword
        // clones destroyed.
        Assert.Equal(82, wolf.currentHealth);
        Assert.False(swordLine.enabled);
        Assert.False(GameObject.Find("Sword(Clone)"));
    }

    // A maid's weapon of the given damage, over the fighter when on.
    private GameObject Weapon(int damage, bool on)
    {
        Host.Set(playerHealth, "damageAmount", damage);
        GameObject weapon = Thing("Weapon", "weapon", Vector3.zero);
        Box(weapon, 1f);
        weapon.SetActive(on);
        Host.Frames(on ? 2 : 1);
        return weapon;
    }

    // It swings into the fighter and away again.
    private static void Swing(GameObject weapon)
    {
        weapon.SetActive(true);
        Host.Frames(2);
        weapon.SetActive(false);
        Host.Frames(60);
    }

    [Fact]
    public void TheUltimateFiresAtSixtyPercentWithFlashLockInvincibilityAndCooldown()
    {
        Build();
        GameObject weapon = Weapon(40, false);
        // At full health Q is ignored and the icon stays hidden.
        Host.Click(KeyCode.Q);
        Assert.NotEqual("UltimateSlash", fighter.currentState);
        Assert.False(qIcon.gameObject.activeSelf);

        // One 40-point swing takes health from 100 to 60, the level at which the icon appears.
        Swing(weapon);
        Assert.Equal(60, playerHealth.currentHealth);
        Assert.True(qIcon.gameObject.activeSelf);
        Host.Click(KeyCode.Q);
        Assert.Equal("UltimateSlash", fighter.currentState);
        Assert.True(flash.gameObject.activeSelf);
        Assert.False(qIcon.gameObject.activeSelf);
        // An attack during the ultimate does not replace it.
        Host.Click(KeyCode.Mouse1);
        Assert.Equal("UltimateSlash", fighter.currentState);
        // A swing during the ultimate takes nothing; health stays 60.
        Swing(weapon);
        Assert.Equal(60, playerHealth.currentHealth);

        Host.Frames(300);
        Assert.False(flash.gameObject.activeSelf);
        // After the ultimate ends damage lands again, 60 minus 40 is 20, and the icon stays hidden
        // during the cooldown.
        Swing(weapon);
        Assert.Equal(20, playerHealth.currentHealth);
        Assert.False(qIcon.gameObject.activeSelf);
        // Clicking the icon while cooling down leaves the hit state in place.
        qIcon.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("hit light", fighter.currentState);
        // The cooldown has ended within 1800 frames; the icon returns and its button fires the
        // ultimate.
        Host.Frames(1800);
        Assert.True(qIcon.gameObject.activeSelf);
        qIcon.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("UltimateSlash", fighter.currentState);
    }

    [Fact]
    public void AWeaponHitHurtsTheFighterAndPlaysTheHitReactionExceptInAJump()
    {
        Build();
        GameObject weapon = Weapon(10, false);
        weapon.SetActive(true);
        Host.Frames(1);
        // 100 minus 10 is 90, shown as current over maximum.
        Assert.Equal(90, playerHealth.currentHealth);
        Assert.Equal("90/100", Get<TMP_Text>(playerHealth, "healthText").text);
        Assert.Equal("hit light", fighter.currentState);
        weapon.SetActive(false);
        Host.Frames(60);
        // Jumping first: the hit still costs 10 but the jump animation is not replaced by the hit
        // reaction.
        Host.Click(KeyCode.W);
        Swing(weapon);
        Assert.Equal(80, playerHealth.currentHealth);
        Assert.Equal("HighJump", fighter.currentState);
    }

    [Fact]
    public void EscapeAndTheSettingsButtonToggleTheSettingsPanel()
    {
        Build();
        Host.Frames(1);
        Assert.False(settingsPanel.activeSelf);
        // Escape and the settings button each flip the same panel, so open by button then Escape
        // closes it again.
        Host.Click(KeyCode.Escape);
        Assert.True(settingsPanel.activeSelf);
        settingsButton.onClick.Invoke();
        Assert.False(settingsPanel.activeSelf);
        settingsButton.onClick.Invoke();
        Host.Click(KeyCode.Escape);
        Assert.False(settingsPanel.activeSelf);
    }

    [Fact]
    public void TheItemGridShowsSavedItemsAndPutsAPickedOneInTheNextBattleSlot()
    {
        // Saved items live under "FItem_" plus the item name as JSON with name and quantity.
        PlayerPrefs.SetString("FItem_shovel", "{\"itemName\":\"shovel\",\"quantity\":1}");
        PlayerPrefs.SetString("FItem_knife", "{\"itemName\":\"knife\",\"quantity\":2}");
        Build();
        ItemGridManager grid = Add<ItemGridManager>("ItemGrid");
        Button template = Ui<Image>("ItemButton").gameObject.AddComponent<Button>();
        Text("Label").transform.SetParent(template.transform);
        Transform gridParent = Go("Grid").transform;
        TextMeshProUGUI description = Text("Description");
        Set(grid, "itemButtonTemplate", template, "gridParent", gridParent, "descriptionText", description, "selectedItemButtons", slots);
        Host.Frames(1);
        Button Item(int i) => gridParent.children[i].GetComponent<Button>();

        // The grid lists eight items, owned or not; the owned shovel shows at full white and the
        // unowned item at index 6 is dark and translucent.
        Assert.Equal(8, gridParent.children.Count);
        Assert.Equal("小铲子", Item(1).GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(Color.white, Item(1).image.color);
        Assert.True(Item(6).image.color.a < 1f && Item(6).image.color.r < 0.5f);

        // Picked items fill the battle slots in pick order: the item at index 3 goes to slot 0 and
        // the shovel to slot 1.
        Item(3).onClick.Invoke();
        Item(1).onClick.Invoke();
        Assert.Equal("名称: 小铲子\n说明: 点击攻击造成5点伤害值", description.text);
        Assert.Equal("水果刀", slots[0].image.sprite.name);
        Assert.Equal("小铲子", slots[1].image.sprite.name);
        Assert.Null(slots[2].image.sprite);
        // An unowned item only shows its not-obtained description and fills no slot.
        Item(6).onClick.Invoke();
        Assert.Equal("名称: 迷魂药\n尚未获得", description.text);
        Assert.Null(slots[2].image.sprite);

        Host.Click(KeyCode.Alpha2);
        Assert.Equal("小铲子", player.equippedWeaponName);
    }

    // The fighter's weapon bone, with the weapon in slot 0 equipped.
    private void Equip(string weapon)
    {
        Box(bone.gameObject, 1f);
        Slot(0, weapon);
        Host.Frames(1);
        Host.Click(KeyCode.Alpha1);
    }

    [Fact]
    public void AnEnemyTouchingTheWeaponLosesTheWeaponsDamageOnlyWhileAttacking()
    {
        Build();
        HealthManager wolf = Enemy<WolfManager>("Wolf", 1f).GetComponent<HealthManager>();
        // The wolf at x 1 overlaps the bone at 0.5, yet 30 frames without attacking leave it at
        // 100.
        Equip("小铲子");
        Host.Frames(30);
        Assert.Equal(100, wolf.currentHealth);

        // One attack and 40 frames take the shovel's 5 points, 100 to 95.
        Host.Click(KeyCode.Mouse1);
        Host.Frames(40);
        Assert.Equal(95, wolf.currentHealth);
        Assert.Equal("95/100", Get<TMP_Text>(wolf, "healthText").text);
    }

    [Fact]
    public void AtSixtyPercentTheScreenFlashesTheEarAndDangerIconShowAndWeaponsHitHarder()
    {
        Build();
        Weapon(30, true);
        // 30 damage leaves 70, above 60: no ear, no danger icon, no tint.
        Assert.Equal(70, playerHealth.currentHealth);
        Assert.False(ear.activeSelf);
        Assert.Equal(Color.white, grading.colorFilter.value);

        // Ten more reaches 60 and turns on the ear, the danger icon and a color tint, and the
        // shovel's damage rises from 5 to 6.
        playerHealth.TakeDamage(10);
        Host.Frames(1);
        Assert.True(ear.activeSelf);
        Assert.Same(danger, statusIcon.sprite);
        Assert.NotEqual(Color.white, grading.colorFilter.value);
        Assert.Equal(6, UnityEngine.Object.FindObjectOfType<WeaponDamageManager>().GetWeaponDamage("小铲子"));
        // The tint fades back to white within 30 frames while the other effects stay.
        Host.Frames(30);
        Assert.Equal(Color.white, grading.colorFilter.value);
    }

    [Fact]
    public void AtZeroTheFighterLosesAndTheDefeatSceneLoads()
    {
        Build();
        // 100 damage reaches zero at once; the popup reports defeat and 130 frames later the
        // defeatScene set in Build has loaded.
        Weapon(100, true);
        GameObject popup = Get<GameObject>(playerHealth, "nextlevelPanel");
        Assert.True(popup.activeSelf);
        Assert.Equal("战斗失败", popup.GetComponentInChildren<TextMeshProUGUI>().text);
        Host.Frames(130);
        Assert.Equal("Defeat", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData("Scene3-3", false, 10, 0)]
    [InlineData("Scene3-3", true, 0, 0)]
    [InlineData("Scene4-4", false, 0, 10)]
    public void ABeatenEnemyLoadsItsVictorySceneWithItsAffectionOnce(string scene, bool given, int yuluo, int yeyi)
    {
        // A saved flag marks the scene's affection as already given, so this case expects no
        // affection gain.
        if (given) PlayerPrefs.SetInt("affectionAddedFor" + scene, 1);
        Build();
        fansManager fans = Enemy<fansManager>("Fans", 1f);
        HealthManager health = fans.GetComponent<HealthManager>();
        // Ten maximum health lets one knife attack defeat the enemy.
        Set(health, "maxHealth", 10, "victoryScene", scene);
        Equip("水果刀");
        Host.Click(KeyCode.Mouse1);
        Host.Frames(2);
        GameObject popup = Get<GameObject>(health, "nextlevelPanel");
        Assert.Equal("战斗胜利", popup.GetComponentInChildren<TextMeshProUGUI>().text);
        // The beaten enemy plays its lying clip while the popup shows victory.
        Assert.Equal("LieDown", State(fans));

        Host.Frames(130);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        // Scene3-3 adds 10 to both yuluo and xingxia, Scene4-4 adds 10 to yeyi, and the flag is 1
        // afterwards in every case.
        Assert.Equal(yuluo, PlayerPrefs.GetInt("yuluoAffection", 0));
        Assert.Equal(yuluo, PlayerPrefs.GetInt("xingxiaAffection", 0));
        Assert.Equal(yeyi, PlayerPrefs.GetInt("yeyiAffection", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("affectionAddedFor" + scene, 0));
    }

    [Fact]
    public void TheSharedEnemyBarShowsTheNearestEnemyInRange()
    {
        Build();
        HealthManager near = Enemy<maidManager>("Maid1", 3f).GetComponent<HealthManager>();
        HealthManager far = Enemy<maidManager>("Maid2", 6f).GetComponent<HealthManager>();
        Slider bar = Get<Slider>(near, "healthBar");
        TMP_Text text = Get<TMP_Text>(near, "healthText");
        // Only near is handed the enemy icon and the shared-bar switch; its bar and text are the
        // ones checked.
        Set(near, "enemyIcon", Ui<Image>("EnemyIcon"), "mutienemy", true);
        Host.Frames(1);
        near.TakeDamage(30);
        Host.Frames(15);
        Assert.Equal("70/100", text.text);
        Assert.Equal(70f, bar.value);

        // With near moved to x 20, far at 6 is the nearest in range and the bar shows its full
        // health.
        near.transform.position = new Vector3(20f, 0f, 0f);
        Host.Frames(15);
        Assert.Equal("100/100", text.text);
        // With both enemies 20 away, none is in range and the bar and text are hidden, so the
        // range lies between 6 and 20.
        far.transform.position = new Vector3(-20f, 0f, 0f);
        Host.Frames(15);
        Assert.False(bar.gameObject.activeSelf);
        Assert.False(text.gameObject.activeSelf);
    }
}
