/*
 * Handles 2D collision-enter events for this object without taking any action.
 */
using UnityEngine;

public class PlayerCollision : MonoBehaviour
{
    void OnCollisionEnter2D(Collision2D collision)
    {
        
    }
}
