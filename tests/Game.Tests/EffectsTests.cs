/*
 * Exercises the standalone effect components on bare objects with no story scene: dust, glows,
 * heart blink, floating items, parallax, labels, rim lights, character colour, bone colliders,
 * camera letterboxing, two shakes and the pooled ripple. Most steps pass an explicit frame time to
 * Host.Frames. With a QuarterTurn speed, the sine-driven effects then sit at a peak, trough or
 * zero whose value can be written down. The Near helpers compare within ±0.002 to absorb float
 * rounding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class EffectsTests : TestBase
    {
        // A quarter turn a second: at t = 1 s the sine is 1, at t = 3 s it is -1.
        private const float QuarterTurn = Mathf.PI / 2f;

        private static void Near(float expected, float actual)
        {
            Assert.InRange(actual, expected - 0.002f, expected + 0.002f);
        }

        private static void Near(Color expected, Color actual)
        {
            Near(expected.r, actual.r);
            Near(expected.g, actual.g);
            Near(expected.b, actual.b);
            Near(expected.a, actual.a);
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            Near(expected.x, actual.x);
            Near(expected.y, actual.y);
            Near(expected.z, actual.z);
        }

        /// <summary>
        /// new GameObject(name, types) adds the listed components. SetParent with false keeps the
        /// child's local position at zero.
        /// </summary>
        private static GameObject Child(Transform parent, string name, params Type[] types)
        {
            GameObject go = new GameObject(name, types);
            go.transform.SetParent(parent, false);
            return go;
        }

        private static SpriteRenderer SpriteChild(Transform parent, string name, Color color, int order = 0)
        {
            SpriteRenderer sr = Child(parent, name, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            // Each sprite is new and named after its object, so a copy made from it can be matched
            // by reference.
            sr.sprite = new Sprite(name, null);
            sr.color = color;
            sr.sortingOrder = order;
            return sr;
        }

        [Fact]
        public void DustMotesTakeTheirLookFromDepthAndWrapAtTheEdge()
        {
            DustParticleManager dust = Add<DustParticleManager>("Dust");
            Host.Set(dust, "dustSprite", new Sprite("dust", null));
            Host.Set(dust, "particleCount", 30);
            Host.Set(dust, "sizeRange", new Vector2(0.4f, 0.4f));
            Host.Set(dust, "driftDirection", new Vector2(1f, 0f));
            Host.Set(dust, "driftSpeed", 6f);
            Host.Set(dust, "noiseStrength", 0f);
            Host.Frames(1);

            SpriteRenderer[] motes = dust.GetComponentsInChildren<SpriteRenderer>();
            Assert.Equal(30, motes.Length);
            foreach (SpriteRenderer mote in motes)
            {
                // Alpha is 0.05 plus 0.15 times depth, so depth is read back from it. A mote at
                // depth 0.5 has alpha 0.125, scale 0.4 × 0.85 = 0.34 and sorting order about 25.
                float depth = (mote.color.a - 0.05f) / 0.15f;
                Assert.InRange(depth, 0f, 1f);
                Near(0.4f * Mathf.Lerp(0.5f, 1.2f, depth), mote.transform.localScale.x);
                Assert.InRange(mote.sortingOrder, (int)(depth * 50f) - 1, (int)(depth * 50f) + 1);
            }

            // Each frame a mote drifts driftSpeed * dt times its own 0.8 to 1.2 share, once.
            motes[1].transform.localPosition = Vector3.zero;
            Host.Frames(1);
            // At the default 1/60 s step, 6 units a second times a 0.8 to 1.2 share moves the mote
            // between 0.08 and 0.12.
            Assert.InRange(motes[1].transform.localPosition.x, 0.8f * 6f / 60f, 1.2f * 6f / 60f);

            Transform edge = motes[0].transform;
            edge.localPosition = new Vector3(24.99f, 3f, 0f);
            Host.Frames(1);
            // Placed just inside the +25 edge, one step carries it past, and it reappears at -25
            // with y kept.
            Near(new Vector3(-25f, 3f, 0f), edge.localPosition);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AmbientGlowBreathesChildSpritesBetweenBaseAndTint()
        {
            AmbientGlowSource glow = Add<AmbientGlowSource>("Background");
            SpriteRenderer bg = SpriteChild(glow.transform, "Bg", Color.white);
            Host.Set(glow, "speed", QuarterTurn);
            Host.Set(glow, "depth", 1f);

            // With speed π/2 and depth 1, at t = 1 s the sine is 1 and the child keeps its white
            // base. At t = 3 s the sine is -1 and the child shows the full tint (0.85, 0.85,
            // 0.95).
            Host.Frames(1, 1f);
            Near(Color.white, bg.color);
            Host.Frames(2, 1f);
            Near(new Color(0.85f, 0.85f, 0.95f, 1f), bg.color);
        }

        [Fact]
        public void FloatGlowSwingsTheAlphaBetweenItsBounds()
        {
            FloatGlow glow = Add<FloatGlow>("Glow", typeof(SpriteRenderer));
            SpriteRenderer sr = glow.GetComponent<SpriteRenderer>();
            sr.color = new Color(1f, 0.5f, 0.2f, 1f);

            // Only alpha changes while rgb stays put: 0.475 at 0.25 s, 0.825 at 1.25 s and 0.3 at
            // 2 s.
            Host.Frames(1, 0.25f);
            Near(new Color(1f, 0.5f, 0.2f, 0.475f), sr.color);
            Host.Frames(1, 1f);
            Near(0.825f, sr.color.a);
            Host.Frames(1, 0.75f);
            Near(0.3f, sr.color.a);
        }

        [Theory]
        [InlineData(typeof(Image))]
        [InlineData(typeof(SpriteRenderer))]
        public void HeartBlinksAndPulsesThenRestoresWhenDisabled(Type shown)
        {
            HeartBlink heart = Add<HeartBlink>("Heart", shown);
            Host.Set(heart, "speed", QuarterTurn);
            Func<Color> color = () => heart.GetComponent<Image>() ? heart.GetComponent<Image>().color : heart.GetComponent<SpriteRenderer>().color;

            // At sine 1, alpha is 1 and scale is 1.12. At sine -1, alpha is 0.35. At t = 4 s the
            // sine is 0 and the scale is 1.06, so scale is 1.06 plus 0.06 times the sine.
            Host.Frames(1, 1f);
            Near(1f, color().a);
            Near(Vector3.one * 1.12f, heart.transform.localScale);
            Host.Frames(2, 1f);
            Near(0.35f, color().a);
            Host.Frames(1, 1f);
            Near(Vector3.one * 1.06f, heart.transform.localScale);

            // Disabling restores scale 1 and alpha 1 at once, without a frame.
            heart.gameObject.SetActive(false);
            Near(Vector3.one, heart.transform.localScale);
            Near(1f, color().a);
        }

        [Fact]
        public void FloatItemBobsAroundItsPlace()
        {
            GameObject shelf = new GameObject("Shelf");
            shelf.transform.position = new Vector3(10f, 0f, 0f);
            FloatItem item = Child(shelf.transform, "Key").AddComponent<FloatItem>();
            item.transform.localPosition = new Vector3(1f, 2f, 0f);
            Host.Set(item, "frequency", QuarterTurn);

            // The item starts at world (11, 2, 0). The bob adds ±0.2 on y only, giving 2.2 at t =
            // 1 s and 1.8 at t = 3 s.
            Host.Frames(1, 1f);
            Near(new Vector3(11f, 2.2f, 0f), item.transform.position);
            Host.Frames(2, 1f);
            Near(new Vector3(11f, 1.8f, 0f), item.transform.position);
        }

        [Fact]
        public void ExtraParallaxAddsItsShareButIgnoresJumps()
        {
            GameObject background = new GameObject("Background");
            ExtraParallax layer = Child(background.transform, "FarLayer").AddComponent<ExtraParallax>();
            Host.Set(layer, "followTarget", background.transform);
            Host.Frames(1);

            // The layer moves (1, -1) with its parent and adds 0.3 of that move, ending at (1.3,
            // -1.3).
            background.transform.position = new Vector3(1f, -1f, 0f);
            Host.Frames(1);
            Near(new Vector3(1.3f, -1.3f, 0f), layer.transform.position);

            // The 7-unit jump is carried only by the parent, not scaled: x becomes 8.3, keeping
            // the earlier 0.3 offset.
            background.transform.position = new Vector3(8f, -1f, 0f);
            Host.Frames(1);
            Near(new Vector3(8.3f, -1.3f, 0f), layer.transform.position);
        }

        [Fact]
        public void EffectsMissingTheirPartsStayQuiet()
        {
            ExtraParallax loose = Add<ExtraParallax>("Loose");
            Add<FloatGlow>("NoSprite");
            Host.Frames(3);

            // With no followTarget the parallax switches itself off, and FloatGlow without a
            // SpriteRenderer throws nothing.
            Assert.False(loose.enabled);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void LabelStaysAtTheCharacterPlusItsOffset()
        {
            GameObject hero = new GameObject("Hero");
            TextFollowCharacter label = Add<TextFollowCharacter>("NameLabel", typeof(RectTransform));
            Host.Set(label, "characterToFollow", hero.transform);
            Host.Set(label, "offset", new Vector3(0f, 1.5f, 0f));

            hero.transform.position = new Vector3(3f, 2f, 0f);
            Host.Frames(1);
            Near(new Vector3(3f, 3.5f, 0f), label.transform.position);
        }

        [Fact]
        public void RimLightPutsATintedLargerCopyBehindEachSprite()
        {
            GameObject hero = new GameObject("Hero");
            SpriteRenderer body = SpriteChild(hero.transform, "Body", Color.white, 5);
            body.sortingLayerName = "Characters";
            SpriteRenderer arm = SpriteChild(body.transform, "Arm", Color.white, 6);
            arm.gameObject.SetActive(false);
            Child(hero.transform, "Empty", typeof(SpriteRenderer));
            hero.AddComponent<CharacterRimLightFollow>();
            Host.Frames(1);

            // The rim is a child named the body's name plus _Rim. It sits one sorting order below
            // on the same layer, at the body's position and 1.06 times its scale. The inactive arm
            // still gets a rim; a renderer with no sprite gets none.
            SpriteRenderer rim = body.transform.Find("Body_Rim").GetComponent<SpriteRenderer>();
            Assert.Same(body.sprite, rim.sprite);
            Near(new Color(0.56f, 0.84f, 1f, 0.15f), rim.color);
            Assert.Equal(4, rim.sortingOrder);
            Assert.Equal("Characters", rim.sortingLayerName);
            Near(body.transform.position, rim.transform.position);
            Near(Vector3.one * 1.06f, rim.transform.localScale);
            Assert.NotNull(arm.transform.Find("Arm_Rim"));
            Assert.Empty(hero.transform.Find("Empty").children);
        }

        [Fact]
        public void CharacterSpritesAreTintedAndGradedOnceWithAlphaKept()
        {
            GameObject hero = new GameObject("Hero");
            SpriteRenderer body = SpriteChild(hero.transform, "Body", new Color(0.8f, 0.4f, 0.2f, 0.5f));
            hero.AddComponent<CharacterVisualController>().ApplyColor();

            // The expected colour tints rgb by 1.04, 1.02 and 0.98. Then, in HSV, hue is kept,
            // saturation is scaled by 0.65 and value by 1.08.
            Color.RGBToHSV(new Color(0.8f * 1.04f, 0.4f * 1.02f, 0.2f * 0.98f), out float h0, out float s0, out float v0);
            Color.RGBToHSV(body.color, out float h, out float s, out float v);
            Near(h0, h);
            Near(s0 * 0.65f, s);
            Near(v0 * 1.08f, v);
            Near(0.5f, body.color.a);
        }

        [Fact]
        public void EachListedBoneGetsABoxThatFollowsIt()
        {
            GameObject rig = new GameObject("Rig");
            Transform arm = Child(rig.transform, "Arm").transform;
            Transform head = Child(rig.transform, "Head", typeof(BoxCollider2D)).transform;
            BoneColliderUpdater updater = rig.AddComponent<BoneColliderUpdater>();
            // The arm has no collider and gets a new box. The head's existing BoxCollider2D is
            // reused rather than doubled. The entry with no bone is passed over without error.
            Host.Set(updater, "bones", new[]
            {
                new BoneColliderData { bone = arm },
                new BoneColliderData { bone = head },
                new BoneColliderData(),
            });
            Host.Frames(1);

            Assert.Single(arm.GetComponentsInChildren<BoxCollider2D>());
            Assert.Single(head.GetComponentsInChildren<BoxCollider2D>());
            arm.position = new Vector3(5f, 5f, 0f);
            Host.Frames(1);
            // A zero-length raycast at the arm's new position hits the arm's box, so the box
            // followed the bone within one frame.
            Assert.Same(arm.GetComponent<BoxCollider2D>(), Physics2D.Raycast(new Vector2(5f, 5f), Vector2.zero).collider);
            Assert.Empty(Host.Exceptions);
        }

        [Theory]
        [InlineData(1920, 1200, 0f, 0.05f, 1f, 0.9f)]
        [InlineData(2560, 1080, 0.125f, 0f, 0.75f, 1f)]
        [InlineData(1920, 1080, 0f, 0f, 1f, 1f)]
        public void CameraIsBoxedToSixteenByNine(int width, int height, float x, float y, float w, float h)
        {
            // 16:9 is fitted inside the screen. At 1920×1200 the height share is 1080/1200 = 0.9,
            // leaving 0.05 above and below. At 2560×1080 the width share is 1920/2560 = 0.75,
            // leaving 0.125 each side.
            Camera cam = Add<CameraAspectRatioFixer>("Main Camera", typeof(Camera)).GetComponent<Camera>();
            Screen.SetResolution(width, height, false);
            Host.Frames(1);

            Near(x, cam.rect.xMin);
            Near(y, cam.rect.yMin);
            Near(w, cam.rect.width);
            Near(h, cam.rect.height);
        }

        [Fact]
        public void CameraShakeJittersForItsTimeThenPutsTheCameraBack()
        {
            CameraShake shake = Add<CameraShake>("Main Camera", typeof(Camera));
            shake.transform.localPosition = new Vector3(1f, 2f, -10f);

            // Each jitter stays within ±0.3, the second argument, of the start on x and y. Fifteen
            // frames, 0.25 s at the default step, outlast the 0.2 s shake, and the exact start is
            // then restored.
            shake.StartCoroutine(shake.Shake(0.2f, 0.3f));
            Host.Frames(1);
            Vector3 p = shake.transform.localPosition;
            Assert.NotEqual(new Vector3(1f, 2f, -10f), p);
            Assert.InRange(p.x, 0.7f, 1.3f);
            Assert.InRange(p.y, 1.7f, 2.3f);

            Host.Frames(15);
            Assert.Equal(new Vector3(1f, 2f, -10f), shake.transform.localPosition);
        }

        [Fact]
        public void ScreenShakeWobblesWhileEnabledAndReturnsWhenDisabled()
        {
            GameObject stage = new GameObject("Stage");
            stage.transform.localPosition = new Vector3(2f, 3f, 0f);
            ScreenShake shake = stage.AddComponent<ScreenShake>();

            // One 0.05 s frame moves the stage by at most 0.15 on x and y. Disabling puts it
            // straight back.
            Host.Frames(1, 0.05f);
            Vector3 p = stage.transform.localPosition;
            Assert.NotEqual(new Vector3(2f, 3f, 0f), p);
            Assert.InRange(p.x, 1.85f, 2.15f);
            Assert.InRange(p.y, 2.85f, 3.15f);

            shake.enabled = false;
            Assert.Equal(new Vector3(2f, 3f, 0f), stage.transform.localPosition);
        }

        // A scene's effects object holding a ripple template that prewarms 4.
        private static Ripple RippleTemplate(out GameObject effects)
        {
            effects = new GameObject("Effects");
            GameObject template = Child(effects.transform, "Ripple", typeof(SpriteRenderer));
            // The template stays inactive while sr and prewarm are set, so its startup prewarms
            // with both in place.
            template.SetActive(false);
            Ripple ripple = template.AddComponent<Ripple>();
            Host.Set(ripple, "sr", template.GetComponent<SpriteRenderer>());
            Host.Set(ripple, "prewarm", 4);
            return ripple;
        }

        [Fact]
        public void RippleSpawnsFromThePoolGrowsFadesAndGoesBack()
        {
            Ripple ripple = RippleTemplate(out GameObject effects);
            // Every Ripple uses this one queue. It is emptied so only this template's four
            // prewarmed ripples are counted.
            Get<Queue<Ripple>>(ripple, "pool").Clear();
            ripple.gameObject.SetActive(true);

            Queue<Ripple> pool = Get<Queue<Ripple>>(ripple, "pool");
            Assert.Equal(4, pool.Count);
            // Five children: the template and its four copies, all made under the same effects
            // object.
            Assert.Equal(5, effects.transform.children.Count);

            Ripple shown = pool.Peek();
            // Spawn takes the front of the pool, moves it to the point and shows it at alpha 0.6.
            Ripple.Spawn(new Vector3(2f, 1f, 0f));
            Assert.True(shown.gameObject.activeSelf);
            Near(new Vector3(2f, 1f, 0f), shown.transform.position);
            Near(0.6f, shown.sr.color.a);

            Host.Frames(1, 0.175f);
            Near(Vector3.one * 1.2f, shown.transform.localScale);
            // At 0.175 s alpha has halved to 0.3 and scale is 1.2. By 0.375 s the ripple is hidden
            // and back in the pool.
            Near(0.3f, shown.sr.color.a);

            Host.Frames(1, 0.2f);
            Assert.False(shown.gameObject.activeSelf);
            Assert.Contains(shown, pool);

            // The next scene's template prewarms anew, so its ripples show.
            SceneManager.LoadScene("Next");
            Host.Frames(1);
            RippleTemplate(out _).gameObject.SetActive(true);
            shown = pool.Peek();
            Ripple.Spawn(Vector3.zero);
            // The old scene's ripples are gone, so the front of the pool must be a live ripple
            // from the new template. The bool check on shown uses Unity's destroyed-object test.
            Assert.True(shown && shown.gameObject.activeSelf);
            Assert.Empty(Host.Exceptions);
        }
    }
}
