using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a fresh engine, a fixed seed and data folders of its own, and builds its
// scene through the host's own scene code.
public abstract class GameTest : IDisposable
{
    protected readonly string folder = Directory.CreateTempSubdirectory("marino2d-").FullName;
    protected readonly StringWriter log = new StringWriter();
    private readonly TextWriter standardError = Console.Error;
    private readonly string workingDirectory = Environment.CurrentDirectory;

    protected GameTest()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Console.SetError(log);
        Engine.Reset();
        Scenes.Register();
        UnityEngine.Random.InitState(1);
        Application.persistentDataPath = Path.Combine(folder, "persistent");
        Application.dataPath = Path.Combine(folder, "MaRiNo2D_Data");
    }

    public void Dispose()
    {
        Console.SetError(standardError);
        Environment.CurrentDirectory = workingDirectory;
        Directory.Delete(folder, true);
    }

    protected static void Load(string scene, int frames = 1)
    {
        Engine.LoadScene(Engine.SceneIndex(scene));
        Engine.Run(frames);
    }

    protected static GameObject Player => GameObject.Find("Player");
    protected static Rigidbody2D Body => Player.GetComponent<Rigidbody2D>();
    protected static LevelGenerator Generator => GameObject.Find("LevelGenerator").GetComponent<LevelGenerator>();
    protected static Tilemap Tiles => GameObject.Find("Tilemap").GetComponent<Tilemap>();
    protected static Vector3 End => GameObject.Find("End").transform.position;
    protected static string Hud(string name) => GameObject.Find(name).GetComponent<Text>().text;
    protected static string Sprite(string name) => GameObject.Find(name).GetComponent<SpriteRenderer>().sprite.name;
    protected static GameObject[] Tagged(string tag) => GameObject.FindGameObjectsWithTag(tag);
    protected static Vector3Int[] Cells => Tiles.cellBounds.allPositionsWithin.Where(Tiles.HasTile).ToArray();

    protected static string[] DataLines(string value) => File.ReadAllLines(Path.Combine(Application.dataPath, value + ".txt"));

    protected static T Private<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
    }

    // Above the leftmost, topmost tile, where PlacePlayer puts the player.
    protected static Vector3 StartPoint()
    {
        Vector3Int first = Cells.OrderBy(c => c.x).ThenByDescending(c => c.y).First();
        return Tiles.CellToWorld(first) + new Vector3(0.5f, 2f, 0);
    }

    protected static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 0.1f)
    {
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, was {actual}");
    }

    protected static void Press(KeyCode key, float axis = 0)
    {
        Engine.HoldAxis("Horizontal", axis);
        Engine.PressKey(key);
        Engine.Step();
        Engine.HoldAxis("Horizontal", 0);
    }

    protected static void Hold(float axis, int frames)
    {
        Engine.HoldAxis("Horizontal", axis);
        Engine.Run(frames);
        Engine.HoldAxis("Horizontal", 0);
    }

    // Puts the player at a point, falling, so that the next physics step touches what is there.
    protected static void Touch(Vector3 at, float fallSpeed = 1)
    {
        Player.transform.position = at;
        Body.velocity = new Vector2(0, -fallSpeed);
        Engine.Step();
    }

    // Up in the open air, touching nothing.
    protected static void Away() => Touch(new Vector3(-10, 15, 0), 0);

    // One of the border spikes, then the time the restart takes.
    protected static void Die()
    {
        Touch(new Vector3(-12, -1.7f, 0));
        Engine.Run(30);
    }

    protected static void Finish() => Touch(End);

    // A copy of a prefab that patrols nowhere, so that it stays where it is put.
    protected static GameObject Spawn(GameObject prefab, Vector3 at)
    {
        GameObject copy = UnityEngine.Object.Instantiate(prefab, at, Quaternion.identity);
        EnemyMovement movement = copy.GetComponent<EnemyMovement>();
        if (movement != null)
        {
            movement.startPosition = at;
            movement.endPosition = at + new Vector3(0.01f, 0, 0);
        }
        return copy;
    }
}
