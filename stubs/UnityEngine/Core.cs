// Stand-in for the Unity engine's plain types and globals: vectors, colours, the clock, the
// screen, the pointer, the log and the data folder. Sprites, fonts and clips are named
// placeholders: missing art is blank.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        /// <summary>
        /// Identity here is a struct with no components at all, unlike Unity's, which is the
        /// rotation (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity => new Quaternion();
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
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

        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color clear => new Color(0, 0, 0, 0);
    }

    public class Sprite : Object
    {
        public Sprite(string name) => this.name = name;
    }

    public class Font : Object
    {
        public Font(string name) => this.name = name;
    }

    public class AnimationClip : Object
    {
        public AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, unlike Unity, whose attribute keeps it in its header field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public static class Time
    {
        public static float time => (float)timeAsDouble;

        public static double timeAsDouble { get; internal set; }

        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed size the host may overwrite, unlike Unity, where width and height report
        /// the actual screen and cannot be set.
        /// </summary>
        public static int width { get; set; } = 2048;

        public static int height { get; set; } = 1536;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }

    public static class Application
    {
        /// <summary>
        /// The data folder: logs and the settings file go here. The host sets it.
        /// </summary>
        public static string persistentDataPath { get; set; } = "./data";
    }

    /// <summary>
    /// Writes to standard error, so standard output holds the screen.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}
