using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Linq;
using System.IO;
public class BackupLevelGenerator : MonoBehaviour
{
    private bool loadFromJson;

    private string path;

    // This enum will represent your themes
    public enum ThemeType
    {
        /// <summary>
        /// The numeric order here is part of the save format, because JsonUtility writes enum
        /// fields as integers. Reordering or inserting members changes which theme an existing
        /// level file loads as, and SetTheme's 0..8 range relies on this order.
        /// </summary>
        Forest1,
        Forest2,
        Forest3,
        Snow1,
        Snow2,
        Snow3,
        Space1,
        Space2,
        Space3
    }
    private ThemeType currentThemeType = ThemeType.Space1;
    public GameObject[] prefabs; // Assign your prefabs in the Inspector
    public GameObject endPrefab; // Assign this in the Inspector
    public float radiusToCheckForBadPrefabs = 1f; // Radius within which to check for bad prefabs
    public Tilemap tilemap; // Assign this in the Inspector
    public TileBase[] tiles; // Add references to your tiles here in the Inspector
    public GameObject background; // Assign this in the Inspector
    public Sprite[] backgroundSprites; // Assign this in the Inspector

    public GameObject player; // Assign your player GameObject here in the Inspector

    public GameObject spikesPrefab; // Assuming you have a prefab for your spikes

    public GameObject pathfinder;

    public GameObject enemyPrefab;
    public GameObject enemyPrefabbig;
    public GameObject spacePlatformPrefab;
public GameObject snowPlatformPrefab;
public GameObject forestPlatformPrefab;

public TileBase foresttopEdgeTile;
public TileBase forestrightEdgeTile;
public TileBase forestleftEdgeTile;
public TileBase forestregularTile;

public TileBase spacetopEdgeTile;
public TileBase spacerightEdgeTile;
public TileBase spaceleftEdgeTile;
public TileBase spaceregularTile;

public TileBase snowtopEdgeTile;
public TileBase snowrightEdgeTile;
public TileBase snowleftEdgeTile;
public TileBase snowregularTile;

public AudioClip[] forestMusic;
public AudioClip[] snowMusic;
public AudioClip[] spaceMusic;

public Sprite[] forestBackgrounds;
public Sprite[] snowBackgrounds;
public Sprite[] spaceBackgrounds;

private List<Vector3Int> tilePositionsList = new List<Vector3Int>();
private int lastUsedBackgroundIndex = -1;
public int levelWidth = 20;
public int levelHeight = 10;

public enum TileType
{
    Regular,
    TopEdge,
    RightEdge,
    LeftEdge
}

private List<MovingPlatform> instantiatedPlatforms = new List<MovingPlatform>();
private float minPrefabDistance = 3f; // Minimum distance between prefabs

    // Number of rectangles to generate (range)
    int minRectangles = 7;
int maxRectangles = 10;

// Average width of all rectangles combined (ave(widths of all rectangles))
float targetAvgWidth = 3f;

// Average height of all rectangles combined (ave(heights of all rectangles))
float targetAvgHeight = 3f;

// Number of good and bad prefabs to place
int numGoodPrefabs = 5;
int numBadPrefabs = 1;

// Average distance between good and bad prefabs
float averageDistanceGood = 3f;
float averageDistanceBad = 2f;

int PathfindingObstacles = 1;

// Range for the start positions of the rectangles
int MinX = -10;
int MaxX = 10;
int MinY;
int MaxY = 4;

    // Class representing the level data
    [System.Serializable]
    public class LevelData
    {
        public int levelWidth;
        public int levelHeight;
        public int[] rectanglePositions;
        public int[] rectangleHeights;
        public int endPrefabXPosition; // New field for the x-position of the end prefab
        public TileType[] tileTypes; // New field for tile types
        public ThemeType levelTheme; // New field for level theme
        public Vector3[] prefabPositions;
        public int[] prefabTypes;
        public Vector3Int[] tilePositions; // Positions of tiles in the Tilemap
        public string[] tileBaseNames; // Names of the TileBase assets for each tile position
        public int[] rectangleWidths;
        public Pathfinder pathfinder;
        public int[] gapStartPositions;
        public Vector3[] spikePositions;
        public int backgroundIndex;
        public Vector3 enemyPosition;
        public Vector3 enemyStartPosition; // Start position for enemy movement
        public Vector3 enemyEndPosition; // End position for enemy movement
        public List<Vector3> enemyPositions;
        public List<int> enemyTypes;
        public List<string>enemyPrefabTypes;
        public List<Vector3>enemyStartPositions;
        public List<Vector3>enemyEndPositions;
        public Vector3[] platformStartPositions;
public Vector3[] platformEndPositions;
public int[] gapEndPositions;
public ThemeType themeType; // New field for level theme
    }


private string saveFilePath; // To store the path of the save file

    private void Start()
    {
        Debug.Log("Start method called");
        Debug.Log("loadFromJson is " + loadFromJson);
        // Start reads level.json through LoadLevel's path, while LoadLevelFromJson and SaveLevel
        // use level_new.json.
        saveFilePath = Application.persistentDataPath + "/level.json";

       if (loadFromJson)
    {
        Debug.Log ("From JSON ");
        LoadLevelFromJson();
    }
    else
    {
        Debug.Log("Generate called");
        GenerateLevel();
    }
    // The player is placed only after tiles exist, since its spot is found from the
    // leftmost-topmost tile.
    PlacePlayer();
    }
    void PlaceBackground()
{
    Sprite selectedBackground = null;

    // Adjust the background sprite based on the current theme type and variation
    switch (currentThemeType)
    {
        case ThemeType.Forest1: selectedBackground = forestBackgrounds[0]; break;
        case ThemeType.Forest2: selectedBackground = forestBackgrounds[1]; break;
        case ThemeType.Forest3: selectedBackground = forestBackgrounds[2]; break;
        case ThemeType.Space1: selectedBackground = spaceBackgrounds[0]; break;
        case ThemeType.Space2: selectedBackground = spaceBackgrounds[1]; break;
        case ThemeType.Space3: selectedBackground = spaceBackgrounds[2]; break;
        case ThemeType.Snow1: selectedBackground = snowBackgrounds[0]; break;
        case ThemeType.Snow2: selectedBackground = snowBackgrounds[1]; break;
        case ThemeType.Snow3: selectedBackground = snowBackgrounds[2]; break;
    }

    if (selectedBackground != null)
    {
        if (background != null)
        {
            background.GetComponent<SpriteRenderer>().sprite = selectedBackground;

            // Set the fixed position and scale
            background.transform.position = new Vector3(3.7f, 7.5f, 10f); // Center of the background
            background.transform.localScale = new Vector3(3f, 3f, 3f); // Scale as needed
        }
    }
    else
    {
        Debug.LogError("Background sprite not set for theme: " + currentThemeType);
    }
}

    /// <summary>
    /// Puts one themed moving platform at the middle of each gap that is wide enough. Each
    /// platform's travel endpoints are the first and last empty cells of its gap.
    /// </summary>
    void PlaceMovingPlatforms()
{
    // Detect gaps between the two tilemaps
    List<(Vector3Int startTile, Vector3Int endTile)> gaps = FindGapsBetweenTilemaps();

    // Rows are visited top to bottom, so when several rows have a gap with the same midpoint
    // column, only the highest row receives a platform.
    HashSet<int> placedAtX = new HashSet<int>(); // To track x positions where platforms have been placed

    foreach (var gap in gaps)
    {
        int midX = (gap.startTile.x + gap.endTile.x) / 2;

        // Check if a platform has already been placed at this x position
        if (!placedAtX.Contains(midX))
        {
            Vector3Int midPoint = new Vector3Int(midX, gap.startTile.y, 0);
            Vector3 worldPos1 = tilemap.CellToWorld(gap.startTile);
            Vector3 worldPos2 = tilemap.CellToWorld(gap.endTile);

            // Check if the distance between start and end positions is greater than 4
            if (Vector3.Distance(worldPos2, worldPos1) > 4f)
            {
                placedAtX.Add(midX); // Mark this x position as having a platform

                Vector3 position = tilemap.CellToWorld(midPoint);
GameObject chosenPlatformPrefab = null;

// Select the platform prefab based on the current theme type.
switch (currentThemeType) 
{
    case ThemeType.Forest1:
    case ThemeType.Forest2:
    case ThemeType.Forest3:
        chosenPlatformPrefab = forestPlatformPrefab;
        break;
    case ThemeType.Snow1:
    case ThemeType.Snow2:
    case ThemeType.Snow3:
        chosenPlatformPrefab = snowPlatformPrefab;
        break;
    case ThemeType.Space1:
    case ThemeType.Space2:
    case ThemeType.Space3:
        chosenPlatformPrefab = spacePlatformPrefab;
        break;
}

if (chosenPlatformPrefab != null)
{
    // Instantiate the platform prefab using your own parameters.
    GameObject platform = Instantiate(chosenPlatformPrefab, position, Quaternion.identity);
    MovingPlatform movingPlatformScript = platform.GetComponent<MovingPlatform>();
    // Whatever GetComponent returns is added, including null. StorePlatformPositions later reads
    // every entry, so each platform prefab needs a MovingPlatform component.
    instantiatedPlatforms.Add(movingPlatformScript);

    // Additional configuration for the MovingPlatform script if needed.
    if (movingPlatformScript != null)
    {
        movingPlatformScript.startPosition = worldPos1;
        movingPlatformScript.endPosition = worldPos2;
    }
}

            }
        }
    }
}
/// <summary>
/// Scans each row from the top down for runs of empty cells lying between two filled cells in the
/// same row. Empty space before a row's first tile or after its last tile never counts as a gap. A
/// row with fewer than two tiles yields nothing.
/// </summary>
List<(Vector3Int startTile, Vector3Int endTile)> FindGapsBetweenTilemaps()
{
    BoundsInt bounds = tilemap.cellBounds;
    List<(Vector3Int, Vector3Int)> gaps = new List<(Vector3Int, Vector3Int)>();

    Vector3Int? lastTile = null;

    // Go through each row from top to bottom
    for (int y = bounds.yMax; y >= bounds.yMin; y--)
    {
        // The loop also visits xMax, which lies outside the tilemap bounds. GetTile returns null
        // there, so that extra column never starts or closes a gap.
        for (int x = bounds.xMin; x <= bounds.xMax; x++)
        {
            Vector3Int pos = new Vector3Int(x, y, 0);
            TileBase tile = tilemap.GetTile(pos);

            if (tile != null)
            {
                if (lastTile != null)
                {
                    Vector3Int gapStart = new Vector3Int(lastTile.Value.x + 1, y, 0);
                    Vector3Int gapEnd = new Vector3Int(x - 1, y, 0);

                    if (gapStart.x <= gapEnd.x)
                        gaps.Add((gapStart, gapEnd));
                }
                lastTile = pos;
            }
            
        }
        // Clearing lastTile stops a gap from joining the last tile of one row to the first tile of
        // the next.
        lastTile = null;  // Reset for next row
    }

    return gaps;
}

    void PlayThemeMusic()
    {
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            Debug.LogError("AudioSource component not found on the GameObject.");
            return;
        }

        AudioClip selectedMusic = null;

        // Adjust the music clip based on the current theme type and variation
        switch (currentThemeType)
        {
            case ThemeType.Forest1: selectedMusic = forestMusic[0]; break;
            case ThemeType.Forest2: selectedMusic = forestMusic[1]; break;
            case ThemeType.Forest3: selectedMusic = forestMusic[2]; break;
            case ThemeType.Space1: selectedMusic = spaceMusic[0]; break;
            case ThemeType.Space2: selectedMusic = spaceMusic[1]; break;
            case ThemeType.Space3: selectedMusic = spaceMusic[2]; break;
            case ThemeType.Snow1: selectedMusic = snowMusic[0]; break;
            case ThemeType.Snow2: selectedMusic = snowMusic[1]; break;
            case ThemeType.Snow3: selectedMusic = snowMusic[2]; break;

        }

        if (selectedMusic != null)
        {
            audioSource.clip = selectedMusic;
            audioSource.Play();
        }
        else
        {
            Debug.LogError("Music clip not set for theme: " + currentThemeType);
        }
    }



public void PlacePlayer()
{
    // Make sure the player object reference is not null
    if (player != null)
    {
        // Find the position of the first tile in the tilemap
        Vector3Int firstTilePosition = FindFirstTilePosition();

        // Only move the player if a tile was found
        if (firstTilePosition != new Vector3Int(-1, -1, -1))
        {
            // Calculate the world position based on the tile position and its height
            Vector3 worldPosition = tilemap.CellToWorld(firstTilePosition) + new Vector3(0.5f, 2, 0f);

            // Set the player's position
            player.transform.position = worldPosition;
        }
    }
    else
    {
        Debug.LogError("Player object not set in LevelGenerator.");
    }
}
// Method to find the position of the first tile (leftmost and topmost) in the tilemap
Vector3Int FindFirstTilePosition()
{
    BoundsInt bounds = tilemap.cellBounds;
    Vector3Int firstTilePosition = new Vector3Int(int.MaxValue, int.MinValue, 0); // Initialize with a large x and small y

    // Find the leftmost and topmost tile
    foreach (Vector3Int pos in bounds.allPositionsWithin)
    {
        TileBase tile = tilemap.GetTile(pos);
        if (tile != null)
        {
            if (pos.x < firstTilePosition.x || (pos.x == firstTilePosition.x && pos.y > firstTilePosition.y))
            {
                firstTilePosition = pos;
            }
        }
    }

    // If no tile is found, return a default position
    if (firstTilePosition.x == int.MaxValue)
    {
        return new Vector3Int(-1, -1, -1); // Default position indicating no found tile
    }

    return firstTilePosition;
}
    int numberOfEnemies = 1;
(GameObject, string) PlaceEnemyRandomly()
{
    // Adjust the allowable x-range from where you start to 3 tiles before the end
    List<Vector3Int> continuousGroup = FindContinuousGroupInRange(4, 12);

    if (continuousGroup.Count > 0)
    {
        // Use the start and end of the group for patrolling
        Vector3Int startTile = continuousGroup.First();
        Vector3Int endTile = continuousGroup.Last();
        // Both patrol points sit 2 units above the cell corners, which keeps the enemy from
        // spawning inside the ground.
        Vector3 worldStart = tilemap.CellToWorld(startTile) + new Vector3(0, 2, 0);
        Vector3 worldEnd = tilemap.CellToWorld(endTile) + new Vector3(0, 2, 0);

        // Randomly choose which prefab to instantiate
        bool useBigEnemyPrefab = UnityEngine.Random.Range(0, 2) == 0;
        GameObject chosenEnemyPrefab = useBigEnemyPrefab ? enemyPrefabbig : enemyPrefab;

        // Instantiate the chosen enemy prefab at the world start position
        GameObject enemy = Instantiate(chosenEnemyPrefab, worldStart, Quaternion.identity);
        EnemyMovement enemyMovement = enemy.GetComponent<EnemyMovement>();

        if (enemyMovement != null)
        {
            // Set the enemy's start and end for patrolling
            enemyMovement.startPosition = worldStart;
            enemyMovement.endPosition = worldEnd;
        }

         string enemyType = useBigEnemyPrefab ? "Big" : "Regular";

        return (enemy, enemyType);
    }

    return (null, null); // No appropriate tiles found
}

// Method to find the longest continuous group of tiles within the given x-range
List<Vector3Int> FindContinuousGroupInRange(int startX, int endX)
{
    BoundsInt bounds = tilemap.cellBounds;
    List<Vector3Int> longestGroup = new List<Vector3Int>();
    List<Vector3Int> currentGroup = new List<Vector3Int>();

    // Iterate from top to bottom
    for (int y = bounds.yMax; y >= bounds.yMin; y--)
    {
        currentGroup.Clear(); // Clear the group for a new row

        // Iterate horizontally within the specified range
        for (int x = Math.Max(bounds.xMin, startX); x <= Math.Min(bounds.xMax, endX); x++)
        {
            Vector3Int position = new Vector3Int(x, y, 0);
            TileBase tile = tilemap.GetTile(position);

            if (tile != null)
            {
                // If a tile is found, add it to the current group
                currentGroup.Add(position);
            }
            else
            {
                // If the current group is longer than the longest group, update the longest group
                if (currentGroup.Count > longestGroup.Count)
                {
                    longestGroup.Clear();
                    longestGroup.AddRange(currentGroup);
                }
                currentGroup.Clear(); // Reset the current group if a gap is found
            }
        }

        // A group that reaches the end of the range also counts
        if (currentGroup.Count > longestGroup.Count)
        {
            longestGroup.Clear();
            longestGroup.AddRange(currentGroup);
        }
    }

    return longestGroup.Count > 0 ? longestGroup : new List<Vector3Int>(); // Return the longest continuous group or an empty list
}





    // Method to find all eligible tiles (excluding the edges)
List<Vector3Int> FindEligibleTiles()
{
    List<Vector3Int> eligibleTiles = new List<Vector3Int>();
    BoundsInt bounds = tilemap.cellBounds;

    // Find the minimum and maximum x-coordinates of existing tiles
    int minX = int.MaxValue;
    int maxX = int.MinValue;
    foreach (Vector3Int pos in bounds.allPositionsWithin)
    {
        TileBase tile = tilemap.GetTile(pos);
        if (tile != null)
        {
            if (pos.x < minX)
            {
                minX = pos.x;
            }
            if (pos.x > maxX)
            {
                maxX = pos.x;
            }
        }
    }

    // Iterate over each position within the tilemap bounds
    foreach (Vector3Int pos in bounds.allPositionsWithin)
    {
        // Check if there's a tile at the position and it's not on the leftmost or rightmost edge
        if (tilemap.GetTile(pos) != null && pos.x != minX && pos.x != maxX)
        {
            eligibleTiles.Add(pos);
        }
    }

    return eligibleTiles;
}






    /// <summary>
    /// The order matters here. ClearLevel runs first so tiles and tagged objects from the previous
    /// level are gone. Tiles are read back after each rectangle is drawn. The collider and tiles
    /// must exist before pathfinding, enemies and platforms, which all read the tilemap.
    /// </summary>
    public void GenerateLevel()
    {
        instantiatedPlatforms.Clear();
    // Clear existing level
    ClearLevel();

// Put the tilemap on the 'Ground' layer
tilemap.gameObject.layer = LayerMask.NameToLayer("Ground");

 // Initialize LevelData object
    LevelData levelData = new LevelData
    {
        levelWidth = levelWidth,
        levelHeight = levelHeight,
        rectanglePositions = new int[maxRectangles],
        rectangleHeights = new int[maxRectangles],
        rectangleWidths = new int[maxRectangles]
    };
List<Vector3Int> tilePositions = new List<Vector3Int>();
    List<string> tileBaseNames = new List<string>();

        // New lists for prefab positions and types
    List<Vector3> prefabPositions = new List<Vector3>();
    List<int> prefabTypes = new List<int>();


    List<Vector3> spikePositions = new List<Vector3>();

    // Determine the number of rectangles to generate
    int numberOfRectangles = UnityEngine.Random.Range(minRectangles, maxRectangles + 1);

        int nextStartX = 0;

   // Calculate once before the loop
List<int> rectangleWidths = CalculateRectangleSizes(numberOfRectangles, targetAvgWidth, levelWidth);
List<int> rectangleHeights = CalculateRectangleSizes(numberOfRectangles, targetAvgHeight, levelHeight);

for (int i = 0; i < numberOfRectangles; i++)
{
    // Rectangle origins fall at x -10..9 and y MinY..3, so rectangles may overlap. Overlapping
    // cells are listed once for each rectangle that covers them.
    int startX = UnityEngine.Random.Range(MinX, MaxX);
    int startY = UnityEngine.Random.Range(MinY, MaxY);
    int width = rectangleWidths[i]; // Use the pre-calculated width
    int height = rectangleHeights[i]; // Use the pre-calculated height


    // Generate the rectangle
    GenerateRectangle(startX, startY, width, height);

    // Store rectangle information in LevelData
    levelData.rectanglePositions[i] = startX;
    levelData.rectangleHeights[i] = height;
    levelData.rectangleWidths[i] = width;

    // Collect tile positions and their corresponding TileBase names
    for (int x = startX; x < startX + width; x++)
    {
        for (int y = startY; y < startY + height; y++)
        {
            Vector3Int tilePos = new Vector3Int(x, y, 0);
            TileBase tile = tilemap.GetTile(tilePos);
            if (tile != null)
            {
                tilePositions.Add(tilePos);
                tileBaseNames.Add(tile.name);
            }
        }
    }
    nextStartX = startX + width; // Update for next iteration
}

// Calculate averages
float averageWidth = (float)levelData.rectangleWidths.Take(numberOfRectangles).Average();
float averageHeight = (float)levelData.rectangleHeights.Take(numberOfRectangles).Average();

// Logging
Debug.Log("Sum of Heights: " + averageWidth);
Debug.Log("Sum of Widths: " + averageHeight);
Debug.Log("Length: " + numberOfRectangles);

SaveMetricData("AverageWidth", averageWidth);
SaveMetricData("AverageHeight", averageHeight);
SaveMetricData("NumberOfRects", numberOfRectangles);

        // Generate spike line
CreateSpikeLine();

// Then place prefabs
Vector3Int firstTilePosition = FindFirstTilePosition();
Vector3 firstTileWorldPosition = tilemap.CellToWorld(firstTilePosition);
PlacePrefabsAboveRectangles(ref prefabPositions, ref prefabTypes, firstTileWorldPosition + new Vector3(0.5f, 1, 0f), numGoodPrefabs, numBadPrefabs, averageDistanceGood, averageDistanceBad);

AddTilemapCollider();


PlaceEndPrefab();

 levelData.endPrefabXPosition = nextStartX;

levelData.prefabPositions = prefabPositions.ToArray();
levelData.prefabTypes = prefabTypes.ToArray();
levelData.tilePositions = tilePositions.ToArray();
levelData.tileBaseNames = tileBaseNames.ToArray();
levelData.spikePositions = spikePositions.ToArray();

// Trigger pathfinding after level generation is complete
    Pathfinder pathfinderScript = player.GetComponent<Pathfinder>();
    if (pathfinderScript != null)
    {
        pathfinderScript.TriggerPathfinding(PathfindingObstacles);
    }
    else
    {
        Debug.LogError("[LevelGenerator] Pathfinder component not found on player.");
    }
    
    levelData.enemyStartPositions = new List<Vector3>();
levelData.enemyEndPositions = new List<Vector3>();
levelData.enemyPrefabTypes = new List<string>();


for (int i = 0; i < numberOfEnemies; i++)
{
    var (enemy, enemyType) = PlaceEnemyRandomly();
    if (enemy != null)
    {
        // The enemy-movement lists are filled in parallel and must stay index-aligned for loading.
        // An enemy prefab without EnemyMovement would throw here.
        EnemyMovement enemyMovement = enemy.GetComponent<EnemyMovement>();

        // Store enemy data for save/load
        levelData.enemyStartPositions.Add(enemyMovement.startPosition);
        levelData.enemyEndPositions.Add(enemyMovement.endPosition);
        levelData.enemyPrefabTypes.Add(enemyType);
}
}
    // Place moving platforms
    PlaceMovingPlatforms();
StorePlatformPositions(ref levelData);


// Select a new random background that is different from the last one
int selectedBackgroundIndex;
do
{
    selectedBackgroundIndex = UnityEngine.Random.Range(0, backgroundSprites.Length);
} while (selectedBackgroundIndex == lastUsedBackgroundIndex);

// Place the background and music
PlaceBackground();
// Save the level data, with this level's background
    SaveLevel(levelData);
    Debug.Log("SaveLevel method called");
   PlayThemeMusic();
    }
 /// <summary>
 /// Each call appends one line to its own metric file in persistentDataPath, so the values build up
 /// across runs. float.ToString uses the current culture's decimal separator.
 /// </summary>
 private void SaveMetricData(string metricName, float value)
{
    // Save the data to a text file
    string filePath = Path.Combine(Application.persistentDataPath, metricName + ".txt");
    File.AppendAllText(filePath, value.ToString() + "\n");
}   
/// <summary>
/// Produces count sizes, each clamped to [3, maxSize]. Every size except the last comes from
/// Random.Range(3, min(maxSize, round(2*target))), and the upper bound is exclusive. With target 3
/// and maxSize 20 those sizes are 3..5.
/// </summary>
List<int> CalculateRectangleSizes(int count, float targetAvgSize, int maxSize)
{
    List<int> sizes = new List<int>();
    float sumOfSizes = 0f;

    for (int i = 0; i < count; i++)
    {
        int size;
        if (i == count - 1)
        {
            // For the last rectangle, adjust its size to meet the target average
            size = Mathf.RoundToInt(targetAvgSize * count - sumOfSizes);
        }
        else
        {
            // Allow a more varied distribution of sizes
            size = UnityEngine.Random.Range(3, Mathf.Min(maxSize, Mathf.RoundToInt(targetAvgSize * 2)));
        }

        // The clamp keeps every size at least 3 even when the leftover computed for the last
        // rectangle is zero or negative.
        size = Mathf.Clamp(size, 3, maxSize); // Ensure size is within range
        sizes.Add(size);
        sumOfSizes += size;
    }

    return sizes;
}
/// <summary>
/// Copies each platform's endpoints into arrays of equal length, with index i of both arrays
/// belonging to one platform.
/// </summary>
private void StorePlatformPositions(ref LevelData levelData)
{
    levelData.platformStartPositions = new Vector3[instantiatedPlatforms.Count];
    levelData.platformEndPositions = new Vector3[instantiatedPlatforms.Count];

    for (int i = 0; i < instantiatedPlatforms.Count; i++)
    {
        levelData.platformStartPositions[i] = instantiatedPlatforms[i].startPosition;
        levelData.platformEndPositions[i] = instantiatedPlatforms[i].endPosition;
    }
}
/// <summary>
/// Builds a fixed frame that ignores the generated layout. The top and bottom rows run from x -14
/// to 26 in steps of 2, giving 21 spikes each. Each side column runs from -1.7 upward in steps of
/// 1, giving 20 spikes that end at 17.3, because 18.3 would pass 17.6.
/// </summary>
void CreateSpikeLine()
{
    // Define the y position and spacing for the two horizontal lines of spikes
    float y_position = -1.7f;

    float spacing = 2f;
    
    float start_x = -14;
    float end_x = 26;

    // Spikes at the bottom
    for (float x = start_x; x <= end_x; x += spacing)
    {
        Instantiate(spikesPrefab, new Vector3(x, y_position, 0f), Quaternion.identity);
    }

    y_position = 17.6f; // adjust as needed
    // Spikes at the top
for (float x = start_x; x <= end_x; x += spacing)
{
        Instantiate(spikesPrefab, new Vector3(x, y_position, 0f), Quaternion.identity);
    }

    // Define the parameters for the vertical line of spikes
    float start_y = -1.7f; // Matches the y position of the bottom spikes
    float end_y = 17.6f;   // Matches the y position of the top spikes
    float x_position = -14.9f;

    // Loop to place spikes on the vertical line at the start
    for (float y = start_y; y <= end_y; y += 1)
    {
        Instantiate(spikesPrefab, new Vector3(x_position, y, 0f), Quaternion.identity);
    }

    // Define the parameters for the vertical line of spikes
     start_y = -1.7f; // Matches the y position of the bottom spikes
     end_y = 17.6f;   // Matches the y position of the top spikes
     x_position = 24.6f;

    // Loop to place spikes on the vertical line at the end
    for (float y = start_y; y <= end_y; y += 1)
    {
        Instantiate(spikesPrefab, new Vector3(x_position, y, 0f), Quaternion.identity);
    }
}

private void FillGapWithSpikes(int start, int end)
{
    int yPosition = 0; // Ground level y-position
    for (int x = start; x < end; x++)
    {
        Instantiate(spikesPrefab, new Vector3(x, yPosition, 0), Quaternion.identity);
    }
}

   /// <summary>
   /// Puts the goal 3 units above the rightmost-topmost tile. With the +0f shift, both branches of
   /// the nearby check put it at the same point.
   /// </summary>
   private void PlaceEndPrefab()
{
    // Find the rightmost and topmost tile position
    Vector3Int rightmostTilePosition = FindRightmostTilePosition();


// Check if the rightmost tile position is valid
if (rightmostTilePosition.x != -1)
{
    // Calculate the world position based on the tile position and its height
    Vector3 worldPosition = tilemap.CellToWorld(rightmostTilePosition) + new Vector3(0.5f, 3f, 0f);

    // Detect bad prefabs within a certain radius
    Collider2D[] objectsInRadius = Physics2D.OverlapCircleAll(worldPosition, radiusToCheckForBadPrefabs);
    bool badPrefabNearby = false;

    // Check if there are bad prefabs within the radius
    foreach (Collider2D col in objectsInRadius)
    {
        // The comparison is against the prefab asset, which is not a scene object, so any collider
        // found inside the radius marks the spot as occupied.
        if (col.gameObject != endPrefab)
        {
            // A prefab that is not the end prefab is within the radius
            badPrefabNearby = true;
            break;
        }
    }

    // Instantiate the end prefab if no bad prefabs are nearby
    if (!badPrefabNearby)
    {
        // A clone made by Instantiate gets "(Clone)" added to its name, so this lookup only
        // matches a scene object named exactly like the prefab. ClearLevel's Destroy calls take
        // effect at the end of the frame, so objects it removed can still be found here in the
        // same frame.
        GameObject existingEndPrefab = GameObject.Find(endPrefab.name);
        if (existingEndPrefab != null)
        {
            // Update position if already exists
            existingEndPrefab.transform.position = worldPosition;
        }
        else
        {
            // Instantiate if it doesn't exist
            Instantiate(endPrefab, worldPosition, Quaternion.identity);
        }
        }
        else
        {
            // Keep the computed height if a bad prefab is nearby
            float shiftedY = worldPosition.y + 0f;
            GameObject existingEndPrefab = GameObject.Find(endPrefab.name);
            if (existingEndPrefab != null)
            {
                // Update position if already exists
                existingEndPrefab.transform.position = new Vector3(worldPosition.x, shiftedY, worldPosition.z);
            }
            else
            {
                // Instantiate if it doesn't exist
                Instantiate(endPrefab, new Vector3(worldPosition.x, shiftedY, worldPosition.z), Quaternion.identity);
            }
            
        }
    }
    }



// Method to find the rightmost and topmost tile position
Vector3Int FindRightmostTilePosition()
{
    BoundsInt bounds = tilemap.cellBounds;
    Vector3Int rightmostTilePosition = new Vector3Int(int.MinValue, int.MinValue, 0); // Initialize with a small x and small y
    foreach (Vector3Int pos in bounds.allPositionsWithin)
    {
        TileBase tile = tilemap.GetTile(pos);
        if (tile != null)
        {
            if (pos.x > rightmostTilePosition.x || (pos.x == rightmostTilePosition.x && pos.y > rightmostTilePosition.y))
            {
                rightmostTilePosition = pos;
            }
        }
    }

    // If no tile is found, return a default position
    if (rightmostTilePosition.x == int.MinValue)
    {
        return new Vector3Int(-1, -1, -1); // Default position indicating no found tile
    }

    return rightmostTilePosition;
}

    /// <summary>
    /// Casts a ray down from the top edge of the highest row, which is yMax-1 since yMax is
    /// exclusive, and hits only the Ground layer. If nothing is hit it returns the ray origin's y.
    /// </summary>
    float GetTopYPosition(Tilemap tilemap, int xPosition)
    {
        // Convert the cell position to world position
        Vector2 cellCenter = tilemap.GetCellCenterWorld(new Vector3Int(xPosition, tilemap.cellBounds.yMax - 1, 0));

        // Adjust to find the top edge of the tile
        cellCenter.y += 0.5f; // Assuming cells are 1 unit high, adjust if your cells are larger

        // Cast a ray downwards from this position
        Ray2D ray = new Ray2D(cellCenter, Vector2.down);
        int groundLayerMask = LayerMask.GetMask("Ground"); // Make sure the tilemap is on the "Ground" layer
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, groundLayerMask);

        // Check if the ray hit something
        if (hit.collider != null)
        {
            // The ray hit something, return the y position of the point it hit
            Debug.Log("Ray hit at position: " + hit.point);
            return hit.point.y;
        }
        else
        {
            // The ray didn't hit anything, fall back to the ray origin
            Debug.Log("Ray didn't hit anything, returning ray origin position: " + cellCenter);
            return cellCenter.y;
        }
    }

    void GenerateRectangle(int startX, int startY, int width, int height)
    {
        for (int x = startX; x < startX + width; x++)
        {
            for (int y = startY; y < startY + height; y++)
            {
                TileBase tileToPlace = DetermineTileToPlace(x, y);
                tilemap.SetTile(new Vector3Int(x, y, 0), tileToPlace);
            }
        }
       

    }
    /// <summary>
    /// The edge tiles follow level coordinates, not each rectangle's own bounds. Column 0 is the
    /// left edge, column levelWidth-1 the right edge and row levelHeight-1 the top. The top check
    /// runs first, so a corner cell gets the top tile.
    /// </summary>
    TileBase DetermineTileToPlace(int x, int y)
{
    bool isLeftEdge = x == 0;
    bool isRightEdge = x == levelWidth - 1;
    bool isTopEdge = y == levelHeight - 1;

    // Choose the tile based on the current theme
    switch (currentThemeType)
    {
        case ThemeType.Forest1:
        case ThemeType.Forest2:
        case ThemeType.Forest3:
            if (isTopEdge) return foresttopEdgeTile;
            if (isLeftEdge) return forestleftEdgeTile;
            if (isRightEdge) return forestrightEdgeTile;
            return forestregularTile;

        case ThemeType.Snow1:
        case ThemeType.Snow2:
        case ThemeType.Snow3:
            if (isTopEdge) return snowtopEdgeTile;
            if (isLeftEdge) return snowleftEdgeTile;
            if (isRightEdge) return snowrightEdgeTile;
            return snowregularTile;

        case ThemeType.Space1:
        case ThemeType.Space2:
        case ThemeType.Space3:
            if (isTopEdge) return spacetopEdgeTile;
            if (isLeftEdge) return spaceleftEdgeTile;
            if (isRightEdge) return spacerightEdgeTile;
            return spaceregularTile;

        default:
            Debug.LogError("Unknown theme type");
            return null;
    }
}

/// <summary>
/// Indices 0..8 map in enum order, so 0 is Forest1 and 8 is Space3. Any other value leaves the
/// current theme unchanged.
/// </summary>
public void SetTheme(int themeIndex)
{
    // Validate themeIndex (8 is the last index in ThemeType)
    if (themeIndex < 0 || themeIndex > 8)
    {
        Debug.LogError("Invalid theme index");
        return;
    }

    // Set the current theme
    currentThemeType = (ThemeType)themeIndex;
}

    /// <summary>
    /// Places totalGoodPrefabs good prefabs and then totalBadPrefabs bad ones. The turn flag
    /// switches only when a kind reaches its quota. With 5 and 1 this gives five collectibles and
    /// then one trap. Candidates fall at y levelHeight+1..levelHeight+3 and x 0..levelWidth-7. With
    /// the defaults that is y 11..13 and x 0..13.
    /// </summary>
    void PlacePrefabsAboveRectangles(ref List<Vector3> prefabPositions, ref List<int> prefabTypes, Vector3 firstTileWorldPosition, int totalGoodPrefabs, int totalBadPrefabs, float averageDistanceGood, float averageDistanceBad)
{
    int minY = levelHeight + 1;
    int maxY = levelHeight + 3;
    int maxX = levelWidth - 6;

    // Segregating prefabs by tags
List<int> goodPrefabs = new List<int>();
List<int> badPrefabs = new List<int>();

for (int i = 0; i < prefabs.Length; i++)
{
    // Only prefabs tagged Cherry or Melon count as good, and only Trap counts as bad. If a kind
    // still has a quota but no prefab with its tag, indexing that kind's empty list throws.
    if (prefabs[i].CompareTag("Cherry") || prefabs[i].CompareTag("Melon"))
    {
        goodPrefabs.Add(i);
    }
    else if (prefabs[i].CompareTag("Trap"))
    {
        badPrefabs.Add(i);
    }
    
}

    

    int goodPrefabCount = 0;
    int badPrefabCount = 0;

    Vector3 lastPrefabPosition = firstTileWorldPosition;
    bool isGoodPrefabTurn = true;

    while (goodPrefabCount < totalGoodPrefabs || badPrefabCount < totalBadPrefabs)
    {
        int posX = UnityEngine.Random.Range(0, maxX);
        int posY = UnityEngine.Random.Range(minY, maxY + 1);
        Vector3 prefabPosition = new Vector3(posX, posY, 0);

        float distance = Vector3.Distance(prefabPosition, lastPrefabPosition);
        float requiredDistance = isGoodPrefabTurn ? averageDistanceGood : averageDistanceBad;

        // A candidate too close to the previous placement is dropped and a new one drawn, so the
        // loop runs until enough random points qualify. The first placement is always accepted.
        if (distance >= requiredDistance || prefabPositions.Count == 0)
        {
            int prefabType = isGoodPrefabTurn ? goodPrefabs[UnityEngine.Random.Range(0, goodPrefabs.Count)] : badPrefabs[UnityEngine.Random.Range(0, badPrefabs.Count)];

            GameObject prefabInstance = Instantiate(prefabs[prefabType], prefabPosition, Quaternion.identity);
            prefabPositions.Add(prefabInstance.transform.position);
            prefabTypes.Add(prefabType);

            if (isGoodPrefabTurn)
            {
                goodPrefabCount++;
                if (goodPrefabCount >= totalGoodPrefabs) isGoodPrefabTurn = false;
            }
            else
            {
                badPrefabCount++;
                if (badPrefabCount >= totalBadPrefabs) isGoodPrefabTurn = true;
            }

            lastPrefabPosition = prefabPosition;
        }
    }

    Debug.Log($"Good Prefabs: {goodPrefabCount}/{totalGoodPrefabs}, Bad Prefabs: {badPrefabCount}/{totalBadPrefabs}");
}

    void ChangeBackground()
    {
        int index = UnityEngine.Random.Range(0, backgroundSprites.Length);
        background.GetComponent<SpriteRenderer>().sprite = backgroundSprites[index];
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so anything removed here still exists for
    /// lookups made later in the same frame. Only objects that are children of this generator or
    /// carry one of the listed tags are removed.
    /// </summary>
    void ClearLevel()
    {
        // Clear Tilemap
        tilemap.ClearAllTiles();

        // Destroy all GameObjects in the scene under this generator
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

         // Destroy prefabs with specific tags
    DestroyObjectsWithTag("Cherry");
    DestroyObjectsWithTag("Melon");
    DestroyObjectsWithTag("Trap");
    DestroyObjectsWithTag("Enemy");
    DestroyObjectsWithTag("NinaFrogBig");
     DestroyObjectsWithTag("Platform");
    }

    void DestroyObjectsWithTag(string tag)
{
    GameObject[] objectsToDestroy = GameObject.FindGameObjectsWithTag(tag);
    foreach (GameObject obj in objectsToDestroy)
    {
        Destroy(obj);
    }
}
/// <summary>
/// Safe to call repeatedly, since both components are added only if missing. A static Rigidbody2D
/// keeps the ground from being moved by physics.
/// </summary>
void AddTilemapCollider()
{
    // Check if the tilemap already has a TilemapCollider2D
    if (tilemap.GetComponent<TilemapCollider2D>() == null)
    {
        // Add a TilemapCollider2D to the tilemap
        tilemap.gameObject.AddComponent<TilemapCollider2D>();
    }

    // Make sure there's a Rigidbody2D attached to the tilemap
    if (tilemap.GetComponent<Rigidbody2D>() == null)
    {
        Rigidbody2D rb = tilemap.gameObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Static; // Set the Rigidbody2D to static
    }
}

/// <summary>
/// JsonUtility serializes only public fields of the Serializable class. A background sprite not
/// found in backgroundSprites is stored as index 0.
/// </summary>
void SaveLevel(LevelData levelData)
{
    // Define the path where the file will be saved
    string path = Application.persistentDataPath + "/level_new.json";

// Find the index of the current background sprite
int backgroundIndex = Array.IndexOf(backgroundSprites, background.GetComponent<SpriteRenderer>().sprite);

// Save the background index and theme type in the LevelData
levelData.backgroundIndex = backgroundIndex >= 0 ? backgroundIndex : 0;
levelData.themeType = currentThemeType;


    // Serialize the LevelData object into a JSON string
    string json = JsonUtility.ToJson(levelData);

    // Write the JSON string to the file
    File.WriteAllText(path, json);
}

public void LoadLevel()
{
        if (File.Exists(saveFilePath))
        {
            string json = File.ReadAllText(saveFilePath);
            LevelData levelData = JsonUtility.FromJson<LevelData>(json);
            GenerateLevelFromData(levelData);
        }
    }

/// <summary>
/// Enemies are spawned from the file before the tiles are rebuilt. Their three lists are read by
/// the same index, and any type string other than "Big" spawns a regular enemy. The spikes,
/// background and music that follow run even when the file is missing.
/// </summary>
public void LoadLevelFromJson()
{
    // Clear the current level
    ClearLevel();

    // Define the path where the JSON file is stored
    path = Application.persistentDataPath + "/level_new.json";

    // Check if the file exists at the specified path
    if (File.Exists(path))
    {
	    Debug.Log("Read file "+ path);
	
        // Read the JSON file
        string json = File.ReadAllText(path);
        
        // Deserialize JSON to a LevelData object
        LevelData levelData = JsonUtility.FromJson<LevelData>(json);

        // The theme has to be set before GenerateLevelFromData, because DetermineTileToPlace picks
        // tiles from currentThemeType.
        currentThemeType = levelData.themeType;

// Instantiate enemies based on loaded data
for (int i = 0; i < levelData.enemyStartPositions.Count; i++)
{
    GameObject enemyToSpawn = levelData.enemyPrefabTypes[i] == "Big" ? enemyPrefabbig : enemyPrefab;
    GameObject enemyInstance = Instantiate(enemyToSpawn, levelData.enemyStartPositions[i], Quaternion.identity);
    EnemyMovement enemyMovement = enemyInstance.GetComponent<EnemyMovement>();

    if (enemyMovement != null)
    {
        enemyMovement.startPosition = levelData.enemyStartPositions[i];
        enemyMovement.endPosition = levelData.enemyEndPositions[i];
    }
}
        // Generate the level based on the data
        GenerateLevelFromData(levelData);
    }
    else
    {
        Debug.LogError("Level file not found: " + path);
    }
     // Create spike line
    CreateSpikeLine();

// Place the background
PlaceBackground();

    // Play the music corresponding to the theme type
    PlayThemeMusic();
}

void SetBackground(int index)
{
    Debug.Log("SetBackground method called");

    if (background != null)
    {
        Debug.Log("Background object is set");

        // Set the background sprite
        if (backgroundSprites != null && index >= 0 && index < backgroundSprites.Length)
        {
            Sprite backgroundSprite = backgroundSprites[index];
            if (backgroundSprite != null)
            {
                background.GetComponent<SpriteRenderer>().sprite = backgroundSprite;
                Debug.Log("Background sprite set: " + backgroundSprite.name);
            }
            else
            {
                Debug.LogError("Selected background sprite is null.");
            }
        }
        else
        {
            Debug.LogError("Invalid background index or backgroundSprites array is not set.");
        }

        // Set the background position and scale
        background.transform.position = new Vector3(3.7f, 7.5f, 10f); // Adjust as needed
        background.transform.localScale = new Vector3(3f, 3f, 3f);    // Adjust as needed
        Debug.Log("Background position and scale set");
    }
    else
    {
        Debug.LogError("Background object not set in LevelGenerator.");
    }
}
GameObject GetPlatformPrefabForTheme(ThemeType themeType)
{
    // Assuming you have a prefab for each theme
    switch (themeType)
    {
        case ThemeType.Forest1:
        case ThemeType.Forest2:
        case ThemeType.Forest3:
            return forestPlatformPrefab;
        case ThemeType.Snow1:
        case ThemeType.Snow2:
        case ThemeType.Snow3:
            return snowPlatformPrefab;
        case ThemeType.Space1:
        case ThemeType.Space2:
        case ThemeType.Space3:
            return spacePlatformPrefab;
        default:
            return null;
    }
}
/// <summary>
/// Tiles are rebuilt from their saved positions and the current theme, so tileBaseNames is not used
/// here. The collider is added before anything else is placed.
/// </summary>
void GenerateLevelFromData(LevelData levelData)
{
    // Make sure the tilemap is on the correct layer
    tilemap.gameObject.layer = LayerMask.NameToLayer("Ground");

// Set the theme
currentThemeType = levelData.themeType;

// Recreate the tilemap based on levelData
for (int i = 0; i < levelData.tilePositions.Length; i++)
{
    Vector3Int position = levelData.tilePositions[i];
    TileBase tileToPlace = DetermineTileToPlace(position.x, position.y);
    if (tileToPlace != null)
    {
        tilemap.SetTile(position, tileToPlace);
    }
}

    AddTilemapCollider();
    // Re-instantiate prefabs
    for (int i = 0; i < levelData.prefabPositions.Length; i++)
    {
        int prefabIndex = levelData.prefabTypes[i];
        Vector3 position = levelData.prefabPositions[i];
        Instantiate(prefabs[prefabIndex], position, Quaternion.identity);
    }

 HashSet<int> instantiatedXPositions = new HashSet<int>();

    // Instantiate moving platforms
    for (int i = 0; i < levelData.platformStartPositions.Length; i++)
    {
        // Platforms are de-duplicated by the start x truncated to an int, so two saved platforms
        // starting in the same column produce only one.
        int xPos = (int)levelData.platformStartPositions[i].x;

        if (!instantiatedXPositions.Contains(xPos))
        {
            instantiatedXPositions.Add(xPos);

            GameObject platformPrefab = GetPlatformPrefabForTheme(currentThemeType);
            if (platformPrefab != null)
            {
                GameObject platform = Instantiate(platformPrefab, levelData.platformStartPositions[i], Quaternion.identity);
                MovingPlatform movingPlatformScript = platform.GetComponent<MovingPlatform>();

                if (movingPlatformScript != null)
                {
                    movingPlatformScript.startPosition = levelData.platformStartPositions[i];
                    movingPlatformScript.endPosition = levelData.platformEndPositions[i];
                }
            }
        }
    }

    
// This null check lets files without a spikePositions array load.
if (levelData.spikePositions != null)
{
    foreach (Vector3 spikePosition in levelData.spikePositions)
    {
        Instantiate(spikesPrefab, spikePosition, Quaternion.identity);
    }
}

    // Re-place the end prefab
    if (levelData.endPrefabXPosition >= 0)
    {
        PlaceEndPrefab();
        
    }
    // After generating the level
    Pathfinder pathfinderScript = player.GetComponent<Pathfinder>(); // Using pathfinderScript to avoid confusion
    if (pathfinderScript != null)
    {
        pathfinderScript.TriggerPathfinding(PathfindingObstacles);
    }
    else
    {
        Debug.LogError("[LevelGenerator] Pathfinder component not found on player.");
    }
}



}
