/*
 * Drives exploration items through the player's inventory: an item is picked up with Take and then
 * opened and used with Use, and the test checks what that use does to the scene. Stools are placed
 * under "background" and lift the player. Gems need a lit lamp and clear the black mask. Potions
 * are mixed step by step at the synthesis table, where a wrong step hurts the player. The
 * explosive and the control button change doors and the house.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests;

public class ExploreItemsTests : ExploreScene
{
    [Theory]
    [InlineData("矮脚凳")]
    [InlineData("小梯子")]
    [InlineData("小板凳")]
    public void AStoolIsPlacedClimbedAndTakenBackButNotInTheAir(string stool)
    {
        BuildPlayer();
        GameObject prefab = Place(stool, "Chair");
        Host.RegisterPrefab(stool, prefab);
        new GameObject("background");
        Host.Frames(1);
        // Holding W keeps the player off the floor, so the first use is refused with the in-air
        // message. After W is released, the second use places the stool.
        Take(stool);
        Host.Press(KeyCode.W);
        Use(0);
        Assert.Equal(Localization.T("ui.cannot_use_in_air"), full.text);
        Host.Release(KeyCode.W);
        Use(0);

        GameObject placed = GameObject.Find("background/" + stool + "(Clone)");
        // The stool is created as a clone under "background" at y = 0.7 with sorting order 8. The
        // player stands on it at y = 1 in the idle state.
        Assert.Equal(0.7f, placed.transform.position.y, 3);
        Assert.Equal(8, placed.GetComponent<SpriteRenderer>().sortingOrder);
        Assert.Equal(1f, player.transform.position.y, 3);
        Assert.Equal("idle", body.currentState);
        Host.Click(KeyCode.Alpha1);
        use.onClick.Invoke();
        Host.Frames(1);
        // Unity's overloaded == reports a destroyed object as null. Taking the stool back
        // therefore destroys it and drops the player to y = 0.
        Assert.True(placed == null);
        Assert.Equal(0f, player.transform.position.y, 3);
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void AStoolTakenBackBeforeTheLiftLeavesThePlayerOnTheFloor()
    {
        BuildPlayer();
        Place("矮脚凳", "Chair", 3f);
        Host.Frames(1);
        Take("矮脚凳");
        Walk(player.gameObject, 3f);
        Host.Click(KeyCode.Alpha1);
        use.onClick.Invoke();
        // 60 frames are enough for any lift to have run, and the player must still be at y = 0.
        Host.Frames(60);
        Assert.Equal(0f, player.transform.position.y, 3);
    }

    [Fact]
    public void BothGemsLitInTheirSlotsLiftTheBlackMask()
    {
        BuildPlayer();
        GameObject blue = new GameObject("蓝宝石Slot"), green = new GameObject("绿宝石Slot"), mask = new GameObject("BlackMask");
        Host.Frames(1);
        Take("蓝宝石");
        Take("绿宝石");
        // Without a "lighting" object in range, using a gem does nothing, so its slot stays
        // inactive.
        Use(0);
        Assert.False(blue.activeSelf);
        Place("lamp", "lighting");
        Host.Frames(1);
        Use(0);
        Assert.True(blue.activeSelf);
        // Lighting only the first gem shows its slot and leaves the mask on. The second gem clears
        // the mask.
        Assert.True(mask.activeSelf);
        Use(1);
        Assert.True(green.activeSelf);
        Assert.False(mask.activeSelf);
    }

    /// <summary>
    /// Builds the synthesis table. The liquid renderer and the potion that the recipe makes are
    /// assigned before the first frame runs.
    /// </summary>
    private SpriteRenderer BuildTable(string potionField, GameObject potion)
    {
        SpriteRenderer liquid = new GameObject("liquid").AddComponent<SpriteRenderer>();
        Set(usage, "liquid", liquid, potionField, potion);
        Place("table", "synthesis");
        Host.Frames(1);
        return liquid;
    }

    [Theory]
    [InlineData("hypnoticItem", "synth.complete.hyp", "银杏标本", "氯仿", "乙醚")]
    [InlineData("explosiveItem", "synth.complete.exp", "苯酚", "硝基甲烷", "酒精", "神秘古画")]
    public void ARecipeMixedStepByStepMakesItsPotion(string field, string done, params string[] steps)
    {
        // Four slots are needed because the explosive recipe has four ingredients.
        BuildPlayer(4);
        GameObject potion = new GameObject("potion");
        SpriteRenderer liquid = BuildTable(field, potion);
        Assert.False(potion.activeSelf);
        foreach (string step in steps) Take(step);
        Use(0);
        // The first ingredient tints the liquid away from white. Each later ingredient, used in
        // its listed order, moves the recipe on.
        Assert.NotEqual(Color.white, liquid.color);
        for (int i = 1; i < steps.Length; i++) Use(i);
        Assert.True(potion.activeSelf);
        Assert.Equal(Localization.T(done), full.text);
    }

    [Fact]
    public void AWrongIngredientHurtsAndStartsTheRecipeOver()
    {
        BuildPlayer();
        BuildTable("hypnoticItem", new GameObject("potion"));
        Take("银杏标本");
        Take("乙醚");
        Use(0);
        // The second item used is not the recipe's next step. It shows the fail text and takes 10
        // health, from 100 to 90.
        Use(1);
        Assert.Equal(Localization.T("synth.fail"), full.text);
        Assert.Equal(90, health.currentHealth);
        Use(0);
        // The recipe resets, so the first ingredient starts it again.
        Assert.Equal(Localization.T("synth.start.hyp"), full.text);
    }

    [Fact]
    public void TheExplosiveBlowsOpenAPasswordDoorAtACost()
    {
        BuildPlayer();
        GameObject crack = new GameObject("crack");
        Set(usage, "crackVisual", crack);
        GameObject door = Place("door", "psdoor", 5f);
        Host.Frames(1);
        Take("炸药");
        Walk(player.gameObject, 5f);
        Use(0);
        // The blast retags the password door as an event door and shows the crack. It costs 60
        // health, leaving 40.
        Assert.Equal("eventdoor", door.tag);
        Assert.True(crack.activeSelf);
        Assert.Equal(Localization.T("explosion.door"), full.text);
        Assert.Equal(40, health.currentHealth);
    }

    [Fact]
    public void TheControlButtonMovesTheHouseAndRevealsTheHiddenDoor()
    {
        BuildPlayer();
        GameObject house = new GameObject("house"), hidden = new GameObject("hiddendoor");
        Set(usage, "objectToMove", house, "hiddendoor", hidden);
        Host.Frames(1);
        Assert.False(hidden.activeSelf);
        Take("控制按钮");
        Use(0);
        Assert.True(hidden.activeSelf);
        // The house is moved up to y = 1.5 and turned 30° about z. The hidden door becomes
        // visible.
        Assert.Equal(1.5f, house.transform.position.y);
        Assert.Equal(Quaternion.Euler(0f, 0f, 30f), house.transform.rotation);
    }
}
