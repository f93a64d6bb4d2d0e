// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    // Kept in memory and written to <persistentDataPath>/PlayerPrefs.json by Save (and at quit / restart).
    public static partial class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static string s_file;
        static bool s_dirty;

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values != null) return s_values;
                s_values = new Dictionary<string, object>();
                // Unity's Linux player keeps its own prefs file in this folder, so this JSON file
                // is separate from the one a real build reads.
                s_file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                try
                {
                    if (File.Exists(s_file))
                    {
                        using var doc = JsonDocument.Parse(File.ReadAllText(s_file));
                        foreach (var section in doc.RootElement.EnumerateObject())
                            foreach (var p in section.Value.EnumerateObject())
                                s_values[p.Name] = section.Name switch
                                {
                                    "int" => p.Value.GetInt32(),
                                    "float" => (object)p.Value.GetSingle(),
                                    _ => p.Value.GetString() ?? ""
                                };
                    }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs could not be read: " + e.Message); }
                return s_values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; s_dirty = true; }
        public static void SetFloat(string key, float value) { Values[key] = value; s_dirty = true; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; s_dirty = true; }
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) s_dirty = true; }
        public static void Save()
        {
            var values = Values;
            if (!s_dirty && File.Exists(s_file)) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_file));
                using var ms = new MemoryStream();
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    w.WriteStartObject();
                    foreach (var (section, type) in new[] { ("int", typeof(int)), ("float", typeof(float)), ("string", typeof(string)) })
                    {
                        w.WriteStartObject(section);
                        foreach (var kv in values)
                            if (kv.Value.GetType() == type)
                            {
                                if (kv.Value is int i) w.WriteNumber(kv.Key, i);
                                else if (kv.Value is float f) w.WriteNumber(kv.Key, float.IsFinite(f) ? f : 0f);
                                else w.WriteString(kv.Key, (string)kv.Value);
                            }
                        w.WriteEndObject();
                    }
                    w.WriteEndObject();
                }
                File.WriteAllBytes(s_file, ms.ToArray());
                s_dirty = false;
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs could not be saved: " + e.Message); }
        }
        internal static void Flush() { if (s_values != null && s_dirty) Save(); }
        internal static void ResetStatics() { s_values = null; s_file = null; s_dirty = false; }
    }
}
