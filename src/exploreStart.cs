/*
 * Runs the starting hub with the same shape as the exploration controller: it reads keys, animates
 * and mirrors every character and scrolls backgroundParent. A StartHub supplies the movement and
 * jump flags. Up and down are single presses that play a clip and freeze horizontal walking and
 * scrolling for verticalAnimDuration through ResetAfterVertical. The Left Shift and interact jumps
 * still work during that freeze. The hint button is wired only after the opening title's 2.5
 * seconds, and titles are shown as given.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro; // 需要确保导入了此命名空间

public class exploreStart : MonoBehaviour
{
    public Animator[] characters; // 角色动画控制器数组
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
    public static bool isExternalAnimationPlaying; // 外部动画播放状态标记

    private StartHub doorController; // 门控制管理器引用
    public Transform backgroundParent; // 背景父容器变换
    public Collider2D leftDoor; // 左侧门碰撞器（未在代码中使用）
    public Collider2D rightDoor; // 右侧门碰撞器（未在代码中使用）

    public string background1name="区域: 无限子域";
    public string background2name="LOCATION: Liminal Hell";
    private float verticalAnimDuration = 0.5f; // 垂直动作动画时长参数
    public TextMeshProUGUI floorText; // 楼层显示文本组件
    private CountdownTimer countdownTimer;

    private bool isPlayingVerticalAnimation = false; // 垂直动作播放标记

    // 从设置中读取的按键（在 Start 时根据 KeybindMode 赋值）
    private KeyCode leftKey;
    private KeyCode rightKey;
    private KeyCode upKey;
    private KeyCode downKey;

    // 初始化场景管理
    void Start()
    {
        ApplyKeybindMap(); // 按当前按键模式确定WASD/方向键

        doorController = FindObjectOfType<StartHub>(); // 查找门控制组件

        if (settingPre != null)
        {
            settingPanel = settingPre.transform.Find("Canvas/Panel").gameObject; // 获取设置面板对象
            settingPanel.SetActive(false);  // 初始隐藏设置面板
        }

        settingsButton.onClick.AddListener(ToggleSettingsPanel); // 绑定设置按钮点击事件

        // 初始门状态检查
        if (doorController == null)
        {
            Debug.LogError("DoorController not found in the scene."); // 缺失门控制器警告
        }

        // Both waits are 2.5 seconds, so the hint button appears as the opening title hides.
        StartCoroutine(ShowFloorText(background1name, 2.5f)); // 显示初始标题文本
        StartCoroutine(ShowHintButtonAfterDelay(2.5f)); // 标题隐藏后显示提示按钮
        
        countdownTimer = FindObjectOfType<CountdownTimer>();
        if (countdownTimer != null)
        {
            countdownTimer.StartCountdown(); // 启动倒计时器
        }
    }

    // 每帧更新处理
    void Update()
    {
        // The key is read every frame, so a rebinding in settings takes effect at once. E is used
        // when no SettingsManager instance exists.
        KeyCode interactKey = SettingsManager.instance != null ? SettingsManager.instance.GetKey("OpenDoor") : KeyCode.E;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            bool anyPanelClosed = false;
            if (settingPanel != null && settingPanel.activeSelf) { settingPanel.SetActive(false); anyPanelClosed = true; }
            // Escape here closes only the settings panel, and prefs are saved only when it was
            // open.
            if (anyPanelClosed) { PlayerPrefs.Save(); }
        }

        if (isExternalAnimationPlaying) return; // 外部动画播放时跳过键盘控制

        // These locals shadow the key fields, so the fields are read through this.
        bool leftKey = Input.GetKey(this.leftKey);
        bool rightKey = Input.GetKey(this.rightKey);
        // GetKeyDown fires once per press, so holding up does not replay the vertical clip.
        bool upKeyDown = Input.GetKeyDown(this.upKey);
        bool downKeyDown = Input.GetKeyDown(this.downKey);

        // 垂直动作（冻结水平移动）
        if (!isPlayingVerticalAnimation)
        {
            if (upKeyDown)
            {
                PlayAnimation(upArrowAnimationIndex);
                // StartCoroutine runs ResetAfterVertical up to its first yield at once. That makes
                // isPlayingVerticalAnimation already true for the horizontal checks below in this
                // same frame. If up and down are pressed together, up wins.
                StartCoroutine(ResetAfterVertical(verticalAnimDuration));
            }
            else if (downKeyDown)
            {
                PlayAnimation(downArrowAnimationIndex);
                StartCoroutine(ResetAfterVertical(verticalAnimDuration));
            }
        }

        
        // 仅在非垂直动作时处理水平移动
        if (!isPlayingVerticalAnimation)
        {
            // Left is tested first, so holding both left and right faces left and plays the walk
            // clip.
            if (leftKey)
            {
                if (isFacingRight) Flip();
                PlayAnimation(rightArrowAnimationIndex);
            }
            else if (rightKey)
            {
                if (!isFacingRight) Flip();
                PlayAnimation(rightArrowAnimationIndex);
            }
            else
            {
                PlayAnimation(0); // 无按键时Idle
            }
        }

        Vector3 pos = backgroundParent.position;
        if (!isPlayingVerticalAnimation)
        {
            // The background scrolls opposite to the walk. If left is held but canMoveLeft is
            // false, a held right key with canMoveRight still scrolls it left, since the else-if
            // tests the right key next.
            if (leftKey && doorController.canMoveLeft)
            {
                pos += Vector3.right * backgroundMoveSpeed * Time.deltaTime;
            }
            else if (rightKey && doorController.canMoveRight)
            {
                pos += Vector3.left * backgroundMoveSpeed * Time.deltaTime;
            }
        }

        // 切换键（左Shift）和开门键独立于水平移动，始终可用
        if (Input.GetKeyDown(KeyCode.LeftShift) && doorController.canswitch)
        {
            // The flag flips after the title is picked. onback true means rise 7 and show
            // background1name; false means drop 7 and show background2name.
            pos += doorController.onback ? new Vector3(0f, 7f, 0f) : new Vector3(0f, -7f, 0f);
            StartCoroutine(ShowFloorText(doorController.onback ? background1name : background2name, 2.5f));
            doorController.onback = !doorController.onback;
        }
        if (Input.GetKeyDown(interactKey) && doorController.caninside)
        {
            // The 14-unit interact jump follows the same order and can stack with the Shift jump
            // in one frame.
            pos += doorController.inside ? new Vector3(0f, 14f, 0f) : new Vector3(0f, -14f, 0f);
            StartCoroutine(ShowFloorText(doorController.inside ? background1name : background2name, 2.5f));
            doorController.inside = !doorController.inside;
        }
        backgroundParent.position = pos;
    }

    // 根据当前按键模式（WASD / 方向键）更新 Update() 中使用的按键引用
    public void ApplyKeybindMap()
    {
        // Mode 0, or no saved value, gives WASD; anything else gives arrow keys.
        if (PlayerPrefs.GetInt("KeybindMode", 0) == 0)
        {
            leftKey  = KeyCode.A;  rightKey = KeyCode.D;
            upKey    = KeyCode.W;  downKey  = KeyCode.S;
        }
        else
        {
            leftKey  = KeyCode.LeftArrow;  rightKey = KeyCode.RightArrow;
            upKey    = KeyCode.UpArrow;    downKey  = KeyCode.DownArrow;
        }
    }

    void PlayAnimation(int animationIndex)
    {
        // The IsName check leaves a running clip alone instead of restarting it each frame a key
        // is held.
        string clipName = characters[0].runtimeAnimatorController.animationClips[animationIndex].name;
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
        // isFacingRight has to match the sign of each character's x scale for the turn checks in
        // Update.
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
        // The static flag pauses all input handling after the Escape check for 0.5 seconds. Then
        // every character is set back to Idle.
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
        // During the delay, Update ignores new vertical presses and skips horizontal animation and
        // scrolling. Afterwards the walk or idle clip is chosen from the keys held then.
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

    private IEnumerator ShowFloorText(string text, float duration = 2.5f)
    {
        floorText.text = text; // 设置文本内容
        floorText.gameObject.SetActive(true);  // 显示楼层文本
        yield return new WaitForSeconds(duration); // 等待显示时间
        floorText.gameObject.SetActive(false); // 隐藏楼层文本
    }

    private IEnumerator ShowHintButtonAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (hintButton != null)
        {
            hintButton.gameObject.SetActive(true);
            // Clearing listeners first leaves ToggleHint as the button's only listener.
            hintButton.onClick.RemoveAllListeners();
            hintButton.onClick.AddListener(ToggleHint);
        }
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
