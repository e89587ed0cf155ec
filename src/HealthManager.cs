/*
 * Tracks hit points for the player or an enemy, chosen by isPlayer, and drives the bar, text and
 * end-of-fight flow. Trigger callbacks turn weapon contacts into TakeDamage calls, gated by a
 * cooldown that Update counts down; the player side checks BattleManager invincibility, the enemy
 * side requires BattleManager.isAttacking and gets damage by weapon sprite name. At zero health, a
 * mutienemy object plays a maid lie-down; otherwise a popup shows, affection is awarded once per
 * victory scene through PlayerPrefs, and a scene loads. A non-player mutienemy object also mirrors
 * the nearest enemy's health into its bar.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;

public class HealthManager : MonoBehaviour
{
    public int maxHealth = 100; // 最大血量
    public int currentHealth;  // 当前血量
    public Slider healthBar;    // 血条UI
    public TextMeshProUGUI healthText; // 血量文本
    public int damageAmount;    // 该角色受到伤害
    public string defeatScene;  // 血量为0时跳转场景
    public string victoryScene; // 击败敌人时跳转场景
    public bool isPlayer;

    public GameObject nextlevelPanel; //跳转提示框
    private ScreenFlash screenFlash; //屏幕闪烁
    public Sprite defeatImage; // 打败的图片
    public Sprite victoryImage; // 胜利的图片
    public Image playerStatusIcon; //玩家状态图标
    public Image enemyIcon; //使敌人血量条显示
    public Sprite dangerStatusIcon; //player血量低于60，身体状态改变
    private maidManager maid; // 女仆控制
    private fansManager fans; // fans 控制
    private WeaponDamageManager WeaponDamage; // 调用武器伤害管理类
    private BattleManager BattleManager; // 调用BattleManager类
    public GameObject hairEar;
    private bool earShown = false;

    public bool mutienemy;
    private Transform player; // 玩家对象（用于距离判断）

    /// <summary>
    /// Seconds left before another hit is accepted; armed with the player or enemy cooldown when a
    /// hit registers.
    /// </summary>
    private float hitTimer = 0f;
    private float playerHitCooldown = 0.6f;
    private float enemyHitCooldown = 0.4f;

    public float enemyUIRefreshRate = 0.2f;
    public float maxDisplayDistance = 10f;

    void Start()
    {
        currentHealth = maxHealth;  // 初始化血量并更新UI
        // maxValue is set before value because the Slider clamps value into its current range.
        healthBar.maxValue = maxHealth;
        healthBar.value = currentHealth;  // 确保进度条最大值是当前血量
        UpdateHealthText();
        nextlevelPanel.SetActive(false);// 确保"next-level"初始时是隐藏的

        screenFlash = FindObjectOfType<ScreenFlash>();// 查找场景中的 ScreenFlash 组件
        maid = FindObjectOfType<maidManager>();
        fans = FindObjectOfType<fansManager>();
        WeaponDamage = FindObjectOfType<WeaponDamageManager>();
        BattleManager = FindObjectOfType<BattleManager>();
        
        // Null when no object has the Player tag; the shared enemy UI loop then skips its update
        // each tick.
        player = GameObject.FindGameObjectWithTag("Player")?.transform;
        if (hairEar != null)
        {
            hairEar.SetActive(false);
        }
        
        // 共享UI逻辑启动条件：只有非玩家、且开启了 mutienemy
        if (!isPlayer && mutienemy)
        {
            StartCoroutine(UpdateSharedEnemyUI());
        }
    }

    void Update()
    {
        // With playerHitCooldown 0.6, further hits are ignored until about 0.6 s of frame time has
        // passed.
        if (hitTimer > 0f)
            hitTimer -= Time.deltaTime;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // The player is hurt on entry by objects tagged weapon, using the fixed damageAmount; the
        // cooldown is armed before the invincibility check, so a blocked hit still blocks further
        // hits for 0.6 s.
        if (isPlayer && collision.CompareTag("weapon"))
        {
            if (hitTimer > 0f) return; // 冷却中，不处理

            hitTimer = playerHitCooldown;

            Debug.Log("玩家被女仆击中");

            if (BattleManager.IsPlayerInvincible())
            {
                Debug.Log("角色无敌，伤害无效");
                return;
            }

            TakeDamage(damageAmount);
        }
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // Enemies take damage while a PlayerWeapon stays inside their trigger, but only during
        // BattleManager's attack window and at most once per 0.4 s.
        if (!isPlayer && collision.CompareTag("PlayerWeapon"))
        {
            if (!BattleManager.isAttacking) return;
            if (hitTimer > 0f) return;

            hitTimer = enemyHitCooldown;

            SpriteRenderer sr = collision.GetComponent<SpriteRenderer>();
            if (sr != null)
            {
                // The weapon sprite's name is the key passed to WeaponDamageManager for the damage
                // amount.
                string weaponName = sr.sprite.name;
                int damage = WeaponDamage.GetWeaponDamage(weaponName);
                TakeDamage(damage);
            }
        }
    }

    // 扣除血量
    public void TakeDamage(int damage)
    {
        if (currentHealth <= 0) return; // 已倒下，不再重复处理
        // Example: 10 health hit for 25 becomes -15, then is clamped to 0 below.
        currentHealth -= damage;
        currentHealth = Mathf.Max(currentHealth, 0); // 确保血量不小于0
        healthBar.value = currentHealth; // 同步血量
        UpdateHealthText();
        // This runs on every hit at or below 60 while still standing, not once: three such hits
        // flash three times and add 3 to weapon damage; only the ear is shown just once.
        if (currentHealth <= 60 & isPlayer)
        {
            screenFlash.TriggerFlash(); //屏幕闪烁
            
            // 只在第一次低血量时激活耳朵图片
            if (!earShown)
            {
                if (hairEar != null)
                {
                    hairEar.SetActive(true);
                }
                earShown = true;
            }
            
            // 然后判断玩家状态图片是否存在
            if (playerStatusIcon != null)
            {
                playerStatusIcon.sprite = dangerStatusIcon; //更换状态
            }
            
            if (WeaponDamage != null)
            {
                WeaponDamage.IncreaseWeaponDamage(1); // 低血量时数值变化
            }
        }

        // With mutienemy set, this object's MaidController plays the lie-down and no popup or
        // scene load happens here.
        if (currentHealth <= 0)  // 血量为0时跳转场景
        {
            if (mutienemy)
            {
                var mc = GetComponent<MaidController>();
                mc.PlayLieDown(); // 播女仆倒地，不弹框
            }
            else
            {
                // Both the player and a single enemy end up here; the coroutine branches on
                // isPlayer for message and destination.
                StartCoroutine(ShowPopupAndLoadScene(2f)); // 玩家死亡逻辑，弹框，跳转场景
            }
        }
    }

    // 增加血量
    public void Heal(int amount)
    {
        // Does nothing on enemies; the result is capped at maxHealth, e.g. 90 + 25 gives 100.
        if (isPlayer) // 确保仅玩家可以恢复HP
        {
            currentHealth += amount;
            currentHealth = Mathf.Min(currentHealth, maxHealth); // 确保血量不超过上限
            healthBar.value = currentHealth; // 同步血量
            UpdateHealthText();
        }
    }

    // 更新血量文本
    private void UpdateHealthText()
    {
        // Shows current over max, e.g. "45/100".
        healthText.text = currentHealth.ToString() + "/" + maxHealth.ToString(); // 更新血量文本显示
    }

    // 弹出"next-level"并倒计时后跳转场景

    private IEnumerator ShowPopupAndLoadScene(float time)
    {
        // 激活弹框
        nextlevelPanel.SetActive(true);

        // 获取TextMeshProUGUI组件
        TextMeshProUGUI popupText = nextlevelPanel.GetComponentInChildren<TextMeshProUGUI>(true); // 也改成TextMeshProUGUI组件

        // 设置弹框文本
        if (isPlayer)
        {
            popupText.text = Localization.T("ui.next.defeat");
        }
        else
        {
            // On an enemy defeat the maid and fans are frozen; their DisableMovement coroutines
            // are started on this component, not on theirs.
            if (maid != null)
            {
                StartCoroutine(maid.DisableMovement());
            }

            if (fans != null)
            {
                StartCoroutine(fans.DisableMovement());
            }
            popupText.text = Localization.T("ui.next.success");
        }

        // 等待时间
        yield return new WaitForSeconds(time);

        // 隐藏弹框
        nextlevelPanel.SetActive(false);

        // 跳转场景
        if (isPlayer)
        {
            SceneManager.LoadScene(defeatScene);
        }
        else
        {
            // 获取当前战斗是否已经执行过好感度添加的PlayerPrefs Key
            string affectionAddedKey = "affectionAddedFor" + victoryScene;

            // 从PlayerPrefs读取Key值，如果Key不存在或者值为0，才执行好感度添加操作
            if (!PlayerPrefs.HasKey(affectionAddedKey) || PlayerPrefs.GetInt(affectionAddedKey) == 0)
            {
                // 根据场景增加对应角色好感度
                if (victoryScene == "Scene3-3")
                {
                    // Victory scene Scene3-3 adds 10 to both stored yuluo and xingxia affection
                    // (default 0), e.g. 20 and 0 become 30 and 10; the flag keyed
                    // "affectionAddedFor" + victoryScene stops a replayed win from adding again.
                    int yuluoAffection = PlayerPrefs.GetInt("yuluoAffection", 0);
                    int xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection", 0);
                    yuluoAffection += 10;
                    xingxiaAffection += 10;
                    PlayerPrefs.SetInt("yuluoAffection", yuluoAffection);
                    PlayerPrefs.SetInt("xingxiaAffection", xingxiaAffection);

                    // 标记为已添加好感度
                    PlayerPrefs.SetInt(affectionAddedKey, 1);
                    // Save writes the new values and the flag to disk before the scene loads.
                    PlayerPrefs.Save();

                    Debug.Log("当前雨落好感度: " + yuluoAffection);
                    Debug.Log("当前星夏好感度: " + xingxiaAffection);
                }
                else
                {
                    // Any other victory scene awards 10 to yeyi affection instead.
                    int yeyiAffection = PlayerPrefs.GetInt("yeyiAffection", 0);
                    yeyiAffection += 10;
                    PlayerPrefs.SetInt("yeyiAffection", yeyiAffection);

                    // 标记为已添加好感度
                    PlayerPrefs.SetInt(affectionAddedKey, 1);
                    PlayerPrefs.Save();

                    Debug.Log("当前夜翊好感度: " + yeyiAffection);
                }
            }
            else
            {
                // Flag already set: the stored values are only read back for logging, nothing
                // changes.
                Debug.Log("好感度已增加过，未再次增加。");
                // 读取当前好感度并打印
                int yuluoAffection = PlayerPrefs.GetInt("yuluoAffection", 0);
                int xingxiaAffection = PlayerPrefs.GetInt("xingxiaAffection", 0);
                int yeyiAffection = PlayerPrefs.GetInt("yeyiAffection", 0);

                Debug.Log("当前雨落好感度: " + yuluoAffection);
                Debug.Log("当前星夏好感度: " + xingxiaAffection);
                Debug.Log("当前夜翊好感度: " + yeyiAffection);
            }

            // 跳转场景
            SceneManager.LoadScene(victoryScene);
        }
    }

    /// <summary>
    /// Fraction of health left, 0 to 1; the float cast avoids integer division, e.g. 45/100 gives
    /// 0.45 rather than 0.
    /// </summary>
    public float GetHealthPercent()
    {
        return (float)currentHealth / maxHealth;
    }

    public int GetMaxHealth()
    {
        return maxHealth;
    }

    /// <summary>
    /// Loops for the object's lifetime: each tick it finds every object tagged enemy, picks the one
    /// nearest the player within maxDisplayDistance, and shows that enemy's health in this bar and
    /// text, hiding bar, text and enemyIcon when none qualifies.
    /// </summary>
    private IEnumerator UpdateSharedEnemyUI()
    {
        while (true)
        {
            if (!isPlayer && healthBar != null && healthText != null && player != null)
            {
                // The search repeats every tick, so enemies spawned or destroyed later are
                // reflected.
                GameObject[] enemies = GameObject.FindGameObjectsWithTag("enemy");
                HealthManager closestEnemy = null;
                float closestDistance = float.MaxValue;

                foreach (GameObject enemy in enemies)
                {
                    // Distance is measured in the 2D plane; e.g. enemies at 4 and 12 units with a
                    // limit of 10 pick the first, and the second alone hides the bar.
                    float dist = Vector2.Distance(enemy.transform.position, player.position);
                    if (dist < closestDistance && dist <= maxDisplayDistance)
                    {
                        closestEnemy = enemy.GetComponent<HealthManager>();
                        closestDistance = dist;
                    }
                }

                if (closestEnemy != null)
                {
                    healthBar.gameObject.SetActive(true);
                    healthText.gameObject.SetActive(true);
                    enemyIcon.gameObject.SetActive(true);
                    // Numbers come from the chosen enemy's HealthManager, not from this object's
                    // own health.
                    healthBar.maxValue = closestEnemy.maxHealth;
                    healthBar.value = closestEnemy.currentHealth;
                    healthText.text = string.Format("{0}/{1}", closestEnemy.currentHealth, closestEnemy.maxHealth);
                }
                else
                {
                    // 没有找到任何敌人或超出范围
                    healthBar.gameObject.SetActive(false);
                    healthText.gameObject.SetActive(false);
                    enemyIcon.gameObject.SetActive(false);
                }
            }

            // The wait runs whether or not the update happened, keeping one pass per
            // enemyUIRefreshRate seconds.
            yield return new WaitForSeconds(enemyUIRefreshRate);
        }
    }



}
