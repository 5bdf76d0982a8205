/*
 * Moves the object back and forth between startPosition and endPosition at moveSpeed units per
 * second, reversing on x alone. An EndTrigger contact relocates the far endpoint.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour
{
    public float moveSpeed = 5f;
    public Vector3 startPosition;
    public Vector3 endPosition;
    private bool movingToEnd = true;

    void Start()
    {
    }

    void Update()
    {
        // Reversal compares only x, so it expects endPosition to lie right of startPosition; the
        // flip happens the frame after an endpoint is reached.
        if ((movingToEnd && transform.position.x >= endPosition.x) || (!movingToEnd && transform.position.x <= startPosition.x))
        {
            movingToEnd = !movingToEnd;
        }

        float step = moveSpeed * Time.deltaTime;
        transform.position = Vector3.MoveTowards(transform.position, movingToEnd ? endPosition : startPosition, step);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("EndTrigger"))
        {
            endPosition = collision.transform.position;
        }
    }
}
