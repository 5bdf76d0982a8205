// The engine's part: what the game's Unity scene and prefab files would hold, built in code on the
// stand-in engine. Art and sound are blank placeholders with names.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public static class Scenes
{
    private static Prefabs prefabs;

    // The layer table and the five scenes, in build order.
    public static void Register()
    {
        prefabs ??= Engine.MakeAssets(() => new Prefabs());
        Engine.DefineLayer(6, "Ground");
        Engine.AddScene("intro", Intro);
        Engine.AddScene("game", Game);
        Engine.AddScene("end", End);
        Engine.AddScene("backup", Backup);
        Engine.AddScene("map", Map);
    }

    private static void Intro()
    {
        new GameObject("SceneLoader").AddComponent<AutoLoadNextScene>();
        new GameObject("GameData").AddComponent<GameData>();
    }

    private static void End()
    {
        new GameObject("QuitGame").AddComponent<QuitGameAfterDelay>();
    }

    private static void Game()
    {
        Tilemap tilemap = new GameObject("Tilemap").AddComponent<Tilemap>();

        GameObject player = new GameObject("Player") { tag = "Player" };
        player.transform.position = new Vector3(0, 5, 0);
        player.AddComponent<Rigidbody2D>();
        player.AddComponent<CapsuleCollider2D>().size = new Vector2(0.8f, 1f);
        player.AddComponent<Animator>();
        player.AddComponent<SpriteRenderer>();
        Pathfinder pathfinder = player.AddComponent<Pathfinder>();
        pathfinder.tilemap = tilemap;
        pathfinder.obstaclePrefab = prefabs.obstacle;
        SimpleJump simpleJump = player.AddComponent<SimpleJump>();
        Engine.Set(simpleJump, "jumpableGround", (LayerMask)LayerMask.GetMask("Ground"));
        foreach (string sound in new[] { "Jump", "Collect", "Die", "Finish" })
        {
            AudioSource source = player.AddComponent<AudioSource>();
            source.clip = new AudioClip { name = sound.ToLower() };
            Engine.Set(simpleJump, sound + "Audio", source);
        }

        GameObject hud = new GameObject("Canvas");
        Engine.Set(simpleJump, "CollectedText", HudText(hud, "Fruits", "Fruits Collected: 0"));
        Engine.Set(simpleJump, "DeathText", HudText(hud, "Deaths", "Deaths: 0"));
        Engine.Set(simpleJump, "TimeText", HudText(hud, "Time", "Time: 0"));
        Engine.Set(simpleJump, "KillText", HudText(hud, "Kills", "Enemies Killed: 0"));
        Engine.Set(simpleJump, "LevelText", HudText(hud, "Level", "1"));
        simpleJump.statusText = HudText(hud, "Status", "");

        TransitionController transition = new GameObject("TransitionController").AddComponent<TransitionController>();
        transition.transitionPanel = new GameObject("TransitionPanel");
        transition.transitionPanel.transform.SetParent(hud.transform);
        transition.transitionPanel.SetActive(false);
        foreach (string result in new[] { "Collected", "Death", "Time", "Kill" })
        {
            Engine.Set(simpleJump, "Transition" + result + "Text", HudText(transition.transitionPanel, "Transition" + result, ""));
        }
        simpleJump.transitionController = transition;

        SpeechBubbleController speech = new GameObject("SpeechBubbleController").AddComponent<SpeechBubbleController>();
        speech.speechBubble = new GameObject("SpeechBubble");
        speech.speechBubble.transform.SetParent(hud.transform);
        speech.speechText = speech.speechBubble.AddComponent<Text>();
        speech.speechBubble.SetActive(false);
        simpleJump.speechBubbleController = speech;

        simpleJump.dataRecorder = new GameObject("DataRecorder").AddComponent<DataRecorder>();
        simpleJump.pythonRunner = new GameObject("PythonRunner").AddComponent<PythonRunner>();

        GameObject end = new GameObject("End") { tag = "EndTrigger" };
        end.transform.position = new Vector3(40, -40, 0);
        Trigger<BoxCollider2D>(end).size = new Vector2(1, 2);

        GameObject background = new GameObject("Background");
        background.AddComponent<SpriteRenderer>();
        background.AddComponent<BackgroundMover>().player = player.transform;

        GameObject generatorObject = new GameObject("LevelGenerator");
        generatorObject.AddComponent<AudioSource>();
        LevelGenerator generator = generatorObject.AddComponent<LevelGenerator>();
        prefabs.Wire(generator);
        generator.tilemap = tilemap;
        generator.endPrefab = end;
        generator.background = background;
        generator.player = player;
        generator.dataRecorder = simpleJump.dataRecorder;
        generator.groundLayer = LayerMask.GetMask("Ground");
        simpleJump.levelGenerator = generator;

        GameObject camera = new GameObject("Main Camera");
        camera.transform.position = new Vector3(0, 5, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraFollow>().target = player.transform;

        GameObject frog = new GameObject("NinaIdle");
        frog.transform.position = new Vector3(22, 14, 0);
        Trigger<BoxCollider2D>(frog);
        frog.AddComponent<Animator>();
        frog.AddComponent<NinaIdle>();
    }

    private static void Backup()
    {
        Tilemap tilemap = new GameObject("Tilemap").AddComponent<Tilemap>();
        GameObject background = new GameObject("Background");
        background.AddComponent<SpriteRenderer>();
        GameObject player = new GameObject("Player") { tag = "Player" };
        Pathfinder pathfinder = player.AddComponent<Pathfinder>();
        pathfinder.tilemap = tilemap;
        pathfinder.obstaclePrefab = prefabs.obstacle;

        GameObject generatorObject = new GameObject("BackupLevelGenerator");
        generatorObject.AddComponent<AudioSource>();
        BackupLevelGenerator generator = generatorObject.AddComponent<BackupLevelGenerator>();
        prefabs.Wire(generator);
        generator.tilemap = tilemap;
        generator.endPrefab = prefabs.end;
        generator.background = background;
        generator.player = player;
    }

    private static void Map()
    {
        MapGenerator generator = new GameObject("MapGenerator").AddComponent<MapGenerator>();
        generator.mapWidth = 20;
        generator.mapHeight = 10;
        generator.platformPrefabs = new[] { prefabs.mapPlatform };
        generator.obstaclePrefabs = new[] { prefabs.spikes };
        generator.enemyPrefabs = new[] { prefabs.mapEnemy };
    }

    private static Text HudText(GameObject parent, string name, string text)
    {
        GameObject textObject = new GameObject(name);
        textObject.transform.SetParent(parent.transform);
        Text component = textObject.AddComponent<Text>();
        component.text = text;
        return component;
    }

    private static T Trigger<T>(GameObject target) where T : Collider2D, new()
    {
        T collider = target.AddComponent<T>();
        collider.isTrigger = true;
        return collider;
    }

    // The prefab assets and art that the game and backup scenes share.
    private class Prefabs
    {
        public readonly GameObject cherry = Fruit("Cherry");
        public readonly GameObject melon = Fruit("Melon");
        public readonly GameObject trap = Thing("Saw", "Trap", new Vector2(0.8f, 0.8f));
        public readonly GameObject spikes = Thing("Spikes", "Trap", new Vector2(1, 0.5f));
        public readonly GameObject obstacle = Thing("Obstacle", "Obstacle", new Vector2(1, 1));
        public readonly GameObject end = Thing("End", "EndTrigger", new Vector2(1, 2));
        public readonly GameObject mapPlatform = Thing("MapPlatform", "Platform", new Vector2(1, 1));
        public readonly GameObject mapEnemy = Thing("MapEnemy", "Enemy", new Vector2(1, 1));
        public readonly GameObject enemy = Enemy("NinjaFrog", "Enemy", new Vector2(1, 1));
        public readonly GameObject enemyBig = Enemy("NinaFrogBig", "NinaFrogBig", new Vector2(1.5f, 1.5f));
        public readonly GameObject forestPlatform = Platform("ForestPlatform");
        public readonly GameObject snowPlatform = Platform("SnowPlatform");
        public readonly GameObject spacePlatform = Platform("SpacePlatform");
        public readonly TileBase[] tiles = new[] { "forest", "snow", "space" }
            .SelectMany(theme => new[] { "TopEdge", "RightEdge", "LeftEdge", "Regular" }.Select(kind => new TileBase { name = theme + kind })).ToArray();
        public readonly Sprite[][] backgrounds = Art(theme => new Sprite { name = theme });
        public readonly AudioClip[][] music = Art(theme => new AudioClip { name = theme + "Music" });

        public Prefabs()
        {
            GameObject spikeball = Thing("Spikeball", "Trap", new Vector2(0.8f, 0.8f));
            Rigidbody2D body = spikeball.AddComponent<Rigidbody2D>();
            body.gravityScale = 0;
            body.mass = 50;
            BigEnemyMovement big = enemyBig.AddComponent<BigEnemyMovement>();
            big.spikeballPrefab = spikeball;
        }

        private static T[][] Art<T>(System.Func<string, T> make)
        {
            return new[] { "forest", "snow", "space" }.Select(theme => Enumerable.Range(1, 3).Select(i => make(theme + i)).ToArray()).ToArray();
        }

        private static GameObject Thing(string name, string tag, Vector2 size)
        {
            GameObject thing = new GameObject(name) { tag = tag };
            thing.AddComponent<SpriteRenderer>();
            Trigger<BoxCollider2D>(thing).size = size;
            return thing;
        }

        private static GameObject Fruit(string name)
        {
            GameObject fruit = new GameObject(name) { tag = name };
            fruit.AddComponent<SpriteRenderer>();
            fruit.AddComponent<Animator>();
            Trigger<CircleCollider2D>(fruit).radius = 0.4f;
            return fruit;
        }

        // GenerateLevel reads EnemyMovement from both enemy prefabs.
        private static GameObject Enemy(string name, string tag, Vector2 size)
        {
            GameObject enemy = Thing(name, tag, size);
            enemy.AddComponent<Animator>();
            enemy.AddComponent<EnemyMovement>();
            return enemy;
        }

        private static GameObject Platform(string name)
        {
            GameObject platform = new GameObject(name) { tag = "Platform" };
            platform.AddComponent<SpriteRenderer>();
            platform.AddComponent<BoxCollider2D>().size = new Vector2(2, 0.5f);
            platform.AddComponent<MovingPlatform>();
            return platform;
        }

        // The fields that LevelGenerator and BackupLevelGenerator share, by name.
        public void Wire(MonoBehaviour generator)
        {
            Engine.Set(generator, "prefabs", new[] { cherry, melon, trap });
            Engine.Set(generator, "spikesPrefab", spikes);
            Engine.Set(generator, "enemyPrefab", enemy);
            Engine.Set(generator, "enemyPrefabbig", enemyBig);
            Engine.Set(generator, "forestPlatformPrefab", forestPlatform);
            Engine.Set(generator, "snowPlatformPrefab", snowPlatform);
            Engine.Set(generator, "spacePlatformPrefab", spacePlatform);
            Engine.Set(generator, "tiles", tiles);
            string[] themes = { "forest", "snow", "space" };
            string[] kinds = { "topEdgeTile", "rightEdgeTile", "leftEdgeTile", "regularTile" };
            for (int i = 0; i < tiles.Length; i++)
            {
                Engine.Set(generator, themes[i / 4] + kinds[i % 4], tiles[i]);
            }
            for (int i = 0; i < 3; i++)
            {
                Engine.Set(generator, themes[i] + "Backgrounds", backgrounds[i]);
                Engine.Set(generator, themes[i] + "Music", music[i]);
            }
            Engine.Set(generator, "backgroundSprites", backgrounds.SelectMany(b => b).ToArray());
        }
    }
}
