/*
 * Drives the game through GameTest's helpers: each fact loads a scene, steps the engine frame by
 * frame, then reads the result back. It checks objects found by name and tag, the HUD texts,
 * private fields read by reflection, the error log captured from standard error, and the text
 * files written under the test's own data folders. Each test starts from a fresh engine with seed
 * 1, so counts and the first object found under a tag repeat from run to run. The last fact
 * instead starts the built program as a separate process, feeds it commands on standard input and
 * checks its screen, its error output and its own data folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One short test for each job of shared/JOBS.md, in its order.
public class JobTests : GameTest
{
    [Fact]
    public void Job01_StartBuildsTheFirstLevelBehindTheTransition()
    {
        // One frame of the game scene must already hold the whole first level: forest tiles,
        // fruit, traps, enemies, the end marker, the forest1 background, playing music, a written
        // level_new.json, the player at its start and the transition panel showing.
        Load("game");

        Assert.NotEmpty(Cells);
        Assert.All(Cells, cell => Assert.StartsWith("forest", Tiles.GetTile(cell).name));
        Assert.NotEmpty(Tagged("Cherry").Concat(Tagged("Melon")));
        Assert.True(Tagged("Trap").Length > 82, "traps and the border spikes");
        Assert.NotEmpty(Tagged("Enemy").Concat(Tagged("NinaFrogBig")));
        // The end marker sits half a cell right of and three units above the corner of the
        // rightmost tile, taking the topmost of that column. For example, a tile at cell (30, 4)
        // of a tilemap at the origin puts it near (30.5, 7).
        Vector3Int rightmost = Cells.OrderByDescending(c => c.x).ThenByDescending(c => c.y).First();
        AssertNear(Tiles.CellToWorld(rightmost) + new Vector3(0.5f, 3, 0), End);
        Assert.Equal("forest1", Sprite("Background"));
        Assert.True(GameObject.Find("LevelGenerator").GetComponent<AudioSource>().isPlaying);
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "level_new.json")));
        AssertNear(StartPoint(), Player.transform.position);
        Assert.True(GameObject.Find("TransitionPanel").activeSelf);
        Assert.Equal("Hello, world!", Hud("SpeechBubble"));

        // A second level built with explicit parameters, then one step so its objects exist.
        // Objects without EnemyMovement give null through ?., which Distinct counts as one more
        // value; more than one distinct start x means the enemies do not all start at the same
        // place.
        Generator.GenerateLevel(1.5f, 4, 5, 3, 3, 3, 2, 0.5f, 3.5f, 0, 4, 0, 10, 0, 6);
        Engine.Step();
        var starts = Tagged("Enemy").Concat(Tagged("NinaFrogBig")).Select(e => e.GetComponent<EnemyMovement>()?.startPosition.x);
        Assert.True(starts.Distinct().Count() > 1, "enemies start apart");
    }

    [Fact]
    public void Job02_TheAxisRunsThePlayerAndTilesHoldItUp()
    {
        // Sixty frames let the player land and settle, so its vertical speed reads exactly 0 and
        // groundY is the standing height.
        Load("game", 60);
        float groundY = Player.transform.position.y;
        Assert.Equal(0, Body.velocity.y);

        // Six frames with the axis at 1 must carry the player more than half a unit past the start
        // and set the run flag.
        Hold(1, 6);
        Assert.True(Player.transform.position.x > StartPoint().x + 0.5f);
        Assert.True(Player.GetComponent<Animator>().GetBool("run"));
        // One frame with the axis at -1 flips localScale.x negative. Hold then sets the axis back
        // to 0, so the next step clears run.
        Hold(-1, 1);
        Assert.True(Player.transform.localScale.x < 0);
        Engine.Step();
        Assert.False(Player.GetComponent<Animator>().GetBool("run"));
        // Compared to three decimals, running both ways on the flat must not change the height.
        Assert.Equal(groundY, Player.transform.position.y, 3);
    }

    [Fact]
    public void Job03_WJumpsOnceMoreInTheAirAndLandingResetsIt()
    {
        Load("game", 60);
        Animator animator = Player.GetComponent<Animator>();

        // Press gives the key for a single step, which must set the jump flag.
        Press(KeyCode.W);
        Assert.True(animator.GetBool("jump"));
        // After 40 more frames the player is past the peak, so the fall flag is set and its speed
        // is negative. A second W must then lift it above 4.5 units per second: the jump in the
        // air.
        Engine.Run(40);
        Assert.True(animator.GetBool("fall"));
        float falling = Body.velocity.y;
        Press(KeyCode.W);
        Assert.True(Body.velocity.y > 4.5f && falling < 0);
        // 120 frames to land; landing must restore the jump, so a third W lifts the player again.
        Engine.Run(120);
        Press(KeyCode.W);
        Assert.True(Body.velocity.y > 4.5f, "a jump again after landing");
    }

    [Fact]
    public void Job04_TheHudCountsWholeSeconds()
    {
        // The HUD shows only whole seconds: "Time: 0" after the first 60 frames and "Time: 2"
        // after 70 more.
        Load("game", 60);
        Assert.Equal("Time: 0", Hud("Time"));
        Engine.Run(70);
        Assert.Equal("Time: 2", Hud("Time"));
    }

    [Fact]
    public void Job05_FruitIsCountedHeardRecordedAndGone()
    {
        Load("game", 30);
        // With seed 1, the first object tagged Cherry or Melon is always the same one.
        GameObject fruit = Tagged("Cherry").Concat(Tagged("Melon")).First();

        Touch(fruit.transform.position);
        Assert.Equal("Fruits Collected: 1", Hud("Fruits"));
        // The collect sound is a private field of SimpleJump, read by reflection.
        Assert.True(Private<AudioSource>(Player.GetComponent<SimpleJump>(), "CollectAudio").isPlaying);
        // The fruit is gone 13 frames later, yet its tag is still read below to choose which file
        // must hold the count.
        Engine.Run(13);
        Assert.True(fruit == null);
        Press(KeyCode.L);
        string recorded = fruit.tag == "Cherry" ? "cherriesCollected" : "melonsCollected";
        Assert.Equal(new[] { "1" }, DataLines(recorded));
    }

    [Fact]
    public void Job06_AStompKillsAnEnemyAndAnyOtherContactKillsThePlayer()
    {
        Load("game", 30);
        // Spawned in the open at (-10, 12), with a patrol 0.01 units long, so it stays where the
        // stomp lands.
        GameObject enemy = Spawn(Generator.enemyPrefab, new Vector3(-10, 12, 0));
        Engine.Step();

        // Touching 0.9 above the enemy while falling counts as a stomp: Kills rises to 1 and the
        // enemy is destroyed 13 frames later.
        Touch(enemy.transform.position + new Vector3(0, 0.9f, 0));
        Assert.Equal("Enemies Killed: 1", Hud("Kills"));
        Engine.Run(13);
        Assert.True(enemy == null);

        GameObject other = Spawn(Generator.enemyPrefab, new Vector3(-10, 12, 0));
        // Away first breaks the player's last contact, so the next Touch, with no fall speed, is a
        // contact from the side. It kills the player: the body turns Static and Deaths reads 1.
        Away();
        Touch(other.transform.position, 0);
        Assert.Equal(RigidbodyType2D.Static, Body.bodyType);
        Assert.Equal("Deaths: 1", Hud("Deaths"));
        // The 30 frames of restart reload the level, which logs "Read file ", and put the player
        // back at its start.
        Engine.Run(30);
        Assert.Contains("Read file ", log.ToString());
        AssertNear(StartPoint(), Player.transform.position);
    }

    [Fact]
    public void Job07_TheBigFrogCountsStompsAndItsSidesKill()
    {
        Load("game", 30);
        GameObject frog = Spawn(Generator.enemyPrefabbig, new Vector3(-10, 12, 0));
        Engine.Step();

        // A touch 1.1 above the big frog only raises its contact counter and leaves Kills at 0. As
        // the message says, EnemyMovement still destroys the frog within 10 frames.
        Touch(frog.transform.position + new Vector3(0, 1.1f, 0));
        Assert.True(frog.GetComponent<EnemyCollisionCounter>().CollisionCount > 0);
        Assert.Equal("Enemies Killed: 0", Hud("Kills"));
        Engine.Run(10);
        Assert.True(frog == null, "EnemyMovement ends it at the first stomp");

        GameObject other = Spawn(Generator.enemyPrefabbig, new Vector3(-10, 12, 0));
        Away();
        // A contact at the frog's own position with no fall speed comes from the side and kills
        // the player.
        Touch(other.transform.position, 0);
        Assert.Equal(RigidbodyType2D.Static, Body.bodyType);
    }

    [Fact]
    public void Job08_ATrapCountsADeathAndRebuildsTheSameLevel()
    {
        Load("game", 30);
        // The level is taken before the death. Both sides are sorted by x and then y, so only the
        // set of cells counts, not the order in which the tilemap lists them.
        Vector3Int[] level = Cells;

        // Unlike Die, no restart frames follow at once, so Deaths can be read right after the hit.
        // After the restart, the transition panel shows the same count under a label with a space
        // before the colon.
        Touch(new Vector3(-12, -1.7f, 0));
        Assert.Equal("Deaths: 1", Hud("Deaths"));
        Engine.Run(30);
        Assert.Equal("Deaths : 1", Hud("TransitionDeath"));
        // A death writes 0 to EndTriggerReached. The restarted player is back at the start with a
        // Dynamic body.
        Assert.Equal(new[] { "0" }, DataLines("EndTriggerReached"));
        Assert.Equal(level.OrderBy(c => c.x).ThenBy(c => c.y), Cells.OrderBy(c => c.x).ThenBy(c => c.y));
        AssertNear(StartPoint(), Player.transform.position);
        Assert.Equal(RigidbodyType2D.Dynamic, Body.bodyType);
    }

    [Fact]
    public void Job09_ThreeSecondsOfFallingKillThePlayer()
    {
        Load("game", 30);
        // Placed at (-13, 10), the player falls without landing: still Dynamic after 175 frames,
        // Static within 10 more.
        Player.transform.position = new Vector3(-13, 10, 0);
        Engine.Run(175);
        Assert.Equal(RigidbodyType2D.Dynamic, Body.bodyType);
        Engine.Run(10);
        Assert.Equal(RigidbodyType2D.Static, Body.bodyType);
        Engine.Run(30);
        // A death from falling is recorded like one on a trap: a single 0 line and Deaths 1.
        Assert.Equal(new[] { "0" }, DataLines("EndTriggerReached"));
        Assert.Equal("Deaths: 1", Hud("Deaths"));
        AssertNear(StartPoint(), Player.transform.position, 0.5f);
    }

    [Fact]
    public void Job10_TheEndFinishesTheLevelAndTheNextThemeFollows()
    {
        Load("game", 70);

        // Finish lands on the end marker after 70 frames and one step. The transition time must
        // start with "1.1", after a label with two spaces. Deaths shows 0, the HUD counters start
        // again from 0, Level goes to 2, a 1 is recorded and the background moves from forest1 to
        // forest2.
        Finish();
        Assert.StartsWith("Time :  1.1", Hud("TransitionTime"));
        Assert.Equal("Deaths : 0", Hud("TransitionDeath"));
        Assert.Equal("Fruits Collected: 0", Hud("Fruits"));
        Assert.Equal("Time: 0", Hud("Time"));
        Assert.Equal("2", Hud("Level"));
        Assert.Equal(new[] { "1" }, DataLines("EndTriggerReached"));
        Assert.Equal("forest2", Sprite("Background"));
        // With one recorded attempt, the game logs that it cannot average the last five.
        Assert.Contains("Not enough data to calculate the average of last five attempts.", log.ToString());
    }

    [Fact]
    public void Job11_TheDebugKeys()
    {
        Load("game", 30);
        Animator animator = Player.GetComponent<Animator>();
        // H sets the hit flag. J with the axis held at 1 sets wallJump, and J again with no axis
        // clears it.
        Press(KeyCode.H);
        Assert.True(animator.GetBool("hit"));
        Press(KeyCode.J, 1);
        Assert.True(animator.GetBool("wallJump"));
        Press(KeyCode.J);
        Assert.False(animator.GetBool("wallJump"));

        // R puts the player back at the start from anywhere, here from the open air.
        Away();
        Press(KeyCode.R);
        AssertNear(StartPoint(), Player.transform.position);

        // After a death, T clears the death count, and by then the log must hold exactly two "Read
        // file" lines.
        Die();
        Press(KeyCode.T);
        Assert.Equal("Deaths: 0", Hud("Deaths"));
        Assert.Equal(2, log.ToString().Split("Read file").Length - 1);

        // G, after another death, also clears Deaths and must build a level whose cells differ
        // from the one before.
        Die();
        Vector3Int[] before = Cells;
        Press(KeyCode.G);
        Assert.Equal("Deaths: 0", Hud("Deaths"));
        Assert.NotEqual(before, Cells);

        // L after a third death goes to level 2 and shows that death on the transition panel while
        // the HUD count goes back to 0. P then goes on to level 3, and its Status reads "csv Not
        // Found", unlike the last test, where the program's own folder holds playable_levels.csv.
        Die();
        Press(KeyCode.L);
        Assert.Equal("2", Hud("Level"));
        Assert.Equal("Deaths : 1", Hud("TransitionDeath"));
        Assert.Equal("Deaths: 0", Hud("Deaths"));
        Press(KeyCode.P);
        Assert.Equal("3", Hud("Level"));
        Assert.Equal("csv Not Found", Hud("Status"));
    }

    [Fact]
    public void Job12_ObstaclesStandOnThePathAndCountContacts()
    {
        Load("game", 30);
        Pathfinder pathfinder = Player.GetComponent<Pathfinder>();
        // Two calls, with 3 and then 2, each followed by a step, must leave exactly two Obstacle
        // objects, none in a cell that holds a tile.
        pathfinder.TriggerPathfinding(3);
        Engine.Step();
        pathfinder.TriggerPathfinding(2);
        Engine.Step();

        GameObject[] obstacles = Tagged("Obstacle");
        Assert.Equal(2, obstacles.Length);
        Assert.All(obstacles, o => Assert.False(Tiles.HasTile(Tiles.WorldToCell(o.transform.position))));
        // Touching the first obstacle counts one contact in SimpleJump's private obstacleContacts.
        Touch(obstacles[0].transform.position);
        Assert.Equal(1, Private<int>(Player.GetComponent<SimpleJump>(), "obstacleContacts"));
    }

    [Fact]
    public void Job13_TheCameraFollowsWithinItsBox()
    {
        Load("game", 120);
        Camera camera = GameObject.Find("Main Camera").GetComponent<Camera>();
        // The game sets the camera size to 6.5, not the stub's 5, and after 120 frames the camera
        // lies inside its box, x from -2.7 to 12.5 and y from 5 to 10.
        Assert.Equal(6.5f, camera.orthographicSize);
        Vector3 start = camera.transform.position;
        Assert.InRange(start.x, -2.7f, 12.5f);
        Assert.InRange(start.y, 5f, 10f);

        // Moved to x 20, beyond the box's right edge, the player leaves the camera held at x 12.5
        // after 30 frames.
        Player.transform.position = new Vector3(20, 16, 0);
        Engine.Run(30);
        Assert.Equal(12.5f, camera.transform.position.x, 3);
    }

    [Fact]
    public void Job14_TheBackgroundFollowsTheHorizontalMovement()
    {
        Load("game", 60);
        Transform background = GameObject.Find("Background").transform;
        Vector3 backgroundBefore = background.position;
        float playerBefore = Player.transform.position.x;

        // Over five frames of running right, the background moves by the player's change in x, to
        // three decimals, and keeps its y.
        Hold(1, 5);
        Assert.Equal(Player.transform.position.x - playerBefore, background.position.x - backgroundBefore.x, 3);
        Assert.Equal(backgroundBefore.y, background.position.y);
    }

    [Fact]
    public void Job15_APlatformCrossesAWideGapAndTurns()
    {
        Load("game", 2);
        // Two frames of the game scene, then a level built with parameters that must yield exactly
        // one Platform; the step lets it exist.
        Generator.GenerateLevel(1.5f, 2, 2, 3, 3, 0, 0, 0.5f, 3.5f, 0, 0, 0, 16, 0, 0);
        Engine.Step();

        MovingPlatform platform = Assert.Single(Tagged("Platform")).GetComponent<MovingPlatform>();
        // Its two ends share a y, so it moves only along x.
        Assert.Equal(platform.endPosition.y, platform.startPosition.y);
        float farthest = platform.transform.position.x;
        // Steps while x keeps rising, for at most 120 frames, so farthest ends at the turning
        // point. For example, x 3.0, 3.1, 3.2 and then 3.15 stops the loop with farthest 3.2,
        // which must equal endPosition.x.
        for (int i = 0; i < 120 && platform.transform.position.x >= farthest; i++)
        {
            farthest = platform.transform.position.x;
            Engine.Step();
        }
        Assert.Equal(platform.endPosition.x, farthest, 3);
        // 300 more frames must still leave it between its two ends.
        Engine.Run(300);
        Assert.InRange(platform.transform.position.x, platform.startPosition.x, platform.endPosition.x);
    }

    [Fact]
    public void Job16_AnEnemyPatrolsBetweenItsPoints()
    {
        Load("game", 2);
        // Instantiated directly rather than through Spawn, so the patrol is set by hand: from x
        // -10 to -7 at y 12.
        GameObject enemy = UnityEngine.Object.Instantiate(Generator.enemyPrefab, new Vector3(-10, 12, 0), Quaternion.identity);
        EnemyMovement movement = enemy.GetComponent<EnemyMovement>();
        movement.startPosition = new Vector3(-10, 12, 0);
        movement.endPosition = new Vector3(-7, 12, 0);

        // 30 frames bring it to about -7.5 on its way right. After 30 more it has turned, with a
        // negative scale, and is back to the left of -7.
        Engine.Run(30);
        Assert.Equal(-7.5f, enemy.transform.position.x, 1);
        Engine.Run(30);
        Assert.True(enemy.transform.localScale.x < 0, "turned at its end");
        Assert.True(enemy.transform.position.x < -7);

        // Moved out to x -20, it is within 0.1 right of its start after one step, facing right
        // again.
        enemy.transform.position = new Vector3(-20, 12, 0);
        Engine.Step();
        Assert.InRange(enemy.transform.position.x, -10f, -9.9f);
        Assert.True(enemy.transform.localScale.x > 0);

        // With the end moved to x 10, 200 frames leave it past x 5, and per the message still on
        // its way.
        movement.endPosition = new Vector3(10, 12, 0);
        Engine.Run(200);
        Assert.True(enemy.transform.position.x > 5, "still on its way after three seconds");
    }

    [Fact]
    public void Job17_TheBigFrogTurnsThrowsAndCountsContacts()
    {
        Load("game", 2);
        GameObject frog = Spawn(Generator.enemyPrefabbig, new Vector3(-8, 12, 0));
        BigEnemyMovement big = frog.GetComponent<BigEnemyMovement>();
        // Its EnemyMovement, which also turns the sprite, is left out of the turning here.
        frog.GetComponent<EnemyMovement>().enabled = false;
        // After 125 frames the frog faces left and has thrown exactly one Spikeball clone moving
        // left.
        Engine.Run(125);
        Assert.True(frog.transform.localScale.x < 0);
        Rigidbody2D ball = Assert.Single(Engine.Objects, o => o.name == "Spikeball(Clone)").GetComponent<Rigidbody2D>();
        Assert.True(ball.velocity.x < 0);

        // Two stomps with Away between them, so each is a new contact. After the first, death is
        // still false; after the second, the counter reads 4, death is true and the die flag is
        // set.
        Touch(frog.transform.position + new Vector3(0, 1.1f, 0));
        Away();
        Assert.False(big.death);
        Touch(frog.transform.position + new Vector3(0, 1.1f, 0));
        Assert.Equal(4, frog.GetComponent<EnemyCollisionCounter>().CollisionCount);
        Assert.True(big.death);
        Assert.True(frog.GetComponent<Animator>().GetBool("die"));
        // The frog is destroyed 13 frames after its death.
        Engine.Run(13);
        Assert.True(frog == null);
    }

    [Fact]
    public void Job18_NinaIdleTurnsAndCanBeStompedAfterTwelveSeconds()
    {
        Load("game", 130);
        // After 130 frames NinaIdle faces left.
        GameObject nina = GameObject.Find("NinaIdle");
        Assert.True(nina.transform.localScale.x < 0);

        // An early stomp leaves it alive. After 600 more frames, the same stomp kills it, and it
        // is destroyed 13 frames later.
        Touch(nina.transform.position + new Vector3(0, 0.9f, 0));
        Away();
        Assert.False(nina.GetComponent<NinaIdle>().death);
        Engine.Run(600);
        Touch(nina.transform.position + new Vector3(0, 0.9f, 0));
        Assert.True(nina.GetComponent<NinaIdle>().death);
        Engine.Run(13);
        Assert.True(nina == null);
    }

    [Fact]
    public void Job19_LevelGeneratorLoadsSavedLevelsAndPlacesThePlayer()
    {
        Load("game", 2);
        Vector3Int[] saved = Cells;
        // Copying the generated level to level.json gives a saved forest level. Theme 4 and G then
        // build a new level of snow tiles.
        File.Copy(Path.Combine(Application.persistentDataPath, "level_new.json"), Path.Combine(Application.persistentDataPath, "level.json"));
        Generator.SetTheme(4);
        Press(KeyCode.G);
        Assert.StartsWith("snow", Tiles.GetTile(Cells[0]).name);

        // On an emptied tilemap, LoadLevel brings back exactly the saved forest cells, while
        // LoadLevelFromJson gives snow tiles again.
        Tiles.ClearAllTiles();
        Generator.LoadLevel();
        Assert.Equal(saved.OrderBy(c => c.x).ThenBy(c => c.y), Cells.OrderBy(c => c.x).ThenBy(c => c.y));
        Assert.StartsWith("forest", Tiles.GetTile(Cells[0]).name);

        Generator.LoadLevelFromJson();
        Assert.StartsWith("snow", Tiles.GetTile(Cells[0]).name);
        // PlacePlayer puts the player at StartPoint from any position.
        Player.transform.position = new Vector3(20, 15, 0);
        Generator.PlacePlayer();
        AssertNear(StartPoint(), Player.transform.position);
    }

    [Fact]
    public void Job20_TheIntroLoadsTheNextSceneAndTheLastSceneStays()
    {
        // The intro stays at build index 0 through 29 frames and is at 1 within 3 more.
        Load("intro", 29);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Engine.Run(3);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);

        // In the map scene, an added AutoLoadNextScene moves on to build index 4 within 40 frames
        // and logs that no further scene follows.
        Load("map");
        new GameObject("SceneLoader").AddComponent<AutoLoadNextScene>();
        Engine.Run(40);
        Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("Last scene reached. No more scenes to load.", log.ToString());
    }

    [Fact]
    public void Job21_TheFirstGameDataSurvivesAndASecondDestroysItself()
    {
        Load("intro", 40);
        // The intro sets GameData.Instance to the object named GameData. Loading the intro again
        // must leave that first instance in place and only one object of that name.
        GameData first = GameData.Instance;
        Assert.True(first != null);
        Assert.Same(first.gameObject, GameObject.Find("GameData"));

        Load("intro");
        Assert.Same(first, GameData.Instance);
        Assert.Single(Engine.Objects, o => o.name == "GameData");
    }

    [Fact]
    public void Job22_TheEndSceneQuitsAfterOneSecond()
    {
        // The quit request must not come within the first 60 frames, but must within 2 more.
        Load("end", 60);
        Assert.False(Engine.QuitRequested);
        Engine.Run(2);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void Job23_TheBackupGeneratorBuildsAndMeasuresALevel()
    {
        Load("backup");

        Assert.NotEmpty(Cells);
        // Every fruit of the backup level lies between y 11 and 13, and there is exactly one
        // EndTrigger.
        Assert.All(Tagged("Cherry").Concat(Tagged("Melon")), fruit => Assert.InRange(fruit.transform.position.y, 11, 13));
        Assert.Single(Tagged("EndTrigger"));
        Assert.Equal("space1", Sprite("Background"));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "level_new.json")));
        AssertNear(StartPoint(), Player.transform.position);
        Assert.Single(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "NumberOfRects.txt")));
        Assert.Single(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "AverageHeight.txt")));
        // The saved averages must match the first NumberOfRects widths and heights in
        // level_new.json. For example, with 3 drawn and widths 2, 4, 6, AverageWidth must read 4.
        var level = JsonUtility.FromJson<BackupLevelGenerator.LevelData>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "level_new.json")));
        int drawn = int.Parse(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "NumberOfRects.txt"))[0]);
        float averageWidth = float.Parse(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "AverageWidth.txt"))[0]);
        float averageHeight = float.Parse(File.ReadAllLines(Path.Combine(Application.persistentDataPath, "AverageHeight.txt"))[0]);
        Assert.Equal((float)level.rectangleWidths.Take(drawn).Average(), averageWidth, 3);
        Assert.Equal((float)level.rectangleHeights.Take(drawn).Average(), averageHeight, 3);
    }

    [Fact]
    public void Job24_TheMapFillsByThresholdsThatTheRewardShifts()
    {
        Load("map");
        Assert.NotEmpty(Tagged("Platform"));
        // Platforms, traps and enemies all lie within x 0 to 19.
        Assert.All(Tagged("Platform").Concat(Tagged("Trap")).Concat(Tagged("Enemy")), o => Assert.InRange(o.transform.position.x, 0, 19));

        MapGenerator generator = GameObject.Find("MapGenerator").GetComponent<MapGenerator>();
        int before = Tagged("Platform").Length;
        // With parameters (1, 0.2), GenerateMap adds exactly 200 platforms to those already there.
        // With (0, 3), another GenerateMap leaves the total of all engine objects tagged Platform
        // unchanged.
        generator.UpdateAIParameters(1, 0.2f);
        generator.GenerateMap();
        Assert.Equal(before + 200, Tagged("Platform").Length);
        generator.UpdateAIParameters(0, 3);
        generator.GenerateMap();
        Assert.Equal(before + 200, Engine.Objects.Count(o => o.tag == "Platform"));
    }

    [Fact]
    public void Job25_DataRecorderAppendsEachAttempt()
    {
        Load("game", 30);
        var level = JsonUtility.FromJson<LevelGenerator.LevelData>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "level_new.json")));
        // Widths above 0 count as drawn rectangles; their count and mean are what the recorder
        // must write. For example, widths 3, 0, 5 give two drawn rectangles with a mean of 4.
        int[] drawn = level.rectangleWidths.Where(width => width > 0).ToArray();
        // A death and then a finish give two attempts: EndTriggerReached reads 0 then 1,
        // NumAttempts reads 1 on both lines, and RectNumber holds the drawn count twice.
        Die();
        Finish();

        Assert.Equal(new[] { "0", "1" }, DataLines("EndTriggerReached"));
        Assert.Equal(new[] { "1", "1" }, DataLines("NumAttempts"));
        Assert.Equal(new[] { drawn.Length.ToString(), drawn.Length.ToString() }, DataLines("RectNumber"));
        Assert.Equal(drawn.Average(), float.Parse(DataLines("averageWidths")[0]), 3);
        Assert.Equal(2, DataLines("closestBadDistance").Length);
        // The data folder then holds exactly 20 files.
        Assert.Equal(20, Directory.GetFiles(Application.dataPath).Length);
    }

    [Fact]
    public void Job26_PRunsTheScriptsOnRecordedPlayAndTheNextLevelComesFromTheirCsv()
    {
        // The program itself, copied to a folder of this test's, so that its data folder is too.
        string game = Path.Combine(folder, "game");
        Directory.CreateDirectory(game);
        // The executable, its runtime files, the game and engine assemblies, and the two Python
        // scripts that P relies on.
        foreach (string file in new[] { "MaRiNo2D", "MaRiNo2D.dll", "MaRiNo2D.runtimeconfig.json", "MaRiNo2D.deps.json", "Assembly-CSharp.dll", "UnityEngine.dll", "train.py", "generate.py" })
        {
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, file), Path.Combine(game, file));
        }
        // Starts the game scene with seed 3; all three streams are redirected so that commands go
        // in and the screen and log come out.
        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(game, "MaRiNo2D"), "game --seed 3")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        // On Linux, .NET takes LocalApplicationData from XDG_DATA_HOME, so the child's
        // persistentDataPath also lands under the test folder.
        start.Environment["XDG_DATA_HOME"] = Path.Combine(folder, "user");
        using Process process = Process.Start(start);
        // Standard error is read in the background while standard output is read to its end, so
        // neither pipe can fill and stall the child.
        var errors = process.StandardError.ReadToEndAsync();
        // Twice it runs left, waits and ends the level with L, then presses P and prints the
        // screen. Closing the input ends the script. The recorded EndTriggerReached lines must
        // come out as 0, 1, 0, 1, 1.
        process.StandardInput.Write("wait 30\nleft 40\nwait 200\nkey L\nleft 40\nwait 200\nkey L\nkey P\nshow\n");
        process.StandardInput.Close();
        string screen = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        Assert.Contains("Status: csv Found", screen);
        string[] csv = File.ReadAllLines(Path.Combine(game, "MaRiNo2D_Data", "playable_levels.csv"));
        Assert.True(csv.Length > 10);
        Assert.Equal(new[] { "0", "1", "0", "1", "1" }, File.ReadAllLines(Path.Combine(game, "MaRiNo2D_Data", "EndTriggerReached.txt")));
        // Exactly one error line starts with "Parsing row "; its third word, minus a trailing
        // comma, is the row used. For example, "Parsing row 7, ..." gives 7, which must lie
        // between 5 and the csv's last index. Field 11 of that row, split on ';', must then be
        // logged after "Read Max X: ".
        string read = errors.Result.Split('\n').Single(l => l.StartsWith("Parsing row "));
        int row = int.Parse(read.Split(' ')[2].TrimEnd(','));
        Assert.InRange(row, 5, csv.Length - 1);
        string maxX = csv[row].Split(';')[11];
        Assert.Contains("Read Max X: " + maxX, errors.Result);
    }
}
