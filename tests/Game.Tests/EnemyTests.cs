/*
 * Checks enemy behaviour in the battle scene by building the scene, placing one enemy, running
 * frames and reading the enemy's animator state, position and health. Each test calls Build first.
 * The wolf, fans and maid tests turn movement on with EnableMovement one frame after the enemy is
 * created. From then on the frame counts passed to the host line each assertion up with a step of
 * the enemy's routine. The last two tests check the wolf-mode material swap and the health bar
 * that follows an enemy.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

public class EnemyTests : BattleScene
{
    [Fact]
    public void TheWolfIdlesWindsUpLeapsAndEverySixthLeapShowsItsUltimate()
    {
        // The wolf's routine runs idle, wind-up, leap and landing. Each wait below is the frame
        // count that lands inside the next step.
        Build();
        WolfManager wolf = Enemy<WolfManager>("Wolf", 6f);
        Image portrait = Ui<Image>("Portrait");
        // The portrait is assigned before the first frame runs, because the ultimate step changes
        // its alpha.
        Host.Set(wolf, "ultimatePortraitImage", portrait);
        Host.Frames(1);
        wolf.EnableMovement();
        Assert.Equal("idleT", State(wolf));
        Host.Frames(90);
        Assert.Equal("wolfAttack", State(wolf));
        Host.Frames(60);
        Assert.Equal("flyattack", State(wolf));
        // Halfway through the leap the wolf is above y = 1. After 60 more frames it is back on its
        // landing point.
        Assert.True(wolf.transform.position.y > 1f);
        Host.Frames(60);
        Assert.Equal(new Vector3(0.5f, -0.5f, 0f), wolf.transform.position);

        // The extra 60 × 21 + 30 = 1290 frames bring the count to 90 + 60 + 60 + 1290 = 1500
        // frames after movement was enabled. At that point the portrait is fully opaque and the
        // animator runs at half speed.
        Host.Frames(60 * 21 + 30);
        Assert.Equal(1f, portrait.color.a);
        Assert.Equal(0.5f, wolf.GetComponentInChildren<Animator>().speed);
        // Once the portrait has shown, the ult state follows 70 frames later. The animator speed
        // is back to 1 after another 200 frames.
        Host.Frames(70);
        Assert.Equal("wolfult", State(wolf));
        Host.Frames(200);
        Assert.Equal(1f, wolf.GetComponentInChildren<Animator>().speed);
    }

    [Theory]
    [InlineData(typeof(WolfManager), "hit light")]
    [InlineData(typeof(fansManager), "Hit")]
    [InlineData(typeof(maidManager), "Hit")]
    public void AWeaponTouchPlaysTheEnemysHitAnimation(System.Type type, string hit)
    {
        Build();
        // Generic type arguments cannot come from InlineData, so the protected Enemy<T> is found
        // by reflection and closed over the theory's type. It is called with the name "Enemy" and
        // the values 1 and 1.
        Component enemy = (Component)typeof(BattleScene).GetMethod("Enemy", BindingFlags.NonPublic | BindingFlags.Instance).MakeGenericMethod(type).Invoke(this, new object[] { "Enemy", 1f, 1f });
        // The weapon bone is given a box so that its swing can touch the enemy. Slot 0 holds the
        // weapon, and key 1, pressed after one frame, swings it.
        Box(bone.gameObject, 1f);
        Slot(0, "小铲子");
        Host.Frames(1);
        Host.Click(KeyCode.Alpha1);
        Host.Frames(1);
        // The three enemies use different state names for being hit: the wolf uses "hit light" and
        // the others use "Hit".
        Assert.Equal(hit, State(enemy));
    }

    [Fact]
    public void TheFansApproachAndTheirSwordLinesHurtThePlayer()
    {
        Build();
        fansManager fans = Enemy<fansManager>("Fans", -8f);
        Set(fans, "lineRenderer", new GameObject("FanLine").AddComponent<LineRenderer>(), "swordPrefab", Host.RegisterPrefab(null, new GameObject("FanSword")));
        // The player's box is widened to 40 × 40 so that the sword lines reach it wherever the
        // fans stop.
        player.GetComponent<BoxCollider2D>().size = new Vector2(40f, 40f);
        Host.Frames(1);
        fans.EnableMovement();
        Host.Frames(2);
        Assert.Equal("Walk", State(fans));
        Host.Frames(30);
        Assert.Equal("Idle", State(fans));
        // The fans start at x = -8, walk for about 30 frames and stop between -1 and -0.6.
        Assert.InRange(fans.transform.position.x, -1f, -0.6f);

        Host.Frames(120);
        Assert.Equal("fanattack", State(fans));
        Host.Frames(95);
        // Health of 91 means the sword-line attack took 9 points within the 95 frames after
        // "fanattack" began.
        Assert.Equal(91, playerHealth.currentHealth);
    }

    [Fact]
    public void TheMaidsWanderThenRunTheirActions()
    {
        Build();
        maidManager maids = Enemy<maidManager>("Maid", 5f);
        Host.Frames(1);
        maids.EnableMovement();
        Assert.Equal("Walk", State(maids));
        Host.Frames(40);
        // The maid's visible body is the animator's transform, not the root. Movement is therefore
        // checked on that child, which has left its start at x = 5.
        Assert.NotEqual(5f, maids.GetComponentInChildren<Animator>().transform.position.x);
        Host.Frames(90);
        Assert.Equal("clip2", State(maids));
        Host.Frames(60);
        // Each action lasts about 60 frames: "clip2" gives way to "clip14" and then comes back.
        Assert.Equal("clip14", State(maids));
        Host.Frames(60);
        Assert.Equal("clip2", State(maids));
    }

    [Fact]
    public void ABeatenMaidStaysDownThroughHerQueuedActions()
    {
        Build();
        maidManager maids = Enemy<maidManager>("Maid", 5f);
        Host.Frames(1);
        maids.EnableMovement();
        Host.Frames(130);
        Assert.Equal("clip2", State(maids));
        // The damage lands while an action is running. After 100 more frames the maid must be in
        // "LieDown" and not in a queued action.
        maids.GetComponent<HealthManager>().TakeDamage(100);
        Host.Frames(100);
        Assert.Equal("LieDown", State(maids));
    }

    [Fact]
    public void AMaidAtADoorDoesNotWalkThroughItTowardTheFighter()
    {
        Build();
        maidManager maids = Enemy<maidManager>("Maid", -5f);
        maids.transform.position = new Vector3(-5f, 3f, 0f);
        // The door is tagged "rightdoor" and sits exactly where the maid starts, at (-5, 3).
        Box(Thing("Door", "rightdoor", maids.transform.position), 1f);
        Transform body = maids.GetComponentInChildren<Animator>().transform;
        Host.Frames(2);
        maids.EnableMovement();
        Host.Frames(120);
        // After 120 frames the body has reached the door. It must not move at all over the next 80
        // frames.
        float x = body.position.x;
        Host.Frames(80);
        Assert.Equal(x, body.position.x);
    }

    [Fact]
    public void ABeatenMaidOfManyLiesDownForGood()
    {
        Build();
        maidManager maids = Enemy<maidManager>("Maid", 1f);
        HealthManager health = maids.GetComponent<HealthManager>();
        // With "mutienemy" set, this maid counts as one of several enemies.
        Set(health, "mutienemy", true, "enemyIcon", Ui<Image>("EnemyIcon"));
        // The controller's animator field is set by hand because the test adds the component at
        // run time.
        Host.Set(maids.gameObject.AddComponent<MaidController>(), "animator", maids.GetComponentInChildren<Animator>());
        Host.Frames(1);
        maids.EnableMovement();
        health.TakeDamage(100);
        Assert.Equal("LieDown", State(maids));
        Assert.True(maids.GetComponentInChildren<Animator>().GetBool("dead"));
        Host.Frames(300);

        // Even 300 frames after the killing blow, the maid still lies down. The level-end panel
        // stays hidden, and the active scene is still the one the test runs in.
        Assert.Equal("LieDown", State(maids));
        Assert.False(Get<GameObject>(health, "nextlevelPanel").activeSelf);
        Assert.Equal("TestScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WolfModeTurnsTheGlowOnAndOff()
    {
        WolfModeEffect mode = Add<WolfModeEffect>("Wolf");
        SpriteRenderer[] sprites = { mode.gameObject.AddComponent<SpriteRenderer>(), new GameObject("Tail").AddComponent<SpriteRenderer>() };
        sprites[1].transform.SetParent(mode.transform);
        Material wolf = new Material("wolf"), plain = new Material("plain");
        Set(mode, "wolfMaterial", wolf, "originalMaterial", plain);

        mode.EnableWolfMode();
        foreach (SpriteRenderer r in sprites)
        {
            // Each renderer, including the child "Tail", gets its own instance of the wolf
            // material. That is why the name ends in " (Instance)". The instance's emission is red
            // × 2.5.
            Assert.Equal("wolf (Instance)", r.sharedMaterial.name);
            Assert.Equal(Color.red * 2.5f, r.sharedMaterial.GetColorInternal("_EmissionColor"));
        }
        // Only the instances are tinted; the shared wolf material itself never receives an
        // emission colour.
        Assert.False(wolf.HasColorInternal("_EmissionColor"));
        mode.DisableWolfMode();
        // Turning the mode off hands back the same original material object, not a copy.
        Assert.All(sprites, r => Assert.Same(plain, r.sharedMaterial));
    }

    [Fact]
    public void TheEnemyBarFollowsItsEnemyAndShowsItsHealth()
    {
        Build();
        HealthManager wolf = Enemy<WolfManager>("Wolf", 3f).GetComponent<HealthManager>();
        EnemyHealthUI ui = Ui<EnemyHealthUI>("EnemyBar");
        Set(ui, "healthBar", Ui<Slider>("Bar"), "healthText", Text("Text"));
        Host.Frames(1);
        // The bar starts hidden and stays so until Show is called.
        Assert.False(ui.gameObject.activeSelf);
        ui.Show(wolf);
        wolf.TakeDamage(40);
        Host.Frames(1);
        // 100 - 40 = 60, so the text reads "60/100".
        Assert.Equal("60/100", ui.healthText.text);
        // The bar sits at the screen point of the enemy's x = 3 raised to y = 2.
        Assert.Equal(Camera.main.WorldToScreenPoint(new Vector3(3f, 2f, 0f)), ui.transform.position);

        wolf.TakeDamage(60);
        Host.Frames(1);
        // The second hit of 60 brings health to 0, and one frame later the bar hides itself.
        Assert.False(ui.gameObject.activeSelf);
    }
}
