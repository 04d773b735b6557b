// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems), which
// can't be had here: not the engine, only the members this package calls, so that its code runs.
// The host (the example or a test) creates the scene's objects and moves the clock forward.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static List<Object> _scene = new List<Object>();

        // An object the host creates is in the scene until it is destroyed.
        public Object()
        {
            _scene.Add(this);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return _scene.OfType<T>().ToArray();
        }

        public static void DestroyImmediate(Object obj)
        {
            _scene.Remove(obj);
        }
    }

    public class GameObject : Object
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Terrain : Object
    {
        public static Terrain[] activeTerrains
        {
            get { return FindObjectsOfType<Terrain>(); }
        }

        public float basemapDistance { get; set; }
        public float detailObjectDensity { get; set; }
        public float detailObjectDistance { get; set; }
        public int heightmapMaximumLOD { get; set; }
        public float heightmapPixelError { get; set; }
    }

    public class Camera : Object
    {
        float[] _layerCullDistances = new float[32];

        public static Camera[] allCameras
        {
            get { return FindObjectsOfType<Camera>(); }
        }

        // One distance per layer; the getter hands out a copy and the setter copies in.
        public float[] layerCullDistances
        {
            get { return (float[])_layerCullDistances.Clone(); }
            set { Array.Copy(value, _layerCullDistances, _layerCullDistances.Length); }
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static Resolution currentResolution { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            currentResolution = new Resolution { width = width, height = height };
        }
    }

    public static class QualitySettings
    {
        static int _level = 0;

        public static int GetQualityLevel()
        {
            return _level;
        }

        public static void SetQualityLevel(int level)
        {
            _level = level;
        }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values = new Dictionary<string, object>();

        public static void SetFloat(string key, float value) { _values[key] = value; }
        public static float GetFloat(string key) { return (float)_values[key]; }
        public static void SetInt(string key, int value) { _values[key] = value; }
        public static int GetInt(string key) { return (int)_values[key]; }
        public static bool HasKey(string key) { return _values.ContainsKey(key); }
        public static void DeleteAll() { _values.Clear(); }
    }

    public static class Time
    {
        // The host moves it forward before each frame.
        public static float realtimeSinceStartup { get; set; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Round(float f) { return MathF.Round(f); }
        public static float Clamp(float value, float min, float max) { return Math.Clamp(value, min, max); }
        public static int Clamp(int value, int min, int max) { return Math.Clamp(value, min, max); }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys.OrderBy(k => k.time).ToArray();
        }

        public Keyframe[] keys { get; private set; }

        // Linear between keys; the end values hold outside them, and a curve with no keys gives 0.
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    // src/ names this namespace in a using only; a namespace exists in an assembly through a type.
    internal static class NamespacePlaceholder { }
}
