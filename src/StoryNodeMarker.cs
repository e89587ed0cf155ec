/*
 * Colours the three icons of one chapter node from saved progress. The main icon is lit when the
 * dialogManager reports the chapter as read. The heart is lit by a nonzero PlayerPrefs value keyed
 * by the scene name. The lock icon matters only for two scenes and is compared against
 * RouteStateSetter's state.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoryNodeMarker : MonoBehaviour
{
    [Header("节点对应的场景名（章节名）")]
    public string sceneName;

    [Header("节点主图标")]
    public Image nodeImage;

    [Header("爱心图标（好感度）")]
    public Image heartIcon;

    [Header("约定状态图标")]
    public Image lockIcon;

    private dialogManager dialogMgr;

    [Header("颜色设置")]
    public Color lockOnColor = Color.white;
    public Color lockedColor = new Color(1f, 1f, 1f, 0.3f);
    public Color lockedoffColor = new Color(1f, 1f, 1f, 0.0f);
    public Color heartOnColor = Color.red;
    public Color heartOffColor = new Color(1f, 1f, 1f, 0.2f);

    void Start()
    {
        // The icons show progress only as of this call; later changes appear only when
        // RefreshState is called again.
        dialogMgr = FindObjectOfType<dialogManager>();
        RefreshState();
    }

    public void RefreshState()
    {
        // 主图标：是否通关
        bool isUnlocked = dialogMgr != null && dialogMgr.HasChapterRead(sceneName);
        if (nodeImage != null)
            nodeImage.color = isUnlocked ? lockOnColor : lockedColor;

        // 爱心图标：好感度是否解锁
        if (heartIcon != null)
        {
            string key = "affectionAddedFor" + sceneName;
            // A missing key and a stored 0 both count as not added.
            bool heartAdded = PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) != 0;
            heartIcon.color = heartAdded ? heartOnColor : heartOffColor;
        }
        // 约定状态图标：只有满足特定条件时才解锁
        if (lockIcon != null)
        {
            int state = RouteStateSetter.GetState();
            // Example: Scene5-7-1 with state 1 gets lockOnColor, and with state 0 gets
            // lockedoffColor (alpha 0). Any other scene gets a fully transparent lock icon.
            bool shouldUnlock =
                (sceneName == "Scene5-7-1" && state == 1) ||
                (sceneName == "Scene5-7-2" && state == 0);
            bool shouldCare =
                (sceneName == "Scene5-7-1") ||
                (sceneName == "Scene5-7-2");
            lockIcon.color = shouldCare ? (shouldUnlock ? lockOnColor : lockedoffColor) : new Color(1f, 1f, 1f, 0f); 
        }

    }
}
