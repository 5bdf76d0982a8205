/*
 * Each test loads the "game" scene through the GameTest base, drives it with key presses,
 * finishes, deaths, direct calls and frame steps, then checks HUD text, sprites, tagged objects,
 * private fields and the captured log. The tests cover the CSV reader, the adaptive difficulty
 * step after level finishes, theme cycling, the air jump, level generation and rebuilds, JSON
 * loading, the Python runner and the pathfinder. Expected values come from the scene and from
 * files each test writes or deletes in folder.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests : GameTest
{
    /// <summary>
    /// The lookup runs again on every access, so after a second Load it finds whichever
    /// DataRecorder object exists at that moment.
    /// </summary>
    private static DataRecorder Recorder => GameObject.Find("DataRecorder").GetComponent<DataRecorder>();

    [Fact]
    public void ReadCsvNeedsSevenLinesKeepsABadCellsFieldAndWidensTheRectangleCount()
    {
        Load("game", 2);
        // The test sets the working directory so that the CSV written into folder is the file the
        // game reads.
        Environment.CurrentDirectory = folder;
        string csv = Path.Combine(folder, "playable_levels.csv");
        string row = "3.5;4.5;2;1.5;4;3;0.5;3.5;1;2;x;12;0;5";
        // A header plus five rows makes six lines, one short of the seven the reader needs, so
        // MaxX keeps its scene value of 10.
        File.WriteAllLines(csv, Enumerable.Repeat(row, 5).Prepend("header"));

        Press(KeyCode.P);
        Assert.Equal("csv Found", Hud("Status"));
        Assert.Contains("Not enough data in the CSV file.", log.ToString());
        Assert.Equal(10, Recorder.MaxX);

        // The seventh line meets the minimum, and the row's values are then applied.
        File.AppendAllLines(csv, new[] { row });
        Press(KeyCode.P);
        Assert.Equal(12, Recorder.MaxX);
        Assert.Equal(2, Recorder.numberOfEnemies);
        Assert.Equal(0, Recorder.MinX);
        // The "x" cell fails to parse, and MinX stays at 0 instead of being overwritten.
        Assert.Contains("Error parsing MinX2", log.ToString());
        Assert.Equal(1, Private<int>(Player.GetComponent<SimpleJump>(), "minRectangles"));
        Assert.Equal(4, Private<int>(Player.GetComponent<SimpleJump>(), "maxRectangles"));
    }

    [Fact]
    public void TheAdaptiveStepStartsAtTheFifthFinishAndRunsPythonOnlyNearThreeDeaths()
    {
        Load("game", 2);
        for (int level = 0; level < 4; level++)
        {
            // Four finishes with no deaths are not enough to trigger the adaptive step.
            Finish();
            Engine.Step();
        }
        Assert.Equal(0, Recorder.MinX);
        // The fifth finish triggers it: MinX becomes -1 and numGoodPrefabs becomes 3, and the
        // empty status shows Python did not run.
        Finish();
        Assert.Equal(-1, Recorder.MinX);
        Assert.Equal(3, Recorder.numGoodPrefabs);
        Assert.Equal("", Hud("Status"));

        Load("game", 2);
        for (int level = 0; level < 5; level++)
        {
            // Three deaths per level keep the average at exactly 3, which meets the condition. No
            // CSV was written, so the status reads "csv Not Found" and MinX is unchanged.
            for (int death = 0; death < 3; death++)
            {
                Die();
            }
            Finish();
            Engine.Step();
        }
        Assert.Equal(0, Recorder.MinX);
        Assert.Equal("csv Not Found", Hud("Status"));
        Assert.Contains("Condition met. Average close to 3.", log.ToString());
    }

    [Fact]
    public void ThemesWrapFromEightToZeroAndSetThemeRefusesOtherIndices()
    {
        Load("game", 2);
        string[] backgrounds = Enumerable.Range(0, 9).Select(_ =>
        {
            // Each L press moves to the next theme. Nine presses go through every background and
            // wrap back to forest1.
            Press(KeyCode.L);
            return Sprite("Background");
        }).ToArray();
        Assert.Equal(new[] { "forest2", "forest3", "snow1", "snow2", "snow3", "space1", "space2", "space3", "forest1" }, backgrounds);

        // Both out-of-range indices are rejected with a logged error. The count is the number of
        // split parts minus one, which must be 2.
        Generator.SetTheme(9);
        Generator.SetTheme(-1);
        Press(KeyCode.G);
        Assert.Equal("forest1", Sprite("Background"));
        Assert.Equal(2, log.ToString().Split("ERROR: Invalid theme index").Length - 1);
    }

    [Fact]
    public void OneJumpInTheAirThenNoMore()
    {
        Load("game", 60);
        Press(KeyCode.W);
        Engine.Run(10);
        // The first press after leaving the ground is allowed as the one air jump. The third press
        // must be refused, so vertical velocity stays under 4.5.
        Press(KeyCode.W);
        Engine.Run(5);
        Press(KeyCode.W);
        Assert.True(Body.velocity.y < 4.5f);
    }

    [Fact]
    public void ANarrowGapGetsNoPlatform()
    {
        Load("game", 2);
        Generator.GenerateLevel(1.5f, 2, 2, 3, 3, 0, 0, 0.5f, 3.5f, 0, 0, 0, 8, 0, 0);
        Engine.Step();
        Assert.Empty(Tagged("Platform"));
    }

    [Fact]
    public void LevelGeneratorKeepsItsParametersForRebuildsAndRetries()
    {
        Load("game", 2);
        Generator.GenerateLevel(1.5f, 4, 5, 3, 3, 3, 2, 0.5f, 3.5f, 2, 1, 0, 10, 0, 6);
        Engine.Step();
        Assert.Equal(2, Tagged("Obstacle").Length);

        // Touching the saw triggers a retry. After 30 frames the same two obstacles exist again,
        // so the stored parameters were reused.
        Touch(Engine.Objects.First(o => o.name == "Saw(Clone)").transform.position);
        Engine.Run(30);
        Assert.Equal(2, Tagged("Obstacle").Length);

        // With the tiles cleared, PlacePlayer has to rebuild them from the kept parameters before
        // it puts the player at the start.
        Tiles.ClearAllTiles();
        Generator.PlacePlayer();
        Assert.NotEmpty(Cells);
        AssertNear(StartPoint(), Player.transform.position);

        // A generator that has made no level yet makes the first level's.
        LevelGenerator fresh = UnityEngine.Object.Instantiate(Generator.gameObject, Vector3.zero, Quaternion.identity).GetComponent<LevelGenerator>();
        // The copy has never generated a level, yet it still rebuilds tiles and places the player.
        Tiles.ClearAllTiles();
        fresh.PlacePlayer();
        Assert.NotEmpty(Cells);
        AssertNear(StartPoint(), Player.transform.position);
    }

    [Fact]
    public void LoadLevelFromJsonWithNoFileLeavesOnlyTheBorder()
    {
        Load("game", 2);
        // The file is deleted so the load hits the not-found branch.
        File.Delete(Path.Combine(Application.persistentDataPath, "level_new.json"));
        Generator.LoadLevelFromJson();
        Engine.Step();

        Assert.Contains("ERROR: Level file not found", log.ToString());
        Assert.Empty(Cells);
        Assert.Empty(Tagged("Cherry").Concat(Tagged("Melon")));
        // Only the border remains: no tiles, no fruit, and 82 trap objects.
        Assert.Equal(82, Tagged("Trap").Length);
    }

    [Fact]
    public void PythonRunnerLogsAMissingScriptAndAFailingOne()
    {
        Load("game", 2);
        PythonRunner runner = GameObject.Find("PythonRunner").GetComponent<PythonRunner>();
        runner.RunPythonScript(Path.Combine(folder, "missing.py"));
        Assert.Contains("ERROR: Python script not found", log.ToString());

        string train = Path.Combine(folder, "train.py");
        // The script runs with no recorded attempts, so it exits with code 1 and writes no
        // model.json.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "train.py"), train);
        runner.RunPythonScript(train);
        Assert.Contains("No recorded attempts", log.ToString());
        Assert.Contains("ERROR: train.py exited with code 1", log.ToString());
        Assert.False(File.Exists(Path.Combine(folder, "MaRiNo2D_Data", "model.json")));
    }

    [Fact]
    public void PathfinderPlacesNoObstaclesWithoutAPathOrAnEnd()
    {
        Load("game", 2);
        Pathfinder pathfinder = Player.GetComponent<Pathfinder>();
        pathfinder.TriggerPathfinding(2);
        Engine.Step();
        Assert.Equal(2, Tagged("Obstacle").Length);

        Vector3Int end = Tiles.WorldToCell(End);
        // The four neighbouring cells of the end are filled with the tile found at Cells[0], so no
        // path can reach the end.
        foreach (Vector3Int step in new[] { new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0) })
        {
            Tiles.SetTile(end + step, Tiles.GetTile(Cells[0]));
        }
        pathfinder.TriggerPathfinding(2);
        Engine.Step();
        Assert.Empty(Tagged("Obstacle"));
        Assert.Contains("ERROR: [Pathfinder] No path from the player to the end.", log.ToString());

        // With End deactivated, the lookup is expected to find no EndTrigger object.
        GameObject.Find("End").SetActive(false);
        pathfinder.TriggerPathfinding(2);
        Assert.Contains("ERROR: [Pathfinder] No object tagged EndTrigger.", log.ToString());
    }
}
