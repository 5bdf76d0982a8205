using UnityEngine;

public class BackgroundMover : MonoBehaviour
{
    public Transform player;
    private Vector3 lastPlayerPosition;
    private float distanceMoved;

    // Start is called before the first frame update
    void Start()
    {
        lastPlayerPosition = player.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Only the horizontal change since last frame is applied, so the background tracks the
        // player's x while its own y stays fixed.
        distanceMoved = (player.position.x - lastPlayerPosition.x);
        lastPlayerPosition = player.position;

        transform.position += new Vector3(distanceMoved, 0, 0);
    }
}
