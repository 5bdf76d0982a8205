using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// Records each attempt at a level for train.py: every value gets a file of its own in
/// Application.dataPath, a line an attempt, so that line i of every file belongs to attempt i.
/// </summary>
public class DataRecorder : MonoBehaviour
{
    public float averageWidths;
    public float averageHeights;
    public int RectNumber;
    public float minPrefabDistance;
    public int numGoodPrefabs;
    public int numBadPrefabs;
    public float averageDistanceGood;
    public float averageDistanceBad;
    public int PathfindingObstacles;
    public int numberOfEnemies;
    public int MinX;
    public int MaxX;
    public int MinY;
    public int MaxY;
    public int NumAttempts;

    private int cherriesCollected;
    private int melonsCollected;
    private float closestGoodDistance;
    private float closestBadDistance;

    public void OnPlayerAttemptStart()
    {
        cherriesCollected = 0;
        melonsCollected = 0;
        closestGoodDistance = float.PositiveInfinity;
        closestBadDistance = float.PositiveInfinity;
    }

    public void CollectCherry()
    {
        cherriesCollected++;
    }

    public void CollectMelon()
    {
        melonsCollected++;
    }

    public void UpdateDistancesFromPlayer(Vector3 playerPosition)
    {
        closestGoodDistance = Mathf.Min(closestGoodDistance, ClosestDistance(playerPosition, "Cherry", "Melon"));
        closestBadDistance = Mathf.Min(closestBadDistance, ClosestDistance(playerPosition, "Trap"));
    }

    public void OnEndTriggerReached()
    {
        RecordAttempt(1);
    }

    public void OnPlayerDeath()
    {
        RecordAttempt(0);
    }

    private float ClosestDistance(Vector3 position, params string[] tags)
    {
        float closest = float.PositiveInfinity;
        foreach (string tag in tags)
        {
            foreach (GameObject target in GameObject.FindGameObjectsWithTag(tag))
            {
                closest = Mathf.Min(closest, Vector3.Distance(position, target.transform.position));
            }
        }
        return closest;
    }

    private void RecordAttempt(int endTriggerReached)
    {
        SaveValue("averageWidths", averageWidths);
        SaveValue("averageHeights", averageHeights);
        SaveValue("RectNumber", RectNumber);
        SaveValue("minPrefabDistance", minPrefabDistance);
        SaveValue("numGoodPrefabs", numGoodPrefabs);
        SaveValue("numBadPrefabs", numBadPrefabs);
        SaveValue("averageDistanceGood", averageDistanceGood);
        SaveValue("averageDistanceBad", averageDistanceBad);
        SaveValue("PathfindingObstacles", PathfindingObstacles);
        SaveValue("numberOfEnemies", numberOfEnemies);
        SaveValue("MinX", MinX);
        SaveValue("MaxX", MaxX);
        SaveValue("MinY", MinY);
        SaveValue("MaxY", MaxY);
        SaveValue("NumAttempts", NumAttempts);
        SaveValue("EndTriggerReached", endTriggerReached);
        SaveValue("cherriesCollected", cherriesCollected);
        SaveValue("melonsCollected", melonsCollected);
        SaveValue("closestGoodDistance", closestGoodDistance);
        SaveValue("closestBadDistance", closestBadDistance);

        OnPlayerAttemptStart();
    }

    private void SaveValue(string valueName, float value)
    {
        string filePath = Path.Combine(Application.dataPath, valueName + ".txt");
        File.AppendAllText(filePath, value.ToString(CultureInfo.InvariantCulture) + "\n");
    }
}
