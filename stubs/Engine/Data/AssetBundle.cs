// Stand-in of Unity's AssetBundle: the mod's placeholder bundle is a JSON file of assets, built on first load.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Dictionary<string, object>> entries = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> loaded = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads a JSON text file with an "assets" list, not Unity's binary bundle format; a
        /// missing file gives null without the error Unity logs, and loading the same file twice
        /// yields a second bundle where Unity refuses.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            var root = (Dictionary<string, object>)Json.Parse(File.ReadAllText(path));
            foreach (Dictionary<string, object> e in (List<object>)root["assets"]) bundle.entries[(string)e["key"]] = e;
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        /// <summary>
        /// A name matches an entry's key exactly, ignoring case; Unity also finds an asset by its
        /// bare file name, which this stub does not.
        /// </summary>
        public Object LoadAsset(string name, Type type) => As(Get(name), type);

        static Object As(Object asset, Type type)
        {
            if (asset is Sprite s && typeof(Texture).IsAssignableFrom(type)) asset = s.texture;
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        Object Get(string key)
        {
            if (key == null) return null;
            if (loaded.TryGetValue(key, out var asset)) return asset;
            if (!entries.TryGetValue(key, out var e)) return null;
            Type type = FindType((string)e["type"]);
            string file = Path.GetFileNameWithoutExtension(key);
            if (type == typeof(GameObject)) asset = Prefab((Dictionary<string, object>)e["root"]);
            else if (type == typeof(Texture2D) || type == typeof(Sprite))
            {
                // No image data is read: the texture is a new blank one sized from the entry's
                // width and height, each 1 when absent, where Unity would load the stored pixels.
                var tex = new Texture2D(e.TryGetValue("width", out var w) ? Convert.ToInt32(w) : 1, e.TryGetValue("height", out var h) ? Convert.ToInt32(h) : 1) { name = file };
                asset = type == typeof(Texture2D) ? tex : Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(ComputeShader))
                asset = new ComputeShader { kernels = e.TryGetValue("kernels", out var k) ? ((List<object>)k).Cast<string>().ToList() : new List<string>() };
            else asset = (Object)Activator.CreateInstance(type, true);
            if (string.IsNullOrEmpty(asset.name)) asset.name = file;
            loaded[key] = asset;
            if (e.TryGetValue("fields", out var f)) Fill(asset, (Dictionary<string, object>)f, null);
            return asset;
        }

        static Type FindType(string name) => typeof(AssetBundle).Assembly.GetType(name)
            ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new InvalidDataException("Bundle names an unknown type " + name);

        GameObject Prefab(Dictionary<string, object> node)
        {
            var pending = new List<(object, Dictionary<string, object>)>();
            GameObject root = Node(node, null, pending);
            foreach (var (target, fields) in pending) Fill(target, fields, root);
            root.MarkAsPrefab();
            root.SetActive(Active(node));
            return root;
        }

        static bool Active(Dictionary<string, object> node) => !node.TryGetValue("active", out var a) || (bool)a;

        GameObject Node(Dictionary<string, object> node, Transform parent, List<(object, Dictionary<string, object>)> pending)
        {
            var go = new GameObject(node.TryGetValue("name", out var n) ? (string)n : "GameObject");
            go.SetActive(false);
            if (parent) go.transform.SetParent(parent, false);
            if (node.TryGetValue("layer", out var layer)) go.layer = Convert.ToInt32(layer);
            if (node.TryGetValue("components", out var comps))
                foreach (Dictionary<string, object> c in (List<object>)comps)
                {
                    Type type = FindType((string)c["type"]);
                    Component comp = type.IsInstanceOfType(go.transform) ? go.transform : go.AddComponent(type);
                    if (c.TryGetValue("fields", out var f)) pending.Add((comp, (Dictionary<string, object>)f));
                }
            Transform t = go.transform;
            if (node.TryGetValue("position", out var p)) t.localPosition = (Vector3)Value(p, typeof(Vector3), null);
            if (node.TryGetValue("rotation", out var r)) t.localEulerAngles = (Vector3)Value(r, typeof(Vector3), null);
            if (node.TryGetValue("scale", out var s)) t.localScale = (Vector3)Value(s, typeof(Vector3), null);
            if (node.TryGetValue("children", out var children))
                foreach (Dictionary<string, object> child in (List<object>)children) Node(child, t, pending);
            if (parent) go.SetActive(Active(node));
            return go;
        }

        object Fill(object target, Dictionary<string, object> fields, GameObject root)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var kv in fields)
                for (Type t = target.GetType(); ; t = t.BaseType)
                {
                    if (t == null) throw new InvalidDataException(target.GetType() + " has no field " + kv.Key);
                    if (t.GetField(kv.Key, all) is FieldInfo f) { f.SetValue(target, Value(kv.Value, f.FieldType, root)); break; }
                    if (t.GetProperty(kv.Key, all) is PropertyInfo p && p.CanWrite) { p.SetValue(target, Value(kv.Value, p.PropertyType, root)); break; }
                }
            return target;
        }

        object Value(object v, Type type, GameObject root)
        {
            switch (v)
            {
                case null: return type.IsValueType ? Activator.CreateInstance(type) : null;
                case string s when type.IsEnum: return Enum.Parse(type, s, true);
                case double d when type.IsEnum: return Enum.ToObject(type, (long)d);
                case double d: return Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                case List<object> list when type.IsArray:
                    var array = Array.CreateInstance(type.GetElementType(), list.Count);
                    for (int i = 0; i < list.Count; i++) array.SetValue(Value(list[i], type.GetElementType(), root), i);
                    return array;
                case List<object> list when type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>):
                    var l = (System.Collections.IList)Activator.CreateInstance(type);
                    foreach (var item in list) l.Add(Value(item, type.GetGenericArguments()[0], root));
                    return l;
                case List<object> list:
                    var ctor = type.GetConstructor(Enumerable.Repeat(typeof(float), list.Count).ToArray());
                    return ctor.Invoke(list.Select(x => (object)Convert.ToSingle(x)).ToArray());
                case Dictionary<string, object> d when d.TryGetValue("ref", out var path):
                    var go = (string)path == "" ? root : root.transform.Find((string)path)?.gameObject;
                    if (!go) throw new InvalidDataException("Bundle reference to a missing object " + path);
                    if (d.TryGetValue("component", out var c)) return go.GetComponent(FindType((string)c));
                    return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
                case Dictionary<string, object> d when d.TryGetValue("asset", out var key): return As(Get((string)key), type);
                case Dictionary<string, object> d: return Fill(Activator.CreateInstance(type, true), d, root);
                default: return v;
            }
        }
    }

    static class Json
    {
        internal static object Parse(string s) { int i = 0; return Value(s, ref i); }

        static void Ws(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object Value(string s, ref int i)
        {
            Ws(s, ref i);
            char c = s[i];
            if (c == '{')
            {
                var d = new Dictionary<string, object>();
                i++; Ws(s, ref i);
                if (s[i] == '}') { i++; return d; }
                while (true)
                {
                    Ws(s, ref i); string key = Str(s, ref i); Ws(s, ref i);
                    if (s[i++] != ':') throw new FormatException("JSON: ':' expected at " + i);
                    d[key] = Value(s, ref i); Ws(s, ref i);
                    if (s[i++] == '}') return d;
                }
            }
            if (c == '[')
            {
                var l = new List<object>();
                i++; Ws(s, ref i);
                if (s[i] == ']') { i++; return l; }
                while (true) { l.Add(Value(s, ref i)); Ws(s, ref i); if (s[i++] == ']') return l; }
            }
            if (c == '"') return Str(s, ref i);
            foreach (var (word, val) in new (string, object)[] { ("true", true), ("false", false), ("null", null) })
                if (string.CompareOrdinal(s, i, word, 0, word.Length) == 0) { i += word.Length; return val; }
            int start = i;
            while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
            return double.Parse(s.Substring(start, i - start), CultureInfo.InvariantCulture);
        }

        static string Str(string s, ref int i)
        {
            var b = new StringBuilder();
            i++;
            while (s[i] != '"')
            {
                char c = s[i++];
                if (c == '\\')
                {
                    c = s[i++];
                    if (c == 'u') { c = (char)Convert.ToInt32(s.Substring(i, 4), 16); i += 4; }
                    else c = c switch { 'n' => '\n', 't' => '\t', 'r' => '\r', 'b' => '\b', 'f' => '\f', _ => c };
                }
                b.Append(c);
            }
            i++;
            return b.ToString();
        }
    }
}
