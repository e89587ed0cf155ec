/*
 * Drives the exploration scene. Each frame it reads held keys, plays the matching clip on every
 * character Animator, mirrors them to face the walking direction and scrolls backgroundParent the
 * opposite way. A Doordect found at start gates scrolling and two vertical background jumps, on
 * Left Shift and on the OpenDoor key. Each jump flips a flag on that component and shows a title
 * through ShowFloorText. The static isExternalAnimationPlaying flag, set by the error animation
 * coroutine, suspends all of this except closing panels with Escape.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro; // 需要确保导入了此命名空间

public class exploreManager : MonoBehaviour
{
    public Animator[] characters; // 角色动画控制器数组
    /// <summary>
    /// These are indices into the clip array of the first character's controller, read in
    /// PlayAnimation.
    /// </summary>
    private int rightArrowAnimationIndex = 22; // 右移手势动画索引
    private int leftArrowAnimationIndex = 22; // 左移手势动画索引
    private int upArrowAnimationIndex = 16; // 上移手势动画索引
    private int downArrowAnimationIndex = 13; // 下移手势动画索引
    public string defaultAnimationName = "Idle"; // 默认待机动画名称
    public Button settingsButton; // 设置按钮引用
    public Button hintButton; // 提示按钮引用
    public GameObject settingPre; // 设置面板预制体
    private GameObject settingPanel; // 设置面板实例
    public GameObject helpPanel; // 帮助面板引用

    bool isFacingRight = true; // 角色朝向标记

    public float backgroundMoveSpeed = 2.5f; // 背景移动速度

    private Dictionary<KeyCode, int> keyAnimationMap; // 键盘按键到动画索引的映射
    /// <summary>
    /// It is static, so every instance of this class shares one value.
    /// </summary>
    public static bool isExternalAnimationPlaying; // 外部动画播放状态标记

    private Doordect doorController; // 门控制管理器引用
    public Transform backgroundParent; // 背景父容器变换
    public Collider2D leftDoor; // 左侧门碰撞器（未在代码中使用）
    public Collider2D rightDoor; // 右侧门碰撞器（未在代码中使用）

    public string background1name = "LOCATION: LIMINAL 4F ; BLACK ROOM";
    public string background2name = "地图：？？？层 Lv4900000000 ; ??????房";
    private float verticalAnimDuration = 0.5f; // 垂直动作动画时长参数
    public TextMeshProUGUI floorText; // 楼层显示文本组件
    private CountdownTimer countdownTimer;

    private bool isPlayingVerticalAnimation = false; // 垂直动作播放标记

    // 从设置中读取的按键（在 Start 时根据 KeybindMode 赋值）
    private KeyCode leftKey;
    private KeyCode rightKey;
    private KeyCode upKey;
    private KeyCode downKey;
    private int _currentAnimIndex = -1;

    // 初始化场景管理
    void Start()
    {
        ApplyKeybindMap(); // 按当前按键模式确定WASD/方向键

        doorController = FindObjectOfType<Doordect>(); // 查找门控制组件

        if (settingPre != null)
        {
            // The Canvas/Panel child of settingPre is the panel the settings button toggles.
            settingPanel = settingPre.transform.Find("Canvas/Panel").gameObject; // 获取设置面板对象
            settingPanel.SetActive(false);  // 初始隐藏设置面板
        }
        if (helpPanel != null)
        {
            helpPanel.SetActive(false); // 初始隐藏帮助面板
        }

        settingsButton.onClick.AddListener(ToggleSettingsPanel); // 绑定设置按钮点击事件
        hintButton.onClick.AddListener(ToggleHint); // 绑定提示按钮点击事件

        // 初始门状态检查
        if (doorController == null)
        {
            Debug.LogError("DoorController not found in the scene."); // 缺失门控制器警告
        }

        countdownTimer = FindObjectOfType<CountdownTimer>();
        if (countdownTimer != null)
        {
            countdownTimer.StartCountdown(); // 启动倒计时器
        }

        StartCoroutine(ShowFloorText(Localization.T(background1name), 2.5f)); // 显示初始标题文本
        floorText.color = Color.white; // 设置初始文本颜色
    }

    // 每帧更新处理
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) // 检测ESC键
        {
            bool anyPanelClosed = false;
            if (settingPanel != null && settingPanel.activeSelf) { settingPanel.SetActive(false); anyPanelClosed = true; }
            if (helpPanel != null && helpPanel.activeSelf) { helpPanel.SetActive(false); anyPanelClosed = true; }
            // Prefs are written only when Escape actually closed a panel.
            if (anyPanelClosed) PlayerPrefs.Save();
        }

        if (isExternalAnimationPlaying) return;

        bool leftKeyDown = Input.GetKey(leftKey);
        bool rightKeyDown = Input.GetKey(rightKey);
        bool upKeyDown   = Input.GetKey(upKey);
        bool downKeyDown = Input.GetKey(downKey);
        bool bothMove = leftKeyDown && rightKeyDown;

        // Up or down alone wins over horizontal. Holding both up and down falls through to the
        // horizontal check. Holding both left and right, with no single vertical key, plays clip
        // 0.
        if (upKeyDown && !downKeyDown)
            PlayAnimation(upArrowAnimationIndex);
        else if (downKeyDown && !upKeyDown)
            PlayAnimation(downArrowAnimationIndex);
        else if (!bothMove && (leftKeyDown || rightKeyDown))
            PlayAnimation(rightArrowAnimationIndex); // 水平移动动画共用
        else
            PlayAnimation(0); // Idle

        if (!bothMove)
        {
            if (leftKeyDown && isFacingRight) Flip();
            else if (rightKeyDown && !isFacingRight) Flip();
        }

        Vector3 pos = backgroundParent.position;
        float moveAmount = backgroundMoveSpeed * Time.deltaTime;
        // The background moves opposite to the walk, so walking left shifts it right. At speed 2.5
        // and 60 frames per second, that is about 0.042 units a frame.
        if (!bothMove)
        {
            if (leftKeyDown && doorController.canMoveLeft)  pos += Vector3.right * moveAmount;
            else if (rightKeyDown && doorController.canMoveRight) pos += Vector3.left  * moveAmount;
        }

        // 切换键（左Shift）和开门键独立于水平移动，始终可用
        if (Input.GetKeyDown(KeyCode.LeftShift) && doorController.canswitch)
        {
            // The title is chosen before onback flips. While onback is true, the background rises
            // 7 units and background1name is shown; otherwise it drops 7 and background2name is
            // shown.
            pos += doorController.onback ? new Vector3(0f, 7f, 0f) : new Vector3(0f, -7f, 0f);
            StartCoroutine(ShowFloorText(Localization.T(doorController.onback ? background1name : background2name), 2.5f));
            doorController.onback = !doorController.onback;
        }
        if (Input.GetKeyDown(SettingsManager.instance.GetKey("OpenDoor")) && doorController.caninside)
        {
            // Same pattern with a 14-unit jump keyed on the inside flag. Both jumps can happen in
            // one frame and add up in pos before it is written back.
            pos += doorController.inside ? new Vector3(0f, 14f, 0f) : new Vector3(0f, -14f, 0f);
            StartCoroutine(ShowFloorText(Localization.T(doorController.inside ? background1name : background2name), 2.5f));
            doorController.inside = !doorController.inside;
        }
        backgroundParent.position = pos;
    }

    // 根据当前按键模式（WASD / 方向键）更新 Update() 中使用的按键引用
    public void ApplyKeybindMap()
    {
        // KeybindMode 0, or no saved value, selects WASD; any other value selects arrow keys.
        // Calling this again after the saved mode changes updates the keys read from the next
        // frame on.
        if (PlayerPrefs.GetInt("KeybindMode", 0) == 0)
        {
            leftKey = KeyCode.A;  rightKey = KeyCode.D;
            upKey   = KeyCode.W;  downKey  = KeyCode.S;
        }
        else
        {
            leftKey = KeyCode.LeftArrow;  rightKey = KeyCode.RightArrow;
            upKey   = KeyCode.UpArrow;    downKey  = KeyCode.DownArrow;
        }
    }

    // 播放指定动画
    void PlayAnimation(int animationIndex)
    {
        // The clip name comes from the first character's controller but is played on all of them,
        // so every Animator needs a state with that name. The IsName check keeps a held key from
        // restarting the clip every frame.
        string clipName = characters[0].runtimeAnimatorController.animationClips[animationIndex].name; // 获取动画名称
        foreach (var character in characters)
        {
            // 检查当前动画是否已经播放
            if (!character.GetCurrentAnimatorStateInfo(0).IsName(clipName))
            {
                character.Play(clipName, 0, 0f);
            }
        }
    }

    void Flip()
    {
        // Negating localScale.x mirrors each character. isFacingRight must match those scale signs
        // for the turn checks in Update to pick the right direction.
        isFacingRight = !isFacingRight; // 更新朝向状态

        // 翻转角色
        for (int i = 0; i < characters.Length; i++)
        {
            Vector3 adj = characters[i].transform.localScale; // 获取角色缩放值
            adj.x *= -1;  // 水平翻转角色（X轴缩放取反）
            characters[i].transform.localScale = adj; // 应用角色的新缩放值
        }
    }

    public void PlayErrorAnimation()
    {
        StartCoroutine(PlayErrorAnimationCoroutine());
    } // 启动错误受伤动画协程

    private IEnumerator PlayErrorAnimationCoroutine()
    {
        // 播放受伤动画（hit light）
        foreach (var character in characters)
        {
            character.Play("hit light", 0, 0f);
        }
        // Input stays blocked for 0.5 seconds. Then every character is set back to Idle, whatever
        // keys are held.
        isExternalAnimationPlaying = true;
        yield return new WaitForSeconds(0.5f); // 等待动画时长

        isExternalAnimationPlaying = false; // 恢复键盘控制
        foreach (var character in characters)
        {
            character.Play("Idle", 0, 0f);
        }
    }

    IEnumerator ResetAfterVertical(float delay)
    {
        // Keeps the flag true for the delay, then picks walk or idle from the horizontal keys held
        // at that moment.
        isPlayingVerticalAnimation = true;
        yield return new WaitForSeconds(delay);
        isPlayingVerticalAnimation = false;

        // 检查当前按键状态
        if (Input.GetKey(leftKey) || Input.GetKey(rightKey))
        {
            PlayAnimation(rightArrowAnimationIndex);
        }
        else
        {
            PlayAnimation(0); // Idle
        }
    }

    public void ToggleSettingsPanel()
    {
        if (settingPanel != null)
        {
            bool isActive = settingPanel.activeSelf; // 获取当前激活状态
            settingPanel.SetActive(!isActive); // 切换面板状态
        }
    }

    private int floorTextShown;

    private IEnumerator ShowFloorText(string text, float duration = 2.5f)
    {
        // Only the latest call hides the text, after its own duration, so a newer title keeps its
        // full display time.
        int shown = ++floorTextShown;
        floorText.text = text; // 设置文本内容
        floorText.gameObject.SetActive(true);  // 显示楼层文本
        yield return new WaitForSeconds(duration); // 等待显示时间
        if (shown == floorTextShown) floorText.gameObject.SetActive(false); // 隐藏楼层文本
    }

    public void ToggleHint()
    {
        if (helpPanel != null)
        {
            bool isActive = helpPanel.activeSelf; // 获取帮助面板激活状态
            helpPanel.SetActive(!isActive);  // 切换帮助面板状态
        }
    }
}
