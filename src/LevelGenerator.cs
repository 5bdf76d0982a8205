/*
 * Builds a 2D platformer level in a Unity Tilemap from tuning parameters, saves it as JSON in the
 * persistent data folder, and can rebuild it from that file. GenerateLevel clears the previous
 * level and draws a row of randomly sized rectangles of themed tiles. It then adds a spike border,
 * pickups and traps, the end marker, the player, enemies on the longest tile run and moving
 * platforms across horizontal gaps, and finally saves the layout, sets the background and starts
 * the theme music. The theme chosen by SetTheme, which is Forest1 until it is called, picks the
 * tiles, backgrounds, music and platform prefabs. The last parameters passed to GenerateLevel stay
 * in fields, and PlacePlayer reuses them to regenerate when the tilemap is empty. Loading goes
 * through GenerateLevelFromData, which rebuilds tiles from saved positions and the saved theme
 * rather than from the saved tile names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using System.IO;
using System.Linq;
using Debug = UnityEngine.Debug;

/// <summary>
/// Most state lives in fields shared across calls: the tilemap being drawn, the current theme, the
/// platforms made by the current generation and the last generation parameters. Public fields are
/// Unity-serialized and set in the Inspector.
/// </summary>
public class LevelGenerator : MonoBehaviour
{

     /// <summary>
     /// Optional; every use is null-checked. GenerateLevel writes the rectangle statistics and its
     /// parameters to it.
     /// </summary>
     public DataRecorder dataRecorder;
    /// <summary>
    /// Radius of the overlap query around the end marker's spot in PlaceEndPrefab.
    /// </summary>
    public float radiusToCheckForBadPrefabs = 1f;
    private List<Vector3Int> tilePositionsList = new List<Vector3Int>();

    /// <summary>
    /// Mask used by IsPositionColliding and IsPositionCollidingWithGround. It must include the
    /// "Ground" layer that GenerateLevel assigns to the tilemap for those checks to see the tiles.
    /// </summary>
    public LayerMask groundLayer;
    /// <summary>
    /// Starts as Forest1, the enum's zero value, until SetTheme or a loaded file changes it. It is
    /// read by tile, background, music and platform selection.
    /// </summary>
    private ThemeType currentThemeType;



    private bool loadFromJson;

    /// <summary>
    /// Order matters: SetTheme casts 0–8 straight to these values, and the digit in each name picks
    /// index 0, 1 or 2 of the matching background and music arrays.
    /// </summary>
    public enum ThemeType
    {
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

    public enum TileType
    {
        Regular,
        TopEdge,
        RightEdge,
        LeftEdge
    }
       /// <summary>
       /// Set by LoadLevelFromJson to the level_new.json path just before reading it.
       /// </summary>
       private string path;
    /// <summary>
    /// Pickups and traps, grouped by tag in PlacePrefabsAboveRectangles. Saved prefabTypes are
    /// indices into this array, so reordering it changes what a saved level reloads.
    /// </summary>
    public GameObject[] prefabs;
    /// <summary>
    /// Level end marker, placed above the rightmost tile by PlaceEndPrefab.
    /// </summary>
    public GameObject endPrefab;
    public Tilemap tilemap;
    public TileBase[] tiles;
    /// <summary>
    /// These limit rectangle sizes in CalculateRectangleSizes and define the edge columns and top
    /// row in DetermineTileToPlace. Where rectangles go comes instead from MinX..MaxX and
    /// MinY..MaxY, so tiles can extend past this width.
    /// </summary>
    public int levelWidth = 20;
    public int levelHeight = 10;
    public GameObject background;
    /// <summary>
    /// Used for the saved backgroundIndex and by ChangeBackground and SetBackground;
    /// PlaceBackground uses the per-theme arrays instead.
    /// </summary>
    public Sprite[] backgroundSprites;
    public GameObject player;
    public GameObject spikesPrefab;
    public GameObject pathfinder;
    /// <summary>
    /// PlaceEnemyRandomly picks this or enemyPrefabbig with equal odds. The save records "Regular"
    /// or "Big", and LoadLevelFromJson maps "Big" back to enemyPrefabbig and any other value to
    /// this prefab.
    /// </summary>
    public GameObject enemyPrefab;
    public GameObject enemyPrefabbig;
    /// <summary>
    /// One platform prefab per theme family. Each needs a MovingPlatform component for its start
    /// and end points to be set.
    /// </summary>
    public GameObject spacePlatformPrefab;
    public GameObject snowPlatformPrefab;
    public GameObject forestPlatformPrefab;
     /// <summary>
     /// Platforms made by PlaceMovingPlatforms in the current GenerateLevel call. The list is
     /// cleared at the start of that call so StorePlatformPositions saves only this level's
     /// platforms.
     /// </summary>
     private List<MovingPlatform> instantiatedPlatforms = new List<MovingPlatform>();

    /// <summary>
    /// Shape of the JSON written by SaveLevel through JsonUtility. Several members are parallel:
    /// prefabPositions/prefabTypes, tilePositions/tileBaseNames, the enemy start/end/type lists and
    /// the platform start/end arrays; entries with the same index describe one object.
    /// </summary>
    [System.Serializable]
    public class LevelData
    {
        public int levelWidth;
        public int levelHeight;
        /// <summary>
        /// Left x of each drawn rectangle. Like the height and width arrays it is sized by
        /// maxRectangles, so unused trailing slots stay 0.
        /// </summary>
        public int[] rectanglePositions;
        public int[] rectangleHeights;
        /// <summary>
        /// Holds one past the right end of the last rectangle drawn. GenerateLevelFromData only
        /// checks that it is not negative and then places the marker by the rightmost tile.
        /// </summary>
        public int endPrefabXPosition;
        public TileType[] tileTypes;
        public ThemeType levelTheme;
        public Vector3[] prefabPositions;
        /// <summary>
        /// Indices into the prefabs array, one per entry of prefabPositions.
        /// </summary>
        public int[] prefabTypes;
        public Vector3Int[] tilePositions;
        /// <summary>
        /// Names of the placed tile assets. Reloading recomputes each tile from its position and
        /// the theme and does not read these.
        /// </summary>
        public string[] tileBaseNames;
        public int[] rectangleWidths;
        public Pathfinder pathfinder;
        public int[] gapStartPositions;
        public Vector3[] spikePositions;
        /// <summary>
        /// Index of the current background sprite in backgroundSprites, or 0 when that sprite is
        /// not in the array.
        /// </summary>
        public int backgroundIndex;
        public Vector3 enemyPosition;
        public Vector3 enemyStartPosition;
        public Vector3 enemyEndPosition;
        public List<Vector3> enemyPositions;
        public List<int> enemyTypes;
        /// <summary>
        /// Each entry is "Big" or "Regular", matching enemyStartPositions and enemyEndPositions by
        /// index.
        /// </summary>
        public List<string> enemyPrefabTypes;
        public List<Vector3> enemyStartPositions;
        public List<Vector3> enemyEndPositions;
        public Vector3[] platformStartPositions;
        public Vector3[] platformEndPositions;
        public int[] gapEndPositions;
        public ThemeType themeType;
    }
    /// <summary>
    /// Four tiles per theme family; DetermineTileToPlace picks one by whether the cell lies on the
    /// level's top row, left column or right column.
    /// </summary>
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
    /// <summary>
    /// Each array needs at least three clips, since the theme's digit 1–3 selects index 0–2. A
    /// shorter array throws IndexOutOfRangeException when that theme plays.
    /// </summary>
    public AudioClip[] forestMusic;
    public AudioClip[] snowMusic;
    public AudioClip[] spaceMusic;

    public Sprite[] forestBackgrounds; // Array of forest background sprites
    public Sprite[] snowBackgrounds;   // Array of snow background sprites
    public Sprite[] spaceBackgrounds;
   private int lastUsedBackgroundIndex = -1;
    private string saveFilePath;
    private int minYValue;
    // The first level's parameters until GenerateLevel keeps others, so that PlacePlayer can
    // generate a level before any was.
    private float minPrefabDistance = 1.5f;
    private int minRectangles = 4;
    private int maxRectangles = 5;
    private float targetAvgWidth = 3.0f;
    private float targetAvgHeight = 3.0f;
    private int numGoodPrefabs = 3;
    private int numBadPrefabs = 2;
    private float averageDistanceGood = 0.5f;
    private float averageDistanceBad = 3.5f;
    private int PathfindingObstacles;
    private int numberOfEnemies = 1;
    private int MinX;
    private int MaxX = 10;
    private int MinY;
    private int MaxY = 6;
    private int maxYValue = 20;
    private float checkRadiusValue = 1f;
    private int maxOffsetValue = 5;
    private bool prioritizeUpwardValue = true;
    private int maxAttemptsValue = 1000;
    private float stepSizeValue = 1f;
       /// <summary>
       /// Unity calls Start once before the first frame update. A LoadLevel call made earlier sees
       /// a null path, which File.Exists reports as missing, so nothing loads.
       /// </summary>
       private void Start()
    {
        // LoadLevel reads this level.json path, while SaveLevel and LoadLevelFromJson use
        // level_new.json.
        saveFilePath = Application.persistentDataPath + "/level.json";
    }
     /// <summary>
     /// Maps the theme to index 0–2 of its family's background array, so each array needs three
     /// sprites. A null sprite logs an error and leaves the background unchanged.
     /// </summary>
     private void PlaceBackground()
    {
        Sprite selectedSprite = null;
        switch (currentThemeType)
        {
            case ThemeType.Forest1:
                selectedSprite = forestBackgrounds[0];
                break;
            case ThemeType.Forest2:
                selectedSprite = forestBackgrounds[1];
                break;
            case ThemeType.Forest3:
                selectedSprite = forestBackgrounds[2];
                break;
            case ThemeType.Space1:
                selectedSprite = spaceBackgrounds[0];
                break;
            case ThemeType.Space2:
                selectedSprite = spaceBackgrounds[1];
                break;
            case ThemeType.Space3:
                selectedSprite = spaceBackgrounds[2];
                break;
            case ThemeType.Snow1:
                selectedSprite = snowBackgrounds[0];
                break;
            case ThemeType.Snow2:
                selectedSprite = snowBackgrounds[1];
                break;
            case ThemeType.Snow3:
                selectedSprite = snowBackgrounds[2];
                break;
        }

        if (selectedSprite != null)
        {
            if (background != null)
            {
                background.GetComponent<SpriteRenderer>().sprite = selectedSprite;
                // Centred at (5, 7.5) behind the level at z 10 and scaled 3x; SetBackground uses x
                // 3.7 instead.
                background.transform.position = new Vector3(5f, 7.5f, 10f);
                background.transform.localScale = new Vector3(3f, 3f, 3f);
            }
        }
        else
        {
            Debug.LogError("Background sprite not set for theme: " + currentThemeType);
        }
    }

    /// <summary>
    /// Returns true when no cell in the box between the two cells holds a tile. The swap makes the
    /// x loop run from low to high. Because y is not swapped, a start whose y is above the end's
    /// makes the inner loop run zero times. Example: (3,5) and (6,5) checks cells 3 to 6 on row 5.
    /// </summary>
    private bool IsAdjacentGap(Vector3Int start, Vector3Int end)
    {
        Debug.Log("ADJACENTADJACENTADJACENTADJACENTADJACENT");
        if (start.x > end.x)
        {
            Vector3Int temp = start;
            start = end;
            end = temp;

            
        }

        for (int x = start.x; x <= end.x; x++)
        {
            for (int y = start.y; y <= end.y; y++)
            {
                Vector3Int currentPosition = new Vector3Int(x, y, 0);
                if (tilemap.HasTile(currentPosition))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Puts at most one platform per middle column over all rows, each moving between points pulled
    /// 2 units in from the gap's ends. The HashSet stops gaps on different rows that share a middle
    /// column from stacking platforms there.
    /// </summary>
    private void PlaceMovingPlatforms()
    {
         List<(Vector3Int, Vector3Int)> gaps = FindGapsBetweenTilemaps();
        HashSet<int> placedPlatforms = new HashSet<int>();
        foreach (var gap in gaps)
        {
            if (IsAdjacentGap(gap.Item1, gap.Item2))
            {
                // Integer division, so a gap from x 3 to x 12 has its middle at 7.
                int middleX = (gap.Item1.x + gap.Item2.x) / 2;
                if (placedPlatforms.Contains(middleX))
                    continue;
                
                Vector3Int middlePosition = new Vector3Int(middleX, gap.Item1.y, 0);
                
                // Both ends are pulled in by 2 world units and a platform is made only if more
                // than 4 units remain. With one-unit cells, cells 3 and 12 give 5 to 10 and get a
                // platform, while cells 3 and 10 give 5 to 8 and get none.
                Vector3 startWorldPosition = tilemap.CellToWorld(gap.Item1);
                startWorldPosition.x += 2;
                Vector3 endWorldPosition = tilemap.CellToWorld(gap.Item2);
                endWorldPosition.x -= 2;

                if (Vector3.Distance(endWorldPosition, startWorldPosition) > 4f)
                {
                    // Recorded only when a platform is actually placed, so a short gap does not
                    // block a later wide gap with the same middle column.
                    placedPlatforms.Add(middleX);
                    Vector3 spawnWorldPosition = tilemap.CellToWorld(middlePosition);

                    GameObject platformPrefab = SelectPlatformPrefab(currentThemeType);
                    if (platformPrefab != null)
                    {
                        GameObject platform = Instantiate(platformPrefab, spawnWorldPosition, Quaternion.identity);
                        MovingPlatform movingPlatformScript = platform.GetComponent<MovingPlatform>();
                        // StorePlatformPositions later reads the start and end from every entry of
                        // this list.
                        instantiatedPlatforms.Add(movingPlatformScript);
                    
                        if (movingPlatformScript != null)
                        {
                            movingPlatformScript.startPosition = startWorldPosition;
                            movingPlatformScript.endPosition = endWorldPosition;
                        }
                    }
                }              
            }
        }
    }


    /// <summary>
    /// All three variants of a family share one prefab; values outside the enum return null.
    /// </summary>
    private GameObject SelectPlatformPrefab(ThemeType themeType)
    {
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
    /// Returns runs of empty cells that lie between two tiles on the same row, scanning rows top to
    /// bottom and each row left to right. Empty cells before a row's first tile or after its last
    /// are not gaps. Example: tiles at x 0–4 and 9–12 on row 2 give one gap, (5,2) to (8,2).
    /// </summary>
    private List<(Vector3Int, Vector3Int)> FindGapsBetweenTilemaps()
    {
        BoundsInt bounds = tilemap.cellBounds;

        List<(Vector3Int, Vector3Int)> gaps = new List<(Vector3Int, Vector3Int)>();
        Vector3Int? lastTilePosition = null;

        // cellBounds maxima are exclusive, so including yMax and xMax only reads one extra empty
        // row and column.
        for (int y = bounds.yMax; y >= bounds.yMin; y--)
        {
            for (int x = bounds.xMin; x <= bounds.xMax; x++)
            {
                Vector3Int currentPosition = new Vector3Int(x, y, 0);
                if (tilemap.GetTile(currentPosition) != null)
                {
                    if (lastTilePosition.HasValue)
                    {
                        Vector3Int gapStart = new Vector3Int(lastTilePosition.Value.x + 1, y, 0);
                        Vector3Int gapEnd = new Vector3Int(x - 1, y, 0);

                        // Neighbouring tiles give a start past the end and are skipped.
                        if (gapStart.x <= gapEnd.x)
                        {
                            gaps.Add((gapStart, gapEnd));
                        }
                    }

                    lastTilePosition = currentPosition;
                }
            }
            // Reset per row so a gap never spans two rows.
            lastTilePosition = null;
        }

        return gaps;
    }

    /// <summary>
    /// Needs an AudioSource on this GameObject. It maps the theme to index 0–2 of that family's
    /// music array, then replaces the clip and restarts playback.
    /// </summary>
    private void PlayThemeMusic()
    {
        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            Debug.LogError("AudioSource component not found on the GameObject.");
            return;
        }

        AudioClip selectedMusic = null;

        switch (currentThemeType)
        {
            case ThemeType.Forest1:
                selectedMusic = forestMusic[0];
                break;
            case ThemeType.Forest2:
                selectedMusic = forestMusic[1];
                break;
            case ThemeType.Forest3:
                selectedMusic = forestMusic[2];
                break;
            case ThemeType.Space1:
                selectedMusic = spaceMusic[0];
                break;
            case ThemeType.Space2:
                selectedMusic = spaceMusic[1];
                break;
            case ThemeType.Space3:
                selectedMusic = spaceMusic[2];
                break;
            case ThemeType.Snow1:
                selectedMusic = snowMusic[0];
                break;
            case ThemeType.Snow2:
                selectedMusic = snowMusic[1];
                break;
            case ThemeType.Snow3:
                selectedMusic = snowMusic[2];
                break;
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

     /// <summary>
     /// Moves the player two units above the top tile of the leftmost occupied column and destroys
     /// enemies and traps within 0.5 units of that spot. On an empty tilemap it regenerates and
     /// retries.
     /// </summary>
     public void PlacePlayer()
    {
        if (player != null)
        {
            Vector3Int firstTilePosition = FindFirstTilePosition();
            if (firstTilePosition != new Vector3Int(-1, -1, -1))
            {
                Vector3 playerWorldPosition = tilemap.CellToWorld(firstTilePosition) + new Vector3(0.5f, 2f, 0f); // Offset to position on top of the tile

                // Check and destroy existing objects with the 'Enemy', 'Trap', or 'NinaFrogBig' tag at the position
                Collider2D[] colliders = Physics2D.OverlapCircleAll(playerWorldPosition, 0.5f); // Use an appropriate radius
                foreach (Collider2D collider in colliders)
                {
                    if (collider.gameObject.tag == "Enemy" || collider.gameObject.tag == "Trap" || collider.gameObject.tag == "NinaFrogBig")
                    {
                        Destroy(collider.gameObject); // Destroy the object
                    }
                }

                // Destroy takes effect at the end of the frame, so the removed objects still exist
                // when the player is moved.
                player.transform.position = playerWorldPosition;
                Debug.Log("Player positioned at " + player.transform.position);
            }
            else
            {
                Debug.LogError("No tiles found in the tilemap.");
           
              // Regenerates with the values last passed to GenerateLevel (the first level's before
              // any), then retries. This recursion has no depth limit if generation keeps producing
              // no tiles.
              GenerateLevel(minPrefabDistance, minRectangles, maxRectangles, targetAvgWidth, targetAvgHeight, numGoodPrefabs, numBadPrefabs, averageDistanceGood, averageDistanceBad, PathfindingObstacles,numberOfEnemies, MinX, MaxX, MinY, MaxY);
                PlacePlayer();
            }
        }
        else
        {
            Debug.LogError("Player object not set in LevelGenerator.");
        }
    }

    /// <summary>
    /// Picks the smallest x and, within that column, the largest y. Example: tiles (0,1), (0,3) and
    /// (2,5) give (0,3). Returns (-1,-1,-1) when there are no tiles, and callers test for that
    /// value.
    /// </summary>
    private Vector3Int FindFirstTilePosition()
    {
        BoundsInt bounds = tilemap.cellBounds;
        Vector3Int firstTilePosition = new Vector3Int(int.MaxValue, int.MinValue, 0);

        foreach (Vector3Int position in bounds.allPositionsWithin)
        {
            if (tilemap.GetTile(position) != null)
            {
                if (position.x < firstTilePosition.x || (position.x == firstTilePosition.x && position.y > firstTilePosition.y))
                {
                    firstTilePosition = position;
                }
            }
        }

        return firstTilePosition.x != int.MaxValue ? firstTilePosition : new Vector3Int(-1, -1, -1);
    }

   /// <summary>
   /// Returns the enemy and its prefab label, or (null, null) when no run exists or all tries land
   /// in tiles. The enemy patrols from a random cell of the run to the run's last cell, both 3
   /// units up. Because the tilemap does not change between calls, every enemy of one generation
   /// shares that end point.
   /// </summary>
   private (GameObject, string) PlaceEnemyRandomly()
    {
        // Only columns 4 to 12 are searched.
        List<Vector3Int> eligibleGroup = FindContinuousGroupInRange(4, 12);

        if (eligibleGroup.Count > 0)
        {
            Vector3Int startPosition = eligibleGroup.First();
            Vector3Int endPosition = eligibleGroup.Last();

            Vector3 enemyWorldStartPosition;
            Vector3 enemyWorldEndPosition;
            int attempts = 0;
            // Each try takes a random start at least two cells short of the run's end, so that
            // enemies on the same run do not stack; the end does not change, so an end inside tiles
            // fails all 10 tries.
            do
            {
                // The upper bound is exclusive, so a 6-cell run gives index 0 to 3, while the end
                // is index 5.
                startPosition = eligibleGroup[UnityEngine.Random.Range(0, eligibleGroup.Count - 2)];
                enemyWorldStartPosition = tilemap.CellToWorld(startPosition) + new Vector3(0, 3, 0); // Adjust the Y offset as needed
                enemyWorldEndPosition = tilemap.CellToWorld(endPosition) + new Vector3(0, 3, 0); // Adjust the Y offset as needed
                attempts++;
            } while ((IsNodeCollidingWithTilemap(enemyWorldStartPosition) || IsNodeCollidingWithTilemap(enemyWorldEndPosition)) && attempts < 10);

            // When the loop ran 10 times no enemy is spawned, even if the tenth try was free.
            if (attempts < 10)
            {
                // Range(0, 2) returns 0 or 1, so each prefab has even odds.
                bool useBigEnemyPrefab = UnityEngine.Random.Range(0, 2) == 0;
                GameObject enemy = Instantiate(useBigEnemyPrefab ? enemyPrefabbig : enemyPrefab, enemyWorldStartPosition, Quaternion.identity);

                EnemyMovement movement = enemy.GetComponent<EnemyMovement>();
                if (movement != null)
                {
                    movement.startPosition = enemyWorldStartPosition;
                    movement.endPosition = enemyWorldEndPosition;
                }

                string enemyPrefabType = useBigEnemyPrefab ? "Big" : "Regular";

                return (enemy, enemyPrefabType);
            }
        }

        return (null, null);
    }


    /// <summary>
    /// Finds the longest horizontal run of filled cells whose x lies in [startX, endX], scanning
    /// rows top to bottom. Only a strictly longer run replaces the best, so equal runs keep the
    /// higher row. Example: cells 4–7 on row 5 and 6–12 on row 3 give the 7-cell run on row 3. Runs
    /// are cut off at the window edges.
    /// </summary>
    private List<Vector3Int> FindContinuousGroupInRange(int startX, int endX)
    {
        BoundsInt bounds = tilemap.cellBounds;
        List<Vector3Int> maxGroup = new List<Vector3Int>();
        List<Vector3Int> currentGroup = new List<Vector3Int>();

        for (int y = bounds.yMax; y >= bounds.yMin; y--)
        {
            currentGroup.Clear();
            for (int x = Math.Max(bounds.xMin, startX); x <= Math.Min(bounds.xMax, endX); x++)
            {
                Vector3Int position = new Vector3Int(x, y, 0);
                if (tilemap.GetTile(position) != null)
                {
                    currentGroup.Add(position);
                }
                else
                {
                    if (currentGroup.Count > maxGroup.Count)
                    {
                        maxGroup.Clear();
                        maxGroup.AddRange(currentGroup);
                    }
                    currentGroup.Clear();
                }
            }
            // Closes a run that reaches the right edge of the window.
            if (currentGroup.Count > maxGroup.Count)
            {
                maxGroup.Clear();
                maxGroup.AddRange(currentGroup);
            }
        }

        return maxGroup.Count > 0 ? maxGroup : new List<Vector3Int>(); // Return an empty list if no group found
    }


    /// <summary>
    /// Returns every tile cell except those in the leftmost and rightmost occupied columns. The
    /// first pass finds those two columns and the second filters by them. An empty tilemap gives an
    /// empty list.
    /// </summary>
    private List<Vector3Int> FindEligibleTiles()
    {
        List<Vector3Int> eligibleTiles = new List<Vector3Int>();
        BoundsInt bounds = tilemap.cellBounds;

        // Find the minimum and maximum x positions to exclude the edges
        int minX = int.MaxValue;
        int maxX = int.MinValue;

        foreach (Vector3Int position in bounds.allPositionsWithin)
        {
            if (tilemap.GetTile(position) != null)
            {
                if (position.x < minX)
                    minX = position.x;
                if (position.x > maxX)
                    maxX = position.x;
            }
        }

        // Gather tiles that are not at the minimum or maximum x positions
        foreach (Vector3Int position in bounds.allPositionsWithin)
        {
            if (tilemap.GetTile(position) != null && position.x != minX && position.x != maxX)
            {
                eligibleTiles.Add(position);
            }
        }

        return eligibleTiles;
    }
    
       /// <summary>
       /// The parameters are kept in the same-named fields, which PlacePlayer's retry and
       /// GenerateLevelFromData read.
       /// </summary>
       public void GenerateLevel(float minPrefabDistance, int minRectangles, int maxRectangles, float targetAvgWidth, float targetAvgHeight, int numGoodPrefabs, int numBadPrefabs, float averageDistanceGood, float averageDistanceBad, int PathfindingObstacles, int numberOfEnemies, int MinX, int MaxX, int MinY, int MaxY)
    {
        this.minPrefabDistance = minPrefabDistance;
        this.minRectangles = minRectangles;
        this.maxRectangles = maxRectangles;
        this.targetAvgWidth = targetAvgWidth;
        this.targetAvgHeight = targetAvgHeight;
        this.numGoodPrefabs = numGoodPrefabs;
        this.numBadPrefabs = numBadPrefabs;
        this.averageDistanceGood = averageDistanceGood;
        this.averageDistanceBad = averageDistanceBad;
        this.PathfindingObstacles = PathfindingObstacles;
        this.numberOfEnemies = numberOfEnemies;
        this.MinX = MinX;
        this.MaxX = MaxX;
        this.MinY = MinY;
        this.MaxY = MaxY;
         // Only platforms made by this call should reach StorePlatformPositions.
         instantiatedPlatforms.Clear();
        // Tiles are removed at once, but destroyed objects linger until the end of the frame, so
        // overlap queries later in this call can still hit them.
        ClearLevel();
        // GetTopYPosition raycasts against this layer, and groundLayer must include it for
        // IsPositionColliding to see tiles.
        tilemap.gameObject.layer = LayerMask.NameToLayer("Ground");
       // Rectangle arrays are sized by maxRectangles, not by the count drawn below.
       LevelData levelData = new LevelData
    {
        levelWidth = levelWidth,
        levelHeight = levelHeight,
        rectanglePositions = new int[maxRectangles],
        rectangleHeights = new int[maxRectangles],
        rectangleWidths = new int[maxRectangles],

    };
  // Local lists that hide the tilePositionsList field. Their contents are copied into levelData
  // before saving.
  List<Vector3Int> tilePositionsList = new List<Vector3Int>();
    List<string> tileBaseNamesList = new List<string>();
    List<Vector3> prefabPositionsList = new List<Vector3>();
    List<int> prefabTypesList = new List<int>();
    List<Vector3> spikePositionsList = new List<Vector3>();
       
        // numRectangles is drawn from [minRectangles, maxRectangles] inclusive, so the saved
        // rectangle arrays sized by maxRectangles can hold trailing zero slots when fewer are
        // drawn.
        int numRectangles = UnityEngine.Random.Range(minRectangles, maxRectangles + 1);
        int baseRectangleWidth = levelWidth / numRectangles;
        int currentX = 0;

        // Calculate target average widths and heights with a tolerance range
       List<int> widths = CalculateRectangleSizes(numRectangles, targetAvgWidth, levelWidth);
            List<int> heights = CalculateRectangleSizes(numRectangles, targetAvgHeight, levelHeight);


        // Runs once, for rectangle 0 at MinX. The middle rectangles take random x in [MinX, MaxX)
        // and the last sits at MaxX, so rectangles can overlap and are not sorted by x.
        for (int i = 0; i < 1; i++)
        {
            int rectX = MinX;
            // Unity's int Range excludes its maximum, so the bottom row is in [MinY, MaxY - 1].
            int rectY = UnityEngine.Random.Range(MinY, MaxY);
            int randomWidth = widths[i];
            int randomHeight = heights[i];

            GenerateRectangle(rectX, rectY, randomWidth, randomHeight);
            levelData.rectanglePositions[i] = rectX;
            levelData.rectangleHeights[i] = randomHeight;
            levelData.rectangleWidths[i] = randomWidth;
            // Cells are read back after drawing. Where rectangles overlap, a cell is recorded once
            // per rectangle covering it.
            for (int x = rectX; x < rectX + randomWidth; x++)
            {
                for (int y = rectY; y < rectY + randomHeight; y++)
                {
                    Vector3Int position = new Vector3Int(x, y, 0);
                    TileBase tile = tilemap.GetTile(position);
                    if (tile != null)
                    {
                        tilePositionsList.Add(position);
                        tileBaseNamesList.Add(tile.name);
                    }
                }
            }

            currentX = rectX + randomWidth;
        }

        // Covers indices 1 to numRectangles - 2, so with two rectangles it does nothing.
        for (int i = 1; i < numRectangles -1 ; i++)
        {
            int rectX = UnityEngine.Random.Range(MinX, MaxX);
            int rectY = UnityEngine.Random.Range(MinY, MaxY);
            int randomWidth = widths[i];
            int randomHeight = heights[i];

            GenerateRectangle(rectX, rectY, randomWidth, randomHeight);
            levelData.rectanglePositions[i] = rectX;
            levelData.rectangleHeights[i] = randomHeight;
            levelData.rectangleWidths[i] = randomWidth;

            for (int x = rectX; x < rectX + randomWidth; x++)
            {
                for (int y = rectY; y < rectY + randomHeight; y++)
                {
                    Vector3Int position = new Vector3Int(x, y, 0);
                    TileBase tile = tilemap.GetTile(position);
                    if (tile != null)
                    {
                        tilePositionsList.Add(position);
                        tileBaseNamesList.Add(tile.name);
                    }
                }
            }

            currentX = rectX + randomWidth;
        }
        
        // Runs once, for the last index. With a single rectangle it redraws index 0 at MaxX and
        // overwrites slot 0 of the saved arrays, while the tiles drawn at MinX stay.
        for (int i = (numRectangles-1); i < numRectangles; i++)
        {
            int rectX  =  MaxX;
            int rectY = UnityEngine.Random.Range(MinY, MaxY);
            int randomWidth = widths[i];
            int randomHeight = heights[i];

            GenerateRectangle(rectX, rectY, randomWidth, randomHeight);
            levelData.rectanglePositions[i] = rectX;
            levelData.rectangleHeights[i] = randomHeight;
            levelData.rectangleWidths[i] = randomWidth;


            for (int x = rectX; x < rectX + randomWidth; x++)
            {
               for (int y = rectY; y < rectY + randomHeight; y++)
                {
                    Vector3Int position = new Vector3Int(x, y, 0);
                    TileBase tile = tilemap.GetTile(position);
                    if (tile != null)
                    {
                        tilePositionsList.Add(position);
                        tileBaseNamesList.Add(tile.name);
                    }
                }
            }

            // Ends as the right end of the last rectangle; for example MaxX 10 and width 4 give
            // 14.
            currentX = rectX + randomWidth;
        }

         // Averages run over the drawn rectangles only, not the unused slots of the arrays.
         float averageWidth = (float)levelData.rectangleWidths.Take(numRectangles).Average();
        float averageHeight = (float)levelData.rectangleHeights.Take(numRectangles).Average();

        // Assign these values to the DataRecorder instance
        if (dataRecorder != null)
        {
            dataRecorder.averageWidths = averageWidth;
            dataRecorder.averageHeights = averageHeight;
            dataRecorder.RectNumber = numRectangles;
        }

        
        // Border positions are fixed in world space and do not depend on the level size.
        CreateSpikeLine();

        Vector3Int firstTilePosition = FindFirstTilePosition();
        Vector3 firstTileWorldPosition = tilemap.CellToWorld(firstTilePosition);

        
        int rightX = MaxX;
        // Prefabs go from 7 columns right of the leftmost rectangle start up to MaxX, exclusive.
        // With two or more rectangles that leftmost start is MinX, so MinX 0 and MaxX 10 give x
        // from 7 to 9.
        int leftX = Mathf.Min(levelData.rectanglePositions.Take(numRectangles).ToArray()) + 7;
        int topY = (int)firstTileWorldPosition.y;

        PlacePrefabsAboveRectangles(rightX, leftX, topY, prefabPositionsList, prefabTypesList, firstTileWorldPosition + new Vector3(0.5f, 1f, 0f), numGoodPrefabs, numBadPrefabs, averageDistanceGood, averageDistanceBad);

       
        // PlacePrefabsAboveRectangles tests tiles through HasTile, so the collider only needs to
        // exist before the end marker, enemy and platform steps.
        AddTilemapCollider();
        PlaceEndPrefab();

        // Right end of the last rectangle drawn.
        levelData.endPrefabXPosition = currentX; // Adjust end prefab X position
        levelData.prefabPositions = prefabPositionsList.ToArray();
        levelData.prefabTypes = prefabTypesList.ToArray();
        levelData.tilePositions = tilePositionsList.ToArray();
        levelData.tileBaseNames = tileBaseNamesList.ToArray();
        levelData.spikePositions = spikePositionsList.ToArray();

        // Places the player 1 unit above the top-left tile, where PlacePlayer uses 2; with no
        // tiles the player is not moved.
        Vector3Int initialTilePosition = FindFirstTilePosition();
        if (initialTilePosition != new Vector3Int(-1, -1, -1))
        {
            Vector3 playerWorldPosition = tilemap.CellToWorld(initialTilePosition) + new Vector3(0.5f, 1f, 0f); // Adjust position as needed
            player.transform.position = playerWorldPosition;
        }

         // Runs after tiles, prefabs and the collider exist and before enemies and platforms are
         // added.
         Pathfinder pathfinderRef = player.GetComponent<Pathfinder>();
        if (pathfinderRef != null)
        {
            pathfinderRef.TriggerPathfinding(PathfindingObstacles);
           
        }
        else
        {
            Debug.LogError("[LevelGenerator] Pathfinder component not found on player.");
        }



       levelData.enemyStartPositions = new List<Vector3>();
         levelData.enemyEndPositions = new List<Vector3>();
        levelData.enemyPrefabTypes = new List<string>();

// Each try is independent, and a failed placement records nothing, so the saved lists can hold
// fewer than numberOfEnemies entries.
for (int i = 0; i < numberOfEnemies; i++)
{
    (GameObject enemy, string enemyPrefabType) = PlaceEnemyRandomly();
    if (enemy != null)
    {
        EnemyMovement movement = enemy.GetComponent<EnemyMovement>();
        levelData.enemyStartPositions.Add(movement.startPosition);
        levelData.enemyEndPositions.Add(movement.endPosition);
        levelData.enemyPrefabTypes.Add(enemyPrefabType);
    }
}

       
         // Must run before StorePlatformPositions, which reads the platforms this step creates.
         PlaceMovingPlatforms();
           StorePlatformPositions(ref levelData);
        int newBackgroundIndex;
        do
        {
            newBackgroundIndex = UnityEngine.Random.Range(0, backgroundSprites.Length);
        } while (newBackgroundIndex == lastUsedBackgroundIndex);

        // Uses the theme's own background arrays.
        PlaceBackground();
        // Written after PlaceBackground, so the saved backgroundIndex is this level's sprite.
        SaveLevel(levelData);
        PlayThemeMusic();

        
        // The recorder gets the generation parameters last; the rectangle averages were written
        // earlier.
        if (dataRecorder != null)
        {
            dataRecorder.minPrefabDistance = minPrefabDistance;
            dataRecorder.numGoodPrefabs = numGoodPrefabs;
            dataRecorder.numBadPrefabs = numBadPrefabs;
            dataRecorder.averageDistanceGood = averageDistanceGood;
            dataRecorder.averageDistanceBad = averageDistanceBad;
            dataRecorder.PathfindingObstacles = PathfindingObstacles;
            dataRecorder.numberOfEnemies = numberOfEnemies;
            dataRecorder.MinX = MinX;
            dataRecorder.MaxX = MaxX;
            dataRecorder.MinY = MinY;
            dataRecorder.MaxY = MaxY;
        }
    }

    /// <summary>
    /// All sizes but the last are random; the last tries to bring the total to targetAvgSize *
    /// count, and every size is clamped to [3, maxSize]. Example with count 4, target 3 and maxSize
    /// 20: the first three come from 3 to 5, say 4, 5, 3, totalling 12. The last is round(12 - 12)
    /// = 0, clamped to 3, so the average ends up 3.75 rather than 3.
    /// </summary>
    private List<int> CalculateRectangleSizes(int count, float targetAvgSize, int maxSize)
    {
        List<int> sizes = new List<int>();

       
        float totalSize = 0f;
        for (int i = 0; i < count; i++)
        {
            int size;
            if (i == count - 1)
            {
                size = Mathf.RoundToInt(targetAvgSize * count - totalSize);
            }
            else
            {
                // The int upper bound is exclusive; target 3 gives round(6) = 6, so sizes 3 to 5.
                size = UnityEngine.Random.Range(3, Mathf.Min(maxSize, Mathf.RoundToInt(targetAvgSize * 2)));
            }

           
            size = Mathf.Clamp(size, 3, maxSize);

            sizes.Add(size);
            totalSize += size;
        }

        return sizes;
    }

    /// <summary>
    /// Builds new parallel arrays of the start and end points of each platform made this
    /// generation.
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
/// Instantiates 82 spikes around fixed world bounds: 21 in each horizontal row and 20 in each
/// vertical column. They are not parented to this object, so ClearLevel removes them only if the
/// spike prefab carries one of its tags.
/// </summary>
private void CreateSpikeLine()
{
          // Top and bottom borders
    float rowY = -1.7f;
    float stepX = 2f;
    
    // x runs -14, -12, ... 26, which is 21 spikes per row.
    for (float x = -14f; x <= 26f; x += stepX)
    {
        Instantiate(spikesPrefab, new Vector3(x, rowY, 0), Quaternion.identity);
    }

    rowY = 17.6f;
    for (float x = -14f; x <= 26f; x += stepX)
    {
        Instantiate(spikesPrefab, new Vector3(x, rowY, 0), Quaternion.identity);
    }

    // Vertical borders
    float startX = -14.9f;
    float endX = 24.6f;
    float stepY = 1f;

    // Left vertical border
    for (float y = -1.7f; y <= 17.6f; y += stepY)
    {
        Instantiate(spikesPrefab, new Vector3(startX, y, 0), Quaternion.identity);
    }

    // Right vertical border
    for (float y = -1.7f; y <= 17.6f; y += stepY)
    {
        Instantiate(spikesPrefab, new Vector3(endX, y, 0), Quaternion.identity);
    }
}


    /// <summary>
    /// Places one spike per whole x in [start, end) on row 0; start 3 and end 6 give spikes at 3, 4
    /// and 5.
    /// </summary>
    private void FillGapWithSpikes(int start, int end)
    {
        // Assuming gaps can be filled with spikes placed at fixed Y position
        int groundYPosition = 0;

        for (int x = start; x < end; x++)
        {
            Instantiate(spikesPrefab, new Vector3(x, groundYPosition, 0), Quaternion.identity);
        }
    }

    /// <summary>
    /// Puts the end marker 3 units above the rightmost tile, offset half a unit in x, reusing a
    /// scene object found by the prefab's name or instantiating a new one. Nothing happens when the
    /// tilemap is empty. GameObject.Find only returns active objects.
    /// </summary>
    private void PlaceEndPrefab()
    {
        Vector3Int rightmostTilePosition = FindRightmostTilePosition();
        if (rightmostTilePosition.x != -1)
        {
            Vector3 endPrefabWorldPosition = tilemap.CellToWorld(rightmostTilePosition) + new Vector3(0.5f, 3f, 0f);
            // No layer mask, so colliders on every layer count, the tilemap's included.
            Collider2D[] colliders = Physics2D.OverlapCircleAll(endPrefabWorldPosition, radiusToCheckForBadPrefabs);

            bool collisionDetected = false;
            foreach (Collider2D col in colliders)
            {
                // Check if the collider belongs to an object other than the endPrefab
                if (col.gameObject != endPrefab)
                {
                    collisionDetected = true;
                    break;
                }
            }

            if (!collisionDetected)
            {
                GameObject existingEndPrefab = GameObject.Find(endPrefab.name);
                if (existingEndPrefab != null)
                {
                    existingEndPrefab.transform.position = endPrefabWorldPosition;
                }
                else
                {
                    Instantiate(endPrefab, endPrefabWorldPosition, Quaternion.identity);
                }
            }
            else
            {
                float adjustedY = endPrefabWorldPosition.y + 0f;
                GameObject existingEndPrefab = GameObject.Find(endPrefab.name);
                if (existingEndPrefab != null)
                {
                    existingEndPrefab.transform.position = new Vector3(endPrefabWorldPosition.x, adjustedY, endPrefabWorldPosition.z);
                }
                else
                {
                    Instantiate(endPrefab, new Vector3(endPrefabWorldPosition.x, adjustedY, endPrefabWorldPosition.z), Quaternion.identity);
                }
            }
        }
    }

    /// <summary>
    /// Largest x and, within that column, largest y; tiles (3,2), (8,1) and (8,4) give (8,4).
    /// Returns (-1,-1,-1) when there are no tiles.
    /// </summary>
    private Vector3Int FindRightmostTilePosition()
    {
        BoundsInt bounds = tilemap.cellBounds;
        Vector3Int rightmostTilePosition = new Vector3Int(int.MinValue, int.MinValue, 0);

        foreach (Vector3Int position in bounds.allPositionsWithin)
        {
            if (tilemap.GetTile(position) != null)
            {
                if (position.x > rightmostTilePosition.x || (position.x == rightmostTilePosition.x && position.y > rightmostTilePosition.y))
                {
                    rightmostTilePosition = position;
                }
            }
        }

        return rightmostTilePosition.x != int.MinValue ? rightmostTilePosition : new Vector3Int(-1, -1, -1);
    }
    /// <summary>
    /// Casts a ray straight down on the "Ground" layer from half a unit above the centre of the top
    /// row's cell in that column. Returns the hit's y, or the ray origin's y on a miss.
    /// </summary>
    private float GetTopYPosition(Tilemap tilemap, int xPosition)
{
    Vector2 rayOrigin = tilemap.GetCellCenterWorld(new Vector3Int(xPosition, tilemap.cellBounds.yMax - 1, 0));
    rayOrigin.y += 0.5f;
    Ray2D ray = new Ray2D(rayOrigin, Vector2.down);
    RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, LayerMask.GetMask("Ground"));
    if (hit.collider != null)
    {
        Debug.Log("Ray hit at position: " + hit.point);
        return hit.point.y;
    }
    else
    {
        Debug.Log("Ray didn't hit anything, returning ray origin position: " + rayOrigin);
        return rayOrigin.y;
    }
}
   
  /// <summary>
  /// Fills cells x in [startX, startX + width) and y in [startY, startY + height) and overwrites
  /// tiles already there. A zero width or height draws nothing.
  /// </summary>
  private void GenerateRectangle(int startX, int startY, int width, int height)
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
 /// Edges are judged against the level box (column 0, column levelWidth - 1, row levelHeight - 1),
 /// not the rectangle's own sides; the top row wins over the sides. With a 20-by-10 level, (0,9) is
 /// a top edge, (19,4) a right edge and (5,5) regular.
 /// </summary>
 private TileBase DetermineTileToPlace(int x, int y)
{
 
     bool isLeftEdge = (x == 0);
    bool isRightEdge = (x == levelWidth - 1);
    bool isTopEdge = (y == levelHeight - 1);

    switch (currentThemeType)
    {
        case ThemeType.Forest1:
        case ThemeType.Forest2:
        case ThemeType.Forest3:
            if (isTopEdge)
                return foresttopEdgeTile;
            else if (isLeftEdge)
                return forestleftEdgeTile;
            else if (isRightEdge)
                return forestrightEdgeTile;
            else
                return forestregularTile;

        case ThemeType.Snow1:
        case ThemeType.Snow2:
        case ThemeType.Snow3:
            if (isTopEdge)
                return snowtopEdgeTile;
            else if (isLeftEdge)
                return snowleftEdgeTile;
            else if (isRightEdge)
                return snowrightEdgeTile;
            else
                return snowregularTile;

        case ThemeType.Space1:
        case ThemeType.Space2:
        case ThemeType.Space3:
            if (isTopEdge)
                return spacetopEdgeTile;
            else if (isLeftEdge)
                return spaceleftEdgeTile;
            else if (isRightEdge)
                return spacerightEdgeTile;
            else
                return spaceregularTile;

        // Reached only by a value cast from outside the enum; a null tile leaves the cell empty.
        default:
            Debug.LogError("Unknown theme type");
            return null;
    }
}


  /// <summary>
  /// Indices 0–2 are forest, 3–5 snow and 6–8 space, so 4 gives Snow2. Out-of-range values log an
  /// error and keep the current theme. The change shows on the next generation or load, not on
  /// tiles already drawn.
  /// </summary>
  public void SetTheme(int themeIndex)
    {
        if (themeIndex < 0 || themeIndex > 8)
        {
            Debug.LogError("Invalid theme index");
            return;
        }

        currentThemeType = (ThemeType)themeIndex;
    }

    /// <summary>
    /// Places the given numbers of Cherry/Melon-tagged and Trap-tagged prefabs at random
    /// whole-number spots, x in [leftX, rightX) and y from 0 to 14, then records them. Each group
    /// needs at least one tagged prefab whenever its count is above zero, because PlacePrefab
    /// indexes its list. The local minPrefabDistance of 0.5 hides the field and the
    /// minPrefabDistance parameter of GenerateLevel.
    /// </summary>
    private void PlacePrefabsAboveRectangles(int rightX, int leftX, int topY, List<Vector3> prefabPositions, List<int> prefabTypes, Vector3 firstTileWorldPosition, int totalGoodPrefabs, int totalBadPrefabs, float averageDistanceGood, float averageDistanceBad)
   {    
    int minY = 0;
    int maxY = 14;
    float minPrefabDistance = 0.5f;
    List<int> goodPrefabIndices = new List<int>();
    List<int> badPrefabIndices = new List<int>();
    int maxAttempts = 3;

    for (int i = 0; i < prefabs.Length; i++)
    {
        if (prefabs[i].CompareTag("Cherry") || prefabs[i].CompareTag("Melon"))
        {
            goodPrefabIndices.Add(i);
        }
        else if (prefabs[i].CompareTag("Trap"))
        {
            badPrefabIndices.Add(i);
        }
    }
    

    // Place good prefabs
    Vector3 lastGoodPrefabPosition = Vector3.zero;
    for (int i = 0; i < totalGoodPrefabs; i++)
    {
        Vector3 goodPosition;
        do 
        {
            int randomY = UnityEngine.Random.Range(minY, maxY + 1);
            int randomX = UnityEngine.Random.Range(leftX, rightX);
            goodPosition = new Vector3(randomX, randomY, 0);
            
        } while (lastGoodPrefabPosition != Vector3.zero && Vector3.Distance(goodPosition, lastGoodPrefabPosition) < minPrefabDistance);

        // Only the cell holding the point is tested. A hit moves the point by up to 3 units
        // through AdjustPositionToAvoidTilemapCollision.
        if (IsNodeCollidingWithTilemap(goodPosition))
        {
            goodPosition = AdjustPositionToAvoidTilemapCollision(goodPosition, maxAttempts);
        }

        PlacePrefab(goodPrefabIndices, goodPosition, prefabPositions, prefabTypes);
        lastGoodPrefabPosition = goodPosition;
    }

    // Place bad prefabs
    Vector3 lastBadPrefabPosition = Vector3.zero;
    for (int i = 0; i < totalBadPrefabs; i++)
    {
        Vector3 badPosition;
        do 
        {
            int randomY = UnityEngine.Random.Range(minY, maxY + 1);
            int randomX = UnityEngine.Random.Range(leftX, rightX);
            badPosition = new Vector3(randomX, randomY, 0);
            
        } while (lastBadPrefabPosition != Vector3.zero && Vector3.Distance(badPosition, lastBadPrefabPosition) < minPrefabDistance);

        // Same handling as for the good prefabs above.
        if (IsNodeCollidingWithTilemap(badPosition))
        {
            badPosition = AdjustPositionToAvoidTilemapCollision(badPosition, maxAttempts);
        }

        PlacePrefab(badPrefabIndices, badPosition, prefabPositions, prefabTypes);
        lastBadPrefabPosition = badPosition;
    }
}
/// <summary>
/// True when the cell that contains the world point holds a tile.
/// </summary>
bool IsNodeCollidingWithTilemap(Vector3 position)
{
    // Convert world position to tilemap coordinates
    Vector3Int gridPosition = tilemap.WorldToCell(position);
    
    // Check if there's a tile at this position
    return tilemap.HasTile(gridPosition);
}
    
 /// <summary>
 /// Tries offsets from -maxOffset to +maxOffset in 0.1 steps, x outer and y inner, about 61 by 61
 /// points for 3, and returns the first free one. That biases results to the lower left: for (10,5)
 /// with offset 3 the first candidate is (7,2). If none is free the input comes back unchanged.
 /// </summary>
 private Vector3 AdjustPositionToAvoidTilemapCollision(Vector3 position, float maxOffset)
{
    for (float x = -maxOffset; x <= maxOffset; x += 0.1f)
    {
        for (float y = -maxOffset; y <= maxOffset; y += 0.1f)
        {
            Vector3 adjustedPosition = position + new Vector3(x, y, 0);
            if (!IsNodeCollidingWithTilemap(adjustedPosition))
            {
                return adjustedPosition;
            }
        }
    }
    
    // If no non-colliding position is found, return the original position
    return position; 
}


/// <summary>
/// For up to maxAttempts rounds it tries a vertical shift; if that finds nothing it tries one
/// random x at the original height. The first free spot found is returned, otherwise the original
/// position.
/// </summary>
private Vector3 AdjustPosition(Vector3 originalPosition, int minX, int maxX, int minY, int maxY, float checkRadius, int maxOffset, bool prioritizeUpward, int maxAttempts, float stepSize)
{
    Vector3 adjustedPosition = originalPosition;
    for (int attempt = 0; attempt < maxAttempts; attempt++)
    {
        Vector3 testPosition = adjustedPosition;

        // Adjust Y position
        testPosition = AdjustYPosition(testPosition, minY, maxY, checkRadius, maxOffset, prioritizeUpward, maxAttempts, stepSize);

        // If Y position adjustment didn't change anything, try again with a new X
        if (Mathf.Approximately(testPosition.y, adjustedPosition.y))
        {
            // Pick a new random X position
            float newX = UnityEngine.Random.Range(minX, maxX);
            testPosition.x = newX;

            // Check the new position
            if (CheckAndReturnPosition((int)testPosition.y, testPosition, checkRadius, out Vector3 newPosition))
            {
                return newPosition;
            }
        }
        else
        {
            // Found a valid Y position
            return testPosition;
        }
    }
    
    Debug.Log("No collision-free position found, using original position");
    return originalPosition;
}

/// <summary>
/// Alternates outward from the truncated height in steps of stepSize. With y 5, offset 3 and upward
/// first it tries 6, 4, 7, 3, 8, 2, skipping heights outside [minY, maxY]. stepSize is truncated to
/// an int, so it must be at least 1 for the offset to advance.
/// </summary>
private Vector3 AdjustYPosition(Vector3 originalPosition, int minY, int maxY, float checkRadius, int maxOffset, bool prioritizeUpward, int maxAttempts, float stepSize)
{
    int originalY = (int)originalPosition.y;

    for (int yOffset = 1; yOffset <= maxOffset; yOffset += (int)stepSize)
    {
        int upwardY = originalY + yOffset;
        int downwardY = originalY - yOffset;

        if (prioritizeUpward)
        {
            // Check upward position first
            if (upwardY <= maxY && CheckAndReturnPosition(upwardY, originalPosition, checkRadius, out Vector3 upwardPosition))
            {
                return upwardPosition;
            }
            // If upward position wasn't found or valid, check downward
            if (downwardY >= minY && CheckAndReturnPosition(downwardY, originalPosition, checkRadius, out Vector3 downwardPosition))
            {
                return downwardPosition;
            }
        }
        else
        {
            // Check downward position first
            if (downwardY >= minY && CheckAndReturnPosition(downwardY, originalPosition, checkRadius, out Vector3 downwardPosition))
            {
                return downwardPosition;
            }
            // If downward position wasn't found or valid, check upward
            if (upwardY <= maxY && CheckAndReturnPosition(upwardY, originalPosition, checkRadius, out Vector3 upwardPosition))
            {
                return upwardPosition;
            }
        }
    }

    // If no valid position is found, return the original position
    return originalPosition;
}

/// <summary>
/// Always fills newPosition with x and z kept and y set, and returns true when that spot has no
/// ground collider within checkRadius.
/// </summary>
private bool CheckAndReturnPosition(int newY, Vector3 originalPosition, float checkRadius, out Vector3 newPosition)
{
    newPosition = new Vector3(originalPosition.x, newY, originalPosition.z);
    return !IsPositionColliding(newPosition, checkRadius);
}

/// <summary>
/// Picks a prefab index at random from the group and records the spawned object's position and that
/// index for saving. An empty group makes the indexer throw ArgumentOutOfRangeException.
/// </summary>
private void PlacePrefab(List<int> prefabIndices, Vector3 position, List<Vector3> prefabPositions, List<int> prefabTypes)
{
    int prefabIndex = prefabIndices[UnityEngine.Random.Range(0, prefabIndices.Count)];
    GameObject prefab = Instantiate(prefabs[prefabIndex], position, Quaternion.identity);
    prefabPositions.Add(prefab.transform.position);
    prefabTypes.Add(prefabIndex);
    
}

   /// <summary>
   /// Spawns a temporary sphere for duration seconds. Unity's primitive sphere is 1 unit across, so
   /// the scale radius * 2 gives the requested radius, and its collider is switched off so it does
   /// not take part in physics.
   /// </summary>
   private void DrawDebugSphere(Vector3 position, float radius, Color color, float duration)
{
    // Create a new GameObject with a primitive sphere mesh
    GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
    Destroy(sphere, duration);
    sphere.transform.position = position;
    sphere.transform.localScale = Vector3.one * radius * 2f;

    // Set the material color
    Renderer renderer = sphere.GetComponent<Renderer>();
    renderer.material.color = color;

    // Optionally, you can assign a new material with a different shader if needed
    if (renderer != null)
    {
        renderer.material = new Material(Shader.Find("Standard")) { color = color };
    }

    // Optionally, disable the sphere's collider to avoid unwanted interactions
    Collider collider = sphere.GetComponent<Collider>();
    if (collider != null)
    {
        collider.enabled = false;
    }
}

/// <summary>
/// Tests for a groundLayer collider within checkRadius and draws the tested circle in the Scene
/// view for half a second, red on a hit and green otherwise.
/// </summary>
private bool IsPositionColliding(Vector3 position, float checkRadius)
{
    Collider2D collider = Physics2D.OverlapCircle(position, checkRadius, groundLayer);
    DebugDrawCircle(position, checkRadius, collider != null ? Color.red : Color.green, 0.5f);
    if (collider != null)
    {
        return true; // There is a collision with ground layer
    }
    return false;
}


        /// <summary>
        /// Draws a circle from segments 0.1 radians apart: 62 segments in the loop plus one closing
        /// segment back to angle 0.
        /// </summary>
        private void DebugDrawCircle(Vector3 center, float radius, Color color, float duration)
    {
        float angle = 0;
        float x = radius * Mathf.Cos(angle);
        float y = radius * Mathf.Sin(angle);
        Vector3 previousPos = center + new Vector3(x, y, 0);

        for (angle = 0.1f; angle < 2 * Mathf.PI; angle += 0.1f)
        {
            x = radius * Mathf.Cos(angle);
            y = radius * Mathf.Sin(angle);
            Vector3 newPos = center + new Vector3(x, y, 0);
            Debug.DrawLine(previousPos, newPos, color, duration);
            previousPos = newPos;
        }
        Debug.DrawLine(previousPos, center + new Vector3(radius * Mathf.Cos(0), radius * Mathf.Sin(0), 0), color, duration);
    }

    /// <summary>
    /// Same test as IsPositionColliding, without drawing.
    /// </summary>
    private bool IsPositionCollidingWithGround(Vector3 position, float checkRadius)
    {
        Collider2D collider = Physics2D.OverlapCircle(position, checkRadius, groundLayer);
        return collider != null;
    }

     /// <summary>
     /// The reverse of IsNodeCollidingWithTilemap.
     /// </summary>
     private bool IsPositionFreeOfTilemapCollisions(Vector3 position)
    {
        // Check if the position is within a tile in the tilemap
        Vector3Int cellPosition = tilemap.WorldToCell(position);
        return !tilemap.HasTile(cellPosition);
    }

    /// <summary>
    /// Unlike the ground checks, this one has no layer mask, so a collider on any layer counts.
    /// </summary>
    private Collider2D CheckForCollision(Vector3 position, float checkRadius)
    {
        return Physics2D.OverlapCircle(position, checkRadius);
    }

    
    /// <summary>
    /// Picks any sprite from backgroundSprites, repeats included.
    /// </summary>
    private void ChangeBackground()
    {
        int randomBackgroundIndex = UnityEngine.Random.Range(0, backgroundSprites.Length);
        background.GetComponent<SpriteRenderer>().sprite = backgroundSprites[randomBackgroundIndex];
    }

 /// <summary>
 /// Empties the tilemap at once, while destroyed objects disappear only at the end of the frame.
 /// Every tag passed to DestroyObjectsWithTag must be defined in the project, since
 /// FindGameObjectsWithTag throws for an unknown tag.
 /// </summary>
 private void ClearLevel()
{
    // Clear Tilemap
    tilemap.ClearAllTiles();

    // Destroy child game objects
    foreach (Transform child in transform)
    {
        Destroy(child.gameObject);
    }

    // Find and Destroy game objects with specific tags
    DestroyObjectsWithTag("Cherry");
    DestroyObjectsWithTag("Melon");
    DestroyObjectsWithTag("Trap");
    DestroyObjectsWithTag("Enemy");
    DestroyObjectsWithTag("NinaFrogBig");
    DestroyObjectsWithTag("Platform");
}

/// <summary>
/// Finds only active objects with the tag.
/// </summary>
private void DestroyObjectsWithTag(string tag)
{
    GameObject[] objects = GameObject.FindGameObjectsWithTag(tag);
    foreach (GameObject obj in objects)
    {
        Destroy(obj);
    }
}

   /// <summary>
   /// Can run any number of times; it adds a TilemapCollider2D and a static Rigidbody2D only when
   /// they are missing.
   /// </summary>
   private void AddTilemapCollider()
{
    if (tilemap.GetComponent<TilemapCollider2D>() == null)
    {
        tilemap.gameObject.AddComponent<TilemapCollider2D>();
    }

    // Ensure the TilemapCollider2D works correctly
    if (tilemap.GetComponent<Rigidbody2D>() == null)
    {
        var rigidbody = tilemap.gameObject.AddComponent<Rigidbody2D>();
        rigidbody.bodyType = RigidbodyType2D.Static;
    }
}

   /// <summary>
   /// Overwrites level_new.json on each generation. The background index and theme are filled in
   /// here, just before serialising.
   /// </summary>
   private void SaveLevel(LevelData levelData)
    {
        string path = Application.persistentDataPath + "/level_new.json";

         int currentBackgroundIndex = Array.IndexOf(backgroundSprites, background.GetComponent<SpriteRenderer>().sprite);
        levelData.backgroundIndex = currentBackgroundIndex >= 0 ? currentBackgroundIndex : 0;

        levelData.themeType = currentThemeType;

        
         string json = JsonUtility.ToJson(levelData);

        // Write JSON to file
        File.WriteAllText(path, json);
    }

    
     /// <summary>
     /// Reads the level.json path set in Start. It does not clear the level first, and unlike
     /// LoadLevelFromJson it does not recreate enemies, the spike border, the background or the
     /// music.
     /// </summary>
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
    /// Clears the level, reads level_new.json and sets the theme from it. It then recreates the
    /// saved enemies and rebuilds the rest through GenerateLevelFromData.
    /// </summary>
    public void LoadLevelFromJson()
    {
        ClearLevel();
        path = Application.persistentDataPath + "/level_new.json";
        if (File.Exists(path))
        {
            Debug.Log("Read file " + path);
            string json = File.ReadAllText(path);

            LevelData levelData = JsonUtility.FromJson<LevelData>(json);

            currentThemeType = levelData.themeType;

            // The three enemy lists are read by the same index.
            for (int i = 0; i < levelData.enemyStartPositions.Count; i++)
            {
                GameObject prefabToInstantiate = levelData.enemyPrefabTypes[i] == "Big" ? enemyPrefabbig : enemyPrefab;
                GameObject enemy = Instantiate(prefabToInstantiate, levelData.enemyStartPositions[i], Quaternion.identity);


                EnemyMovement movement = enemy.GetComponent<EnemyMovement>();
                if (movement != null)
                {
                    movement.startPosition = levelData.enemyStartPositions[i];
                    movement.endPosition = levelData.enemyEndPositions[i];
                }
            }

             GenerateLevelFromData(levelData);
        }

        else
        {
            Debug.LogError("Level file not found: " + path);
        }
        
        
        // These run whether or not the file was found, so a missing file still yields the border,
        // background and music of the current theme over an empty level.
        CreateSpikeLine();
        PlaceBackground();
        PlayThemeMusic();

        
       
    }


   /// <summary>
   /// Sets the background sprite by index into backgroundSprites and then always applies the fixed
   /// position and scale, even when the index is rejected.
   /// </summary>
   private void SetBackground(int index)
    {
        Debug.Log("SetBackground method called");
        if (background != null)
        {
            Debug.Log("Background object is set");

            // Ensure backgroundSprites is set and valid index is provided
            if (backgroundSprites != null && index >= 0 && index < backgroundSprites.Length)
            {
                Sprite selectedSprite = backgroundSprites[index];
                if (selectedSprite != null)
                {
                    background.GetComponent<SpriteRenderer>().sprite = selectedSprite;
                    Debug.Log("Background sprite set: " + selectedSprite.name);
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

            // Adjust the background position and scale
            background.transform.position = new Vector3(3.7f, 7.5f, 10f);
            background.transform.localScale = new Vector3(3f, 3f, 3f);
            Debug.Log("Background position and scale set");
        }
        else
        {
            Debug.LogError("Background object not set in LevelGenerator.");
        }
    }

    /// <summary>
    /// Same mapping as SelectPlatformPrefab.
    /// </summary>
    private GameObject GetPlatformPrefabForTheme(ThemeType themeType)
    {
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
                return null; // Handle unknown theme
        }
    }

    /// <summary>
    /// Adds the saved level on top of whatever the scene holds and does not clear first. Tiles are
    /// recomputed from position and theme, so edges follow the current levelWidth and levelHeight.
    /// Prefabs come back by index into prefabs, and the end marker goes to the rightmost tile
    /// rather than the saved x.
    /// </summary>
    private void GenerateLevelFromData(LevelData levelData)
{
    // Ensure tilemap layer is set correctly
    tilemap.gameObject.layer = LayerMask.NameToLayer("Ground");
    currentThemeType = levelData.themeType;

    // Recreate tiles from saved tile positions
    foreach (Vector3Int position in levelData.tilePositions)
    {
        TileBase tileToPlace = DetermineTileToPlace(position.x, position.y);
        if (tileToPlace != null)
        {
            tilemap.SetTile(position, tileToPlace);
        }
    }

    AddTilemapCollider();

    // Recreate prefabs from saved prefab positions and types
    for (int i = 0; i < levelData.prefabPositions.Length; i++)
    {
        int prefabIndex = levelData.prefabTypes[i];
        Vector3 position = levelData.prefabPositions[i];
        Instantiate(prefabs[prefabIndex], position, Quaternion.identity);
    }
     HashSet<int> instantiatedXPositions = new HashSet<int>();
   // Platforms are keyed by the whole part of their start x, so starts at 5.2 and 5.8 produce only
   // one platform.
   for (int i = 0; i < levelData.platformStartPositions.Length; i++)
    {
        int platformXPosition = (int)levelData.platformStartPositions[i].x;

        if (!instantiatedXPositions.Contains(platformXPosition))
        {
            // Mark this x position as instantiated
            instantiatedXPositions.Add(platformXPosition);

            GameObject platformPrefab = GetPlatformPrefabForTheme(currentThemeType); // Method to get the correct prefab
            if (platformPrefab != null)
            {
                GameObject platform = Instantiate(platformPrefab, levelData.platformStartPositions[i], Quaternion.identity);
                MovingPlatform movingPlatform = platform.GetComponent<MovingPlatform>();
                if (movingPlatform != null)
                {
                    movingPlatform.startPosition = levelData.platformStartPositions[i];
                    movingPlatform.endPosition = levelData.platformEndPositions[i];
                }
            }
        }
    }

    // A save without spike positions simply skips this step.
    if (levelData.spikePositions != null)
    {
        foreach (Vector3 spikePosition in levelData.spikePositions)
        {
            Instantiate(spikesPrefab, spikePosition, Quaternion.identity);
        }
    }

    // Place the end prefab
    if (levelData.endPrefabXPosition >= 0)
    {
        PlaceEndPrefab();
    }
     // Get the Pathfinder component from the player
     Pathfinder pathfinderRef = player.GetComponent<Pathfinder>();
    if (pathfinderRef != null)
    {
        // Uses the obstacle count that GenerateLevel kept, not one from the saved data.
        pathfinderRef.TriggerPathfinding(PathfindingObstacles);
    }
    else
    {
        Debug.LogError("[LevelGenerator] Pathfinder component not found on player.");
    }
}

}
