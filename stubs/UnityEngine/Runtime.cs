// A plain stand-in for the Unity engine: time, input, logging, application paths, saved
// preferences, JSON, scenes, and the plain components (UI text, sound, sprites, animator, camera).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        None,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Space,
        Return,
        Escape
    }

    public static class Input
    {
        /// <summary>
        /// An axis that was never held reads 0 here, whereas Unity throws an ArgumentException for
        /// an axis that is not set up.
        /// </summary>
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        // -1, 0 or 1, as the host holds it.
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;

        // True only in the frame in which the host pressed the key.
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        internal static void Hold(string axisName, float value) => axes[axisName] = Math.Sign(value);

        internal static void Press(KeyCode key) => pressed.Add(key);

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void Clear()
        {
            axes.Clear();
            pressed.Clear();
            down.Clear();
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error, which the tests capture; Unity sends them to its console
        /// and log file.
        /// </summary>
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine("ERROR: " + message);

        /// <summary>
        /// Draws nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0)
        {
        }
    }

    public static class Application
    {
        private static readonly string executable = Environment.ProcessPath ?? "Player";
        private static string persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), Path.GetFileNameWithoutExtension(executable));
        private static string data = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(executable)), Path.GetFileNameWithoutExtension(executable) + "_Data");

        // A folder of the user's; the host and the tests may point it elsewhere.
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(persistent).FullName;
            set => persistent = value;
        }

        // "<folder of the executable>/<its name>_Data", as in a Unity build.
        public static string dataPath
        {
            get => Directory.CreateDirectory(data).FullName;
            set => data = value;
        }

        /// <summary>
        /// Only raises a flag for the host to read; Unity's player quits.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class PlayerPrefs
    {
        private static readonly SortedDictionary<string, string> values = new SortedDictionary<string, string>();

        public static void SetInt(string key, int value) => values[key] = value.ToString();

        public static void Save()
        {
            // Writes a sorted key=value text file in the persistent folder; Unity keeps
            // PlayerPrefs in a store of each platform, such as the registry.
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"), values.Select(v => v.Key + "=" + v.Value));
        }
    }

    // Public and [SerializeField] fields of [Serializable] classes; enums as numbers; an engine
    // object held in a field is left out.
    public static class JsonUtility
    {
        public static string ToJson(object obj) => Write(obj).ToJsonString();

        public static T FromJson<T>(string json) => (T)Read(JsonNode.Parse(json), typeof(T));

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Object).IsAssignableFrom(f.FieldType));
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        private static JsonNode Write(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return JsonValue.Create(s);
                case bool b:
                    return JsonValue.Create(b);
                case Enum e:
                    return JsonValue.Create(Convert.ToInt64(e));
                case int i:
                    return JsonValue.Create(i);
                case float f:
                    return JsonValue.Create(f);
                case double d:
                    return JsonValue.Create(d);
                case IList list:
                    return new JsonArray(list.Cast<object>().Select(Write).ToArray());
            }
            JsonObject node = new JsonObject();
            foreach (FieldInfo field in Fields(value.GetType()))
            {
                object fieldValue = field.GetValue(value);
                if (fieldValue == null && (field.FieldType.IsArray || IsList(field.FieldType)))
                {
                    node[field.Name] = new JsonArray();
                }
                else if (fieldValue != null)
                {
                    node[field.Name] = Write(fieldValue);
                }
            }
            return node;
        }

        private static object Read(JsonNode node, Type type)
        {
            if (type.IsArray)
            {
                JsonArray items = node as JsonArray ?? new JsonArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Read(items[i], type.GetElementType()), i);
                }
                return array;
            }
            if (IsList(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node as JsonArray ?? new JsonArray())
                {
                    list.Add(Read(item, type.GetGenericArguments()[0]));
                }
                return list;
            }
            if (type == typeof(string))
            {
                return node?.GetValue<string>();
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, node.GetValue<long>());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(node.GetValue<double>(), type);
            }
            object obj = Activator.CreateInstance(type);
            foreach (FieldInfo field in Fields(type))
            {
                JsonNode fieldNode = (node as JsonObject)?[field.Name];
                if (fieldNode != null || field.FieldType.IsArray || IsList(field.FieldType))
                {
                    field.SetValue(obj, Read(fieldNode, field.FieldType));
                }
            }
            return obj;
        }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Only sets the flag, which then stays true; no sound plays, and unlike Unity, isPlaying
        /// does not turn false when a clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => parameters[name] = value;

        public bool GetBool(string name) => parameters.TryGetValue(name, out bool value) && value;

        public void Rebind() => parameters.Clear();
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new shader with that name, where Unity gives null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color { get; set; }

        public Material(Shader shader)
        {
            name = shader?.name ?? "";
        }
    }

    public class Renderer : Component
    {
        private Material materialValue;

        public bool enabled { get; set; } = true;

        public Material material
        {
            get => materialValue ??= new Material(Shader.Find("Standard"));
            set => materialValue = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings => Engine.SceneCount;

        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.ActiveScene, name = Engine.ActiveScene >= 0 ? Engine.SceneName(Engine.ActiveScene) : "" };

        // Takes effect at the end of the frame, as in Unity.
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}
