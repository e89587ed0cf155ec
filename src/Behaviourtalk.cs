/*
 * Makes a gravity-free Rigidbody2D hop on each left click. Update starts a timed jump and ends it
 * after jumpDuration, while FixedUpdate holds the body at an upward speed of jumpForce for as long
 * as the jump lasts. Ending the jump sends it downward at the same speed until it touches an
 * object tagged Floor, which stops it.
 */
using UnityEngine;

public class Behaviourtalk : MonoBehaviour
{
    public float jumpForce = 1f; 
    public float jumpDuration = 0.1f; 

    private bool isJumping;
    private float jumpTimer;
    private Rigidbody2D rb;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        // With no gravity, the body moves only by the velocities set in this class.
        rb.gravityScale = 0; // Turn off gravity to simulate floating
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0)) // Check if the left mouse button is pressed
        {
            // A click during a jump resets the timer, so the rise is extended rather than stacked.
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
            // Reassigned on every physics step, so contacts cannot slow the rise. With the
            // defaults the body climbs about 1 × 0.1 = 0.1 units.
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
        // This downward velocity is left in place until a Floor contact zeroes it.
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
            // StopJump has just set a downward velocity, so this line is what actually halts the
            // body.
            rb.velocity = Vector2.zero;
        }
    }
}
