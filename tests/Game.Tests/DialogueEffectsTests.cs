/*
 * Checks the story's on-screen effects inside the shared story scene. Enter advances one scripted
 * line, Host.Frames steps the game loop, and the asserts read the ColorGrading, the flash sprite,
 * the camera and background transforms, the sound sources and the star renderers. Two tests call
 * ScreenFlash directly to see how flashes, moods, resets and overlapping shakes or flashes
 * interact. The rest cover the heart's frame timing, the blink and mouth overlays,
 * BgDynamicController's move layer, and PatchAssetLoader reading from an sp/hassets.bundle zip
 * beside the game or in persistent data.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DialogueEffectsTests : StorySceneTest
    {
        /// <summary>
        /// TryGetSettings returns the ColorGrading already in the volume's profile. Tests keep this
        /// one object and read it later, so they only see changes ScreenFlash makes to it in place.
        /// </summary>
        private static ColorGrading Grading(PostProcessVolume volume)
        {
            volume.profile.TryGetSettings(out ColorGrading grading);
            return grading;
        }

        [Fact]
        public void EachLinesColumnEightEffectPlays()
        {
            BuildStory();
            ColorGrading grading = Grading(flash.volume);
            SpriteRenderer flashSprite = Get<SpriteRenderer>(flash, "flashSprite");
            // The camera's resting local position. Both shake lines in the script must bring the
            // camera back to exactly this value.
            Vector3 rest = cam.transform.localPosition;

            Enter(); // attack: a red flash fading back
            // No frame is stepped first, so the red tint must be set on the advance itself rather
            // than faded in.
            Assert.True(grading.colorFilter.value.r == 1f && grading.colorFilter.value.g < 0.5f);
            Assert.Equal("se1", se.lastOneShot.name);
            Host.Frames(10);
            Assert.Equal(Color.white, grading.colorFilter.value);

            Enter(); // memory
            Assert.Equal(new Color(0.76f, 0.65f, 0.47f, 1f), grading.colorFilter.value);
            Assert.Equal(-20f, grading.saturation.value);

            Enter(); // night, after a reset
            Assert.Equal(new Color(0.1f, 0.1f, 0.3f, 1f), grading.colorFilter.value);
            Assert.Equal((0f, -2f, 20f), (grading.saturation.value, grading.postExposure.value, grading.contrast.value));

            Enter(); // star: reset, then the flash sprite fades in, holds and fades out
            Assert.Equal((Color.white, 0f), (grading.colorFilter.value, grading.postExposure.value));
            Host.Frames(12);
            Assert.True(flashSprite.enabled && flashSprite.color.a == 1f);
            Host.Frames(45);
            Assert.False(flashSprite.enabled);
            Assert.True(se.isPlaying && se.clip.name == "se0"); // the loop SE plays on past the one-shot

            Enter(); // zoom
            Assert.Equal(new Vector3(1.6f, 1.6f, 1f), bg.transform.localScale);

            Enter(); // net: a star flash and a pulse of the stars
            Host.Frames(1);
            Assert.True(flashSprite.enabled);
            float[] depth = Get<float[]>(stars, "depthArr"); // the twinkle's 0.5 times 0.4 to 1 by depth
            // BuildStory sets minAlpha and maxAlpha both to 0.5, which pins each star's resting
            // alpha to the twinkle value above. A strict greater-than shows the pulse lifted every
            // star. Index i pairs each child renderer with its depthArr entry.
            Assert.All(stars.GetComponentsInChildren<SpriteRenderer>(), (s, i) => Assert.True(s.color.a > 0.5f * Mathf.Lerp(0.4f, 1f, depth[i])));
            Host.Frames(60);

            Enter(); // shake
            Assert.NotEqual(rest, cam.transform.localPosition);
            Host.Frames(30);
            Assert.Equal(rest, cam.transform.localPosition);

            Enter(); // impact: a white flash and a shake; the loop SE stops
            // The loop SE stops on the advance itself, before any frame runs.
            Assert.False(se.isPlaying);
            Host.Frames(1);
            Assert.True(flashSprite.enabled && flashSprite.color.a > 0f);
            Assert.NotEqual(rest, cam.transform.localPosition);
            Host.Frames(30);
            Assert.False(flashSprite.enabled);
            Assert.Equal(rest, cam.transform.localPosition);

            Enter(); // no effect: the zoom is undone
            Assert.Equal(Vector3.one, bg.transform.localScale);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AFlashReturnsToTheMoodBeforeItAMoodStopsAFlashAndResetRestoresTheStartValues()
        {
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.transform.localPosition = new Vector3(1f, 2f, -10f);
            GameObject go = new GameObject("ScreenFlash");
            PostProcessVolume volume = go.AddComponent<PostProcessVolume>();
            ColorGrading grading = Grading(volume);
            // These values are in the grading before ScreenFlash starts, and ResetColorGrading
            // must return them rather than zeros.
            grading.saturation.value = 5f;
            grading.contrast.value = 3f;
            ScreenFlash fx = go.AddComponent<ScreenFlash>();
            fx.volume = volume;
            Host.Frames(1);

            fx.ApplyNightEffect();
            fx.TriggerFlash();
            Host.Frames(10);
            Assert.Equal(new Color(0.1f, 0.1f, 0.3f, 1f), grading.colorFilter.value);

            fx.TriggerFlash();
            // Memory is called while the flash is still fading. After ten frames the memory values
            // stand, so the running flash was stopped instead of fading back over them. With
            // false, the mood is gray at saturation -100.
            fx.ApplyMemoryEffect(false);
            Host.Frames(10);
            Assert.Equal((Color.gray, -100f), (grading.colorFilter.value, grading.saturation.value));

            fx.ResetColorGrading();
            Assert.Equal((Color.white, 5f, 3f, 0f), (grading.colorFilter.value, grading.saturation.value, grading.contrast.value, grading.postExposure.value));

            fx.TriggerCameraShake();
            Host.Frames(3);
            // The second shake starts three frames into the first, while the camera is displaced.
            // It must still end at (1, 2, -10), not at the displaced point.
            fx.TriggerCameraShake();
            Host.Frames(30);
            Assert.Equal(new Vector3(1f, 2f, -10f), camera.transform.localPosition);
        }

        [Fact]
        public void AnEffectStartedAgainMidwayReplacesTheRunningOneAndEndsAtRest()
        {
            Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
            GameObject go = new GameObject("ScreenFlash");
            PostProcessVolume volume = go.AddComponent<PostProcessVolume>();
            ScreenFlash fx = go.AddComponent<ScreenFlash>();
            fx.volume = volume;
            fx.flashSprite = new GameObject("flash").AddComponent<SpriteRenderer>();
            Host.Frames(1);

            fx.TriggerFlash();
            Host.Frames(2);
            // The flash is restarted two frames in. Ten frames later the filter is white again, so
            // the replacing flash ends at rest with no leftover tint.
            fx.TriggerFlash();
            Host.Frames(10);
            Assert.Equal(Color.white, Grading(volume).colorFilter.value);

            fx.StarFlash();
            Host.Frames(12); // holding
            fx.StarFlash();
            Host.Frames(38); // the first would have ended by now, the second still fades out
            // The second StarFlash runs its own fade-in, hold and fade-out rather than finishing
            // on the first one's timer.
            Assert.True(fx.flashSprite.enabled);

            fx.TriggerClimaxEffect();
            Host.Frames(3);
            fx.TriggerCameraShake();
            Host.Frames(30);
            Assert.Equal(Vector3.zero, camera.transform.localPosition);
        }

        [Fact]
        public void TheHeartPlaysItsFramesAtTheFrameTimeTheLineGives()
        {
            BuildStory(); // line 0 gives 0.2 s a frame
            Image image = heart.GetComponent<Image>();

            // At the default 1/60 s step, 0.2 s is 12 frames. Counting BuildStory's two frames,
            // the heart has had 15 frames here and 27 after the next 12. That is past the switches
            // at 12 and 24 frames and short of the one at 36.
            Host.Frames(13);
            Assert.Same(heartFrames[1], image.sprite);
            Host.Frames(12);
            Assert.Same(heartFrames[2], image.sprite);
        }

        [Fact]
        public void TheBackgroundAndCharacterOverlaysShowAtTheirOffsets()
        {
            BuildStory();

            Assert.Equal("bg0_mouth", bgMouth.sprite.name);
            Assert.Equal(new Vector3(0.5f, -0.25f, 0f), bgMouth.transform.localPosition);
            SpriteRenderer mouth = Slot(3, "charmouth");
            Assert.Equal("a_mouth", mouth.sprite.name);
            Assert.Equal(new Vector3(0.1f, 0.2f, 0f), mouth.transform.localPosition);
            Assert.Null(Slot(1, "charmouth").sprite);
            Assert.NotNull(GameObject.Find("bg/bg0_move1"));

            bool bgBlink = false, charBlink = false;
            // Blink timing isn't fixed, so the loop watches 600 frames (ten seconds at the 1/60 s
            // step) and only needs each eye to appear once at its offset.
            for (int i = 0; i < 600; i++)
            {
                Host.Frames(1);
                bgBlink |= bgEye.sprite != null && bgEye.sprite.name == "bg0_eye" && bgEye.transform.localPosition == new Vector3(0.5f, 0.25f, 0f);
                SpriteRenderer eye = Slot(3, "chareye");
                charBlink |= eye.sprite != null && eye.sprite.name == "a_eye" && eye.transform.localPosition == new Vector3(0.1f, 0.4f, 0f);
            }
            Assert.True(bgBlink && charBlink);
        }

        [Fact]
        public void BgDynamicControllerBlinksAtTheMirroredEyeOffsetAndFadesInTheMoveLayer()
        {
            SpriteRenderer background = SR("bg");
            background.sprite = Res("bg/bg0");
            SpriteRenderer eye = SR("eye", background);
            eye.flipX = true;
            SpriteRenderer dynamicBase = SR("dynamic", background);
            dynamicBase.sortingOrder = 5;
            GameObject go = new GameObject("BgDynamic");
            go.SetActive(false);
            BgDynamicController controller = go.AddComponent<BgDynamicController>();
            controller.bg = background;
            controller.eyeA = eye;
            controller.dynamicBase = dynamicBase;
            go.SetActive(true);

            SpriteRenderer move = GameObject.Find("bg/bg_move1").GetComponent<SpriteRenderer>();
            Assert.Equal(7, move.sortingOrder);
            bool blinked = false;
            float peak = 0f;
            for (int i = 0; i < 900; i++)
            {
                Host.Frames(1);
                // eyeA is flipped on x, so the eye's x offset is mirrored: -0.5 here against 0.5
                // in the story scene.
                blinked |= eye.sprite != null && eye.sprite.name == "bg0_eye" && eye.transform.localPosition == new Vector3(-0.5f, 0.25f, 0f);
                peak = Mathf.Max(peak, move.color.a);
            }
            Assert.True(blinked);
            Assert.True(peak > 0.9f);
        }

        [Theory]
        [InlineData("game")]
        [InlineData("persistent")]
        [InlineData(null)]
        public void PatchSpritesAndVoicesComeFromTheHassetsBundleWhenPresent(string where)
        {
            // "game" puts the bundle in the folder holding Application.dataPath, "persistent" puts
            // it under persistentDataPath, and null writes no bundle.
            string dir = where == "game" ? Path.GetDirectoryName(Application.dataPath) : Application.persistentDataPath;
            string file = Path.Combine(dir, "sp", "hassets.bundle");
            try
            {
                if (where != null) WriteBundle(file, "Assets/HAssets/SP/bg0.png", "Assets/HVoice/yuluoif-1H/v0.wav");
                BuildStory("yuluoif-1H");

                Sprite sprite = PatchAssetLoader.LoadSprite("bg/SP/bg0");
                AudioClip clip = PatchAssetLoader.LoadVoice("yuluoif-1H", "v0");
                // Both assets load exactly when a bundle exists. Without one, bg falls back to the
                // Resources sprite and the voice clip stays null, matching the loader's result.
                Assert.Equal(where != null, sprite != null && clip != null);
                Assert.Same(sprite ?? Res("bg/bg0"), bg.sprite);
                Assert.Same(clip, voice.clip);
            }
            finally
            {
                if (where == "game") Directory.Delete(Path.GetDirectoryName(file), true);
            }
        }
    }
}
