/*
 * Tests route selection, the chapter story nodes, the campus map, map button hover and the
 * reasoning panel. The parts share state through PlayerPrefs: route affection values,
 * "affectionAddedFor<scene>" milestone flags, the XXMemoryState and "MapVisited_<map>_<location>"
 * visit flags. Each section builds its UI objects in code, then drives them with hover events,
 * button clicks and frames, and checks hint texts, marks, colours and the active scene.
 * Localization is set to English so the hint strings can be compared as text.
 */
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
        /// <summary>
        /// Shared by the route select and map builders; each assigns a new hint text.
        /// </summary>
        private TMP_Text hint;

        public RouteAndMapTests()
        {
            // English, so literals such as "Not enough affection" and "Enter cafeteria" match.
            Localization.Init("en");
        }

        /// <summary>
        /// On exit, each enter handler is cast to IPointerExitHandler, so a child that handles
        /// enter but not exit would throw InvalidCastException.
        /// </summary>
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
            // For example "Scene3-5" sets affectionAddedForScene3-5 to 1.
            foreach (string s in scenes) PlayerPrefs.SetInt("affectionAddedFor" + s, 1);
        }

        // ---- route select ----

        private Button[] routes;
        /// <summary>
        /// Both arrays use the order of names: 0 yuluo, 1 xingxia, 2 yeyi.
        /// </summary>
        private GameObject[] hearts;

        // The route select scene: RouteStateSetter, then RouteSelectManager with its three
        // buttons, hearts and hint text.
        private void BuildRouteSelect(RouteStateSetter.XXMemoryState state)
        {
            // The state setter is added first, so the route manager is built after the memory
            // state is set.
            Host.Set(Add<RouteStateSetter>("RouteState"), "state", state);
            RouteSelectManager manager = Add<RouteSelectManager>("RouteSelect");
            string[] names = { "yuluo", "xingxia", "yeyi" };
            routes = new Button[3];
            hearts = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                routes[i] = Add<Button>(names[i] + "Button");
                hearts[i] = new GameObject(names[i] + "Heart");
                // Field names are built from the route, for example "yuluoButton" and
                // "yuluoHeart".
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
            // No affection is set here, so the milestone flags and the matching memory state alone
            // unlock the route.
            SetFlags(flags);
            BuildRouteSelect(state);
            // The default of -1 makes the check fail if the state was never written.
            Assert.Equal(state, (RouteStateSetter.XXMemoryState)PlayerPrefs.GetInt("XXMemoryState", -1));
            Assert.False(hearts[route].activeSelf);

            Hover(routes[route], true);
            Assert.Equal(Localization.T(new[] { "进入雨落线", "进入星夏线", "进入夜翊线" }[route]), hint.text);
            Assert.StartsWith("Enter", hint.text);
            Assert.True(hearts[route].activeSelf);
            Hover(routes[route], false);
            // Leaving clears the hint to an empty string and hides the heart again.
            Assert.Equal("", hint.text);
            Assert.False(hearts[route].activeSelf);

            // A click loads "<route>-1", for example "yuluo-1".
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
            // A route needs affection 40 and its memory state. A memory mismatch names the state
            // whatever the affection. Three of yuluo's four milestone flags still leave 10 below
            // the threshold, as 39 on its own is.
            PlayerPrefs.SetInt(new[] { "yuluoAffection", "xingxiaAffection" }[route], affection);
            // [..flagCount] takes the first flagCount flags: none for 0, the first three for 3.
            SetFlags(new[] { "Scene2-9-1", "Scene3-5", "Scene4-2-2", "Scene5-7-2" }[..flagCount]);
            BuildRouteSelect(state);

            routes[route].onClick.Invoke();
            Host.Frames(1);
            // A locked route stays on TestScene and puts its reason in the hint.
            Assert.Equal("TestScene", SceneManager.GetActiveScene().name);
            Assert.Equal(why, hint.text);

            Hover(routes[route], true);
            Assert.Equal(why, hint.text);
            // Hovering shows the same reason, and the heart stays hidden.
            Assert.False(hearts[route].activeSelf);
        }

        // ---- story nodes ----

        // The chapter tree: the story's dialogManager (which reads readFlags.json) and a node for
        // each chapter with its image, heart and lock.
        private StoryNodeMarker Node(string chapter)
        {
            StoryNodeMarker node = Add<StoryNodeMarker>("Node" + chapter);
            Host.Set(node, "sceneName", chapter);
            foreach (string f in new[] { "nodeImage", "heartIcon", "lockIcon" })
                Host.Set(node, f, Add<Image>(chapter + f));
            return node;
        }

        [Fact]
        public void ChapterNodesShowReadingHeartsAndThePromiseLock()
        {
            // Scene3-5 has read lines and Scene5-7-1 an empty list; Scene5-7-2 has no entry at
            // all.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "readFlags.json"),
                "{\"entries\":[{\"chapter\":\"Scene3-5\",\"lines\":[1,2]},{\"chapter\":\"Scene5-7-1\",\"lines\":[]}]}");
            PlayerPrefs.SetInt("affectionAddedForScene3-5", 1);
            PlayerPrefs.SetInt("affectionAddedForScene5-7-1", 0);
            Add<AudioSource>("bgm");
            Add<dialogManager>("dialogManager");
            StoryNodeMarker read = Node("Scene3-5"), early = Node("Scene5-7-1"), late = Node("Scene5-7-2");
            // Two frames let dialogManager read the file and the nodes refresh from it.
            Host.Frames(2);
            Assert.Empty(Host.Exceptions);

            // No node's colours are set, so read's fields serve as the reference values for every
            // node.
            Assert.Equal(read.lockOnColor, read.nodeImage.color);
            Assert.Equal(read.lockedColor, early.nodeImage.color);
            Assert.Equal(read.heartOnColor, read.heartIcon.color);
            // The heart follows the affection flag: on for Scene3-5 (1), off for Scene5-7-1 (0)
            // and for Scene5-7-2 (unset).
            Assert.Equal(read.heartOffColor, early.heartIcon.color);
            Assert.Equal(read.heartOffColor, late.heartIcon.color);
            Assert.Equal(0f, read.lockIcon.color.a);
            Assert.Equal(read.lockedoffColor, early.lockIcon.color);
            Assert.Equal(read.lockOnColor, late.lockIcon.color);

            // Switching the memory state swaps the locks of the two Scene5-7 endings, once each
            // node refreshes.
            RouteStateSetter.SetRememberXX(true);
            early.RefreshState();
            late.RefreshState();
            Assert.Equal(read.lockOnColor, early.lockIcon.color);
            Assert.Equal(read.lockedoffColor, late.lockIcon.color);
        }

        // ---- campus map ----

        private Button nextChapter;

        private static void Go(string scene)
        {
            // The load takes effect on the next frame, hence the frame after it.
            SceneManager.LoadScene(scene);
            Host.Frames(1);
        }

        // A map scene: MapRouteSelectManager with a button (named for its location) and a tick
        // for each location, the hint text and the next-chapter button.
        private MapRouteSelectManager BuildMap(bool auto, bool allowReplay = true, params string[] locations)
        {
            MapRouteSelectManager map = Add<MapRouteSelectManager>("MapRoute");
            foreach (string location in locations)
            {
                GameObject tick = new GameObject(location + "Tick");
                tick.SetActive(false);
                // Each location gets a button named after it and an inactive tick; an empty
                // hoverHint makes the hint come from the name.
                map.mapPoints.Add(new MapRouteSelectManager.MapPoint { button = Add<Button>(location), completedMark = tick, hoverHint = "" });
            }
            hint = Add<TextMeshProUGUI>("Hint");
            nextChapter = Add<Button>("NextChapter");
            Host.Set(map, "hintText", hint);
            Host.Set(map, "nextChapterButton", nextChapter);
            // Once every location is visited, the next chapter goes to level1-3.
            Host.Set(map, "nextBigSceneName", "level1-3");
            Host.Set(map, "autoEnterNextChapter", auto);
            Host.Set(map, "allowReplay", allowReplay);
            Host.Frames(1);
            return map;
        }

        // Clicks a location on the map, plays its scene (which holds MapSubSceneComplete) and
        // leaves it back to the map.
        private void Visit(MapRouteSelectManager map, int point)
        {
            map.mapPoints[point].button.onClick.Invoke();
            Host.Frames(1);
            // From map scene level1-2map, a location loads "level1-2" plus its name, for example
            // level1-2cafe.
            Assert.Equal("level1-2" + map.mapPoints[point].button.name, SceneManager.GetActiveScene().name);
            Add<MapSubSceneComplete>("Complete");
            Host.Frames(1);
            // Adding MapSubSceneComplete in the location scene and returning to the map records
            // the visit.
            Go("level1-2map");
        }

        [Fact]
        public void VisitingEveryLocationTicksItAndTheNextChapterLoadsThroughBlack()
        {
            Go("level1-2map");
            MapRouteSelectManager map = BuildMap(false, true, "cafe", "dorm");
            Assert.False(nextChapter.gameObject.activeSelf);

            Hover(map.mapPoints[0].button, true);
            Assert.Equal("Enter cafeteria", hint.text);
            Hover(map.mapPoints[0].button, false);
            Assert.Equal("", hint.text);

            Visit(map, 0);
            Assert.Equal(1, PlayerPrefs.GetInt("MapVisited_level1-2map_cafe", 0));
            // Loading the map scene destroyed the old objects, so the map is built again to read
            // the stored flags.
            map = BuildMap(false, true, "cafe", "dorm");
            Assert.True(map.mapPoints[0].completedMark.activeSelf);
            Assert.False(map.mapPoints[1].completedMark.activeSelf);
            Assert.False(nextChapter.gameObject.activeSelf);

            Visit(map, 1);
            map = BuildMap(false, true, "cafe", "dorm");
            Assert.True(map.mapPoints[1].completedMark.activeSelf);
            // Only with both ticks set does the next-chapter button appear.
            Assert.True(nextChapter.gameObject.activeSelf);

            nextChapter.onClick.Invoke();
            AssertBlackTransitionTo("level1-3");
        }

        // The black overlay covers the change of scene, then fades out and goes.
        private static void AssertBlackTransitionTo(string scene)
        {
            SceneBlackTransition.Load("other"); // ignored while a transition runs
            // The overlay starts opaque black, covers the change of scene at alpha 1 after 3
            // frames, and is destroyed within 60 more.
            Image black = GameObject.Find("SceneBlackTransition/BlackScreen").GetComponent<Image>();
            Assert.Equal(Color.black, black.color);
            Host.Frames(3);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            Assert.True(black);
            Assert.Equal(1f, black.color.a);
            Host.Frames(60);
            Assert.False(black);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void AFinishedMapEntersTheNextChapterByItselfInAutoMode()
        {
            Go("level1-2map");
            PlayerPrefs.SetInt("MapVisited_level1-2map_cafe", 1);
            // The only location is already visited, so in auto mode the transition starts without
            // the button ever showing.
            BuildMap(true, true, "cafe");
            Assert.False(nextChapter.gameObject.activeSelf);
            AssertBlackTransitionTo("level1-3");
        }

        [Theory]
        [InlineData("cafe", "", "Enter cafeteria")]
        [InlineData("QLib", "", "Enter library")]
        [InlineData("roof", "", "Enterroof")]
        [InlineData("roof", "进入花园", "Enter garden")]
        public void ALocationsHintComesFromItsNameOrItsOwnKey(string location, string key, string expected)
        {
            Go("level1-2map");
            MapRouteSelectManager map = Add<MapRouteSelectManager>("MapRoute");
            map.mapPoints.Add(new MapRouteSelectManager.MapPoint { button = Add<Button>(location), hoverHint = key });
            hint = Add<TextMeshProUGUI>("Hint");
            Host.Set(map, "hintText", hint);
            Host.Frames(1);

            Hover(map.mapPoints[0].button, true);
            Assert.Equal(expected, hint.text);
        }

        [Fact]
        public void WithoutReplayADoneLocationLocksAndAMapSceneMustEndInMap()
        {
            Go("level1-2map");
            PlayerPrefs.SetInt("MapVisited_level1-2map_cafe", 1);
            MapRouteSelectManager map = BuildMap(false, false, "cafe", "dorm");
            // With replay off, the visited cafe is locked while the unvisited dorm stays
            // clickable.
            Assert.False(map.mapPoints[0].button.interactable);
            Assert.True(map.mapPoints[1].button.interactable);

            Go("level1-2");
            map = BuildMap(false, true, "cafe");
            map.mapPoints[0].button.onClick.Invoke();
            Host.Frames(1);
            // In level1-2, whose name does not end in "map", a location click loads nothing.
            Assert.Equal("level1-2", SceneManager.GetActiveScene().name);
        }

        // Leaving a location scene records <prefix><digits>map / <rest>; other names record nothing,
        // not even the key a wrong split of the name would give.
        [Theory]
        [InlineData("level10-12qlib", "MapVisited_level10-12map_qlib", true)]
        [InlineData("scene3-2", "MapVisited_scene3-2map_", false)]
        [InlineData("level1-cafe", "MapVisited_level1-map_cafe", false)]
        [InlineData("cafe", "MapVisited_map_cafe", false)]
        public void LeavingALocationSceneMarksItVisited(string scene, string key, bool recorded)
        {
            // Only names of the form <letters><digits>-<digits><rest> are recorded: level10-12qlib
            // gives MapVisited_level10-12map_qlib, while scene3-2 (no rest), level1-cafe (no
            // second number) and cafe record no key.
            Go(scene);
            Add<MapSubSceneComplete>("Complete");
            Host.Frames(1);
            Go("level1-2map");

            Assert.Equal(recorded, PlayerPrefs.HasKey(key));
            if (recorded) Assert.Equal(1, PlayerPrefs.GetInt(key));
        }

        [Fact]
        public void AHoveredMapButtonPopsLargerThenSettlesAndShrinksBackOnExit()
        {
            GameObject button = new GameObject("cafe", typeof(RectTransform));
            button.transform.localScale = new Vector3(2f, 2f, 1f);
            MapButtonHover hover = button.AddComponent<MapButtonHover>();
            // With time paused, the animation still plays, so it cannot depend on scaled time.
            Time.timeScale = 0f; // it plays on a paused game too

            hover.OnPointerEnter(null);
            Host.Frames(6);
            float popped = button.transform.localScale.x;
            // From a base scale of 2, the pop overshoots past 2.21 (2 × 1.08 + 0.05) but stays at
            // most 2.3, settles at 2.16, and returns to 2 on exit.
            Assert.InRange(popped, 2f * 1.08f + 0.05f, 2f * 1.15f);
            Host.Frames(60);
            Assert.Equal(2f * 1.08f, button.transform.localScale.x, 2);

            hover.OnPointerExit(null);
            Host.Frames(60);
            Assert.Equal(2f, button.transform.localScale.x, 2);
            Assert.Empty(Host.Exceptions);
        }

        // ---- reasoning panel ----

        // The options panel holding ReasoningPanel, its three answer buttons, their wrong marks
        // and the success mark; the fields are set before it wakes, as the scene does.
        private ReasoningPanel BuildReasoning(string gotoScene)
        {
            // The panel stays inactive while arrays and fields are filled, so ReasoningPanel does
            // not wake before they are set.
            GameObject panel = new GameObject("OptionsPanel");
            panel.SetActive(false);
            ReasoningPanel reasoning = panel.AddComponent<ReasoningPanel>();
            for (int i = 0; i < 3; i++)
            {
                reasoning.answerButtons[i] = Add<Button>("Answer" + i);
                reasoning.answerButtons[i].transform.SetParent(panel.transform);
                reasoning.wrongMarks[i] = new GameObject("Wrong" + i);
            }
            reasoning.successMark = new GameObject("Success");
            Host.Set(reasoning, "optionsPanel", panel);
            // Answer 1 is the right one.
            Host.Set(reasoning, "correctIndex", 1);
            Host.Set(reasoning, "gotoScene", gotoScene);
            panel.SetActive(true);
            Host.Frames(1);
            return reasoning;
        }

        [Fact]
        public void AWrongAnswerIsMarkedAndTheRightOneBlinksThenLoadsItsScene()
        {
            // The padded name " scene4-1 " still loads scene4-1.
            ReasoningPanel reasoning = BuildReasoning(" scene4-1 ");
            Assert.False(reasoning.wrongMarks[0].activeSelf);
            Assert.False(reasoning.successMark.activeSelf);

            reasoning.answerButtons[2].onClick.Invoke();
            Assert.True(reasoning.wrongMarks[2].activeSelf);
            Assert.False(reasoning.wrongMarks[0].activeSelf);
            // A wrong answer marks and disables only its own button.
            Assert.False(reasoning.answerButtons[2].interactable);
            Assert.True(reasoning.answerButtons[1].interactable);

            reasoning.answerButtons[1].onClick.Invoke();
            Assert.True(reasoning.successMark.activeSelf);
            // The right answer shows the success mark and disables the remaining buttons.
            Assert.False(reasoning.answerButtons[0].interactable);
            // 15 frames for 0.25 s means 60 frames per second: the mark is off at 15 frames, on
            // again at 25, and the scene changes within 120.
            Host.Frames(15); // 0.25 s
            Assert.False(reasoning.successMark.activeSelf);
            Host.Frames(10);
            Assert.True(reasoning.successMark.activeSelf);
            Assert.Equal("TestScene", SceneManager.GetActiveScene().name);
            Host.Frames(95);
            Assert.Equal("scene4-1", SceneManager.GetActiveScene().name);
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void WithoutASceneTheRightAnswerHidesTheOptions()
        {
            ReasoningPanel reasoning = BuildReasoning("");
            reasoning.answerButtons[1].onClick.Invoke();
            Host.Frames(120);
            // With no scene to load, the right answer ends by hiding the options panel.
            Assert.False(reasoning.optionsPanel.activeSelf);
            Assert.Equal("TestScene", SceneManager.GetActiveScene().name);

            reasoning.optionsPanel.SetActive(true);
            // Showing the panel again finds it reset: no success mark, and the right answer
            // clickable.
            Assert.False(reasoning.successMark.activeSelf);
            Assert.True(reasoning.answerButtons[1].interactable);
        }
    }
}
