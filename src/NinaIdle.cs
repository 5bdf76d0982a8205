/*
 * Drives an enemy that walks between two points, reverses every two seconds and mirrors its sprite
 * to face its direction. After a twelve-second grace period, a player landing on it from above
 * plays the die animation and destroys it. An EndTrigger contact replaces the end point's x.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NinaIdle : MonoBehaviour
{
    public float moveSpeed = 5f;
    public Vector3 startPosition;
    public Vector3 endPosition;
    public bool death;
    private bool movingToEnd = true;

    private Rigidbody2D rb;
    private Animator animator;

    private float flipTimer = 0f;
    private const float flipInterval = 2f;

    private bool triggersEnabled;  

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();

        // Both points left at zero count as unset; pinning them to the spawn position keeps the
        // enemy in place until an EndTrigger shifts endPosition.x.
        if (startPosition == Vector3.zero && endPosition == Vector3.zero)
        {
            startPosition = transform.position;
            endPosition = transform.position;
        }

        StartCoroutine(EnableTriggersAfterDelay(12f)); 
    }

    private IEnumerator EnableTriggersAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        triggersEnabled = true;  
    }

    private void FlipSprite()
    {
        // Positive x scale faces endPosition and negative faces startPosition; the scale is
        // negated only when it disagrees with the direction.
        if ((movingToEnd && transform.localScale.x < 0) || (!movingToEnd && transform.localScale.x > 0))
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    void Update()
    {
        if (death)
        {
            return;
        }

        flipTimer += Time.deltaTime;
        // Reversal is timed, not positional, so an endpoint is reached only if it lies within
        // moveSpeed×2 units, 10 at the default speed.
        if (flipTimer >= flipInterval)
        {
            movingToEnd = !movingToEnd;
            flipTimer = 0f;
        }

        float step = moveSpeed * Time.deltaTime;

        transform.position = Vector3.MoveTowards(transform.position, movingToEnd ? endPosition : startPosition, step);

        FlipSprite();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!triggersEnabled) return;  

        if (collision.gameObject.CompareTag("Player"))
        {
            // Stomp test: the enemy is below the player and the player is not moving upward.
            // Setting death stops Update's movement.
            if (transform.position.y < collision.transform.position.y && collision.attachedRigidbody.velocity.y <= 0)
            {
                death = true;
                animator.SetBool("die", true);

                StartCoroutine(DestroyAfterAnimation());
            }
        }
        else if (collision.gameObject.CompareTag("EndTrigger"))
        {
            
            endPosition.x = collision.transform.position.x;
        }
    }

    private IEnumerator DestroyAfterAnimation()
    {
        yield return new WaitForSeconds(0.2f); 
        Destroy(this.gameObject);
    }
}
