// Stand-in for the Unity engine: values, clock, prefs, application, input and the plain
// components (sprites, colliders, sounds). No rendering.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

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

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0})", x, y);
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

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.0}, {1:0.0}, {2:0.0})", x, y, z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color green { get { return new Color(0, 1, 0); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f); } }

        public override string ToString()
        {
            // Unity's Color.ToString always gives the RGBA(...) form; this stub prints a name for
            // black, white, green and yellow.
            if (Equals(black)) return "black";
            if (Equals(white)) return "white";
            if (Equals(green)) return "green";
            if (Equals(yellow)) return "yellow";
            return string.Format(CultureInfo.InvariantCulture, "rgba({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }

    /// <summary>The engine's clock, advanced by the host's frames.</summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }

        /// <summary>An int from min up to max, max excluded.</summary>
        public static int Range(int min, int max)
        {
            return max <= min ? min : generator.Next(min, max);
        }
    }

    public enum SystemLanguage
    {
        English,
        German
    }

    public static class Application
    {
        /// <summary>German for a German culture, English otherwise.</summary>
        public static SystemLanguage systemLanguage
        {
            // Unity reports the operating system's language from a long list of values; this stub
            // gives only German or English, read from the current UI culture.
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? SystemLanguage.German : SystemLanguage.English; }
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadLevel(int index)
        {
            Engine.pendingLevel = index;
        }

        public static void Quit()
        {
            // Unity's Quit closes the player; here only a flag is raised for the host to read.
            Engine.QuitRequested = true;
        }
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType
        {
            // Unity reports the actual device; this stub always says Desktop.
            get { return DeviceType.Desktop; }
        }

        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }
    }

    public enum ScreenOrientation
    {
        Portrait,
        LandscapeLeft,
        LandscapeRight
    }

    public static class Screen
    {
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
    }

    public static class Input
    {
        /// <summary>Set by the host; the screen and the world share coordinates.</summary>
        public static Vector3 mousePosition;
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; } = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Unity maps screen pixels through the camera's projection; this stub returns the
            // position unchanged.
            return position;
        }
    }

    /// <summary>Kept in memory, and in the JSON file that PLAYERPREFS_FILE names when it is set.</summary>
    public static class PlayerPrefs
    {
        private class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static string file;
        private static Store store = Read(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE"));

        /// <summary>Reads the prefs from the file (none: empty prefs in memory only).</summary>
        public static void Load(string path)
        {
            store = Read(path);
        }

        private static Store Read(string path)
        {
            file = string.IsNullOrEmpty(path) ? null : path;
            return file != null && File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file)) : new Store();
        }

        private static void Save()
        {
            // Unity writes prefs to disk on PlayerPrefs.Save or on quit; here every Set rewrites
            // the JSON file at once, if a file is named.
            if (file != null) File.WriteAllText(file, JsonSerializer.Serialize(store));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return store.ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            store.ints[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return store.strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            store.strings[key] = value;
            Save();
        }

        public static bool HasKey(string key)
        {
            return store.ints.ContainsKey(key) || store.strings.ContainsKey(key);
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RPC : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Prints which sound played.</summary>
        public void Play()
        {
            // Unity plays the clip; this stub only prints the object's name.
            Console.WriteLine("(sound: " + name + ")");
        }
    }
}
