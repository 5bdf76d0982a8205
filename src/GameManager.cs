/*
 * Writes the four level counters to PlayerPrefs under fixed keys, then calls Save so they are
 * written to disk and persist across sessions.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    private int cherryCount;
    private int melonCount;
    private int killCount;
    private int deathCount;

    private void SaveLevelData()
    {
        PlayerPrefs.SetInt("CherryCount", cherryCount);
        PlayerPrefs.SetInt("MelonCount", melonCount);
        PlayerPrefs.SetInt("KillCount", killCount);
        PlayerPrefs.SetInt("DeathCount", deathCount);
        PlayerPrefs.Save();
    }
}
