/*
 * Drives a battle scene, built by the inherited Build and helpers, through the host's frames, key
 * presses and clicks, and checks what the player's items, doors, barriers, walls and thought
 * bubble do. Every test calls Build before using the scene's fields; the door theory loads its
 * scene first so Build runs inside it. The asserted numbers and states pin the game's tuning, such
 * as heal amounts, cooldown length in frames and who a blast reaches. Checks like
 * Assert.False(barrier) rely on Unity's Object converting to false once destroyed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests;

public class BattlePlayerTests : BattleScene
{
    /// <summary>
    /// Every item test goes through here: the item lands in slot 0, one frame runs, and the slot's
    /// key, Alpha1, fires it.
    /// </summary>
    private void Use(string item)
    {
        Slot(0, item);
        Host.Frames(1);
        Host.Click(KeyCode.Alpha1);
    }

    [Fact]
    public void TheFlowerHealsThenItsSlotCoolsDown()
    {
        Build();
        Host.Frames(1);
        // If health starts at 100, this hit leaves 50 and the asserted 80 means one use heals 30;
        // the last use then stops at 100 rather than 110.
        playerHealth.TakeDamage(50);
        Use("发光小红花");
        Assert.Equal(80, playerHealth.currentHealth);
        Assert.Equal(1f, cooldowns[0].fillAmount, 2);
        Host.Click(KeyCode.Alpha1);
        slots[0].onClick.Invoke();
        Assert.Equal(80, playerHealth.currentHealth);
        // The key of an empty slot does nothing.
        Host.Click(KeyCode.Alpha2);
        Assert.Empty(Host.Exceptions);

        // 900 frames leave the fill near one half and 901 more bring it to 0, so the cooldown
        // lasts about 1800 frames, and only then does the slot heal again.
        Host.Frames(900);
        Assert.InRange(cooldowns[0].fillAmount, 0.45f, 0.55f);
        Host.Frames(901);
        Assert.Equal(0f, cooldowns[0].fillAmount);
        slots[0].onClick.Invoke();
        Assert.Equal(100, playerHealth.currentHealth);
    }

    [Fact]
    public void TheChaosPotionTradesHealthForWeaponDamageEachSecond()
    {
        Build();
        Use("混沌神药");
        // After 150 frames health is 3 lower and the damage read for 小铲子 is 8.
        Host.Frames(150);
        Assert.Equal(97, playerHealth.currentHealth);
        Assert.Equal(8, Object.FindObjectOfType<WeaponDamageManager>().GetWeaponDamage("小铲子"));
    }

    [Fact]
    public void TheExplosiveShakesTheCameraBreaksTheBarrierAndHurtsEveryoneInRangeAndView()
    {
        Build();
        GameObject barrier = Thing("Barrier", "barrier", Vector3.zero, background);
        barrier.AddComponent<BarrierHealth>();
        Box(barrier, 1f);
        // The enemies sit 3 and 15 units away; only the near one drops to 50 while the far one
        // stays at 100.
        HealthManager near = Enemy<WolfManager>("Wolf", 3f).GetComponent<HealthManager>();
        HealthManager far = Enemy<WolfManager>("Wolf2", 15f).GetComponent<HealthManager>();
        Use("炸药");
        // Right after use the camera is off its rest point (0, 0, -10) and moving right is
        // blocked; 20 frames later both are undone and the barrier is destroyed.
        Assert.NotEqual(new Vector3(0f, 0f, -10f), camera.transform.position);
        Assert.False(player.canMoveRight);
        Host.Frames(20);

        Assert.Equal(new Vector3(0f, 0f, -10f), camera.transform.position);
        Assert.False(barrier);
        Assert.True(player.canMoveRight);
        Assert.Equal(50, near.currentHealth);
        Assert.Equal(100, far.currentHealth);
        Assert.Equal(50, playerHealth.currentHealth);
    }

    [Fact]
    public void TheHypnoticDazesEveryEnemyUntilItMovesAgain()
    {
        Build();
        MonoBehaviour[] enemies = { Enemy<WolfManager>("Wolf", 3f), Enemy<fansManager>("Fans", -15f), Enemy<maidManager>("Maid", 5f) };
        Host.Frames(1);
        startButton.onClick.Invoke();
        Use("迷魂药");
        Assert.Equal(new[] { "knockdown", "LieDown", "LieDown" }, System.Array.ConvertAll(enemies, State));
        Vector3 fans = enemies[1].transform.position;
        // The enemy at -15 must not move during the 170-frame daze but must have moved 10 frames
        // after it ends; the wolf also gets FreezeRotation back as its constraints.
        Host.Frames(170);
        Assert.Equal(fans, enemies[1].transform.position);

        Host.Frames(20);
        Assert.Equal(new[] { "idleT", "Walk", "Walk" }, System.Array.ConvertAll(enemies, State));
        Assert.Equal(RigidbodyConstraints2D.FreezeRotation, enemies[0].GetComponent<Rigidbody2D>().constraints);
        Host.Frames(10);
        Assert.NotEqual(fans, enemies[1].transform.position);
    }

    [Fact]
    public void TheKnifeCutsTheBarrierUntilItGivesWay()
    {
        Build();
        Use("水果刀");
        startButton.onClick.Invoke();
        GameObject barrier = Thing("Barrier", "barrier", new Vector3(0.5f, 0f, 0f), background);
        // With maxHP 2, the second right-click cut breaks the barrier.
        Host.Set(barrier.AddComponent<BarrierHealth>(), "maxHP", 2);
        SpriteRenderer look = Thing("Look", "Untagged", barrier.transform.position, barrier.transform).AddComponent<SpriteRenderer>();
        Box(barrier, 1f);
        Host.Press(KeyCode.D);
        Host.Frames(10);
        Assert.Equal(0f, background.position.x);

        Host.Click(KeyCode.Mouse1);
        // A cut fades the barrier's child renderer to alpha 0.85 and nudges it 0.03 along x; 20
        // frames later it is back at 0.5.
        Assert.Equal(0.85f, look.color.a, 3);
        Assert.Equal(new Vector3(0.53f, 0f, 0f), look.transform.position);
        Host.Frames(20);
        Assert.Equal(new Vector3(0.5f, 0f, 0f), look.transform.position);
        Host.Click(KeyCode.Mouse1);
        Host.Frames(10);
        Assert.False(barrier);
        Assert.True(background.position.x < 0f);
    }

    [Fact]
    public void WallsStopWalkingUntilThePlayerBacksAway()
    {
        Build();
        Box(Thing("Wall", "rightwall", new Vector3(0.9f, 0f, 0f), background), 1f);
        Host.Frames(1);
        startButton.onClick.Invoke();
        Host.Press(KeyCode.D);
        Host.Frames(30);
        Assert.Equal(0f, background.position.x);
        Host.Release(KeyCode.D);
        Host.Press(KeyCode.A);
        Host.Frames(30);
        float back = background.position.x;
        Host.Release(KeyCode.A);
        Host.Press(KeyCode.D);
        Host.Frames(60);
        // Walking right again moves the background at least 0.5 back from where A left it, but
        // never below 0, where the wall stops it again.
        Assert.InRange(background.position.x, 0f, back - 0.5f);
    }

    [Theory]
    [InlineData("Scene4-1", "basedoor", "", "Scene4-2-1", false, 0)]
    [InlineData("Scene4-1", "doomdoor", "", "Scene4-2-2", false, 0)]
    [InlineData("Scene2-4", "exit", "Scene2-5-1", "Scene2-5-1", false, 10)]
    [InlineData("Scene2-4", "exit", "Scene2-5-1", "Scene2-5-1", true, 0)]
    public void TheEventDoorLoadsTheNextScene(string scene, string door, string next, string loaded, bool given, int affection)
    {
        // The flag marks this scene's affection as already given, so this case expects none added,
        // unlike the case before it, which expects 10.
        if (given) PlayerPrefs.SetInt("affectionAddedForScene2-5-1", 1);
        SceneManager.LoadScene(scene);
        Host.Frames(1);
        Build();
        Host.Set(player, "nextSceneName", next);
        Box(Thing(door, "eventdoor", Vector3.zero), 1f);
        Host.Frames(2);
        Host.Click(KeyCode.F);
        Assert.True(nextPanel.activeSelf);
        Host.Frames(130);

        Assert.Equal(loaded, SceneManager.GetActiveScene().name);
        Assert.Equal(affection, PlayerPrefs.GetInt("xingxiaAffection", 0));
    }

    [Fact]
    public void TheKeypadDoorOpensOnTheRightCode()
    {
        Build();
        Set(player, "correctPassword", "1234", "nextSceneName", "Scene5");
        Box(Thing("Door", "psdoor", Vector3.zero), 1f);
        Host.Frames(2);
        Assert.Equal("F - 输入密码", interaction.text);
        Host.Click(KeyCode.F);
        Assert.True(passwordPanel.activeSelf);
        player.OnNumberButtonClicked("1");
        player.OnNumberButtonClicked("2");
        // Digits fill a four-place display from the right, dashes padding the rest; a wrong Enter
        // clears it to four dashes.
        Assert.Equal("--12", password.text);
        player.OnEnterButtonClicked();
        Assert.Equal("----", password.text);

        // Five digits are typed, so the fifth must be dropped for 1234 to match and Scene5 to
        // load.
        foreach (string digit in new[] { "1", "2", "3", "4", "5" }) player.OnNumberButtonClicked(digit);
        player.OnEnterButtonClicked();
        Assert.False(passwordPanel.activeSelf);
        Host.Frames(130);
        Assert.Equal("Scene5", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheFakeKeypadDoorHurtsOnEveryEntry()
    {
        Build();
        Box(Thing("Door", "Fakepsdoor", Vector3.zero), 1f);
        Host.Frames(2);
        Host.Click(KeyCode.F);
        player.OnNumberButtonClicked("1");
        player.OnEnterButtonClicked();
        // Each wrong entry at this door costs 10 health, plays the light-hit state and clears the
        // display.
        Assert.Equal(90, playerHealth.currentHealth);
        Assert.Equal("hit light", fighter.currentState);
        Assert.Equal("----", password.text);
    }

    [Theory]
    [InlineData("cn", "炸药", "可以爆破障碍物")]
    [InlineData("en", "Explosive", "Can blast obstacles")]
    public void CheckingAnItemShowsItsNameAndDescription(string language, string name, string description)
    {
        PlayerPrefs.SetString("language", language);
        Build();
        // The object is named Salve but carries the explosive's sprite, and the panel shows the
        // explosive's texts, so the sprite decides what is shown.
        Thing("Salve", "Item", Vector3.zero).AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("炸药");
        Box(GameObject.Find("Salve"), 1f);
        Host.Frames(2);
        Host.Click(KeyCode.Mouse0);
        Assert.True(itemPanel.activeSelf);
        Assert.Equal(name, itemName.text);
        Assert.Equal(description, itemDesc.text);
    }

    [Fact]
    public void ADoorShowsTheThoughtBubbleWithTheDangerFaceAtLowHealth()
    {
        Build();
        // The door starts 5 units away and is moved onto the player after a frame, so the overlap
        // begins during the test.
        GameObject door = Thing("Door", "leftdoor", new Vector3(5f, 0f, 0f));
        Box(door, 1f);
        Host.Frames(1);
        door.transform.position = Vector3.zero;
        Host.Frames(1);
        Assert.True(bubble.activeSelf);
        Assert.Equal("去别处看看吧", thought.text);
        Assert.Equal("aki", aki.sprite.name);

        door.transform.position = new Vector3(5f, 0f, 0f);
        Host.Frames(1);
        Assert.False(bubble.activeSelf);
        // After a 50-point hit, meeting the door again swaps the face to the danger sprite.
        playerHealth.TakeDamage(50);
        door.transform.position = Vector3.zero;
        Host.Frames(1);
        Assert.Same(danger, aki.sprite);
    }
}
