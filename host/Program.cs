// The engine's part: starts a scene on the stand-in engine and plays frames for the commands typed on
// standard input. No game rule lives here.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class Program
{
    private const string Usage = "Commands: left N | right N | key K [left|right] | wait N | show";

    public static int Main(string[] args)
    {
        string scene = "intro";
        int? seed = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out int value))
            {
                seed = value;
                i++;
            }
            else
            {
                scene = args[i];
            }
        }

        Engine.Reset();
        Scenes.Register();
        if (seed.HasValue)
        {
            UnityEngine.Random.InitState(seed.Value);
        }
        int index = Engine.SceneIndex(scene);
        if (index < 0)
        {
            Console.WriteLine("Unknown scene '" + scene + "'. Scenes: intro, game, end, backup, map.");
            return 2;
        }
        Engine.LoadScene(index);
        Console.WriteLine("Scene " + scene + " loaded. " + Usage);

        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Run(line.Trim());
        }
        Console.WriteLine(Engine.QuitRequested ? "Application.Quit was called: the game ends." : "End of input: the game ends.");
        return 0;
    }

    private static void Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        int frames = words.Length > 1 && int.TryParse(words[1], out int n) ? n : 1;
        switch (words[0])
        {
            case "left":
            case "right":
                Engine.HoldAxis("Horizontal", words[0] == "left" ? -1 : 1);
                Engine.Run(frames);
                Engine.HoldAxis("Horizontal", 0);
                break;
            case "key" when words.Length > 1 && Enum.TryParse(words[1], true, out KeyCode key):
                Engine.HoldAxis("Horizontal", words.Length > 2 ? (words[2] == "left" ? -1 : 1) : 0);
                Engine.PressKey(key);
                Engine.Run(1);
                Engine.HoldAxis("Horizontal", 0);
                break;
            case "wait":
                Engine.Run(frames);
                break;
            case "show":
                Console.Write(Show());
                break;
            default:
                Console.WriteLine("Unknown command '" + command + "'. " + Usage);
                break;
        }
    }

    // The active UI texts, then a map of the arena from x -15 to 25 and y 18 down to -2.
    public static string Show()
    {
        StringBuilder screen = new StringBuilder();
        screen.AppendLine($"-- frame {Time.frameCount}, {Time.time:F2} s, scene {Engine.SceneName(Engine.ActiveScene)}");
        foreach (GameObject o in Engine.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Text>() != null))
        {
            screen.AppendLine($"{o.name}: {o.GetComponent<Text>().text}");
        }
        char[,] map = new char[21, 41];
        for (int row = 0; row < 21; row++)
        {
            for (int col = 0; col < 41; col++)
            {
                map[row, col] = '.';
            }
        }
        void Put(Vector3 position, char mark)
        {
            int col = Mathf.FloorToInt(position.x) + 15;
            int row = 18 - Mathf.FloorToInt(position.y);
            if (row >= 0 && row < 21 && col >= 0 && col < 41)
            {
                map[row, col] = mark;
            }
        }
        var live = Engine.Objects.Where(o => o.activeInHierarchy).ToList();
        foreach (Tilemap tilemap in live.Select(o => o.GetComponent<Tilemap>()).Where(t => t != null))
        {
            foreach (Vector3Int cell in tilemap.cellBounds.allPositionsWithin.Where(tilemap.HasTile))
            {
                Put(tilemap.GetCellCenterWorld(cell), '#');
            }
        }
        string marks = "Platform=|Trap^|Cherry*|Melon*|Obstacleo|EndTriggerE|Enemye|NinaFrogBigB";
        foreach (string entry in marks.Split('|'))
        {
            foreach (GameObject o in live.Where(o => o.tag == entry[..^1]))
            {
                Put(o.transform.position, entry[^1]);
            }
        }
        foreach (GameObject o in live.Where(o => o.GetComponent<NinaIdle>() != null))
        {
            Put(o.transform.position, 'N');
        }
        foreach (GameObject o in live.Where(o => o.tag == "Player"))
        {
            Put(o.transform.position, '@');
        }
        screen.AppendLine("# tile  @ player  * fruit  ^ trap or spikes  e enemy  B big frog  N NinaIdle  E end  = platform  o obstacle");
        for (int row = 0; row < 21; row++)
        {
            screen.Append($"{18 - row,3} ");
            for (int col = 0; col < 41; col++)
            {
                screen.Append(map[row, col]);
            }
            screen.AppendLine();
        }
        return screen.ToString();
    }
}
