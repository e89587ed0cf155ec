/*
 * Handles one character's reactions: a hit animation when a trigger tagged PlayerWeapon enters,
 * and a lying-down state that plays a clip, sets the Animator's dead bool and freezes the
 * Rigidbody2D. Clips are chosen by their position in the controller's clip list and played by
 * name. Start puts a character whose dead bool is already set straight into the lying state.
 */
using UnityEngine;

public class MaidController : MonoBehaviour
{
    public Animator animator;
    public Rigidbody2D rb;

    /// <summary>
    /// These are positions in runtimeAnimatorController.animationClips, not state names. Reordering
    /// the clips in the controller changes which animation each index plays.
    /// </summary>
    private int idleAnimationIndex = 0;
    private int walkAnimationIndex = 22; 
    private int hitAnimationIndex = 5;
    private int lyingDownAnimationIndex = 7;

    public bool isDead = false;

    private maidManager maid;

    void Start()
    {
        
        if (animator == null)
        {
            animator = GetComponent<Animator>(); 
        }

     
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }

       
        // Looked up once; it stays null if no maidManager exists in the scene.
        maid = FindObjectOfType<maidManager>();  

      
        if (animator.GetBool("dead"))
        {
            PlayLieDown();
        }
    }


    void OnTriggerEnter2D(Collider2D collision)
    {
        
        if (collision.CompareTag("PlayerWeapon"))
        {
            Debug.Log(gameObject.name + " 被击中");

          
            // A character already marked dead keeps its lying pose instead of being interrupted by
            // the hit clip.
            if (!animator.GetBool("dead"))
            {
                
                PlayHit();
            }
        }
    }

    public void PlayHit()
    {
        string hitAnimationName = animator.runtimeAnimatorController.animationClips[hitAnimationIndex].name;
        // Plays the clip's name as a state on layer 0 from normalized time 0, so each new hit
        // restarts the clip.
        animator.Play(hitAnimationName, 0, 0f); 
    }

    public void PlayLieDown()
    {
        Debug.Log("我是谁：" + gameObject.name);

        if (animator != null)
        {
            animator.SetBool("dead", true);  
        }

        string lyingAnimationName = animator.runtimeAnimatorController.animationClips[lyingDownAnimationIndex].name;
        animator.Play(lyingAnimationName, 0, 0f); 

       
        rb.velocity = Vector2.zero;  
        // Freezing both position axes and rotation keeps the body from being pushed once it lies
        // down.
        rb.constraints = RigidbodyConstraints2D.FreezePosition | RigidbodyConstraints2D.FreezeRotation;  
    }

}
