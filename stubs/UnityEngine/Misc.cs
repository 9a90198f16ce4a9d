// Stand-in for the Unity engine's Debug, Application, JsonUtility, LayerMask and script attributes:
// plain; Unity is not rebuilt. Project settings are read from ProjectSettings/ at the repository root.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum StackTraceLogType
    {
        None = 0,
        ScriptOnly = 1,
        Full = 2
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// The context is dropped here; Unity uses it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public static class Application
    {
        private static string _root;

        /// <summary>The repository root: the first folder up from the program that holds ProjectSettings/.</summary>
        internal static string ProjectRoot
        {
            get
            {
                if (_root != null) return _root;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    if (Directory.Exists(Path.Combine(dir.FullName, "ProjectSettings"))) return _root = dir.FullName;
                }
                return _root = Directory.GetCurrentDirectory();
            }
        }

        internal static string Setting(string file, string key) =>
            File.ReadLines(Path.Combine(ProjectRoot, "ProjectSettings", file))
                .Select(l => l.Trim()).Where(l => l.StartsWith(key + ":"))
                .Select(l => l.Substring(key.Length + 1).Trim()).FirstOrDefault();

        /// <summary>
        /// In the Unity Editor this is the project's Assets folder.
        /// </summary>
        public static string dataPath => Path.Combine(ProjectRoot, "src");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string version => Setting("ProjectSettings.asset", "bundleVersion");

        /// <summary>
        /// Never raised: only Application could raise it, and it does not; Unity raises it when the
        /// player quits.
        /// </summary>
        public static event Action quitting;

        /// <summary>
        /// Empty body; Unity changes how much stack trace is logged for that log type.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
    }

    public static class JsonUtility
    {
        private static readonly Newtonsoft.Json.JsonSerializerSettings Settings = new Newtonsoft.Json.JsonSerializerSettings
        {
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver(),
            MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Newtonsoft fills public fields and public settable properties and ignores private
        /// [SerializeField] fields, unlike Unity's JsonUtility, which fills public and
        /// [SerializeField] fields but not properties.
        /// </summary>
        public static T FromJson<T>(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json, Settings);

    }

    public struct LayerMask
    {
        /// <summary>Unity's built-in layers, then the project's own from ProjectSettings/TagManager.asset.</summary>
        private static string[] _names;

        private static string[] Names => _names ??= File.ReadLines(Path.Combine(Application.ProjectRoot, "ProjectSettings", "TagManager.asset"))
            .Select(l => l.Trim()).SkipWhile(l => l != "layers:").Skip(1).TakeWhile(l => l.StartsWith("-"))
            .Select(l => l.Substring(1).Trim()).ToArray();

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName) is int i && i >= 0 && layerName.Length > 0 ? i : -1;

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;

        /// <summary>
        /// With no three-type constructor m_Type2 always stays null here; Unity's RequireComponent
        /// also takes a third type.
        /// </summary>
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) => m_Type1 = requiredComponent2;
    }
}

namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : System.Attribute
    {
    }
}
