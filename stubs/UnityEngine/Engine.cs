// Stand-in for the engine's objects, behaviours, input and screen. The host runs the player loop
// a frame at a time; messages are found by name, private or public, as the engine finds them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static void Destroy(Object obj)
        {
            var behaviour = obj as MonoBehaviour;
            if (behaviour == null || !PlayerLoop.live.Remove(behaviour)) return;
            PlayerLoop.Send(behaviour, "OnDestroy");
            behaviour.invokes.Clear();
        }
    }

    public class GameObject : Object
    {
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            PlayerLoop.live.Add(component);
            PlayerLoop.Send(component, "Awake");
            return component;
        }
    }

    public class MonoBehaviour : Object
    {
        internal class Repeating
        {
            public string Method;
            public float Next, Rate;
        }

        internal readonly List<Repeating> invokes = new List<Repeating>();
        internal bool started;

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add(new Repeating { Method = methodName, Next = PlayerLoop.time + time, Rate = repeatRate });
        }

        public void CancelInvoke(string methodName) { invokes.RemoveAll(r => r.Method == methodName); }
    }

    /// <summary>Host side: runs frames and keeps what the last Repaint pass drew.</summary>
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
        internal static float time;
        static readonly List<Event> queued = new List<Event>();

        /// <summary>A line per window title, label, button and texture of the last Repaint pass.</summary>
        public static readonly List<string> Drawn = new List<string>();

        /// <summary>Queues a left-button mouse event for the next frame's OnGUI passes.</summary>
        public static void QueueMouse(EventType type, float x, float y)
        {
            queued.Add(new Event { type = type, mousePosition = new Vector2(x, y) });
        }

        public static void RunFrame(float seconds = 0.02f)
        {
            time += seconds;
            foreach (var b in live.ToArray())
            {
                foreach (var r in b.invokes.ToArray())
                {
                    if (r.Next > time) continue;
                    r.Next += r.Rate;
                    Send(b, r.Method);
                }
            }
            foreach (var b in live.ToArray())
            {
                if (!b.started) Send(b, "Start");
                b.started = true;
                Send(b, "Update");
            }
            var passes = new List<Event> { new Event { type = EventType.Layout } };
            passes.AddRange(queued);
            passes.Add(new Event { type = EventType.Repaint });
            queued.Clear();
            Drawn.Clear();
            foreach (var e in passes)
            {
                Event.current = e;
                foreach (var b in live.ToArray()) Send(b, "OnGUI");
            }
            Input.down.Clear();
            GUILayout.pressed = null;
        }

        internal static void Send(object target, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var method = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (method == null) continue;
                method.Invoke(target, null);
                return;
            }
        }
    }

    public enum KeyCode { R, LeftAlt, RightAlt }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>Host side: holds a key until released.</summary>
        public static void Hold(KeyCode key) { held.Add(key); }
        public static void Release(KeyCode key) { held.Remove(key); }
        /// <summary>Host side: the key goes down in the next frame and is up after it.</summary>
        public static void Press(KeyCode key) { down.Add(key); }

        public static bool GetKey(KeyCode key) { return held.Contains(key) || down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }
}
