/*
 * Applies the same click-triggered hop to a gravity-free Rigidbody2D as Behaviourtalk, and a Floor
 * contact stops it. It also tracks contact with objects tagged leftdoor and rightdoor: touching
 * one clears canMoveLeft or canMoveRight, and leaving it sets the flag back to true.
 */
using UnityEngine;

public class DoorController : MonoBehaviour
{
    public float jumpForce = 1f;
    public float jumpDuration = 0.1f;
    public Transform backgroundParent;
    /// <summary>
    /// True until a leftdoor contact begins. If two leftdoor objects are touched, leaving either
    /// one sets it back to true.
    /// </summary>
    public bool canMoveLeft = true; // 新增变量，确定是否可以向左移动
    public bool canMoveRight = true; // 新增变量，确定是否可以向右移动

    private bool isJumping;
    private float jumpTimer;
    private Rigidbody2D rb;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        // With no gravity, only the velocities set here move the body.
        rb.gravityScale = 0; // Turn off gravity to simulate floating
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0)) // Check if the left mouse button is pressed
        {
            // Clicking again mid-jump resets the timer and lengthens the rise.
            StartJump();
        }

        if (isJumping)
        {
            jumpTimer += Time.deltaTime;
            if (jumpTimer >= jumpDuration)
            {
                StopJump();
            }
        }
    }

    void FixedUpdate()
    {
        if (isJumping)
        {
            // Reasserted on every physics step, so contacts do not slow the climb.
            rb.velocity = Vector2.up * jumpForce;
        }
    }

    private void StartJump()
    {
        isJumping = true;
        jumpTimer = 0;
    }

    private void StopJump()
    {
        isJumping = false;
        jumpTimer = 0;
        // The body keeps this downward velocity until a Floor contact clears it.
        rb.velocity = Vector2.down * jumpForce; // Start falling
    }

    private void EndJump()
    {
        isJumping = false;
        rb.velocity = Vector2.zero; // Stop at downward position
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Floor"))
        {
            Debug.Log("Player collision detected");
            StopJump();
            // Needed after StopJump, which has just set a downward velocity.
            rb.velocity = Vector2.zero;
        }

        if (collision.gameObject.CompareTag("leftdoor"))
        {
            Debug.Log("Player collision detected");
            // A door contact checks no turn and does not stop the hop.
            canMoveLeft = false;
        }

        if (collision.gameObject.CompareTag("rightdoor"))
        {
            Debug.Log("Player collision detected");
            canMoveRight = false;
        }

    }

    void OnCollisionExit2D(Collision2D collision)
    {
        // Exit restores the flag whatever else is still touching.
        if (collision.gameObject.CompareTag("leftdoor"))
        {
            canMoveLeft = true; // 允许向左移动
        }
        if (collision.gameObject.CompareTag("rightdoor"))
        {
            canMoveRight = true; // 允许向右移动
        }
    }
}
