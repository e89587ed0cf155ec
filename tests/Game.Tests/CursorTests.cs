/*
 * Checks three cursor scripts by driving mouse position, window focus and frames through Host.
 * StoryCursorSwitcher picks a cursor by dialogManager's dialogIndex; TogetherCursor hides the
 * system cursor and draws its texture as a RawImage at the mouse under a canvas it creates;
 * QQMouseFollower sets the cursor and moves a UI character beside it. Drawn returns null both for
 * a missing image and an inactive one, so null means nothing is drawn. Each test ends by asserting
 * that no script threw.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class CursorTests : TestBase
    {
        /// <summary>
        /// Shared so tests can check by reference which texture is shown.
        /// </summary>
        private readonly Texture2D together = new Texture2D(32, 32);

        private static RawImage Drawn(string path)
        {
            GameObject image = GameObject.Find(path);
            return image != null && image.activeInHierarchy ? image.GetComponent<RawImage>() : null;
        }

        [Fact]
        public void TheStoryCursorFollowsTheDialogueAndTheDefaultComesBack()
        {
            Texture2D muni = new Texture2D(32, 32), yuluo = new Texture2D(32, 32);
            Add<AudioSource>("bgm");
            dialogManager dm = Add<dialogManager>("dialogManager");
            Host.Set(dm, "settingBar", new GameObject("setting bar"));
            StoryCursorSwitcher switcher = Add<StoryCursorSwitcher>("CursorSwitcher");
            Host.Set(switcher, "muniCursor", muni);
            Host.Set(switcher, "yuluoCursor", yuluo);
            Host.Set(switcher, "togetherCursor", together);
            // Index 67 gives the muni cursor, 68 the yuluo cursor, 265 the drawn together cursor.
            Host.Set(dm, "dialogIndex", 67);
            Host.Frames(1);
            Assert.Same(muni, Cursor.cursorTexture);
            Assert.True(Cursor.visible);
            Assert.Null(Drawn("CursorSwitcher/TogetherCursorCanvas/TogetherCursor"));

            Host.Set(dm, "dialogIndex", 68);
            Host.Frames(1);
            Assert.Same(yuluo, Cursor.cursorTexture);

            Host.Set(dm, "dialogIndex", 265);
            // From index 265 the system cursor is hidden and the image sits at the mouse,
            // following it frame by frame.
            Host.MousePosition = new Vector3(300f, 200f, 0f);
            Host.Frames(1);
            RawImage drawn = Drawn("CursorSwitcher/TogetherCursorCanvas/TogetherCursor");
            Assert.False(Cursor.visible);
            Assert.Same(together, drawn.texture);
            Assert.Equal(Color.white, drawn.color);
            Assert.Equal(new Vector3(300f, 200f, 0f), drawn.rectTransform.position);
            Host.MousePosition = new Vector3(500f, 100f, 0f);
            Host.Frames(1);
            Assert.Equal(new Vector3(500f, 100f, 0f), drawn.rectTransform.position);

            // Disabling restores the default cursor, null texture and visible, and hides the drawn
            // image at once.
            switcher.enabled = false;
            Assert.Null(Cursor.cursorTexture);
            Assert.True(Cursor.visible);
            Assert.Null(Drawn("CursorSwitcher/TogetherCursorCanvas/TogetherCursor"));
            Assert.Empty(Host.Exceptions);
        }

        private TogetherCursor BuildTogether(string name)
        {
            TogetherCursor cursor = Add<TogetherCursor>(name);
            Host.Set(cursor, "togetherCursor", together);
            return cursor;
        }

        [Fact]
        public void TheTogetherCursorIsDrawnAtTheMouseUntilFocusOrThePointerLeaves()
        {
            Host.MousePosition = new Vector3(400f, 300f, 0f);
            TogetherCursor cursor = BuildTogether("Cursor");
            // A second instance draws nothing while the first is drawing.
            BuildTogether("SecondCursor");
            Host.Frames(1);

            RawImage drawn = Drawn("Cursor/TogetherCursorCanvas/TogetherCursorImage");
            Assert.False(Cursor.visible);
            Assert.NotSame(together, Cursor.cursorTexture);
            Assert.Same(together, drawn.texture);
            Assert.NotEqual(0f, drawn.color.a);
            Assert.Equal(new Vector3(400f, 300f, 0f), drawn.rectTransform.position);
            Assert.Null(Drawn("SecondCursor/TogetherCursorCanvas/TogetherCursorImage"));

            // Losing focus shows the system cursor and hides the image without waiting a frame;
            // regaining focus reverses both.
            Host.Focus(false);
            Assert.True(Cursor.visible);
            Assert.Null(Cursor.cursorTexture);
            Assert.Null(Drawn("Cursor/TogetherCursorCanvas/TogetherCursorImage"));
            Host.Focus(true);
            Assert.False(Cursor.visible);
            Assert.NotNull(Drawn("Cursor/TogetherCursorCanvas/TogetherCursorImage"));

            // A pointer past the screen's right edge counts as outside, restoring the system
            // cursor until it comes back.
            Host.MousePosition = new Vector3(Screen.width + 5f, 300f, 0f);
            Host.Frames(1);
            Assert.True(Cursor.visible);
            Assert.Null(Drawn("Cursor/TogetherCursorCanvas/TogetherCursorImage"));
            Host.MousePosition = new Vector3(10f, 20f, 0f);
            Host.Frames(1);
            Assert.False(Cursor.visible);
            Assert.Equal(new Vector3(10f, 20f, 0f), drawn.rectTransform.position);

            // Destroying the drawing instance shows the system cursor again.
            Object.Destroy(cursor.gameObject);
            Host.Frames(1);
            Assert.True(Cursor.visible);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void TheQQCharacterFollowsTheMouseAtItsScaledOffsetBouncingAndSwaying()
        {
            Canvas canvas = Add<Canvas>("Canvas");
            // The offsets scale by 2, so the follower lands at the mouse plus 95 and -70 plus
            // bounce, times 2: x is 100 + 190 = 290.
            canvas.scaleFactor = 2f;
            GameObject character = new GameObject("QQ", typeof(RectTransform));
            character.transform.SetParent(canvas.transform);
            Texture2D qq = new Texture2D(64, 32);
            QQMouseFollower follower = Add<QQMouseFollower>("QQFollower");
            Host.Set(follower, "qqCharacter", character.transform);
            Host.Set(follower, "cursorTexture", qq);
            Host.MousePosition = new Vector3(100f, 100f, 0f);

            Host.Frames(30);
            Assert.Same(qq, Cursor.cursorTexture);
            // The hotspot is the texture's centre: 64 by 32 gives 32, 16.
            Assert.Equal(new Vector2(32f, 16f), Cursor.cursorHotspot);
            float bounce = Mathf.Sin(Time.unscaledTime * 3f) * 5f;
            Vector3 at = character.transform.position;
            Assert.Equal(100f + 95f * 2f, at.x, 3);
            Assert.Equal(100f + (-70f + bounce) * 2f, at.y, 3);
            Assert.NotEqual(0f, bounce);
            Assert.Equal(Quaternion.Euler(0f, 0f, bounce).z, character.transform.localRotation.z, 4); // sways as it bounces

            Object.Destroy(follower.gameObject);
            Host.Frames(1);
            Assert.Null(Cursor.cursorTexture);
            Assert.Empty(Host.Exceptions);
        }
    }
}
