/*
 * Tests the grid mini-game by running frames and simulated mouse clicks against a scene built in
 * code. BuildGrid places two obstacle-layer tiles at x 2 and x 8, the player piece with its HUD
 * texts, an enemy piece, a collision handler on the piece and the move button, all wired to the
 * same piece and enemy. Each test then clicks tiles or calls the button, and checks positions,
 * texts and the game-over panel. The enemy's start point is a parameter, so a collision can be
 * staged on either side's turn.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// The grid mini-game: the piece, the enemy piece, tiles on the obstacle layer (8), the move button and the texts.
public class GridGameTests : ExploreScene
{
    /// <summary>
    /// The one player piece; the enemy, the collision handler and the move button all receive it as
    /// their CharactertoMove.
    /// </summary>
    private CharacterMovement piece;
    private ItemMovement enemy;
    private ButtonController button;
    /// <summary>
    /// gameOver starts inactive; near (x 2) and far (x 8) are both layer-8 tiles with a
    /// ClickableArea.
    /// </summary>
    private GameObject gameOver, near, far;
    private TextMeshProUGUI points, round, hp, enemyHp;

    /// <summary>
    /// Every object gets a BoxCollider2D, so clicks and collisions can hit it; the default layer 0
    /// is outside the obstacle mask.
    /// </summary>
    private static GameObject Box(string name, float x, float y, int layer = 0)
    {
        GameObject go = new GameObject(name, typeof(BoxCollider2D));
        go.transform.position = new Vector3(x, y, 0f);
        go.layer = layer;
        return go;
    }

    /// <summary>
    /// The default (-7.5, -1.2) is the enemy's home position, which the move test expects it to
    /// return to after its second turn.
    /// </summary>
    private void BuildGrid(float enemyX = -7.5f, float enemyY = -1.2f)
    {
        // ClickAt projects through Camera.main, so a camera must exist before any click; z -10
        // puts it in front of the z 0 plane.
        new GameObject("Main Camera", typeof(Camera)).transform.position = new Vector3(0f, 0f, -10f);
        gameOver = Ui<Image>("GameOver").gameObject;
        gameOver.SetActive(false);
        near = Box("tile", 2f, 0f, 8);
        near.AddComponent<ClickableArea>();
        far = Box("farTile", 8f, 0f, 8);
        far.AddComponent<ClickableArea>();
        GameObject go = Box("Character", 0f, 0f);
        // Zero gravity keeps the piece from falling between frames.
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        piece = go.AddComponent<CharacterMovement>();
        // 1 << 8 = 256, a mask holding only layer 8, the layer of the two tiles.
        Set(piece, "obstacleLayer", (LayerMask)(1 << 8), "gameOverPanel", gameOver, "xpoint_text", points = Ui<TextMeshProUGUI>("points"),
            "round", round = Ui<TextMeshProUGUI>("round"), "chara_hp_text", hp = Ui<TextMeshProUGUI>("hp"),
            "chara_att_text", Ui<TextMeshProUGUI>("att"));
        GameObject foe = Box("Enemy", enemyX, enemyY);
        foe.tag = "enemy";
        enemy = foe.AddComponent<ItemMovement>();
        Set(enemy, "CharactertoMove", piece, "chara_hp_text", enemyHp = Ui<TextMeshProUGUI>("enemyHp"),
            "chara_att_text", Ui<TextMeshProUGUI>("enemyAtt"));
        Set(go.AddComponent<CollisionHandler>(), "gameOverPanel", gameOver, "CharactertoMove", piece, "ItemtoMove", enemy);
        button = new GameObject("MoveButton").AddComponent<ButtonController>();
        Set(button, "itemToMove", enemy, "CharactertoMove", piece);
        // One frame lets the new components start before the first click.
        Host.Frames(1);
    }

    private static void ClickAt(GameObject target)
    {
        // Turns the target's world position into screen coordinates, so the click lands on that
        // object.
        Host.MousePosition = Camera.main.WorldToScreenPoint(target.transform.position);
        Host.Click(KeyCode.Mouse0);
    }

    private static void Near(float x, float y, Component who, float within = 0.01f)
    {
        // On failure the message shows the actual position.
        Assert.True(Vector3.Distance(new Vector3(x, y, 0f), who.transform.position) < within, who.transform.position.ToString());
    }

    [Fact]
    public void AClickOnATileInSightMovesThePieceAndSpendsAStarPoint()
    {
        BuildGrid();
        Assert.Equal("星点: 2", points.text);
        // The far tile is ignored at first: after 60 frames the piece is still at the origin.
        ClickAt(far);
        Host.Frames(60);
        Assert.Equal(Vector3.zero, piece.transform.position);
        ClickAt(near);
        Host.Frames(2);
        ClickAt(far);
        Host.Frames(60);
        // After moving via the near tile, a far click takes the piece near (2.3, 1.3), checked to
        // 0.1 rather than the default 0.01, and the points drop from 2 to 1.
        Near(2.3f, 1.3f, piece, 0.1f);
        Assert.Equal("星点: 1", points.text);
    }

    [Fact]
    public void TheMoveButtonEndsTheTurnAndTheEnemyGoesBetweenItsPlacesThenHandsTheTurnBack()
    {
        BuildGrid();
        // Ending the turn switches the round text to the enemy's turn; the near click that follows
        // must not move the piece.
        button.MoveItemOnClick();
        Host.Frames(1);
        Assert.Equal("敌方回合1", round.text);
        ClickAt(near);
        Host.Frames(80);
        Assert.Equal(Vector3.zero, piece.transform.position);
        Near(-1.6f, -2.7f, enemy);
        Assert.Equal("我方回合2", round.text);
        // Once the turn comes back as round 2, the points have risen from 2 to 4.
        Assert.Equal("星点: 4", points.text);
        button.MoveItemOnClick();
        Host.Frames(80);
        Near(-7.5f, -1.2f, enemy);
    }

    [Theory]
    [InlineData(1.2f, 0.7f, false)]
    [InlineData(1.6f, 2.7f, true)]
    public void ACollisionHurtsWhoeverIsHitOnThatTurnAndZeroHealthEndsTheGame(float x, float y, bool enemyTurn)
    {
        // (1.2, 0.7) puts the enemy where the player's move runs into it; (1.6, 2.7) puts it on
        // the enemy's own path.
        BuildGrid(x, y);
        if (enemyTurn) button.MoveItemOnClick();
        else ClickAt(near);
        Host.Frames(90);
        // Only a hit taken on the enemy's turn ends the game; on the player's turn only the
        // enemy's health text changes, to 3.
        Assert.Equal(enemyTurn, gameOver.activeSelf);
        if (enemyTurn) Assert.Equal("血量-1", hp.text);
        else Assert.Equal("血量: 3", enemyHp.text);
    }

    [Fact]
    public void TheRestartButtonReloadsTheScene()
    {
        BuildGrid();
        bool reloaded = false;
        // The handler is attached before the restart, so it sees the reload.
        SceneManager.sceneLoaded += (scene, mode) => reloaded = scene.name == "TestScene";
        button.RestartGame();
        Host.Frames(1);
        Assert.True(reloaded);
        // Unity's == reports a destroyed object as null, so this confirms the old piece went with
        // the reload.
        Assert.True(piece == null);
    }

    [Theory]
    [InlineData("event", 3f, true)]
    [InlineData("event", 9f, false)]
    [InlineData("Untagged", 3f, false)]
    public void AClickOnAnEventInSightOpensItsDialogue(string tag, float x, bool opens)
    {
        BuildGrid();
        // The spot uses the obstacle layer; the cases are x 3 (in sight), x 9 (out of sight) and a
        // spot that is not tagged "event".
        GameObject spot = Box("spot", x, 3f, 8);
        spot.tag = tag;
        Eventhandler handler = spot.AddComponent<Eventhandler>();
        GameObject panel = Ui<Image>("dialogue").gameObject;
        panel.SetActive(false);
        Button next = Ui<Button>("continue");
        Set(handler, "CharactertoMove", piece, "dialoguePanel", panel, "nameText", Ui<TextMeshProUGUI>("name"),
            "dialogText", Ui<TextMeshProUGUI>("text"), "contiButton", next);
        Host.Frames(1);
        // The continue button stays non-interactable until a dialogue opens.
        Assert.False(next.interactable);
        ClickAt(spot);
        Assert.Equal(opens, panel.activeSelf);
        Assert.Equal(opens, next.interactable);
    }
}
