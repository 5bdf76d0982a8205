/*
 * Patrols an enemy back and forth along x between startPosition and endPosition, flipping its
 * sprite to face the way it travels, and kills it when the player lands on it from above. Each
 * Update first snaps a position outside the span back to the nearer end, then reverses at an end,
 * then steps toward the current target with MoveTowards. If x does not change for more than three
 * seconds, the direction is reversed anyway. An EndTrigger contact moves endPosition.x to that
 * trigger's x.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyMovement : MonoBehaviour
{
    public Vector3 startPosition;
    public Vector3 endPosition;
    public float moveSpeed = 5f;
    private bool movingToEnd = true;
    public float range = 1f;
    public bool death = false;
    private Rigidbody2D rb;
    private Animator animator;
    private float stationaryTime = 0f;

    private GameObject startMarker;
    private GameObject endMarker;

    void Start()
    {
        animator = GetComponent<Animator>();
    }

    void FlipSprite()
    {
        // Flips only when facing and direction disagree, so repeated calls leave a correctly
        // facing sprite unchanged.
        if ((movingToEnd && transform.localScale.x < 0) || (!movingToEnd && transform.localScale.x > 0))
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    /// <summary>
    /// Rebuilds two red half-size spheres at the patrol ends, destroying the previous pair first so
    /// markers do not pile up.
    /// </summary>
    void UpdateMarkers()
    {
        if (startMarker != null)
            Destroy(startMarker);
        if (endMarker != null)
            Destroy(endMarker);

        startMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        startMarker.transform.position = startPosition;
        startMarker.GetComponent<Renderer>().material.color = Color.red; 
        startMarker.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f); 

        endMarker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        endMarker.transform.position = endPosition;
        endMarker.GetComponent<Renderer>().material.color = Color.red; 
        endMarker.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f); 
    }

    void Update()
    {
        if (death)
            return;

        // Example: with a start x of 0 and an end x of 10, an enemy at x 12 is nearer the end, so
        // it is placed at endPosition and heads back.
        if (transform.position.x < startPosition.x || transform.position.x > endPosition.x)
        {
            float distanceToStart = Mathf.Abs(transform.position.x - startPosition.x);
            float distanceToEnd = Mathf.Abs(transform.position.x - endPosition.x);
            if (distanceToStart < distanceToEnd)
            {
                transform.position = startPosition;
                movingToEnd = true;
            }
            else
            {
                transform.position = endPosition;
                movingToEnd = false;
            }
            stationaryTime = 0;
            FlipSprite();
        }

        float previousX = transform.position.x;

        // At an end, ClampMagnitude caps the offset from each end point at range, so the enemy is
        // placed within range of the nearer end and turned to head away from it.
        if ((movingToEnd && transform.position.x >= endPosition.x) || (!movingToEnd && transform.position.x <= startPosition.x))
        {
            Vector3 startBoundary = Vector3.ClampMagnitude(transform.position - startPosition, range) + startPosition;
            Vector3 endBoundary = Vector3.ClampMagnitude(transform.position - endPosition, range) + endPosition;
            float distanceToStart = Vector3.Distance(transform.position, startBoundary);
            float distanceToEnd = Vector3.Distance(transform.position, endBoundary);

            if (distanceToStart < distanceToEnd)
            {
                transform.position = startBoundary;
                movingToEnd = true;
            }
            else
            {
                transform.position = endBoundary;
                movingToEnd = false;
            }
            FlipSprite();
        }

        float step = moveSpeed * Time.deltaTime;
        transform.position = Vector3.MoveTowards(transform.position, movingToEnd ? endPosition : startPosition, step);

        // An enemy whose x stays put counts the time, and after three seconds it turns around.
        if (Mathf.Approximately(previousX, transform.position.x))
        {
            stationaryTime += Time.deltaTime;
            if (stationaryTime > 3f)
            {
                movingToEnd = !movingToEnd;
                stationaryTime = 0f;
                FlipSprite();
            }
        }
        else
        {
            stationaryTime = 0f;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            // A stomp needs the enemy below the player and the player not rising, so side contacts
            // do nothing here.
            if (transform.position.y < collision.transform.position.y && collision.attachedRigidbody.velocity.y <= 0)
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
        yield return new WaitForSeconds(0.1f);
        Destroy(gameObject);
    }
}
