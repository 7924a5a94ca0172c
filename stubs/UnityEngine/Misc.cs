// Stand-in for Unity's Time, Input, Debug, Color, TextMesh, inspector attributes, WaitForEndOfFrame
// and UnityEngine.Events. Time moves 0.02 s a frame; Input gives what the host holds; DrawLine draws
// nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        static int s_Frames;

        /// <summary>
        /// Always 0.02 here, whatever timeScale holds; in Unity deltaTime changes from frame to
        /// frame and is scaled by timeScale, which nothing in this stub reads.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
        public static float time => s_Frames * 0.02f;
        public static float fixedTime => time;
        public static float timeScale { get; set; } = 1;

        internal static void Advance()
        {
            s_Frames++;
        }

        internal static void Reset()
        {
            s_Frames = 0;
            timeScale = 1;
        }
    }

    public enum KeyCode
    {
        P,
        R,
        Space
    }

    public static class Input
    {
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();

        public static float GetAxis(string axisName)
        {
            return s_Axes.TryGetValue(axisName, out float value) ? value : 0;
        }

        public static bool GetKey(KeyCode key)
        {
            return s_Keys.Contains(key);
        }

        // True in the frame the key went down.
        public static bool GetKeyDown(KeyCode key)
        {
            return s_Pressed.Contains(key);
        }

        // For the host: hold an axis at a value, or a key down or up.
        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (s_Keys.Add(key))
                {
                    s_Pressed.Add(key);
                }
            }
            else
            {
                s_Keys.Remove(key);
            }
        }

        internal static void EndFrame()
        {
            s_Pressed.Clear();
        }

        internal static void Clear()
        {
            s_Axes.Clear();
            s_Keys.Clear();
            s_Pressed.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        /// <summary>
        /// Writes exactly as Log does; Unity records it at warning level.
        /// </summary>
        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    /// <summary>
    /// Carries no alpha; Unity's Color has a fourth field, a, which these named colours set to 1.
    /// </summary>
    public struct Color
    {
        public float r;
        public float g;
        public float b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
        public static Color white => new Color(1, 1, 1);
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class WaitForEndOfFrame
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class HideInInspector : Attribute
    {
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Listeners.Remove(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in m_Listeners.ToArray())
            {
                call();
            }
        }
    }
}
