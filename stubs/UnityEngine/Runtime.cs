// Stand-in for the Unity engine's input, time, saved preferences, JSON, application and cursor (not
// the engine); the host feeds the input and steps time through Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum KeyCode { Return, Escape, Space, UpArrow, DownArrow, F2, F3, F4, M, N, R }
    public enum CursorLockMode { None, Locked }
    [Flags] public enum HideFlags { None = 0, DontSave = 52 }

    public static class Input
    {
        static HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>();
        static bool[] buttons = new bool[3], lastButtons = new bool[3];
        static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !lastKeys.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttons[button] && !lastButtons[button]; }
        /// <summary>
        /// An axis that was never set reads 0 here; Unity throws an ArgumentException for an axis
        /// name that is missing from its input settings.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }

        public static void SetKey(KeyCode key, bool down) { if (down) keys.Add(key); else keys.Remove(key); }
        public static void SetMouseButton(int button, bool down) { buttons[button] = down; }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void EndFrame()
        {
            lastKeys = new HashSet<KeyCode>(keys);
            lastButtons = (bool[])buttons.Clone();
        }

        internal static void Reset()
        {
            keys.Clear(); lastKeys.Clear(); axes.Clear();
            buttons = new bool[3]; lastButtons = new bool[3];
            mouseScrollDelta = new Vector2();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>Kept as JSON in the file at FilePath between runs.</summary>
    public static class PlayerPrefs
    {
        static string path;
        static Dictionary<string, string> values;

        public static string FilePath
        {
            get { return path ?? Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json"); }
            set { path = value; values = null; }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return values;
            }
        }

        public static void SetString(string key, string value) { Values[key] = value; }
        public static string GetString(string key) { return Values.TryGetValue(key, out var v) ? v : ""; }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public static class JsonUtility
    {
        static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Writes public fields and public properties; Unity's JsonUtility writes only public or
        /// [SerializeField] fields, never properties.
        /// </summary>
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
        public static object FromJson(string json, Type type) { return string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize(json, type, options); }
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }

        /// <summary>Sends OnApplicationQuit to every behaviour and ends the frame loop.</summary>
        public static void Quit()
        {
            // PlayerPrefs are not written here; Unity saves them to disk on quit, while this stub
            // stores them only on PlayerPrefs.Save.
            Engine.SendToAll("OnApplicationQuit");
            Engine.HasQuit = true;
        }
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = true)]
    public class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header) { }
    }

    public class HideInInspector : Attribute { }
    public class SelectionBase : Attribute { }
}
