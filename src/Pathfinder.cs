using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Finds a path through the empty cells from the player to the end and puts obstacles along it.
/// </summary>
public class Pathfinder : MonoBehaviour
{
    public Tilemap tilemap;
    public GameObject obstaclePrefab;
    public int boundsMargin = 3;

    private List<GameObject> placedObstacles = new List<GameObject>();

    public void TriggerPathfinding(int obstacles)
    {
        foreach (GameObject obstacle in placedObstacles)
        {
            Destroy(obstacle);
        }
        placedObstacles.Clear();

        GameObject end = GameObject.FindWithTag("EndTrigger");
        if (end == null)
        {
            Debug.LogError("[Pathfinder] No object tagged EndTrigger.");
            return;
        }

        List<Vector3Int> path = FindPath(tilemap.WorldToCell(transform.position), tilemap.WorldToCell(end.transform.position));
        if (path == null)
        {
            Debug.LogError("[Pathfinder] No path from the player to the end.");
            return;
        }

        // Spread evenly along the path, leaving out its first and last cells.
        for (int i = 1; i <= obstacles; i++)
        {
            Vector3Int cell = path[i * (path.Count - 1) / (obstacles + 1)];
            placedObstacles.Add(Instantiate(obstaclePrefab, tilemap.GetCellCenterWorld(cell), Quaternion.identity));
        }
    }

    // Breadth-first search over the empty cells within the tiles' bounds widened by boundsMargin.
    private List<Vector3Int> FindPath(Vector3Int start, Vector3Int goal)
    {
        BoundsInt bounds = tilemap.cellBounds;
        int xMin = bounds.xMin - boundsMargin;
        int xMax = bounds.xMax + boundsMargin;
        int yMin = bounds.yMin - boundsMargin;
        int yMax = bounds.yMax + boundsMargin;
        Vector3Int[] steps = { new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0) };

        Dictionary<Vector3Int, Vector3Int> cameFrom = new Dictionary<Vector3Int, Vector3Int> { [start] = start };
        Queue<Vector3Int> frontier = new Queue<Vector3Int>();
        frontier.Enqueue(start);
        while (frontier.Count > 0)
        {
            Vector3Int current = frontier.Dequeue();
            if (current == goal)
            {
                List<Vector3Int> path = new List<Vector3Int> { goal };
                while (current != start)
                {
                    current = cameFrom[current];
                    path.Insert(0, current);
                }
                return path;
            }
            foreach (Vector3Int step in steps)
            {
                Vector3Int next = current + step;
                if (next.x >= xMin && next.x < xMax && next.y >= yMin && next.y < yMax && !tilemap.HasTile(next) && !cameFrom.ContainsKey(next))
                {
                    cameFrom[next] = current;
                    frontier.Enqueue(next);
                }
            }
        }
        return null;
    }
}
