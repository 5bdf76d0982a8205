/*
 * Drives an enemy that turns around every two seconds and launches a spikeball the way it then
 * faces, and that dies after four player contacts. Update accumulates time and, at each interval,
 * flips the sprite before throwing, so the throw direction comes from the freshly flipped scale.
 * Player trigger contacts are tallied on a counter component added in Start, and an EndTrigger
 * contact only rewrites endPosition.x.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BigEnemyMovement : MonoBehaviour
{
    public Vector3 startPosition;
    public Vector3 endPosition;
    public float moveSpeed = 3f;
    private bool movingToEnd = true;
    public float range = 1f;
    public bool death = false;
    private Rigidbody2D rb;
    private Animator animator;
    private float flipTimer;
    private const float flipInterval = 2;
    
    //spikeball
    public GameObject spikeballPrefab;
    public float launchForce = 550;
    public float launchOffset = 10;

    // collison tracker
    private EnemyCollisionCounter collisionCounter;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        // The counter is added at runtime, so each enemy starts counting from zero.
        collisionCounter = gameObject.AddComponent<EnemyCollisionCounter>();
    }

    void FlipSprite()
    {
        // Negating the x scale mirrors the sprite, and ThrowSpikeball reads the sign of this scale
        // as the facing direction.
        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    void Update()
    {
        // Once dead, the frog stops flipping and throwing during the short wait before it is
        // destroyed.
        if (death)
            return;

        flipTimer += Time.deltaTime;

        // The timer is reset to zero rather than reduced by the interval, so any time past two
        // seconds is dropped.
        if (flipTimer >= flipInterval)
        {
            FlipSprite();
            ThrowSpikeball();
            flipTimer = 0;
        }
    }

    void ThrowSpikeball()
    {
        if (spikeballPrefab != null)
        {
            // The spawn point sits launchOffset units toward the facing side: with a scale x of -1
            // and an offset of 10, it is 10 units to the left.
            Vector3 spawnPosition = transform.position + new Vector3(launchOffset * Mathf.Sign(transform.localScale.x), 0, 0);
            GameObject spikeballObj = Instantiate(spikeballPrefab, spawnPosition, Quaternion.identity);
            Rigidbody2D spikeballRb = spikeballObj.GetComponent<Rigidbody2D>();
            if (spikeballRb != null)
            {
                float direction = transform.localScale.x > 0 ? 1 : -1;
                // A single impulse sets the horizontal speed, and vertical motion is left to the
                // spikeball's own physics.
                spikeballRb.AddForce(new Vector2(launchForce * direction, 0), ForceMode2D.Impulse);
            }
        }
    }

    IEnumerator MoveSpikeball(GameObject spikeball, Vector3 targetPosition)
    {
        float elapsedTime = 0;
        float duration = 2;
        Vector3 startPosition = spikeball.transform.position;

        while (elapsedTime < duration)
        {
            // Interpolates from the starting point to the target over two seconds, so after 1
            // second the ball is halfway there.
            spikeball.transform.position = Vector3.Lerp(startPosition, targetPosition, elapsedTime / duration);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        Destroy(spikeball);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            collisionCounter.IncrementCounter();

            // Four contacts by the player, from any direction, set death and play the die animation
            // before the frog is removed.
            if (collisionCounter.CollisionCount >= 4)
            {
                death = true;
                animator.SetBool("die", true);
                StartCoroutine(DestroyAfterAnimation());
                return;
            }
        }
        else if (collision.gameObject.CompareTag("EndTrigger"))
        {
            endPosition.x = collision.transform.position.x;
        }
    }

    IEnumerator DestroyAfterAnimation()
    {
        // The 0.2 second wait gives the die animation time to start before the object is removed.
        yield return new WaitForSeconds(0.2f);
        Destroy(gameObject);
    }
}

public class EnemyCollisionCounter : MonoBehaviour
{
    /// <summary>
    /// Only IncrementCounter changes the count, so it never decreases.
    /// </summary>
    public int CollisionCount { get; private set; }

    public void IncrementCounter()
    {
        CollisionCount++;
    }
}
