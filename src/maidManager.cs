/*
 * Drives a group of animated characters as one wandering crowd. Every Animator in characters is
 * moved, flipped and animated together, while this object's Rigidbody2D and triggers supply the
 * door limits and hit detection. Movement starts only through EnableMovement, which restarts the
 * MovementAndActionsSequence loop. DisableMovement stops that loop, cancels pending action invokes
 * and leaves the group lying down and frozen. Characters whose Animator has a dead bool set to
 * true are skipped by animation, flipping and movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class maidManager : MonoBehaviour, IDazeable
{
    public Animator[] characters;  

    /// <summary>
    /// These are positions in each controller's animationClips array; the action clips use the raw
    /// positions 2 and 14.
    /// </summary>
    private int idleAnimationIndex = 0;
    private int walkAnimationIndex = 22; 
    private int hitAnimationIndex = 5;
    private int lyingDownAnimationIndex = 7;

    public float walkSpeed = 20f;
    public float randomMoveInterval = 3f;
    public Transform target; 

    private Rigidbody2D rb;
    private bool canMoveLeft = true;
    private bool canMoveRight = true;
    /// <summary>
    /// False at start, so Start never launches the loop; EnableMovement has to be called.
    /// </summary>
    private bool canMove = false; 
    private bool isFacingRight = true;

    private Coroutine movementCoroutine;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        // Gravity is off so the body doesn't fall; movement only ever changes x.
        rb.gravityScale = 0f;  

        if (target == null)
        {
            Debug.LogError("Target (Character1) not assigned in Inspector.");
        }

        if (canMove)
        {
            movementCoroutine = StartCoroutine(MovementAndActionsSequence()); 
        }
    }

    public void EnableMovement()
    {
        canMove = true;
        // Stopping any running loop first prevents two sequences from moving the characters at
        // once.
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine); 
        }
        movementCoroutine = StartCoroutine(MovementAndActionsSequence());  
    }

    /// <summary>
    /// As an iterator, its body runs only when a caller starts it as a coroutine or enumerates it.
    /// </summary>
    public IEnumerator DisableMovement()
    {
        canMove = false;
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
        // 取消 TriggerActions 排队的动作，免得覆盖躺下动画
        CancelInvoke();

        // Played after CancelInvoke so that a pending PlaySecondAction or PlayThirdAction cannot
        // replace the lying clip.
        PlayAnimation(lyingDownAnimationIndex); 
        rb.velocity = Vector2.zero;  
        rb.constraints = RigidbodyConstraints2D.FreezePosition | RigidbodyConstraints2D.FreezeRotation;  
        yield return null;  
    }

    void PlayAnimation(int animationIndex)
    {
        foreach (var animator in characters)
        {
            // HasParameter is checked first, so GetBool is only queried for a parameter the
            // controller declares. Animators without that parameter always play.
            if (!HasParameter(animator, "dead") || !animator.GetBool("dead")) 
            {
                string animationName = animator.runtimeAnimatorController.animationClips[animationIndex].name;
                animator.Play(animationName, 0, 0f);
            }
        }
    }

   
    void Flip()
    {
        isFacingRight = !isFacingRight;

        // 遍历所有角色，执行翻转
        foreach (var animator in characters)
        {
            // 只有在角色没有死亡时才进行翻转
            if (!HasParameter(animator, "dead") || !animator.GetBool("dead"))
            {
                Vector3 scale = animator.transform.localScale;
                scale.x *= -1; // 反转角色的x轴方向，实现翻转
                animator.transform.localScale = scale; // 应用翻转效果
            }
        }
    }
    /// <summary>
    /// One cycle: face a random way, walk for 1 s, idle for 1 s, step toward the target, play three
    /// timed action clips over a 4 s wait, then idle for randomMoveInterval. With the default of 3,
    /// that is about 9.1 s plus the move frames.
    /// </summary>
    IEnumerator MovementAndActionsSequence()
    {
        // Each pass picks right only when the random roll passes and right is open; otherwise it
        // picks left, even when left is blocked, in which case MoveCharacter moves nothing.
        while (canMove)
        {
            // 随机选择移动方向
            Vector3 direction = Random.value > 0.5f && canMoveRight ? Vector3.right : Vector3.left;

            // 判断当前位置并执行正确的翻转
            if ((direction == Vector3.right && !isFacingRight) || (direction == Vector3.left && isFacingRight))
            {
                Flip();  // 只有在需要切换方向时才翻转
            }

            // 播放走路动画
            PlayAnimation(walkAnimationIndex);
            yield return new WaitForSeconds(0.1f);  // 小延迟确保动画切换生效

            // 执行移动
            yield return MoveCharacter(direction, 1f);

            // 移动后播放待机动画
            PlayAnimation(idleAnimationIndex);
            yield return new WaitForSeconds(1f);  // 待机稍作停留

            // 移动向目标
            if (target != null)
            {
                // Starts its own 1 s move coroutine without waiting for it, so it runs alongside
                // the action clips below.
                MoveTowardsTarget();
            }

            // 执行其他动作（如攻击、互动等）
            TriggerActions();
            yield return new WaitForSeconds(4f);  // 等待动作完成

            // 停在这里，确保角色在任务完成后停止
            PlayAnimation(idleAnimationIndex);

            // 停顿一段时间，再继续下一轮
            yield return new WaitForSeconds(randomMoveInterval);
        }
    }


    IEnumerator MoveCharacter(Vector3 direction, float duration)
    {
        float elapsedTime = 0f;

        // canMove is checked every frame, so a separate move started by MoveTowardsTarget also
        // ends once movement is disabled.
        while (elapsedTime < duration && canMove)
        {
            foreach (var animator in characters)
            {
                // 只有在非死亡状态下移动角色
                if (!HasParameter(animator, "dead") || !animator.GetBool("dead"))
                {
                    // 如果当前方向是左，并且左边无法移动，跳过
                    if ((direction.x < 0 && !canMoveLeft) || (direction.x > 0 && !canMoveRight))
                    {
                        // The blocked check doesn't depend on the character, so the first living
                        // character breaks out of the foreach and none move this frame. The while
                        // loop still runs until duration ends.
                        break; // 如果无法移动，直接跳出当前方向的移动
                    }

                    // 只修改角色的 x 轴位置
                    Vector3 newPosition = animator.transform.position + direction * walkSpeed * Time.deltaTime;
                    animator.transform.position = new Vector3(newPosition.x, animator.transform.position.y, animator.transform.position.z);
                }
            }

            elapsedTime += Time.deltaTime;
            yield return null;
        }

    }

    void MoveTowardsTarget()
    {
        // Measured from this object, not from the characters, which are moved separately.
        Vector3 directionToTarget = target.position - transform.position;

        if (directionToTarget.x > 0 && !isFacingRight)
            Flip();
        else if (directionToTarget.x < 0 && isFacingRight)
            Flip();

        // Normalized, so only its x part moves the characters; a target 45° up and to the right
        // gives about 0.71 of walkSpeed.
        StartCoroutine(MoveCharacter(directionToTarget.normalized, 1f));
    }

    void TriggerActions()
    {
        PlayAnimation(2); 
        // Invoke schedules clips 14 and 2 by method name at 1 s and 2 s; DisableMovement's
        // CancelInvoke removes them.
        Invoke("PlaySecondAction", 1f);
        Invoke("PlayThirdAction", 2f);
    }

    void PlaySecondAction()
    {
        PlayAnimation(14);
    }

    void PlayThirdAction()
    {
        PlayAnimation(2);
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = true;  
        }

        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = true; 
        }
    }

    /// <summary>
    /// Stay sets the block on every physics step while this object overlaps a door, and
    /// OnTriggerExit2D clears it.
    /// </summary>
    void OnTriggerStay2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = false;  
        }

        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = false;  
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
      
        if (collision.gameObject.CompareTag("PlayerWeapon")) 
        {
            Debug.Log("女仆受到了攻击");

          
            // Plays the hit clip on every living character in the group at once.
            PlayAnimation(hitAnimationIndex); 

            
        }
    }

    private bool HasParameter(Animator animator, string paramName)
    {
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
            {
                return true;
            }
        }
        return false;
    }
}
