/*
 * Fills a mapWidth by mapHeight grid with randomly chosen platform, obstacle or enemy prefabs at
 * integer positions. The choice uses thresholds in aiParameters, which Start sets before
 * generating and UpdateAIParameters can later shift.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    public int mapWidth;
    public int mapHeight;
    public GameObject[] platformPrefabs;
    public GameObject[] obstaclePrefabs;
    public GameObject[] enemyPrefabs;
    
    private float[] aiParameters;

    void Start()
    {
        InitializeEnvironment();
        GenerateMap();
    }

    private void InitializeEnvironment()
    {
        aiParameters = new float[10];
        aiParameters[0] = 0.5f;
        aiParameters[1] = 0.3f;
        aiParameters[2] = 0.2f;
    }

    public void GenerateMap()
    {
        List<GameObject> generatedObjects = new List<GameObject>();

        for (int x = 0; x < mapWidth; x++)
        {
            for (int y = 0; y < mapHeight; y++)
            {
                GameObject obj = DecidePlacement(x, y);
                if (obj != null)
                {
                    GameObject instantiatedObject = Instantiate(obj, new Vector3(x, y, 0), Quaternion.identity);
                    generatedObjects.Add(instantiatedObject);
                }
            }
        }
    }

    private GameObject DecidePlacement(int x, int y)
    {
        // Each branch draws a fresh Random.value, so the chances chain: platform 0.5, obstacle
        // 0.5×0.3=0.15, enemy 0.5×0.7×0.2=0.07, and an empty cell 0.28. A chosen category's prefab
        // array must be non-empty, or indexing it throws.
        if (Random.value < aiParameters[0])
        {
            return platformPrefabs[Random.Range(0, platformPrefabs.Length)];
        }
        else if (Random.value < aiParameters[1])
        {
            return obstaclePrefabs[Random.Range(0, obstaclePrefabs.Length)];
        }
        else if (Random.value < aiParameters[2])
        {
            return enemyPrefabs[Random.Range(0, enemyPrefabs.Length)];
        }
        return null;
    }

    public void UpdateAIParameters(float reward, float penalty)
    {
        for (int i = 0; i < aiParameters.Length; i++)
        {
            // Shifts every threshold by reward minus penalty. For example, 0.2 and 0.1 raise the
            // platform chance to 0.6, and any threshold above 1 makes its branch always win.
            aiParameters[i] += (reward - penalty);
        }
    }
}
