/*
 * Tests the sliding-tile puzzle, the twinkling light field and three tutorial prompt components.
 * The puzzle tests check the 4×4 board that PuzzleManager builds and which sprite a tile shows
 * after one move. The tutorial tests build a player with one tutorial type and check the movement
 * prompt against the key binding, and then the prompts shown at tagged objects. Key modes come
 * from the "KeybindMode" entry in PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

public class PuzzleAndTutorialTests : ExploreScene
{
    [Fact]
    public void TheBoardIsBuiltFromThePositionsFileAndTheSpriteSheet()
    {
        PuzzleManager puzzle = BuildPuzzle();
        Host.Frames(1);
        // 16 tiles make a 4×4 board.
        Assert.Equal(16, puzzle.GetComponentsInChildren<PuzzleTile>().Length);
        // The corners at -0.6 and 0.6 give 1.2 over three gaps, so tiles sit 0.4 apart.
        Assert.Equal(new Vector3(-0.6f, 0.6f, 0f), puzzle.transform.Find("Tile_0_0").localPosition);
        Assert.Equal(new Vector3(0.6f, -0.6f, 0f), puzzle.transform.Find("Tile_3_3").localPosition);
        // Before any move the asserted sprites fit puzzle_(4y+x); for example (2,1) shows
        // puzzle_6.
        Assert.Equal("puzzle_6", TileSprite(puzzle, 2, 1));
        Assert.Empty(Host.Exceptions);
    }

    /// <summary>
    /// Moves wrap round: after "L", (0,0) takes puzzle_1 from (1,0) and (3,0) takes puzzle_0; after
    /// "D", (2,0) takes puzzle_14 from (2,3).
    /// </summary>
    [Theory]
    [InlineData("L", 0, 0, "puzzle_1")]
    [InlineData("L", 3, 0, "puzzle_0")]
    [InlineData("R", 0, 1, "puzzle_7")]
    [InlineData("U", 0, 0, "puzzle_4")]
    [InlineData("D", 2, 0, "puzzle_14")]
    public void MovesShiftRowsAndColumnsRoundTheBoard(string move, int x, int y, string sprite)
    {
        PuzzleManager puzzle = BuildPuzzle();
        Host.Frames(1);
        puzzle.ExecuteMoves(new List<string> { move });
        Assert.Equal(sprite, TileSprite(puzzle, x, y));
    }

    [Fact]
    public void TheLightFieldTwinkles()
    {
        // The light manager gets a camera tagged MainCamera.
        new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
        PuzzleLightManager lights = new GameObject("Lights").AddComponent<PuzzleLightManager>();
        Set(lights, "glowSprite", new Sprite("glow", new Texture2D(1, 1)), "particleCount", 20);
        Host.Frames(1);
        SpriteRenderer[] glows = lights.GetComponentsInChildren<SpriteRenderer>();
        Assert.Equal(20, glows.Length);
        float before = glows[0].color.a;
        Host.Frames(60);
        // Over 60 frames the first glow's alpha changes, and every glow stays between 0.45 and
        // 0.85.
        Assert.NotEqual(before, glows[0].color.a);
        Assert.All(glows, g => Assert.InRange(g.color.a, 0.45f, 0.85f));
    }

    /// <summary>
    /// Builds a zero-gravity player with the given tutorial type, its panel, the panel's text and
    /// the HuanText.
    /// </summary>
    private Component Tutorial(Type type, out GameObject panel, out TextMeshProUGUI text)
    {
        BindKeys();
        GameObject go = new GameObject("Player", typeof(Rigidbody2D), typeof(BoxCollider2D));
        go.GetComponent<Rigidbody2D>().gravityScale = 0f;
        Component tutorial = go.AddComponent(type);
        panel = Ui<Image>("tPanel").gameObject;
        Set(tutorial, "tPanel", panel, "tPanelText", text = Ui<TextMeshProUGUI>("text", panel.transform),
            "HuanText", Ui<TextMeshProUGUI>("huan"));
        Host.Frames(1);
        return tutorial;
    }

    [Theory]
    [InlineData(typeof(TpanelTutorial), 0, "WASD", KeyCode.A)]
    [InlineData(typeof(TpanelTutorial14), 1, "←↑→↓", KeyCode.UpArrow)]
    [InlineData(typeof(TpanelTutorial16), 0, "WASD", KeyCode.S)]
    public void TheMovePromptShowsTheKeysAndGoesOnTheFirstDirectionKey(Type type, int mode, string keys, KeyCode key)
    {
        PlayerPrefs.SetInt("KeybindMode", mode);
        Tutorial(type, out GameObject panel, out TextMeshProUGUI text);
        string move = Localization.T("ui.task.move_action");
        // TpanelTutorial16 joins keys, move, right mouse and battle text with single spaces; the
        // other types put two spaces between keys and move.
        Assert.Equal(type == typeof(TpanelTutorial16)
            ? keys + " " + move + " " + Localization.T("key.mouse_right") + " " + Localization.T("ui.task.battle_action")
            : keys + "  " + move, text.text);
        // A key from the other scheme leaves the prompt up; only a key from the bound scheme hides
        // it.
        Host.Click(mode == 0 ? KeyCode.UpArrow : KeyCode.W);
        Assert.True(panel.activeSelf);
        Host.Click(key);
        Assert.False(panel.activeSelf);
    }

    [Theory]
    [InlineData(typeof(TpanelTutorial), "FItem", "E  ", "ui.task.pickup_action")]
    [InlineData(typeof(TpanelTutorial), "ItemBottom", "S + E  ", "ui.task.pickupb_action")]
    [InlineData(typeof(TpanelTutorial14), "psdoor", "", "ui.task.psdoor_action")]
    [InlineData(typeof(TpanelTutorial16), "weapon", "", "ui.task.weapon_action")]
    public void TriggerPromptsShowAfterTheMovePromptAndHideAfterTheirTime(Type type, string tag, string keys, string action)
    {
        Tutorial(type, out GameObject panel, out TextMeshProUGUI text);
        GameObject thing = Place("thing", tag);
        Host.Frames(1);
        // Before the move prompt is dismissed, the trigger prompt does not show.
        Assert.NotEqual(keys + Localization.T(action), text.text);
        Walk(thing, 5f);
        // D dismisses the move prompt, so reaching the object then shows its prompt.
        Host.Click(KeyCode.D);
        Walk(thing, 0f);
        Assert.True(panel.activeSelf);
        // The prompt is the key prefix plus the localized action; psdoor and weapon prompts have
        // an empty prefix.
        Assert.Equal(keys + Localization.T(action), text.text);
        // After 370 frames the trigger prompt has hidden itself.
        Host.Frames(370);
        Assert.False(panel.activeSelf);
    }
}
