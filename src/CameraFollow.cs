/*
 * Each physics step, the camera moves a fixed fraction, smoothSpeed, of the gap toward the target
 * plus offset. It then clamps x to [-2.7, 12.5] and y to [5, 10] and keeps its own z.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public Transform target;
    public float smoothSpeed = 0.125f;
    public Vector3 offset;
    public float zoomSpeed = 1f;
    public float maxZoom = 6.5f;
    public float minZoom = 7.5f;

    private Camera cam; 

    private float minX = -2.7f; 
    private float maxX = 12.5f; 
    private float minY = 5f; 
    private float maxY = 10f;

    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void FixedUpdate()
    {
        Vector3 desiredPosition = target.position + offset;
        Vector3 smoothedPosition = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed);

        smoothedPosition.x = Mathf.Clamp(smoothedPosition.x, minX, maxX); 
        smoothedPosition.y = Mathf.Clamp(smoothedPosition.y, minY, maxY);

        transform.position = new Vector3(smoothedPosition.x, smoothedPosition.y, transform.position.z);

        // Keeps the orthographic size between 6.5 and 7.5, whatever other code sets it.
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, maxZoom, minZoom);
    }
}
