/*
 * Keeps a single GameData that survives scene loads, and later copies destroy themselves in Awake,
 * so DeathCount persists.
 */
using UnityEngine;

public class GameData : MonoBehaviour
{
    public static GameData Instance { get; private set; }

    public int DeathCount { get; set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
