/*
 * Checks the splash, PV and scene-change scripts by stepping frames through Host and sampling
 * scales, alphas, active flags and the active scene at chosen frame counts. Most scripts are built
 * with Make, so their references are in place before Awake. LogoShrink and PVSceneController are
 * instead added and wired by hand before the first frame. The SceneBlackTransition tests go
 * through its static Load, which builds its own overlay object. One test fills
 * Application.buildScenes to make a scene unloadable and clears it afterwards, so the other tests
 * keep an empty list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    public class SplashAndTransitionTests : TitleSceneBase
    {
        [Fact]
        public void TheLogoShrinksAfterItsDelayThenTheStarGlowFlashesOnce()
        {
            Image star = Ui<Image>("StarGlow");
            LogoShrink logo = Add<LogoShrink>("Logo", typeof(RectTransform));
            logo.starGlow = star;
            // After the first frame the star stays hidden until the logo's shrink ends.
            Host.Frames(1);
            Assert.False(star.gameObject.activeSelf);

            // At frame 51 the delay is still running, so the scale is untouched; by frame 154 it
            // has reached 0.2.
            Host.Frames(50);
            Assert.Equal(1f, logo.transform.localScale.x);
            Host.Frames(103);
            Assert.Equal(0.2f, logo.transform.localScale.x, 3);
            // The glow then shows near full alpha and is hidden again within 20 frames, so it
            // flashes once.
            Host.Frames(13);
            Assert.True(star.gameObject.activeSelf);
            Assert.InRange(star.color.a, 0.9f, 1f);
            Host.Frames(20);
            Assert.False(star.gameObject.activeSelf);
        }

        [Fact]
        public void TheMaskClosesTheWhiteCircleBurstsTheStarFlashesAndTheNextSceneLoads()
        {
            Material mask = new Material("CircleMask");
            Image logo = Ui<Image>("Logo"), circle = Ui<Image>("WhiteCircle"), star = Ui<Image>("StarGlow");
            logo.color = Color.red;
            Make<LogoToStarTransition>("Splash", "logoImage", logo, "circleMaskMat", mask, "whiteCircle", circle,
                "starGlow", star, "autoLoadNextScene", true, "nextSceneName", "notice");

            // After 165 frames the logo draws with its own copy of the mask, with _Cutoff part way
            // at 0.5 to 0.6, while the shared mask material is left without that value.
            Host.Frames(120 + 45);
            Assert.NotSame(mask, logo.material);
            Assert.InRange(logo.material.GetFloatInternal("_Cutoff"), 0.5f, 0.6f);
            Assert.False(mask.HasFloatInternal("_Cutoff"));
            // When the mask has closed, the logo is disabled and the white circle appears; 25
            // frames later the circle gives way to the star glow.
            Host.Frames(50);
            Assert.False(logo.enabled);
            Assert.True(circle.gameObject.activeSelf);
            Host.Frames(25);
            Assert.False(circle.gameObject.activeSelf);
            Assert.True(star.gameObject.activeSelf);
            Assert.Equal("TestScene", Scene);
            // The next scene loads only after the star's flash, 30 frames on.
            Host.Frames(30);
            Assert.Equal("notice", Scene);
        }

        [Fact]
        public void TheStarFieldTwinklesPulsesAndStopsAsTheDialogueAsks()
        {
            StarManager stars = Make<StarManager>("Stars", "starSprite", new Sprite("star", null), "starCount", 20,
                "minAlpha", 0.5f, "maxAlpha", 0.5f, "minScale", 2f, "maxScale", 2f);
            // The stars' positions are checked against this camera's movement below.
            Camera camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            dialogManager dialog = Dialog();
            Host.Frames(1);
            SpriteRenderer[] srs = stars.GetComponentsInChildren<SpriteRenderer>();
            Assert.Equal(20, srs.Length);
            // The twinkle's 0.5 times 0.4 to 1 by depth: nearer stars are brighter.
            float[] depth = Get<float[]>(stars, "depthArr");
            Assert.All(srs, (s, i) => Assert.Equal(0.5f * Mathf.Lerp(0.4f, 1f, depth[i]), s.color.a));

            // A pulse lifts every star's alpha by 0.2 to 0.25 on the next frame, and within 30
            // frames it is back to the twinkle value.
            dialog.TriggerStarPulse();
            Host.Frames(1);
            Assert.All(srs, (s, i) => Assert.InRange(s.color.a - 0.5f * Mathf.Lerp(0.4f, 1f, depth[i]), 0.2f, 0.25f));
            Host.Frames(30);
            Assert.All(srs, (s, i) => Assert.Equal(0.5f * Mathf.Lerp(0.4f, 1f, depth[i]), s.color.a));

            Vector3 before = srs[0].transform.localPosition;
            // With the stars off, moving the camera leaves them still; turning them back on lets
            // the next frame move them.
            dialog.ToggleStars(false);
            camera.transform.position = new Vector3(10f, 0f, 0f);
            Host.Frames(1);
            Assert.Equal(before, srs[0].transform.localPosition);
            dialog.ToggleStars(true);
            Host.Frames(1);
            Assert.NotEqual(before, srs[0].transform.localPosition);
            Assert.Empty(Host.Exceptions);
        }

        private VideoPlayer video;

        /// <summary>
        /// Builds the PV scene with 3-second clips for Chinese, English and, if asked, Japanese;
        /// the frame lets it pick a clip and start playing.
        /// </summary>
        private Image PvScene(bool withJp)
        {
            video = new GameObject("Video").AddComponent<VideoPlayer>();
            Image cover = Ui<Image>("WhiteCover");
            PVSceneController pv = Add<PVSceneController>("PV");
            pv.vp = video;
            pv.pvCN = new VideoClip("pv_cn", 3f);
            pv.pvEN = new VideoClip("pv_en", 3f);
            if (withJp) pv.pvJP = new VideoClip("pv_jp", 3f);
            pv.whiteCover = cover;
            Host.Frames(1);
            return cover;
        }

        [Theory]
        [InlineData("zh", true, "pv_cn")]
        [InlineData("jp", true, "pv_jp")]
        [InlineData("jp", false, "pv_en")]
        [InlineData("fr", true, "pv_en")]
        public void ThePvPlaysTheSavedLanguagesVideoThenLoadsTheStory(string language, bool withJp, string clip)
        {
            // Chinese and Japanese pick their own clip, while Japanese without a clip and any
            // other code fall back to English.
            PlayerPrefs.SetString("language", language);
            Image cover = PvScene(withJp);

            Assert.Equal(clip, video.clip.name);
            Assert.True(video.isPlaying);
            // The white cover is gone by frame 20, and the story scene loads after 170 more frames
            // and by 185.
            Host.Frames(20);
            Assert.False(cover.gameObject.activeSelf);
            Host.Frames(150);
            Assert.Equal("TestScene", Scene);
            Host.Frames(15);
            Assert.Equal("scene2-1", Scene);
        }

        [Theory]
        [InlineData(KeyCode.Space)]
        [InlineData(KeyCode.Mouse0)]
        public void ThePvIsSkippedByAnyKeyOrClick(KeyCode key)
        {
            PvScene(true);

            // One key or click loads the story scene on the next frame and stops the video.
            Host.Click(key);
            Host.Frames(1);

            Assert.Equal("scene2-1", Scene);
            Assert.False(video.isPlaying);
        }

        [Fact]
        public void TransitionFadesToBlackThenLoads()
        {
            CanvasGroup group = Ui<CanvasGroup>("Fade");
            TransitionManager transition = Make<TransitionManager>("Transition", "canvasGroup", group);
            Host.Frames(1);
            Assert.Equal(0f, group.alpha);

            transition.LoadSceneWithTransition("scene2-1");
            // After 30 frames the fade is about halfway, at 0.5 alpha, and the old scene is still
            // active; the new one is loaded by frame 62.
            Host.Frames(30);
            Assert.InRange(group.alpha, 0.45f, 0.55f);
            Assert.Equal("TestScene", Scene);
            Host.Frames(32);
            Assert.Equal("scene2-1", Scene);
        }

        [Fact]
        public void TransitionWithoutACanvasGroupLoadsAtOnce()
        {
            TransitionManager transition = Make<TransitionManager>("Transition");

            transition.LoadSceneWithTransition("scene2-1");
            // With no canvas group the scene loads within one frame, and the manager is either
            // gone or disabled.
            Host.Frames(1);

            Assert.False(transition != null && transition.enabled);
            Assert.Equal("scene2-1", Scene);
        }

        [Fact]
        public void TheBlackOverlayLoadsBehindItHoldsFadesAndGoesIgnoringLoadsMeanwhile()
        {
            // Load makes the overlay at full black at once, before any frame.
            SceneBlackTransition.Load("scene3-1");
            Image black = GameObject.Find("SceneBlackTransition/BlackScreen").GetComponent<Image>();
            Assert.Equal(1f, black.color.a);

            // The scene loads behind the black within two frames. A second Load while the overlay
            // is up is ignored, since the scene stays scene3-1.
            Host.Frames(2);
            Assert.Equal("scene3-1", Scene);
            SceneBlackTransition.Load("scene9-9");
            // The black holds until frame 32, is part faded at frame 47, and the overlay object is
            // gone by frame 67.
            Host.Frames(30);
            Assert.Equal(1f, black.color.a);
            Host.Frames(15);
            Assert.InRange(black.color.a, 0.01f, 0.99f);
            Host.Frames(20);
            Assert.Null(GameObject.Find("SceneBlackTransition"));
            Assert.Equal("scene3-1", Scene);

            // Once the overlay is gone, a later Load must go through again.
            OverlayLoads("scene4-1");
        }

        // A Load that goes through: the scene is there two frames on, the overlay gone after its fade.
        private static void OverlayLoads(string scene)
        {
            SceneBlackTransition.Load(scene);
            Host.Frames(2);
            Assert.Equal(scene, Scene);
            Host.Frames(60);
            Assert.Null(GameObject.Find("SceneBlackTransition"));
        }

        [Fact]
        public void TheBlackOverlayGoesAtOnceWhenTheSceneCannotLoad()
        {
            // A non-empty build list makes "missing" unloadable; the other tests run with an empty
            // list and load any name.
            Application.buildScenes.Add("scene3-1");
            try
            {
                // A failed Load removes its overlay at once and leaves the scene as it was.
                SceneBlackTransition.Load("missing");
                Host.Frames(2);
                Assert.Null(GameObject.Find("SceneBlackTransition"));
                Assert.Equal("TestScene", Scene);

                OverlayLoads("scene3-1");
            }
            finally
            {
                // Cleared even when an assert fails, so the list never carries into other tests.
                Application.buildScenes.Clear();
            }
        }

        [Fact]
        public void AnOpeningSceneFadesInFromBlackAndHidesItsFadeImage()
        {
            Image fade = Ui<Image>("FadeImage");
            fade.color = new Color(0f, 0f, 0f, 0f);
            // The gate is given no reference, yet it finds the fade image itself and turns it
            // black on its first frame.
            Add<FailureSceneGate>("Gate");

            Host.Frames(1);
            Assert.InRange(fade.color.a, 0.95f, 1f);
            // Half faded after 19 frames, the image is switched off by frame 39 rather than left
            // transparent.
            Host.Frames(18);
            Assert.InRange(fade.color.a, 0.45f, 0.55f);
            Host.Frames(20);
            Assert.False(fade.gameObject.activeSelf);
        }
    }
}
