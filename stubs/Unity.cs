// Stand-in for the Unity engine (UnityEngine, TextMeshPro, Unity.VisualScripting): only the members
// that the plug-in calls, so that it runs outside the engine. Components start when added, and a
// coroutine's WaitForSeconds waits in real time on a thread of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> live = new();

        public string name { get; set; }

        protected Object()
        {
            lock (live) live.Add(this);
        }

        /// <summary>Every object of the type (or derived from it), as an array of that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            lock (live)
            {
                var found = live.FindAll(type.IsInstanceOfType);
                var array = (Object[])Array.CreateInstance(type, found.Count);
                found.CopyTo(array);
                return array;
            }
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => GetComponent<Transform>();

        /// <summary>Adds the component, then calls its Awake and Start, as the engine does for an active object.</summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            Call(component, "Awake");
            Call(component, "Start");
            return component;
        }

        public T GetComponent<T>() => (T)(object)components.Find(c => c is T);

        internal IEnumerable<Component> Components => components;

        private static void Call(Component component, string message)
        {
            for (var type = component.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(component, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.stopped = true;
        }
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        internal volatile bool stopped;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        /// <summary>Runs the routine to its next yield, and goes on once what it yielded has passed.</summary>
        internal void Step()
        {
            if (stopped || !routine.MoveNext())
                return;
            var wait = routine.Current is WaitForSeconds w ? w.seconds : 0f;
            // Its own thread, so that a busy thread pool can't hold a fade back.
            new Thread(() => { Thread.Sleep(TimeSpan.FromSeconds(wait)); Step(); }) { IsBackground = true }.Start();
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new(1f, 0f, 0f);
        public static Color gray => new(0.5f, 0.5f, 0.5f);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }
}

namespace UnityEngine.Diagnostics
{
    public enum ForcedCrashCategory
    {
        Abort
    }

    public static class Utils
    {
        /// <summary>Ends the process at once, without running any more of the caller's code.</summary>
        public static void ForceCrash(ForcedCrashCategory crashCategory)
        {
            Environment.FailFast("ForceCrash: " + crashCategory);
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A drawn UI element with a colour; TextMeshProUGUI is one.</summary>
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = new(1f, 1f, 1f);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Declared only so that the plug-in's using of this namespace compiles; nothing of it is called.</summary>
    public static class SceneManager
    {
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }

    public enum ColorMode
    {
        VerticalGradient
    }

    public class TMP_ColorGradient
    {
        public ColorMode colorMode;
        public Color topLeft, topRight, bottomLeft, bottomRight;
    }
}

namespace Unity.VisualScripting
{
    using UnityEngine;

    public static class XColor
    {
        /// <summary>The colour as lower-case hex RRGGBB, such as "ff0000" for red.</summary>
        public static string ToHexString(this Color color) => Byte(color.r) + Byte(color.g) + Byte(color.b);

        private static string Byte(float channel) => ((int)MathF.Round(Mathf.Clamp(channel, 0f, 1f) * 255f)).ToString("x2");
    }
}
