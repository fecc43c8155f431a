// Stand-in for the Unity engine's runtime services: time, logging, keyboard input, levels and
// the application, and the attributes the scripts use. Log lines, the URL opened and quitting are
// printed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
    }

    /// <summary>
    /// Unity's values for the keys the game uses.
    /// </summary>
    public enum KeyCode
    {
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        C = 99,
        H = 104,
        J = 106,
        K = 107,
        U = 117,
    }

    /// <summary>
    /// A frame is 1/60 s and a fixed step 0.02 s, both scaled by timeScale. Inside FixedUpdate,
    /// deltaTime and time are those of the fixed step.
    /// </summary>
    public static class Time
    {
        internal const float FRAME = 1.0f / 60.0f;
        internal static float s_time;
        internal static float s_fixedTime;
        internal static bool s_inFixedStep;

        public static float timeScale { get; set; }
        public static float fixedDeltaTime { get { return 0.02f * timeScale; } }
        public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : FRAME * timeScale; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get { return s_inFixedStep ? s_fixedTime : s_time; } }
    }

    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return true; }
        }

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("error: " + message);
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    /// <summary>
    /// Reads the keys that the start holds in each frame. A key is down only in the first frame it
    /// is held.
    /// </summary>
    public static class Input
    {
        internal static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> s_heldBefore = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_held.Contains(key) && !s_heldBefore.Contains(key);
        }
    }

    public static class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        public static int loadedLevel
        {
            get { return Engine.s_loadedLevel; }
        }

        /// <summary>
        /// The level loads at the end of the frame.
        /// </summary>
        public static void LoadLevel(int index)
        {
            Engine.s_levelToLoad = index;
        }

        public static void LoadLevel(string name)
        {
            Engine.s_levelToLoad = Engine.s_levelNames.IndexOf(name);
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("open url: " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("quit");
            foreach (Component c in Engine.LiveComponents())
            {
                if (c is MonoBehaviour)
                {
                    Engine.Send(c, "OnApplicationQuit", null, false);
                }
            }
            Engine.quitRequested = true;
        }
    }
}
