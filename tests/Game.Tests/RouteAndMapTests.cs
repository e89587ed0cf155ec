using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class RouteAndMapTests : TestBase
    {
        private TMP_Text hint;

        public RouteAndMapTests()
        {
            Localization.Init("en");
        }

        private static void Hover(Component c, bool enter)
        {
            foreach (IPointerEnterHandler h in c.GetComponentsInChildren<IPointerEnterHandler>())
            {
                if (enter) h.OnPointerEnter(new PointerEventData(null));
                else ((IPointerExitHandler)h).OnPointerExit(new PointerEventData(null));
            }
        }

        private static void SetFlags(params string[] scenes)
        {
            foreach (string s in scenes) PlayerPrefs.SetInt("affectionAddedFor" + s, 1);
        }

        // ---- route select ----

        private Button[] routes;
        private GameObject[] hearts;

        // The route select scene: RouteStateSetter, then RouteSelectManager with its three
        // buttons, hearts and hint text.
        private void BuildRouteSelect(RouteStateSetter.XXMemoryState state)
        {
            Host.Set(Add<RouteStateSetter>("RouteState"), "state", state);
            RouteSelectManager manager = Add<RouteSelectManager>("RouteSelect");
            string[] names = { "yuluo", "xingxia", "yeyi" };
            routes = new Button[3];
            hearts = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                routes[i] = Add<Button>(names[i] + "Button");
                hearts[i] = new GameObject(names[i] + "Heart");
                Host.Set(manager, names[i] + "Button", routes[i]);
                Host.Set(manager, names[i] + "Heart", hearts[i]);
            }
            hint = Add<TextMeshProUGUI>("Hint");
            Host.Set(manager, "hintText", hint);
            Host.Frames(1);
        }

        [Theory]
        [InlineData(0, RouteStateSetter.XXMemoryState.ForgetXX, "yuluo-1", new[] { "Scene2-9-1", "Scene3-5", "Scene4-2-2", "Scene5-7-2" })]
        [InlineData(1, RouteStateSetter.XXMemoryState.RememberXX, "xingxia-1", new[] { "Scene2-5-1", "Scene5-5-2", "Scene5-7-1" })]
        [InlineData(2, RouteStateSetter.XXMemoryState.ForgetXX, "yeyi-1", new[] { "Scene1-7", "Scene2-5-2", "Scene4-2-1", "Scene5-5-1" })]
        public void AllMilestonesUnlockARouteThatHoversWithItsHeartAndLoads(int route, RouteStateSetter.XXMemoryState state, string scene, string[] flags)
        {
            SetFlags(flags);
            BuildRouteSelect(state);
            Assert.Equal(state, (RouteStateSetter.XXMemoryState)PlayerPrefs.GetInt("XXMemoryState", -1));
            Assert.False(hearts[route].activeSelf);

            Hover(routes[route], true);
            Assert.Equal(Localization.T(new[] { "进入雨落线", "进入星夏线", "进入夜翊线" }[route]), hint.text);
            Assert.StartsWith("Enter", hint.text);
            Assert.True(hearts[route].activeSelf);
            Hover(routes[route], false);
            Assert.Equal("", hint.text);
            Assert.False(hearts[route].activeSelf);

            routes[route].onClick.Invoke();
            Host.Frames(1);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            Assert.Empty(Host.Exceptions);
        }

        // A route needs affection 40 and its memory state; a memory mismatch names the state
        // whatever the affection; three of yuluo's four milestone flags top nothing up.
        [Theory]
        [InlineData(0, 39, 0, RouteStateSetter.XXMemoryState.ForgetXX, "Not enough affection")]
        [InlineData(0, 10, 3, RouteStateSetter.XXMemoryState.ForgetXX, "Not enough affection")]
        [InlineData(0, 40, 0, RouteStateSetter.XXMemoryState.RememberXX, "Promise condition not met")]
        [InlineData(1, 50, 0, RouteStateSetter.XXMemoryState.ForgetXX, "Xingxia route locked")]
        public void ALockedRouteShowsWhyOnClickAndHoverWithoutHeart(int route, int affection, int flagCount, RouteStateSetter.XXMemoryState state, string why)
        {
            PlayerPrefs.SetInt(new[] { "yuluoAffection", "xingxiaAffection" }[route], affection);
            SetFlags(new[] { "Scene2-9-1", "Scene3-5", "Scene4-2-2", "Scene5-7-2" }[..flagCount]);
            BuildRouteSelect(state);

            routes[route].onClick.Invoke();
            Host.Frames(1);
            Assert.Equal("TestScene", SceneManager.GetActiveScene().name);
            Assert.Equal(why, hint.text);

            Hover(routes[route], true);
            Assert.Equal(why, hint.text);
            Assert.False(hearts[route].activeSelf);
        }
    }
}
