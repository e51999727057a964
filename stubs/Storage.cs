// Stand-in for Unity's PlayerPrefs, JsonUtility and Resources, which run only inside Unity.
// PlayerPrefs live in a JSON file that Save writes: PLAYERPREFS_PATH, or PlayerPrefs.FilePath,
// points it elsewhere. JsonUtility and Resources read and write the fields that Unity serializes,
// and fill what the JSON leaves out as Unity's serializer does: "" for a string, an empty array,
// a new object for a serializable class; never null. Only the members that the scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new();
        static string filePath = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "visual-novel", "prefs.json");
        static Dictionary<string, string> values;

        // Setting it reads the prefs from the new file on their next use.
        public static string FilePath
        {
            get => filePath;
            set { lock (gate) (filePath, values) = (value, null); }
        }

        static Dictionary<string, string> Values => values ??=
            File.Exists(filePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) : new();

        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static string GetString(string key) { lock (gate) return Values.GetValueOrDefault(key, ""); }
        public static void SetString(string key, string value) { lock (gate) Values[key] = value; }
        public static void DeleteAll() { lock (gate) Values.Clear(); }

        public static void Save()
        {
            lock (gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.WriteAllText(filePath, JsonSerializer.Serialize(Values));
            }
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => Write(obj).ToJsonString();

        public static T FromJson<T>(string json) => (T)Read(typeof(T), JsonNode.Parse(json), null);

        internal static object Read(Type type, JsonNode node, object current)
        {
            if (type == typeof(string))
                return node?.GetValue<string>() ?? current ?? "";
            if (type.IsPrimitive || type.IsEnum)
                return node == null ? current : node.Deserialize(type);
            var element = type.GetElementType();
            if (type.IsArray)
            {
                if (node == null)
                    return current ?? Array.CreateInstance(element, 0);
                var items = node.AsArray();
                var array = Array.CreateInstance(element, items.Count);
                for (var i = 0; i < items.Count; i++)
                    array.SetValue(Read(element, items[i], null), i);
                return array;
            }
            var result = current ?? Activator.CreateInstance(type, true);
            foreach (var field in Fields(type))
                field.SetValue(result, Read(field.FieldType, node?[field.Name], field.GetValue(result)));
            return result;
        }

        static JsonNode Write(object value) => value switch
        {
            null => null,
            string or Enum => JsonSerializer.SerializeToNode(value, value.GetType()),
            _ when value.GetType().IsPrimitive => JsonSerializer.SerializeToNode(value, value.GetType()),
            Array array => new JsonArray(array.Cast<object>().Select(Write).ToArray()),
            _ => new JsonObject(Fields(value.GetType()).Select(f => KeyValuePair.Create(f.Name, Write(f.GetValue(value))))),
        };

        // The fields Unity serializes: public ones and those marked [SerializeField], not [NonSerialized].
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (; type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                        yield return field;
        }
    }

    public static class Resources
    {
        // Reads Resources/<path>.json beside the program, as the asset of that name; null when there is none.
        public static T Load<T>(string path) where T : Object
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file))
                return null;
            var asset = (T)JsonUtility.Read(typeof(T), JsonNode.Parse(File.ReadAllText(file)), null);
            asset.name = path;
            return asset;
        }
    }
}
