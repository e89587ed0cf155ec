/*
 * Builds a hub map from scene names. The active scene's name minus its trailing "map" becomes a
 * prefix, and each listed button opens the scene named prefix plus the button's object name.
 * Completion of each location is a PlayerPrefs flag written by CompleteLocation and read in Start,
 * which shows marks and locks finished buttons when replay is off. Hover entries on each button's
 * EventTrigger show a localized hint. Once every listed location is flagged, the next-chapter
 * scene becomes reachable, either through a button or automatically when the map loads.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 用 Scene 名字自动配对地图 ↔ 地点场景。
///
/// 命名规则（在 Build Profiles / File > Build Settings 里全部加入）：
///   地图 Scene 名必须以 map 结尾，例如 level1-2map（前缀 level1-2）
///   地点场景 = 前缀 + 按钮名字，例如 level1-2cafe
///
/// 无需为每个房子单独挂脚本：
/// 1. 每个地图 Scene 挂本脚本（或拖到管理器物体上）
/// 2. 把房子的 Button 拖进 mapPoints
/// 3. 按钮名字 = 地点后缀，例如 cafe、dorm、lib、gym、garden
/// 4. 各地点场景结束时 MapSubSceneComplete 会登记完成（进度记在 PlayerPrefs）
/// 5. 所有房子完成后进入 nextBigSceneName
/// </summary>
public class MapRouteSelectManager : MonoBehaviour
{
    [System.Serializable]
    public class MapPoint
    {
        [Tooltip("按钮对象名字就是地点后缀，例如 cafe、dorm、lib")]
        public Button button;
        [Tooltip("探索完成后显示的勾/标记（可不填）")]
        public GameObject completedMark;
        /// <summary>
        /// GetHintKey tests this with IsNullOrWhiteSpace, so a value of only spaces falls back to
        /// the built-in table.
        /// </summary>
        [Tooltip("可选：自定义本地化文本Key；留空时按按钮名称自动匹配，例如 cafe -> 进入餐厅")]
        public string hoverHint;
    }

    [Header("地图地点（拖入房子按钮即可，按钮名称必须等于地点后缀）")]
    public List<MapPoint> mapPoints = new List<MapPoint>();

    [Header("界面（可选）")]
    public TMP_Text hintText;
    public Button nextChapterButton;

    [Header("下一关")]
    [Tooltip("全部探索完成后进入的下一关大 Scene 名字")]
    public string nextBigSceneName;
    [Tooltip("如果启用，全部探索后返回地图会直接进入下一关；关闭则显示下一关按钮")]
    public bool autoEnterNextChapter;

    [Header("已完成地点是否还允许重新进入")]
    public bool allowReplay = true;

    /// <summary>
    /// Full active scene name, also used as the map part of every progress key this component
    /// reads.
    /// </summary>
    string mapSceneName;
    string scenePrefix;

    void Awake()
    {
        mapSceneName = SceneManager.GetActiveScene().name;
        if (!mapSceneName.EndsWith("map", System.StringComparison.OrdinalIgnoreCase))
        {
            Debug.LogError("[MapRoute] 当前 Scene 名必须以 map 结尾：" + mapSceneName);
            enabled = false;
            return;
        }

        // Drops the last three characters, so level1-2map becomes level1-2. The check above
        // ignores case, so a name ending in MAP is trimmed the same way.
        scenePrefix = mapSceneName.Substring(0, mapSceneName.Length - 3);
    }

    void Start()
    {
        if (hintText != null) hintText.text = "";

        var usedNames = new HashSet<string>();
        foreach (var point in mapPoints)
        {
            if (point == null || point.button == null)
            {
                Debug.LogWarning("[MapRoute] 有地点没有绑定 Button");
                continue;
            }

            string location = point.button.gameObject.name;
            // Duplicates only trigger a warning. Both buttons still share one progress key and one
            // target scene.
            if (!usedNames.Add(location))
                Debug.LogWarning("[MapRoute] 重复的按钮名字：" + location);

            bool completed = IsCompleted(location);
            if (point.completedMark != null)
                point.completedMark.SetActive(completed);

            // With allowReplay off, a completed location's button is disabled; incomplete
            // locations stay clickable either way.
            point.button.interactable = allowReplay || !completed;
            // Removes listeners added from script. Listeners set in the Inspector are persistent
            // and are not removed by this call.
            point.button.onClick.RemoveAllListeners();

            string targetScene = scenePrefix + location;
            // The lambda captures this iteration's targetScene, so each button opens its own
            // scene.
            point.button.onClick.AddListener(() => OpenLocation(targetScene));

            var trigger = point.button.GetComponent<EventTrigger>();
            if (trigger == null)
                trigger = point.button.gameObject.AddComponent<EventTrigger>();

            // Entries are appended to the trigger's list, so any handlers already on it stay and
            // also run.
            AddTrigger(trigger, EventTriggerType.PointerEnter, () =>
            {
                // point is captured per iteration, so each hover reads its own hoverHint.
                if (hintText != null)
                    hintText.text = Localization.T(GetHintKey(location, point.hoverHint));
            });
            AddTrigger(trigger, EventTriggerType.PointerExit, () =>
            {
                if (hintText != null) hintText.text = "";
            });
        }

        if (nextChapterButton != null)
        {
            nextChapterButton.onClick.RemoveAllListeners();
            nextChapterButton.onClick.AddListener(EnterNextChapter);
        }

        RefreshNextChapter();
    }

    /// <summary>
    /// 按钮名称即后缀（cafe、dorm、lib...），自动对应 Localization 的「进入XX」Key。
    /// 若某地点名称无法自动匹配，可在 Inspector 的 Hover Hint 手动填写。
    /// </summary>
    static string GetHintKey(string location, string customKey)
    {
        if (!string.IsNullOrWhiteSpace(customKey))
            return customKey;

        // Matching uses the lowercased name, so Cafe and CAFE give the same key. A non-blank
        // custom key has already returned above.
        switch (location.ToLowerInvariant())
        {
            case "cafe":
                return "进入餐厅";
            case "dorm":
                return "进入宿舍";
            case "lib":
                return "进入图书馆";
            case "gym":
                return "进入体育馆";
            case "garden":
                return "进入花园";
            case "aud":
                return "进入礼堂";
            case "qacad":
                return "进入行政楼";
            case "qaud":
                return "进入礼堂";
            case "qcafe":
                return "进入餐厅";
            case "qdorm":
                return "进入宿舍";
            case "qgarden":
                return "进入花园";
            case "qgym":
                return "进入体育馆";
            case "qhospital":
                return "进入医务室";
            case "qlab":
                return "进入实验楼";
            case "qlib":
                return "进入图书馆";
            case "hospital":
                return "进入医务室";
            case "lab":
                return "进入实验楼";
            case "acad":
                return "进入教学楼";
        }

        Debug.LogWarning("[MapRoute] 未配置地点提示翻译Key：" + location + "；请填写 Hover Hint 或扩展 GetHintKey。");
        // Unlisted names fall back to Enter plus the raw name; for example, pool gives Enterpool,
        // which is still passed to Localization.T.
        return "Enter" + location;
    }

    static void AddTrigger(EventTrigger trigger, EventTriggerType type, System.Action callback)
    {
        var entry = new EventTrigger.Entry { eventID = type };
        // Wraps the parameterless callback, because EventTrigger listeners receive a BaseEventData
        // argument that these handlers ignore.
        entry.callback.AddListener(_ => callback());
        trigger.triggers.Add(entry);
    }

    void OpenLocation(string targetScene)
    {
        // Checks that the scene is in the build first, so a misnamed button logs an error instead
        // of calling LoadScene.
        if (!Application.CanStreamedLevelBeLoaded(targetScene))
        {
            Debug.LogError("[MapRoute] 找不到目标 Scene（检查 Build Profiles）：" + targetScene);
            return;
        }

        SceneManager.LoadScene(targetScene);
    }

    bool IsCompleted(string location)
    {
        // Only a stored value of 1 counts as done; a missing key defaults to 0.
        return PlayerPrefs.GetInt(ProgressKey(mapSceneName, location), 0) == 1;
    }

    public static string ProgressKey(string mapName, string location)
    {
        // For example, level1-2map and cafe give MapVisited_level1-2map_cafe.
        return "MapVisited_" + mapName + "_" + location;
    }

    /// <summary>子场景结束时调用，登记当前地图的探索完成。</summary>
    public static void CompleteLocation(string mapName, string location)
    {
        PlayerPrefs.SetInt(ProgressKey(mapName, location), 1);
        // Writes the prefs to disk immediately, so the flag persists before the map scene is
        // loaded again.
        PlayerPrefs.Save();
        Debug.Log("[MapRoute] 已完成：" + mapName + " / " + location);
    }

    bool AllCompleted()
    {
        // An empty list counts as not done, so a map with no points never unlocks the next
        // chapter.
        if (mapPoints == null || mapPoints.Count == 0) return false;

        foreach (var point in mapPoints)
        {
            // Unlike Start, which skips unbound entries, an unbound entry here blocks completion.
            if (point == null || point.button == null) return false;
            if (!IsCompleted(point.button.gameObject.name)) return false;
        }

        return true;
    }

    void RefreshNextChapter()
    {
        bool all = AllCompleted();

        if (nextChapterButton != null)
        {
            // Shown only when everything is done and auto-advance is off. With auto-advance on,
            // the call below loads the next chapter instead.
            nextChapterButton.gameObject.SetActive(all && !autoEnterNextChapter);
            nextChapterButton.interactable = all;
        }

        if (all && autoEnterNextChapter)
            EnterNextChapter();
    }

    public void EnterNextChapter()
    {
        // Rechecked because this method is public and can be reached from the button or from other
        // code in any state.
        if (!AllCompleted()) return;

        if (string.IsNullOrWhiteSpace(nextBigSceneName))
        {
            Debug.LogWarning("[MapRoute] 请填写 Next Big Scene Name");
            return;
        }
        if (!Application.CanStreamedLevelBeLoaded(nextBigSceneName))
        {
            Debug.LogError("[MapRoute] 找不到下一关 Scene：" + nextBigSceneName);
            return;
        }

        // Loaded through SceneBlackTransition.Load, whereas location scenes go straight through
        // SceneManager.LoadScene.
        SceneBlackTransition.Load(nextBigSceneName);
    }

    [ContextMenu("清除当前地图探索记录（仅运行时测试建议使用）")]
    void ClearCurrentMapProgress()
    {
        // Uses the active scene's name, the same map part that IsCompleted uses when reading keys
        // in this scene.
        string mapName = SceneManager.GetActiveScene().name;

        foreach (var point in mapPoints)
        {
            if (point != null && point.button != null)
                PlayerPrefs.DeleteKey(ProgressKey(mapName, point.button.gameObject.name));
        }

        PlayerPrefs.Save();
        Debug.Log("[MapRoute] 已清空：" + mapName);
    }
}
