/*
 * Controls an enemy group whose Animators all play the same clips. After EnableMovement, a
 * coroutine loops: follow target for followDuration or until within 1 unit, idle for stopDuration,
 * play the attack clip, cast a skill. The skill spawns four temporary points around the target,
 * puts a sword at each, then after 0.5 s draws a line through them and, after swordDisplayTime,
 * damages muniCharacter's HealthManager for each segment crossing a Player-tagged collider.
 * DisableMovement stops the loop, plays the lying-down clip and freezes the body.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class fansManager : MonoBehaviour, IDazeable
{
    public Animator[] characters; // 角色 Animator
    /// <summary>
    /// Indices into each controller's animationClips array; PlayAnimation plays the clip name found
    /// at that index.
    /// </summary>
    private int walkAnimationIndex = 22; // 行走动画索引
    private int hitAnimationIndex = 5; // 受击动画索引
    private int idleAnimationIndex = 0; // 站立动画索引
    private int lyingDownAnimationIndex = 7; // 躺下动画索引
    private bool isFacingRight = true; // 角色默认是否朝右
    public Transform target; // 跟随的目标
    public float walkSpeed = 20f; // 跟随速度
    public float followDuration = 3f; // 跟随持续时间
    public float stopDuration = 2f; // 停止持续时间

    private Rigidbody2D rb; // Rigidbody2D 组件
    /// <summary>
    /// Gates both the follow loop and skill damage; false until EnableMovement runs.
    /// </summary>
    private bool canMove = false; // 是否允许移动

    public GameObject swordPrefab; // 剑的预制件
    private bool canMoveLeft = true; // 是否允许向左移动
    private bool canMoveRight = true; // 是否允许向右移动
    public Transform[] randomPoints; // 剑的生成点

    public LineRenderer lineRenderer; // 用于绘制连线
    public float swordDisplayTime = 1f; // 剑存在时间

    public string attackAnimationName = "fanattack"; // 攻击动画名称
    private HealthManager HealthManager;

    private void Start()
    {
        // 获取 Rigidbody2D 组件
        rb = GetComponent<Rigidbody2D>();
        // Zero gravity keeps the body from falling; following moves transform.position directly,
        // not through velocity.
        rb.gravityScale = 0; // 设置重力为 0，防止角色下坠

        // The damage receiver is found by object name muniCharacter, independent of the target
        // field.
        this.HealthManager = GameObject.Find("muniCharacter").GetComponent<HealthManager>();
        
        // 确保 target 已分配
        if (target == null)
        {
            Debug.LogError("Target (Character1) not assigned in Inspector.");
        }
    }

    /// <summary>
    /// 启用主角的自由移动和跟随功能
    /// </summary>
    public void EnableMovement()
    {
        canMove = true; // 允许角色 fans 移动
        // The handle is kept so DisableMovement can stop this sequence.
        movementCoroutine = StartCoroutine(FollowAndSkillSequence());
    }

    /// <summary>
    /// 禁止主角的自由移动和跟随功能
    /// </summary>
    public IEnumerator DisableMovement()
    {
        // Clearing canMove first also makes any sword lines still pending skip damage.
        canMove = false; // 禁止角色移动
        
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
        
        // 立即停止移动和动画
        PlayAnimation(lyingDownAnimationIndex);
        rb.velocity = Vector2.zero; // 停止速度
        // FreezeAll locks both position and rotation of the body.
        rb.constraints = RigidbodyConstraints2D.FreezeAll; // 冻结位置
        yield return null; // 跳过一帧
    }

    private Coroutine movementCoroutine;
    private IEnumerator FollowAndSkillSequence()
    {
        // canMove is rechecked once per cycle; a cycle in progress is ended by StopCoroutine
        // instead.
        while (canMove)
        {
            // 跟随目标并播放相应动画
            yield return FollowTarget(followDuration);

            // 停止并播放相应动画
            PlayAnimation(idleAnimationIndex);
            yield return new WaitForSeconds(stopDuration);
            PlayAnimationname(attackAnimationName); // 播放攻击动画

            // 触发技能动画
            TriggerSkill();
            // Waits one second beyond the sword lifetime, so with defaults the lines (0.5 s delay
            // + 1 s display = 1.5 s) finish within this 2 s wait.
            yield return new WaitForSeconds(swordDisplayTime + 1f); // 等待剑显示时间
        }
    }

    private IEnumerator FollowTarget(float duration)
    {
        float elapsedTime = 0f;
        PlayAnimation(walkAnimationIndex); // 播放行走动画

        while (elapsedTime < duration && canMove)
        {
            // 目标方向
            Vector3 direction = target.position - transform.position;
            // Within 1 unit the follow ends early; the sequence still goes on to idle and attack.
            if (direction.magnitude < 1f) // 如果接近目标则停止移动
            {
                rb.velocity = Vector2.zero; // 使用新属性
                PlayAnimation(idleAnimationIndex);
                yield break;
            }

            // 翻转逻辑
            if ((direction.x > 0 && !isFacingRight) || (direction.x < 0 && isFacingRight))
            {
                Flip();
            }

            // 平滑移动到目标
            Vector3 newPosition = transform.position + direction.normalized * walkSpeed * Time.deltaTime;
            transform.position = new Vector3(newPosition.x, transform.position.y, transform.position.z);

            elapsedTime += Time.deltaTime;
            yield return null; // 等待下一帧
        }

        PlayAnimation(idleAnimationIndex); // 播放站立动画
    }

    private void TriggerSkill()
    {
        List<GameObject> swords = new List<GameObject>();

        // 生成 4 个随机点
        GenerateRandomPoints(4);

        // randomPoints holds four freshly created points each cast, and each point object is
        // destroyed once its sword is placed.
        foreach (Transform point in randomPoints)
        {
            // 检查生成点是否为空
            if (point == null)
            {
                Debug.LogError("One of the random points is null!");
            }

            // 在这些点生成剑
            GameObject sword = Instantiate(swordPrefab, point.position, Quaternion.identity);
            swords.Add(sword);
            Destroy(point.gameObject); // 随机点用完即销毁
        }

        // Lines and damage run in a separate coroutine that the sequence's wait covers.
        StartCoroutine(DrawSwordLines(swords, 0.5f)); // 等待 0.5 秒
    }

    private IEnumerator DrawSwordLines(List<GameObject> swords, float delay)
    {
        yield return new WaitForSeconds(delay); // 等待动画完成

        // 检查 LineRenderer 和 swords 列表
        if (lineRenderer == null)
        {
            Debug.LogError("LineRenderer is not assigned!");
            yield break;
        }

        if (swords == null || swords.Count == 0)
        {
            Debug.LogError("Swords list is empty, cannot draw lines!");
            yield break;
        }

        // 创建剑位置数组
        lineRenderer.positionCount = swords.Count;

        // 设置线段的点
        for (int i = 0; i < swords.Count; i++)
        {
            // 确保剑对象存在
            if (swords[i] != null)
            {
                // Points follow spawn order, giving an open path sword 1→2→3→4 with no segment
                // back to the first.
                lineRenderer.SetPosition(i, swords[i].transform.position);
            }
            else
            {
                Debug.LogError($"Sword at index {i} is null.");
            }
        }

        // 显示连线
        lineRenderer.enabled = true;

        // 等待剑存在时间
        yield return new WaitForSeconds(swordDisplayTime);

        // 检测线段上是否有角色
        for (int i = 0; i < swords.Count - 1; i++)
        {
            // Four swords give three segments; each Player-tagged collider hit on a segment costs
            // 3 health, so a player crossed by two segments takes two hits, subject to
            // TakeDamage's own checks.
            Vector3 start = swords[i].transform.position;
            Vector3 end = swords[i + 1].transform.position;

            RaycastHit2D[] hits = Physics2D.LinecastAll(start, end); // 检查线段上是否有碰撞
            foreach (RaycastHit2D hit in hits)
            {
                // 已倒下（canMove 为 false）时连线不再伤人
                if (canMove && hit.collider.CompareTag("Player"))
                {
                    Debug.Log("Player takes damage from skill.");
                    // 在这里调用角色受击逻辑
                    this.HealthManager.TakeDamage(3);
                }
            }
        }

        // 销毁剑对象
        foreach (GameObject sword in swords)
        {
            Destroy(sword);
        }

        // 清空连线
        lineRenderer.positionCount = 0;
        // Resetting the count and disabling hides the line until the next skill.
        lineRenderer.enabled = false;
    }

    private void PlayAnimation(int animationIndex)
    {
        foreach (var character in characters)
        {
            // Takes the clip name at the index in the controller and plays the state of that name
            // on layer 0 from its first frame.
            string animationName = character.runtimeAnimatorController.animationClips[animationIndex].name;
            character.Play(animationName, 0, 0f); // 从第 0 帧开始播放
        }
    }

    private void PlayAnimationname(string animName)
    {
        foreach (var character in characters)
        {
            character.Play(animName, 0, 0f);
        }
    }

    private void Flip()
    {
        isFacingRight = !isFacingRight;
        foreach (var character in characters)
        {
            Vector3 scale = character.transform.localScale;
            // Negating x scale mirrors each character whatever its current sign.
            scale.x *= -1;
            character.transform.localScale = scale;
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only plays the hit clip; this method changes no health.
        if (collision.gameObject.CompareTag("PlayerWeapon")) // 检测武器碰撞
        {
            Debug.Log("Fans受到攻击");
            PlayAnimation(hitAnimationIndex); // 播放受击动画
        }
    }

    /// <summary>
    /// 在角色周围生成随机点
    /// </summary>
    /// <param name="pointCount">生成点的数量</param>

    private void GenerateRandomPoints(int pointCount)
    {
        if (target == null)
        {
            Debug.LogError("Target (Character1) is not assigned!");
            return;
        }

        // A new array each call; TriggerSkill has already destroyed the previous point objects.
        randomPoints = new Transform[pointCount];

        for (int i = 0; i < pointCount; i++)
        {
            // 创建一个随机点 GameObject
            GameObject point = new GameObject($"RandomPoint{i + 1}");
            point.transform.position = GetRandomPositionAroundPlayer();
            randomPoints[i] = point.transform;
        }
    }

    /// <summary>
    /// 获取角色周围的随机位置
    /// </summary>
    /// <returns>随机生成的位置</returns>

    private Vector3 GetRandomPositionAroundPlayer()
    {
        if (target == null)
        {
            Debug.LogError("Target (Character1) is not assigned!");
            return Vector3.zero; // 默认返回原点
        }

        Vector3 center = target.position;

        // 随机半径和角度范围
        float angle = UnityEngine.Random.Range(0, 360f); // 随机角度范围
        float radius = UnityEngine.Random.Range(1f, 3.5f); // 随机半径范围

        // 随机点位置（绕角色的圆）
        Vector3 offset = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0) * radius;

        // 在原有位置基础上增加一个高度偏移量
        float heightOffset = 1.5f; // 可以根据需要调整偏移量
        offset.y += heightOffset;

        // 返回最终的随机位置
        return center + offset;
    }

}
