// Stand-in for Unity's API (core), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        const int MaxDepth = 10;

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsEnum || type.IsArray || obj is IList) return "{}";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, SkipValidation = true }))
                WriteObject(w, obj, type, 0);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || typeof(IList).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var obj = NewInstance(type);
            FromJsonOverwrite(json, obj, type);
            return obj;
        }
        static void FromJsonOverwrite(string json, object target, Type type)
        {
            if (string.IsNullOrEmpty(json)) return;
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: the root is not an object.");
            ReadInto(doc.RootElement, target, type, 0);
        }

        // ---- rules
        internal static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            // Only public fields count here, unlike Unity's JsonUtility, which also serializes
            // non-public fields marked with [SerializeField].
            return f.IsPublic;
        }
#pragma warning disable SYSLIB0050
        internal static bool IsSerializableType(Type t) =>
            t.Assembly != typeof(object).Assembly && !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && (t.Attributes & TypeAttributes.Serializable) != 0
            && !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && !t.IsValueType && t.Namespace == "System.Collections.Generic");
#pragma warning restore SYSLIB0050
        static bool IsEngineStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Assembly == typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new();
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var fs)) return fs;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType) chain.Insert(0, t);
                fs = chain.SelectMany(t => t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    .Where(f => (Serialized(f) || IsEngineStruct(type) && !f.IsStatic && !f.IsLiteral) && Supported(f.FieldType, true)).ToArray();
                return s_fields[type] = fs;
            }
        }
        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }
        internal static bool Supported(Type t, bool allowList)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (typeof(Object).IsAssignableFrom(t)) return true;
            var e = ElementType(t);
            if (e != null) return allowList && Supported(e, false);
            if (t.IsArray) return false;
            return IsEngineStruct(t) || IsSerializableType(t);
        }
        internal static object NewInstance(Type type)
        {
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // ---- writing
        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            foreach (var f in SerializedFields(type))
            {
                if (depth >= MaxDepth && !f.FieldType.IsPrimitive && f.FieldType != typeof(string) && !f.FieldType.IsEnum) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float)) { WriteReal(w, (float)v, ((float)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(double)) { WriteReal(w, (double)v, ((double)v).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (t == typeof(char)) { w.WriteNumberValue((int)(char)v); return; }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(t))
            {
                w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o != null ? o.GetInstanceID() : 0); w.WriteEndObject(); return;
            }
            var e = ElementType(t);
            if (e != null)
            {
                w.WriteStartArray();
                if (v is IList list) foreach (var x in list) WriteValue(w, x, e, depth);
                w.WriteEndArray();
                return;
            }
            WriteObject(w, v ?? NewInstance(t), t, depth);
        }
        static void WriteReal(Utf8JsonWriter w, double d, string text)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) { w.WriteRawValue(double.IsNaN(d) ? "NaN" : d > 0 ? "Infinity" : "-Infinity", true); return; }
            w.WriteRawValue(text, true);
        }

        // ---- reading
        static void ReadInto(JsonElement e, object target, Type type, int depth)
        {
            var fields = SerializedFields(type);
            foreach (var p in e.EnumerateObject())
            {
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f == null) continue;
                var current = f.GetValue(target);
                if (TryRead(p.Value, f.FieldType, current, depth + 1, out var v)) f.SetValue(target, v);
            }
        }
        static bool TryRead(JsonElement e, Type t, object current, int depth, out object v)
        {
            v = null;
            try
            {
                if (t == typeof(string))
                {
                    if (e.ValueKind == JsonValueKind.String) { v = e.GetString(); return true; }
                    if (e.ValueKind == JsonValueKind.Null) { v = ""; return true; }
                    if (e.ValueKind == JsonValueKind.Number || e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) { v = e.GetRawText(); return true; }
                    return false;
                }
                if (t == typeof(bool))
                {
                    if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) { v = e.GetBoolean(); return true; }
                    if (e.ValueKind == JsonValueKind.Number) { v = e.GetDouble() != 0; return true; }
                    return false;
                }
                if (t.IsEnum || t.IsPrimitive)
                {
                    double d;
                    if (e.ValueKind == JsonValueKind.Number) { if (t == typeof(long) && e.TryGetInt64(out var l)) { v = l; return true; } if (t == typeof(ulong) && e.TryGetUInt64(out var ul)) { v = ul; return true; } d = e.GetDouble(); }
                    else if (e.ValueKind == JsonValueKind.String && double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) { }
                    else if (e.ValueKind == JsonValueKind.String && t.IsEnum && Enum.TryParse(t, e.GetString(), out var en)) { v = en; return true; }
                    else return false;
                    if (t.IsEnum) { v = Enum.ToObject(t, (long)d); return true; }
                    if (t == typeof(float)) v = (float)d;
                    else if (t == typeof(double)) v = d;
                    else if (t == typeof(char)) v = (char)(long)d;
                    else v = Convert.ChangeType(Math.Truncate(d), t, CultureInfo.InvariantCulture);
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(t)) return false;
                var el = ElementType(t);
                if (el != null)
                {
                    if (e.ValueKind != JsonValueKind.Array) return false;
                    var items = new List<object>();
                    foreach (var x in e.EnumerateArray()) items.Add(TryRead(x, el, null, depth, out var xv) ? xv : DefaultOf(el));
                    if (t.IsArray) { var a = Array.CreateInstance(el, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); v = a; }
                    else { var l = (IList)Activator.CreateInstance(t); foreach (var x in items) l.Add(x); v = l; }
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object || depth > MaxDepth + 1) return false;
                var obj = current ?? NewInstance(t);
                ReadInto(e, obj, t, depth);
                v = obj;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException) { return false; }
        }
        static object DefaultOf(Type t) => t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t) : typeof(Object).IsAssignableFrom(t) ? null : NewInstance(t);
    }
}
