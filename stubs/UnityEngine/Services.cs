// Stand-in for Unity: PlayerPrefs, JsonUtility, Input, Debug, Application, the coroutine yield instructions and
// the attributes, with only the members that src/ calls. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        //! The file in the working folder that Save writes and the next run reads.
        const string path = "PlayerPrefs.json";

        static Dictionary<string, string> prefs;

        static Dictionary<string, string> Prefs => prefs ??= File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

        public static bool HasKey(string key) => Prefs.ContainsKey(key);

        public static string GetString(string key) => Prefs.GetValueOrDefault(key, "");

        public static void SetString(string key, string value) => Prefs[key] = value;

        public static void Save() => File.WriteAllText(path, JsonSerializer.Serialize(Prefs));
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public enum KeyCode { Space, Delete, L }

    public static class Input
    {
        //! The key that is down this frame, set by EngineLoop.
        internal static KeyCode? key;

        public static bool GetKeyDown(KeyCode code) => key == code;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        //! Prints the url and opens nothing.
        public static void OpenURL(string url) => Console.WriteLine(url);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        //! The frame at which a WaitForSeconds has passed.
        internal float due;
        internal bool done;
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }

    public class WaitForEndOfFrame { }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class HideInInspector : Attribute { }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }
}
