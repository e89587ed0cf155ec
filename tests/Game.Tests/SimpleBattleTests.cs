/*
 * Drives the click battle through its own hooks. Each test builds the scene with BuildClickBattle,
 * then steps frames or fakes input through Host. It then reads the HUD texts, the spawn area's
 * children and the saved best time. Maids spawn as buttons under the spawn area, so invoking a
 * child's click stands for hitting that maid. Field pairs passed to the build change the battle's
 * pacing for one test only.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// Not the fighter's battle scene: only its helpers are used.
public class SimpleBattleTests : BattleScene
{
    /// <summary>
    /// Shared between the scene build and the test bodies, which read the HUD texts and panels
    /// directly.
    /// </summary>
    private SimpleBattle battle;
    private RectTransform area;
    private TMP_Text hp, combo, timer, result;
    private Button skill;
    private GameObject settings, victory;

    // The click battle's scene: the spawn area, the HUD texts, the skill button, the settings
    // and victory panels; the record "Boss" and the scene after the win.
    private void BuildClickBattle(params object[] fields)
    {
        battle = Add<SimpleBattle>("SimpleBattle");
        area = (RectTransform)new GameObject("SpawnArea", typeof(RectTransform)).transform;
        area.sizeDelta = new Vector2(800f, 600f);
        Set(battle, "spawnArea", area, "maidSprites", new[] { new Sprite("maid", new Texture2D(1, 1)) },
            "enemyHealthBar", Ui<Slider>("Bar"), "healthText", hp = Text("HP"), "comboText", combo = Text("Combo"),
            "timerText", timer = Text("Timer"), "resultText", result = Text("Result"), "skillButton", skill = Ui<Button>("Skill"),
            "settingPanel", settings = new GameObject("Settings"), "victoryPanel", victory = new GameObject("Victory"),
            "recordId", "Boss", "victorySceneName", "AfterBattle");
        // The timer test relies on this panel starting closed, because opening it is what pauses
        // the clock.
        settings.SetActive(false);
        // These pairs are applied after the defaults, so a pair such as "hitsForSkill", 3 replaces
        // the shared value.
        Set(battle, fields);
        // One frame lets the battle start and spawn its first maid, which every test reaches
        // through Maid().
        Host.Frames(1);
    }

    /// <summary>
    /// The i-th spawned maid, taken from the spawn area's children.
    /// </summary>
    private Button Maid(int i = 0) => area.children[i].GetComponent<Button>();

    [Fact]
    public void AClickHitsAMaidAndAMissedOneResetsTheComboAndHeals()
    {
        BuildClickBattle();
        RectTransform maid = (RectTransform)Maid().transform;
        // Both coordinates stay within the 800x600 area's half-extents less 77 and 92, so a maid
        // lands around the area's centre.
        Assert.InRange(System.Math.Abs(maid.anchoredPosition.x), 0f, 400f - 77f);
        Assert.InRange(System.Math.Abs(maid.anchoredPosition.y), 0f, 300f - 92f);
        Maid().onClick.Invoke();
        Host.Frames(1);
        // One hit takes 5 from 100, and the clicked maid is removed at once.
        Assert.Equal("95/100", hp.text);
        Assert.Equal("COMBO  1 / 20", combo.text);
        Assert.Empty(area.children);

        // The next maid is left alone and missed, so the combo drops to 0 and the enemy heals from
        // 95 to 97.
        Host.Frames(140);
        Assert.Equal("97/100", hp.text);
        Assert.Equal("COMBO  0 / 20", combo.text);
    }

    [Fact]
    public void TheSkillIsReadyAfterItsHitsAndClearsTheField()
    {
        BuildClickBattle("hitsForSkill", 3, "spawnInterval", 0.1f);
        Assert.False(skill.gameObject.activeSelf);
        for (int i = 0; i < 3; i++)
        {
            Maid().onClick.Invoke();
            Host.Frames(7);
        }
        // Once the hit count is reached, the combo line is replaced by the ready notice.
        Assert.Equal("♦  技能就绪  ♦", combo.text);
        Assert.True(skill.gameObject.activeSelf);
        int maids = area.children.Count;

        Host.Click(KeyCode.Q);
        Host.Frames(1);
        Assert.Empty(area.children);
        // The three hits took 15, leaving 85; each maid the skill clears takes 5 more, so with 4
        // maids on the field the bar reads 65/100.
        Assert.Equal((85 - 5 * maids) + "/100", hp.text);
        Assert.False(skill.gameObject.activeSelf);
    }

    [Fact]
    public void TheTimerRunsAndStopsWhileTheSettingsAreOpen()
    {
        BuildClickBattle();
        Host.Frames(4, 0.25f);
        Assert.Equal("用时  00:01.01", timer.text);
        settings.SetActive(true);
        Host.Frames(8, 0.25f);
        // Eight more quarter-second frames with the settings open leave the time unchanged.
        Assert.Equal("用时  00:01.01", timer.text);
    }

    [Theory]
    [InlineData(-1, "新纪录！", 250)]
    [InlineData(100, "最佳  00:00.10", 100)]
    public void AWinKeepsTheBestTimeShowsTheResultAndLoadsItsScene(int best, string line, int saved)
    {
        if (best >= 0) PlayerPrefs.SetInt("SimpleBattle.BestTimeMs.Boss", best);
        BuildClickBattle("maxHealth", 5);
        // With 5 health one hit wins, and the run up to the click gives the 00:00.25 clear time,
        // which is 250 ms.
        Host.Frames(14);
        Maid().onClick.Invoke();
        Host.Frames(1);

        Assert.True(victory.activeSelf);
        Assert.Equal("通关  00:00.25\n" + line + "\n最大连击  1\n失误  0", result.text);
        // A missing record (-1) is replaced by 250, while a faster stored best of 100 is kept and
        // shown.
        Assert.Equal(saved, PlayerPrefs.GetInt("SimpleBattle.BestTimeMs.Boss", -1));
        // Space right after the win is ignored; 60 frames later it loads victorySceneName.
        Host.Click(KeyCode.Space);
        Assert.Equal("TestScene", SceneManager.GetActiveScene().name);
        Host.Frames(60);
        Host.Click(KeyCode.Space);
        Assert.Equal("AfterBattle", SceneManager.GetActiveScene().name);
    }
}
