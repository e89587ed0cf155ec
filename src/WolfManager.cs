/*
 * Drives a boss enemy made of several Animators that share one Rigidbody2D. A looping coroutine
 * idles, turns toward the target, winds up and leaps toward it in an arc, and after a set number
 * of leaps plays an ultimate that opens with a shaking portrait. EnableMovement starts the loop,
 * and DisableMovement stops it, cancels any leap and freezes the body in a knocked-down pose. The
 * isFlying and isUltimate flags are set by the loop and read by OnTriggerEnter2D to decide how a
 * weapon hit is handled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class WolfManager : MonoBehaviour , IDazeable
{
    /// <summary>
    /// Every Animator here gets the same CrossFade, speed change and horizontal flip, so together
    /// they act as one figure.
    /// </summary>
    public Animator[] characters;
    public Image ultimatePortraitImage;
    /// <summary>
    /// True while the ultimate plays; weapon hits are ignored during that time.
    /// </summary>
    bool isUltimate = false;
    /// <summary>
    /// Leaps since the last ultimate; it goes back to 0 each time it reaches attacksBeforeUltimate.
    /// </summary>
    int attackCount = 0;
    
    public string idleAnimationName = "idleT";
    public string flyAttackAnimationName = "flyattack";
    public string hitAnimationName = "hit light";
    public string preAttackAnimationName = "wolfAttack";
    
    public Transform target;                  
    public float knockbackForce = 5f;         

    private bool isFacingRight = true;
    private Rigidbody2D rb;
    private Vector3 startPosition;
    private bool canMove = false;
    private Coroutine flyCoroutine;
    private bool isFlying;
    /// <summary>
    /// Resting height taken in Start; a hit outside a leap snaps the wolf back to it.
    /// </summary>
    private float groundY;
    public string ultimateAnimationName = "wolfult";
    
    public string lyingDownAnimationIndex = "knockdown";
    
    /// <summary>
    /// With 6, the sixth completed leap starts the ultimate; a value of 1 or less starts it after
    /// every leap.
    /// </summary>
    public int attacksBeforeUltimate = 6;

    private Coroutine movementCoroutine;
    
    void Start()
    {
        rb = GetComponent<Rigidbody2D>(); 
        // Gravity is off, so height changes only where the code sets transform.position.
        rb.gravityScale = 0;
        groundY = transform.position.y;
        if (target == null)
        {
            Debug.LogError("Target (Character1) not assigned in Inspector.");
        }

        // canMove starts false, so normally the loop begins only when EnableMovement is called.
        if (canMove)
        {
            movementCoroutine = StartCoroutine(WolfSisterRoutine());
        }
    }
    
    public void EnableMovement()
    {
        // canMove must be true first, because WolfSisterRoutine exits as soon as it reads false.
        canMove = true;
        movementCoroutine = StartCoroutine(WolfSisterRoutine());
    }
    
    /// <summary>
    /// As an iterator, none of this body runs unless the caller passes it to StartCoroutine.
    /// </summary>
    public IEnumerator DisableMovement()
    {
        canMove = false;
        
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
        // 飞扑和大招的状态一并结束，免得倒地后还在飞、受击被忽略或半速播放
        if (flyCoroutine != null)
        {
            StopCoroutine(flyCoroutine);
            flyCoroutine = null;
        }
        isFlying = false;
        isUltimate = false;
        foreach (var character in characters)
            character.speed = 1f;

        // Zero velocity plus FreezeAll keeps the knocked-down body from drifting or rotating.
        PlayAnimation(lyingDownAnimationIndex);
        rb.velocity = Vector2.zero;
        rb.constraints = RigidbodyConstraints2D.FreezeAll;
        yield return null;
    }
    
    /// <summary>
    /// Each pass idles 1s; with a target it then faces it, winds up 1s, leaps, and waits 2s, which
    /// covers the 0.7s leap. With no target a pass is just the 1s idle.
    /// </summary>
    IEnumerator WolfSisterRoutine()
    {
        while (canMove)
        {
            startPosition = transform.position;
            PlayAnimation(idleAnimationName);
            yield return new WaitForSeconds(1f);

            if (target != null)
            {
                FaceTarget();

                PlayAnimation(preAttackAnimationName);
                yield return new WaitForSeconds(1f);
                isFlying = true;
                flyCoroutine = StartCoroutine(FlyAttackTowardsTarget());
                yield return new WaitForSeconds(2f);
                // The leap lands 0.5 below the target's height, so this lift brings the wolf back
                // level: a target at y=1 gives a landing at 0.5, lifted to 1.0.
                transform.position = transform.position + new Vector3(0f, 0.5f, 0f);
                isFlying = false;
                attackCount++;
                if (attackCount >= attacksBeforeUltimate)
                {
                    attackCount = 0;
                    
                    // The ultimate is placed at the current x and 0.3 below the target's height;
                    // FreezePositionY then holds that height.
                    float newX = transform.position.x;
                    float newY = target.position.y;
                    transform.position = new Vector3(newX, newY - 0.3f, transform.position.z);
                    
                    // Half speed applies to all Animators through the portrait and the 3s ultimate
                    // animation.
                    foreach (var character in characters)
                        character.speed = 0.5f; 
                    isUltimate = true;
                    isFlying = false;
                    rb.velocity = Vector2.zero;
                    rb.constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionY;
                    yield return StartCoroutine(ShowUltimatePortrait(1.5f, 10f));
                    PlayAnimation(ultimateAnimationName);
                    yield return new WaitForSeconds(3f);
                    foreach (var character in characters)
                        character.speed = 1f; 
                    
                    isUltimate = false;
                    // Only rotation stays locked, which frees Y again for the next leaps.
                    rb.constraints = RigidbodyConstraints2D.FreezeRotation;
                }
                
            }
        }
    }

    IEnumerator FlyAttackTowardsTarget()
    {
        PlayAnimation(flyAttackAnimationName);

        float flyDuration = 0.7f;
        float elapsed = 0f;
        Vector3 startPosition = transform.position;
        // The landing point sits half a unit short of the target on the side the wolf faces:
        // facing right, it lands at target.x - 0.5.
        float side = isFacingRight ? -0.5f : 0.5f;          
        Vector3 targetPosition = new Vector3(target.position.x + side, target.position.y, target.position.z);
        float startY = startPosition.y;
        float peakY = startY + 2f;             
        float endY = targetPosition.y-0.5f;

        // t runs from 0 toward 1; for the first half y rises linearly to peakY, 2 units above the
        // start, and in the second half it falls to endY. At elapsed 0.35s, t is 0.5 and y is at
        // the peak.
        while (elapsed < flyDuration)
        {
            float t = elapsed / flyDuration;

            float x = Mathf.Lerp(startPosition.x, targetPosition.x, t);

            float y;
            if (t < 0.5f) 
            {
                float subT = t / 0.5f;
                y = Mathf.Lerp(startY, peakY, subT);
            }
            else
            {
                float subT = (t - 0.5f) / 0.5f;
                y = Mathf.Lerp(peakY, endY, subT);
            }

            transform.position = new Vector3(x, y, transform.position.z);

            elapsed += Time.deltaTime;
            yield return null;
        }

        // The loop stops before t reaches 1, so this sets the exact landing point.
        transform.position = new Vector3(targetPosition.x, endY, transform.position.z);
    }
    
    /// <summary>
    /// Fade-in and fade-out take 0.3s each and the hold gets the rest: a duration of 1.5 gives a
    /// 0.9s hold, and a duration under 0.6 skips the hold loop.
    /// </summary>
    public IEnumerator ShowUltimatePortrait(float duration = 1.5f, float shakeIntensity = 10f)
    {
        ultimatePortraitImage.color = new Color(1, 1, 1, 0);

        float fadeInTime = 0.3f;
        float fadeOutTime = 0.3f;
        float holdTime = duration - fadeInTime - fadeOutTime;

        // Each shake offset is taken from this saved position, and it is restored afterwards, so
        // the offsets never add up.
        Vector3 originalPosition = ultimatePortraitImage.rectTransform.anchoredPosition;

        float t = 0f;
        while (t < fadeInTime)
        {
            float alpha = Mathf.Lerp(0f, 1f, t / fadeInTime);
            ultimatePortraitImage.color = new Color(1, 1, 1, alpha);

            float offsetX = Random.Range(-1f, 1f) * shakeIntensity;
            float offsetY = Random.Range(-1f, 1f) * shakeIntensity;
            ultimatePortraitImage.rectTransform.anchoredPosition = originalPosition + new Vector3(offsetX, offsetY, 0);

            t += Time.deltaTime;
            yield return null;
        }

        ultimatePortraitImage.color = new Color(1, 1, 1, 1);
        ultimatePortraitImage.rectTransform.anchoredPosition = originalPosition;

        float holdT = 0f;
        while (holdT < holdTime)
        {
            float offsetX = Random.Range(-1f, 1f) * shakeIntensity;
            float offsetY = Random.Range(-1f, 1f) * shakeIntensity;
            ultimatePortraitImage.rectTransform.anchoredPosition = originalPosition + new Vector3(offsetX, offsetY, 0);
            holdT += Time.deltaTime;
            yield return null;
        }

        t = 0f;
        while (t < fadeOutTime)
        {
            float alpha = Mathf.Lerp(1f, 0f, t / fadeOutTime);
            ultimatePortraitImage.color = new Color(1, 1, 1, alpha);

            // The shake is half as strong while fading out.
            float offsetX = Random.Range(-1f, 1f) * shakeIntensity * 0.5f;
            float offsetY = Random.Range(-1f, 1f) * shakeIntensity * 0.5f;
            ultimatePortraitImage.rectTransform.anchoredPosition = originalPosition + new Vector3(offsetX, offsetY, 0);

            t += Time.deltaTime;
            yield return null;
        }

        ultimatePortraitImage.color = new Color(1, 1, 1, 0);
        ultimatePortraitImage.rectTransform.anchoredPosition = originalPosition;
    }

    void PlayAnimation(string animName)
    {
        // Each Animator blends into the named state over 0.05s on layer 0.
        foreach (var character in characters)
            character.CrossFade(animName, 0.05f, 0);
    }

    void FaceTarget()
    {
        if (target == null) return;

        Vector3 directionToTarget = (target.position - transform.position);

        // When the target is exactly level in x, the facing is left unchanged.
        if ((directionToTarget.x > 0 && !isFacingRight) || (directionToTarget.x < 0 && isFacingRight))
        {
            Flip();
        }
    }

    void Flip()
    {
        // The facing flag and the sign of every Animator's x scale switch together; the root
        // transform is not mirrored.
        isFacingRight = !isFacingRight;
        foreach (var character in characters)
        {
            Vector3 scale = character.transform.localScale;
            scale.x *= -1;
            character.transform.localScale = scale;
        }
    }
    

    IEnumerator HandleHitReaction()
    {
        canMove = false;
        PlayAnimation(idleAnimationName);
        yield return new WaitForSeconds(2f);
        canMove = true;
        StartCoroutine(WolfSisterRoutine());
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("PlayerWeapon"))
        {
            Debug.Log("狼姐受到了攻击");
            // During the ultimate a hit does nothing beyond the log line; during a leap it also
            // leaves position and animation untouched.
            if(isUltimate)
                return;
            if (!isFlying)
            {
                transform.position = new Vector3(transform.position.x, groundY, transform.position.z);
                PlayAnimation(hitAnimationName);
            }
        }
    }
}
