// Stand-in for UnityEngine.Resources: host-registered assets by path, else <ResourcesFolder>/<path>.json filled into a new ScriptableObject named by the file.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path)
        {
            if (assets.TryGetValue(path, out Object found))
            {
                return found;
            }
            var file = Path.Combine(EngineHost.ResourcesFolder, path + ".json");
            if (!File.Exists(file))
            {
                return null;
            }
            var typeName = Path.GetFileName(path);
            // The class is chosen by the file name alone, not by any type stored with the asset,
            // so Configs/GameSettings.json needs a ScriptableObject class named GameSettings.
            var type = JsonUtility.FindType(typeName, typeof(ScriptableObject));
            if (type == null)
            {
                Debug.LogError("Resources: no ScriptableObject class named " + typeName + " for " + file);
                return null;
            }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = typeName;
            assets[path] = so;
            JsonUtility.ApplyDefaults(so);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
            ScriptableObject.Loaded(so);
            return so;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var found = Load(path);
            if (found is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                return g.GetComponent(systemTypeInstance);
            }
            return systemTypeInstance.IsInstanceOfType(found) ? found : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest { asset = Load(path), isDone = true };
        }

        internal static void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

    }
}
