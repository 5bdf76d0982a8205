using UnityEngine;

/// <summary>
/// Carries no behaviour; the empty methods do nothing each frame.
/// </summary>
public class Collectibles : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
