// Stand-in for the engine's host side: the player loop (Awake … OnDestroy by reflection), end-of-frame destroys, and the host's settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double due;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> timedDestroys = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static string playerPrefsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStandIn", "PlayerPrefs.json");

        /// <summary>
        /// The file that the Social stand-in keeps every player's leaderboard entries in.
        /// </summary>
        public static string ScoresPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameStandIn", "Scores.json");

        public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static string PlayerPrefsPath
        {
            get { return playerPrefsPath; }
            set
            {
                playerPrefsPath = value;
                PlayerPrefs.Unload();
            }
        }

        public static void RegisterResource(string path, Object asset)
        {
            Resources.Register(path, asset);
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.NextFrame();
            foreach (var c in LiveComponents())
            {
                if (c.live && !c.started)
                {
                    c.started = true;
                    Call(c, "Start");
                }
            }
            // Unity limits how many fixed steps one frame catches up on through
            // Time.maximumDeltaTime; here every fixed step due by Time.now runs, however long the
            // frame was.
            while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-9)
            {
                Time.fixedNow += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Run("FixedUpdate");
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }
            Run("Update");
            foreach (var co in coroutines.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                }
                else if (co.Ready)
                {
                    co.Advance();
                }
            }
            coroutines.RemoveAll(co => co.done);
            foreach (var inv in invokes.ToArray())
            {
                if (inv.due <= Time.now && invokes.Remove(inv) && !inv.owner.destroyed)
                {
                    Call(inv.owner, inv.method);
                }
            }
            Run("LateUpdate");
            Render();
            // Unity finishes deferred destruction before rendering; here it comes after Render, so
            // camera render messages still reach objects destroyed during this frame.
            for (int i = timedDestroys.Count - 1; i >= 0; i--)
            {
                if (timedDestroys[i].Value <= Time.now)
                {
                    pendingDestroys.Add(timedDestroys[i].Key);
                    timedDestroys.RemoveAt(i);
                }
            }
            while (pendingDestroys.Count > 0)
            {
                var batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (var o in batch)
                {
                    DestroyNow(o);
                }
            }
            objects.RemoveAll(g => g.destroyed);
            Input.EndFrame();
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray())
            {
                if ((object)g.transform.parentTransform == null && !g.keptOnLoad && (g.hideFlags & HideFlags.DontSave) == 0)
                {
                    DestroyNow(g);
                }
            }
            objects.RemoveAll(g => g.destroyed);
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            timedDestroys.Clear();
            Time.Reset();
            Input.Reset();
            Screen.Reset();
        }

        static List<Component> LiveComponents()
        {
            var list = new List<Component>();
            foreach (var go in objects)
            {
                foreach (var c in go.components)
                {
                    if (c.live)
                    {
                        list.Add(c);
                    }
                }
            }
            return list;
        }

        // Each enabled camera, by depth, sends its render messages to the scripts on its object; nothing is drawn.
        static void Render()
        {
            var cameras = LiveComponents().FindAll(c => c is Camera && c.started);
            cameras.Sort((a, b) => ((Camera)a).depth.CompareTo(((Camera)b).depth));
            foreach (var camera in cameras)
            {
                foreach (var message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                {
                    Run(camera.go.components.ToArray(), message);
                }
            }
        }

        static void Run(string message)
        {
            Run(LiveComponents(), message);
        }

        static void Run(IEnumerable<Component> components, string message)
        {
            foreach (var c in components)
            {
                if (c.live && c.started)
                {
                    Call(c, message);
                }
            }
        }

        // Writes value to path as indented JSON, making its folder if needed.
        internal static void SaveJson<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(value, new JsonSerializerOptions { WriteIndented = true }));
        }

        internal static void RefreshTree(GameObject g)
        {
            if (!g.inScene || g.destroyed)
            {
                return;
            }
            foreach (var c in g.components.ToArray())
            {
                RefreshComponent(c);
            }
            foreach (var child in g.transform.children.ToArray())
            {
                RefreshTree(child.gameObject);
            }
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity and its enabled flag.
        internal static void RefreshComponent(Component c)
        {
            if (c.destroyed || c.go.destroyed || !c.go.inScene)
            {
                return;
            }
            bool active = c.go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
                active = c.go.activeInHierarchy;
            }
            bool shouldLive = active && !c.destroyed && (!(c is Behaviour b) || b.enabledField);
            if (shouldLive && !c.live)
            {
                c.live = true;
                Call(c, "OnEnable");
            }
            else if (!shouldLive && c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null)
            {
                return;
            }
            if (t > 0f)
            {
                timedDestroys.Add(new KeyValuePair<Object, double>(obj, Time.now + t));
            }
            else
            {
                pendingDestroys.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject g)
            {
                Kill(g);
                g.transform.parentTransform?.children.Remove(g.transform);
                g.transform.parentTransform = null;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed; destroy its GameObject.");
            }
            else if (obj is Component c)
            {
                KillComponent(c);
                c.go.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void Kill(GameObject g)
        {
            foreach (var c in g.components.ToArray())
            {
                KillComponent(c);
            }
            foreach (var child in g.transform.children.ToArray())
            {
                Kill(child.gameObject);
            }
            g.destroyed = true;
            g.inScene = false;
        }

        static void KillComponent(Component c)
        {
            bool wasLive = c.live;
            bool wasAwake = c.awoken;
            c.live = false;
            c.awoken = false;
            if (wasLive)
            {
                Call(c, "OnDisable");
            }
            if (wasAwake)
            {
                Call(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static void Call(object target, string message)
        {
            var m = FindMethod(target.GetType(), message, 0);
            if (m != null)
            {
                Invoke(m, target, null);
            }
        }

        internal static void Send(Component target, string message, object value)
        {
            var m = FindMethod(target.GetType(), message, 1);
            if (m != null)
            {
                Invoke(m, target, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
        }

        static void Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // The most derived instance method of that name (any access) taking at most maxParams parameters; cached per type.
        static MethodInfo FindMethod(Type type, string name, int maxParams)
        {
            var key = (type, name, maxParams);
            if (!methods.TryGetValue(key, out MethodInfo found))
            {
                for (var t = type; t != null && found == null; t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= maxParams)
                        {
                            found = m;
                            break;
                        }
                    }
                }
                methods[key] = found;
            }
            return found;
        }
    }
}
