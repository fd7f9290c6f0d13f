// Stand-in for UnityEngine.Resources (Unity engine): ScriptableObjects load from their JSON file under Resources/ beside the build; other assets are not present.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            // Only ScriptableObject types load, each from its JSON file; any other type, such as a
            // texture or prefab, gives null, whereas Unity loads every asset type from Resources.
            if (string.IsNullOrEmpty(path) || !typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)) return null;
            if (loaded.TryGetValue(path, out Object cached) && cached != null && systemTypeInstance.IsInstanceOfType(cached)) return cached;
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file)) return null;
            var asset = (ScriptableObject)Activator.CreateInstance(systemTypeInstance, true);
            asset.name = Path.GetFileName(path);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            Messages.Send(asset, "Awake", null);
            Messages.Send(asset, "OnEnable", null);
            loaded[path] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return list.ToArray();
            foreach (string file in Directory.GetFiles(dir, "*.json"))
                if (Load(Path.Combine(path, Path.GetFileNameWithoutExtension(file)).Replace('\\', '/'), typeof(T)) is T t) list.Add(t);
            return list.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
            => typeof(T) == typeof(Font) ? (T)(Object)new Font(path) : null;
    }
}
