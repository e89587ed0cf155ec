/*
 * Drives the player side of a side-scrolling battle scene. Each frame it reads the movement keys,
 * the attack key and Q, and chooses animations for every character Animator. It also moves a
 * background parent opposite to the input and toggles a settings panel on Escape. A battledect
 * object found at start supplies movement permissions, floor and door state, and the equipped
 * weapon name. Movement stays locked until the start button calls OnStartBattle, which also starts
 * the companion managers and the countdown. Attacks build toward a three-hit weapon combo that can
 * spawn damaging swords, and a low-health ultimate sets shared flags that lock input, grant
 * invincibility and start a cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class BattleManager : MonoBehaviour
{
    public Button settingsButton;
    public GameObject settingPre; 
    /// <summary>
    /// Child panel found under settingPre in SetupUI; it stays null when settingPre is unassigned,
    /// and both toggle paths check for that.
    /// </summary>
    private GameObject settingPanel; 

    /// <summary>
    /// Every Animator here is driven together, and only index 0 decides whether a looping clip is
    /// already playing.
    /// </summary>
    public Animator[] characters; // 角色动画控制器数组
    public Animator[] enemies;     // 敌人动画控制器数组

    private string highJumpAnimationName = "HighJump"; // 跳跃动画名称
    /// <summary>
    /// These are indices into each controller's animationClips array, not state names;
    /// PlayAnimation looks up the clip name by index and plays the state with that name.
    /// </summary>
    private int walkAnimationIndex = 22; // Walk 动画的索引
    private int downAnimationIndex = 21; // Down 动画的索引
    public string defaultAnimationName = "Idle"; // 默认动画名称
    public string attackAnimationName = "basicAttack"; 
    public bool isAttacking = false; 
    /// <summary>
    /// An attack locks out jump and movement animations for this long, after which
    /// HandleCharacterAnimation returns to walk or idle.
    /// </summary>
    private float attackDuration = 0.2f; // 攻击动画持续时间
    private float attackTimer = 0f; // 攻击计时器
    private bool isJumping = false; // 跳跃标志
    private float jumpTimer = 0f; // 跳跃计时器
    private bool isFacingRight = true; // 假设角色的初始朝向是向右
    private battledect doorController; // 门交互控制器
    private float jumpAnimationDuration = 1.2f; // 跳跃动画的总持续时间
    public float backgroundMoveSpeed = 2.5f; 
    public Transform backgroundParent; 
    private int currentAnimationIndex = -1; 
    public TextMeshProUGUI floorText; 
    public string background1name; 
    public string background2name; 

    public CanvasGroup[] uiPanelsToDisable; 
    public Button startBattleButton;
    public CanvasGroup itemSelectionPanel;
    public GameObject itemSelectionPanelObj;

    // 伙伴
    private maidManager maids;
    private fansManager fans;
    private WolfManager wolf;

    private CountdownTimer countdownTimer;

    private int comboCount = 0; 
    /// <summary>
    /// With a cap of 3, the first two presses play only the basic attack, the third also fires the
    /// weapon combo, and the count then restarts at zero.
    /// </summary>
    private int maxComboCount = 3; // 计数器封顶为3次
    public Image qSkillIcon; 
    /// <summary>
    /// Seconds counted in HandleCharacterAnimation once StartQCooldown clears canUseQSkill; the
    /// 4-second input lock and the 5-second invincibility both end well before it.
    /// </summary>
    private float qCooldown = 30f; 
    private float qCooldownTimer = 0f; 
    private bool canUseQSkill = true; 
    public string qSkillAnimationName = "UltimateSlash";
    private bool isInvincible = false; 
    private float invincibleDuration = 5f; 
    private bool isInUltimate = false;

    private HealthManager playerHealthManager;
    private UltimateFlashEffect ultimateFlashEffect;

    public GameObject swordPrefab;  // 剑的预制体
    public LineRenderer lineRenderer;  // 连线用的LineRenderer
    public Transform playerTransform;  // 玩家角色的Transform
    public Transform target;       // 一个随机点周围
    public float swordDisplayTime = 0.5f;  // 剑停留时间
    private Transform[] randomPoints;  // 随机点

    private Dictionary<KeyCode, string> keyActionMap;
    /// <summary>
    /// Cached movement keys set by ApplyKeybindMap, whereas the attack and door keys are looked up
    /// from SettingsManager on every press.
    /// </summary>
    private KeyCode leftKey;
    private KeyCode rightKey;
    private KeyCode upKey;
    private KeyCode downKey;

    private void Start()
    {
        // Runs first because it fills doorController, which every Update reads, and it locks
        // movement until the start button is pressed.
        InitializeDoorController(); 
        SetupUI(); 
        ApplyKeybindMap();

        // 自动寻找伙伴
        maids = FindObjectOfType<maidManager>();
        fans = FindObjectOfType<fansManager>();
        wolf = FindObjectOfType<WolfManager>();

        // 初始化终极闪烁特效
        ultimateFlashEffect = FindObjectOfType<UltimateFlashEffect>();

        // The player's HealthManager is found by object name; if it is missing, the health ratio
        // is treated as full, so the ultimate never becomes available.
        GameObject playerObj = GameObject.Find("muniCharacter");
        if (playerObj != null)
        {
            playerHealthManager = playerObj.GetComponent<HealthManager>();
        }

        countdownTimer = FindObjectOfType<CountdownTimer>();
        AutoBindQSkillButton();
        floorText.color = Color.white;
    }


    private void Update()
    {
        // Facing is corrected from held keys before animations are chosen, so it still changes
        // while attacking, jumping or in the ultimate, when HandleCharacterAnimation returns
        // early.
        UpdateFacing();
        HandleCharacterAnimation(); 
        HandleBackgroundMovement(); 
        UpdateSettingPanels(); 
    }

    public void ApplyKeybindMap()
    {
        // Mode 0 selects WASD and any other stored value selects the arrow keys; the method is
        // public so it can be rerun after the preference changes.
        int mapIndex = PlayerPrefs.GetInt("KeybindMode", 0);

        if (mapIndex == 0) // WASD
        {
            leftKey = KeyCode.A;
            rightKey = KeyCode.D;
            upKey = KeyCode.W;
            downKey = KeyCode.S;
        }
        else // 方向键
        {
            leftKey = KeyCode.LeftArrow;
            rightKey = KeyCode.RightArrow;
            upKey = KeyCode.UpArrow;
            downKey = KeyCode.DownArrow;
        }
    }

    private void InitializeDoorController()
    {
        doorController = FindObjectOfType<battledect>();
        StartCoroutine(ShowFloorText(Localization.T(background1name), 5f));
        // Both directions stay blocked until OnStartBattle enables them, so the background cannot
        // scroll during item selection.
        doorController.canMoveLeft = false;
        doorController.canMoveRight = false;
    }


    private void UpdateSettingPanels()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && settingPanel != null)
        {
            bool isActive = settingPanel.activeSelf;
            settingPanel.SetActive(!isActive);
            if (!isActive)
            {
                settingPanel.transform.SetAsLastSibling(); // 确保设置面板显示在最上层
            }
            // Preferences are flushed on every Escape toggle, whether the panel opens or closes.
            PlayerPrefs.Save();
        }
    }

    private void SetupUI()
    {
        DisableUIPanels();
        startBattleButton.onClick.AddListener(OnStartBattle);
        if (settingPre != null)
        {
            // Expects a Canvas/Panel child path; the panel starts hidden and is shown by Escape or
            // the settings button.
            settingPanel = settingPre.transform.Find("Canvas/Panel").gameObject;
            settingPanel.SetActive(false); // 默认隐藏设置面板
        }
        settingsButton.onClick.AddListener(ToggleSettingsPanel);
    }

    void HandleBackgroundMovement()
    {
        Vector3 newPosition = backgroundParent.position;

        // The branches are exclusive and checked in this order, so holding a movement key
        // suppresses the Shift and door toggles that frame. The background moves opposite to the
        // key: at 2.5 units per second and 60 fps, holding left shifts it right by about 0.04
        // units per frame, so the player appears to walk left.
        if (Input.GetKey(leftKey) && doorController.canMoveLeft)
        {
            newPosition += Vector3.right * backgroundMoveSpeed * Time.deltaTime; 
        }
        else if (Input.GetKey(rightKey) && doorController.canMoveRight)
        {
            newPosition += Vector3.left * backgroundMoveSpeed * Time.deltaTime; 
        }
        else if (Input.GetKeyDown(KeyCode.LeftShift) && doorController.canswitch)
        {
            // onback picks the direction: when it is false, Shift lowers the background 7 units,
            // shows background2name's text and sets onback to true, so the next Shift raises it
            // back.
            if (doorController.onback)
            {
                newPosition += new Vector3(0f, 7.0f, 0f);
                StartCoroutine(ShowFloorText(Localization.T(background1name), 5f));
            }
            else if (!doorController.onback)
            {
                newPosition += new Vector3(0f, -7.0f, 0f);
                StartCoroutine(ShowFloorText(Localization.T(background2name), 5f));
            }
            doorController.onback = !doorController.onback; // 切换状态
        }
        else if (Input.GetKeyDown(SettingsManager.instance.GetKey("OpenDoor")) && doorController.caninside)
        {
            // The door uses a 14-unit step and its own inside flag, so the Shift and door offsets
            // are tracked separately on battledect.
            if (doorController.inside)
            {
                newPosition += new Vector3(0f, 14.0f, 0f);
                StartCoroutine(ShowFloorText(Localization.T(background1name), 5f));
            }
            else
            {
                newPosition += new Vector3(0f, -14.0f, 0f);
                StartCoroutine(ShowFloorText(Localization.T(background2name), 5f));
            }
            doorController.inside = !doorController.inside; // 切换状态
        }

        backgroundParent.position = newPosition;
    }

    void HandleCharacterAnimation()
    {
        // While the ultimate runs, all attack, jump and movement animation is skipped, which also
        // blocks a second Q press until UltimateUnlockAfter clears the flag.
        if (isInUltimate)
        {
            return; 
        }

        if (Input.GetKeyDown(SettingsManager.instance.GetKey("Attack")) && !isAttacking)
        {
            // The three named weapons play basicAttack and any other name plays
            // attackAnimationName; the weapon name also selects the combo below.
            string weapon = doorController.equippedWeaponName;

            switch (weapon)
            {
                case "小铲子":
                    PlayAnimations("basicAttack"); 
                    break;
                case "量子光剑":
                    PlayAnimations("basicAttack");
                    break;
                case "水果刀":
                    PlayAnimations("basicAttack");
                    break;
                default:
                    PlayAnimations(attackAnimationName); // 默认攻击动画
                    break;
            }

            isAttacking = true;
            attackTimer = 0f;

            comboCount++;
            if (comboCount >= maxComboCount)
            {
                PlayWeaponComboSkill(weapon); 
                comboCount = 0;
            }

            // Returning here skips the cooldown count and the icon update for this frame.
            return;
        }

        // For example, a health ratio of 0.5 allows the ultimate, while 0.7 keeps it unavailable
        // and hides its icon.
        float hpPercent = playerHealthManager != null ? playerHealthManager.GetHealthPercent() : 1f;
        if (Input.GetKeyDown(KeyCode.Q) && canUseQSkill && hpPercent <= 0.6f)
        {
            isInUltimate = true;
            PlayAnimations(qSkillAnimationName);
            ultimateFlashEffect.PlayUltimateEffect();
            StartCoroutine(StartQCooldown());
            StartCoroutine(StartInvincibility());
            StartCoroutine(UltimateUnlockAfter(4f)); 
            qSkillIcon.gameObject.SetActive(false);
        }



        // The cooldown advances only on frames that reach this point, so frames spent in the
        // ultimate and the frame of an attack press are not counted.
        if (!canUseQSkill)
        {
            qCooldownTimer += Time.deltaTime;
            if (qCooldownTimer >= qCooldown)
            {
                canUseQSkill = true;
                qCooldownTimer = 0f;
            }
        }

        qSkillIcon.gameObject.SetActive(canUseQSkill && hpPercent <= 0.6f); // 根据冷却状态控制图标显示

        // While attacking, jump and movement input is ignored; after 0.2 seconds the character
        // returns to walk if a direction is held, and otherwise to the default animation.
        if (isAttacking)
        {
            attackTimer += Time.deltaTime;

            if (attackTimer > attackDuration)
            {
                isAttacking = false; 
                attackTimer = 0f;

                if (Input.GetKey(leftKey) || Input.GetKey(rightKey))
                {
                    PlayAnimation(walkAnimationIndex);
                }
                else
                {
                    PlayAnimations(defaultAnimationName); 
                }
            }
            return; 
        }

        // A jump lasts jumpAnimationDuration. Pressing down during it cancels straight into the
        // Down clip; otherwise walk or idle resumes after 1.2 seconds.
        if (Input.GetKeyDown(upKey) && !isJumping)
        {
            PlayAnimations(highJumpAnimationName); 
            isJumping = true;
            jumpTimer = 0f;
        }
        else if (isJumping)
        {
            if (Input.GetKeyDown(downKey))
            {
                isJumping = false;
                jumpTimer = 0;
                PlayAnimation(downAnimationIndex); 
                return;
            }

            jumpTimer += Time.deltaTime;

            if (jumpTimer > jumpAnimationDuration) 
            {
                isJumping = false; 
                jumpTimer = 0f;

                if (Input.GetKey(leftKey) || Input.GetKey(rightKey))
                {
                    PlayAnimation(walkAnimationIndex);
                }
                else
                {
                    PlayAnimations(defaultAnimationName); 
                }
            }
            return; 
        }
        else if (Input.GetKey(downKey))
        {
            PlayAnimationIfNotPlaying(downAnimationIndex);
        }
        else if (Input.GetKey(leftKey))
        {
            PlayAnimationIfNotPlaying(walkAnimationIndex);
            if (isFacingRight)
            {
                Flip();
            }
        }
        else if (Input.GetKey(rightKey))
        {
            PlayAnimationIfNotPlaying(walkAnimationIndex);
            if (!isFacingRight)
            {
                Flip();
            }
        }
        else
        {
            PlayAnimationIfNotPlaying(0);
        }
    }

    /// <summary>
    /// Plays a state by name on every character and skips any that are already in it, so the clip
    /// is not restarted; PlayAnimation below always restarts from time 0 instead.
    /// </summary>
    void PlayAnimations(string animationName)
    {
        foreach (var character in characters)
        {
            if (character.GetCurrentAnimatorStateInfo(0).IsName(animationName))
            {
                continue;
            }

            character.Play(animationName);
        }
    }

    void PlayAnimation(int animationIndex)
    {
        foreach (var character in characters)
        {
            // The index must lie within each controller's clip list, and the clip name must match
            // a state on layer 0.
            string animationName = character.runtimeAnimatorController.animationClips[animationIndex].name;
            character.Play(animationName, 0, 0f);
        }
    }

    void PlayAnimationIfNotPlaying(int animationIndex)
    {
        // Only the first character is checked, so all characters are assumed to be in the same
        // state.
        if (characters[0].GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash(characters[0].runtimeAnimatorController.animationClips[animationIndex].name))
        {
            return; 
        }

        PlayAnimation(animationIndex);
    }

    private void Flip()
    {
        // Mirrors every character by negating its x scale and keeps isFacingRight in step with
        // that shared orientation.
        isFacingRight = !isFacingRight;
        foreach (var character in characters)
        {
            Vector3 scale = character.transform.localScale;
            scale.x *= -1;
            character.transform.localScale = scale;
        }
    }

    private void DisableUIPanels()
    {
        foreach (var panel in uiPanelsToDisable)
        {
            panel.interactable = false;
            panel.blocksRaycasts = false;
        }
        // Before the battle starts, only the item selection panel accepts input.
        itemSelectionPanel.interactable = true;
        itemSelectionPanel.blocksRaycasts = true;
    }

    private void OnStartBattle()
    {
        // Unlocks scrolling, hides item selection and starts the companions and the countdown; any
        // companion manager that was not found is skipped.
        EnableUIPanels();
        doorController.canMoveLeft = true;
        doorController.canMoveRight = true;
        itemSelectionPanel.interactable = false;
        itemSelectionPanel.blocksRaycasts = false;
        itemSelectionPanelObj.SetActive(false);
        if (maids != null)
        {
            maids.EnableMovement();
        }
        if (fans != null)
        {
            fans.EnableMovement();
        }
        if (wolf != null)
        {
            wolf.EnableMovement();
        }
        countdownTimer.StartCountdown();
        
    }

    private void EnableUIPanels()
    {
        foreach (var panel in uiPanelsToDisable)
        {
            panel.interactable = true;
            panel.blocksRaycasts = true;
        }
    }

    public void PlayErrorAnimation()
    {
        if (isInUltimate)
        {
            return; 
        }

        // Each character plays the hit light reaction from the start, unless it is in the high
        // jump or in the Down clip's state, which is labelled Slide here.
        for (int i = 0; i < characters.Length; i++)
        {
            AnimatorStateInfo stateInfo = characters[i].GetCurrentAnimatorStateInfo(0); 

            string currentPlayingAnimationName = 
                stateInfo.IsName(highJumpAnimationName) ? highJumpAnimationName :
                stateInfo.shortNameHash == Animator.StringToHash(characters[i].runtimeAnimatorController.animationClips[downAnimationIndex].name) ? "Slide" :
                "";

            if (currentPlayingAnimationName != highJumpAnimationName && currentPlayingAnimationName != "Slide" )
            {
                characters[i].Play("hit light", 0, 0f);
            }
        }
    }

    private void PlayWeaponComboSkill(string weapon)
    {
        switch (weapon)
        {
            case "小铲子":
                PlayAnimations("ShovelCombo");
                break;
            case "量子光剑":
                PlayAnimations("QuantumCombo");
                TriggerSkill();
                break;
            case "水果刀":
                PlayAnimations("FruitKnifeCombo");
                break;
            default:
                PlayAnimations("DefaultCombo"); 
                break;
        }
    }

    private IEnumerator StartQCooldown()
    {
        // The coroutine runs synchronously up to its yield, so the skill becomes unavailable the
        // moment it starts; the 30-second count itself happens in HandleCharacterAnimation.
        canUseQSkill = false;
        qCooldownTimer = 0f;
        yield return null; // 保持协程结构一致
    }


    private void TriggerSkill()
    {
        // 在执行技能时实时生成随机点
        List<GameObject> spawnedSwords = new List<GameObject>(); // 用来存储生成的剑
        // GenerateRandomPoints fills randomPoints, which the loop reads right after; each point
        // object only holds a position and is destroyed once its sword is placed.
        GenerateRandomPoints(4); // 生成4个随机点（确保与目标数量一致）

        // 遍历随机点数组，生成剑并放置到每个随机点
        foreach (Transform point in randomPoints)
        {
            // 生成剑并保存生成的实例
            GameObject sword = Instantiate(swordPrefab, point.position, Quaternion.identity);
            spawnedSwords.Add(sword);  // 将生成的剑保存到列表中
            Destroy(point.gameObject); // 随机点用完即销毁
        }

        // 启动协程来处理延迟绘制和销毁
        StartCoroutine(DrawSwordLines(spawnedSwords, 0.5f));
    }


    private IEnumerator DrawSwordLines(List<GameObject> swords, float delay)
    {
        // 等待第一个延期时间
        yield return new WaitForSeconds(delay);

        // 确保有合法的 lineRenderer 和剑对象
        if (lineRenderer == null)
        {
            yield break;
        }

        if (swords == null || swords.Count == 0)
        {
            yield break;
        }

        // 更新LineRenderer的位置数目为剑的数量
        lineRenderer.positionCount = swords.Count;

        // 设置线条位置
        for (int i = 0; i < swords.Count; i++)
        {
            if (swords[i] != null)
            {
                // The order of the swords sets the line order, so with four swords the line runs
                // from sword 0 to 1 to 2 to 3.
                lineRenderer.SetPosition(i, swords[i].transform.position);  // 绘制当前剑的位置
            }
        }

        lineRenderer.enabled = true;  // 启用LineRenderer显示线条

        // 根据剩余时间等待剑停留时间
        yield return new WaitForSeconds(swordDisplayTime);

        // 对相邻剑位置执行伤害检测
        for (int i = 0; i < swords.Count - 1; i++)
        {
            // Only consecutive pairs are tested, so four swords give three segments, and the last
            // sword is not joined back to the first.
            Vector3 start = swords[i].transform.position;
            Vector3 end = swords[i + 1].transform.position;

            // 执行连线检测
            RaycastHit2D[] hits = Physics2D.LinecastAll(start, end);

            // 遍历所有检测结果
            foreach (var hit in hits)
            {
                // LinecastAll returns every collider crossed, so an enemy crossed by more than one
                // segment, or one with several tagged colliders, takes damage once per hit.
                if (hit.collider.CompareTag("enemy"))
                {
                    HealthManager enemyHealth = hit.collider.GetComponentInParent<HealthManager>();

                    if (enemyHealth != null)
                    {
                        // Objects whose name contains this text take 30 damage per hit, and all
                        // other enemies take 5.
                        if (enemyHealth.gameObject.name.Contains("001 maid 1 Character"))
                        {
                            enemyHealth.TakeDamage(30);  // 敌人掉30血
                        }
                        else
                        {
                            enemyHealth.TakeDamage(5);  // 敌人掉5血
                        }
                    }
                }
            }
        }

        // 销毁剑物体
        foreach (var sword in swords)
        {
            Destroy(sword);
        }

        // 禁用LineRenderer，隐藏线条
        lineRenderer.positionCount = 0;

        lineRenderer.enabled = false;
    }



    private void GenerateRandomPoints(int pointCount)
    {
        // 确保玩家对象已经存在
        if (playerTransform == null)
        {
            // Without a player, the method returns and leaves the existing array in place.
            Debug.LogError("playerTransform is not assigned!");
            return;
        }

        // 创建随机点数组
        randomPoints = new Transform[pointCount];

        for (int i = 0; i < pointCount; i++)
        {
            // 创建一个空的物体用于存储随机点
            GameObject pointObject = new GameObject($"RandomPoint{i + 1}");
            pointObject.transform.position = GetRandomPositionAroundPlayer(); // 获取玩家周围的随机点
            randomPoints[i] = pointObject.transform; // 将随机点物体存储到数组中
        }
    }

    private Vector3 GetRandomPositionAroundPlayer()
    {
        Vector3 center = playerTransform.position; // 获取玩家的位置
        // The final angle spans -45 to 405 degrees, so any direction is possible, and the final
        // distance falls between 0.4 and 4.8 units.
        float baseAngle = UnityEngine.Random.Range(0f, 360f);  // 设置随机角度增量
        float angleOffset = UnityEngine.Random.Range(-45f, 45f); // 在±45度范围内随机生成角度偏移
        float angle = baseAngle + angleOffset; // 最终角度是基础角度与随机偏移角度之和

        float baseDistance = UnityEngine.Random.Range(1.2f, 4f); // 基础随机距离
        float distanceOffset = UnityEngine.Random.Range(-0.8f, 0.8f); // 随机偏移
        float distance = baseDistance + distanceOffset; // 最终剑的距离是基础距离与偏移的和

        // 计算随即点位置
        Vector3 position = new Vector3(
            Mathf.Cos(angle * Mathf.Deg2Rad) * distance,
            Mathf.Sin(angle * Mathf.Deg2Rad) * distance,
            0
        );

        // 进一步在玩家头顶添加偏移
        position.y += UnityEngine.Random.Range(0.8f, 2.2f);  // 将Y轴坐标设置为略高于玩家的位置（调整头顶高度）

        // For example, an angle of 90, a distance of 2 and a lift of 1.5 give an offset of about
        // (0, 3.5, 0) from the player.
        return center + position; // 返回最终位置
    }

    private void UpdateFacing()
    {
        if (Input.GetKey(leftKey) && isFacingRight)
        {
            Flip();
        }
        else if (Input.GetKey(rightKey) && !isFacingRight)
        {
            Flip();
        }
    }

    private IEnumerator StartInvincibility()
    {
        // Invincibility is read only through IsPlayerInvincible and lasts 5 seconds, one second
        // longer than the ultimate's input lock.
        isInvincible = true;
        yield return new WaitForSeconds(invincibleDuration);
        isInvincible = false;
    }

    public bool IsPlayerInvincible()
    {
        return isInvincible;
    }

    private IEnumerator UltimateUnlockAfter(float duration)
    {
        yield return new WaitForSeconds(duration);
        isInUltimate = false;
    }

    public void ToggleSettingsPanel()
    {
        if (settingPanel != null)
        {
            bool isActive = settingPanel.activeSelf;
            settingPanel.SetActive(!isActive);
        }
    }
    IEnumerator ShowFloorText(string text, float duration = 5f)
    {
        // Shows the given text for duration seconds, then hides the label.
        floorText.text = text;
        floorText.gameObject.SetActive(true);
        yield return new WaitForSeconds(duration);
        floorText.gameObject.SetActive(false);
    }

    private bool IsLeftBlocked()
    {
        // Casts 0.5 units from the player against the Wall layer only, and any hit counts as
        // blocked.
        RaycastHit2D hit = Physics2D.Raycast(playerTransform.position, Vector2.left, 0.5f, LayerMask.GetMask("Wall"));
        return hit.collider != null;
    }

    private bool IsRightBlocked()
    {
        RaycastHit2D hit = Physics2D.Raycast(playerTransform.position, Vector2.right, 0.5f, LayerMask.GetMask("Wall"));
        return hit.collider != null;
    }

    private void AutoBindQSkillButton()
    {
        if (qSkillIcon == null)
        {
            // Falls back to an object named qicon when no icon is assigned in the inspector.
            GameObject iconObj = GameObject.Find("qicon"); 
            if (iconObj != null)
            {
                qSkillIcon = iconObj.GetComponent<Image>();
            }
        }

        if (qSkillIcon == null)
        {
            Debug.LogError("找不到 qicon 或者缺少 Image 组件！");
            return;
        }

        Button btn = qSkillIcon.GetComponent<Button>();
        if (btn == null)
        {
            // A Button is added if missing so that clicking the icon calls OnQSkillButtonClick;
            // clearing the listeners first keeps repeated binding from adding duplicate handlers.
            btn = qSkillIcon.gameObject.AddComponent<Button>();
        }

        btn.transition = Selectable.Transition.None;
        btn.onClick.RemoveAllListeners(); 
        btn.onClick.AddListener(OnQSkillButtonClick); // 绑定点击事件
    }


    public void OnQSkillButtonClick()
    {
        float hpPercent = playerHealthManager != null ? playerHealthManager.GetHealthPercent() : 1f;

        // Same activation as the Q key, but it checks isInUltimate itself because clicks do not
        // pass through HandleCharacterAnimation's early return.
        if (canUseQSkill && hpPercent <= 0.6f && !isInUltimate)
        {
            isInUltimate = true;
            PlayAnimations(qSkillAnimationName);
            ultimateFlashEffect.PlayUltimateEffect();
            StartCoroutine(StartQCooldown());
            StartCoroutine(StartInvincibility());
            StartCoroutine(UltimateUnlockAfter(4f));
            qSkillIcon.gameObject.SetActive(false);
        }
        else
        {
            PlayErrorAnimation(); // 冷却中 / 血量过多 / 大招期间按，都播放错误动画
        }
    }

}
