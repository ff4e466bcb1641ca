// Stand-in for the Unity engine (UnityEngine): Application, Debug (log callbacks), Handheld, Screen, Resources and TextAsset.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English, French
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        internal static LogCallback _logCallback;

        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Always Android in this stub, unlike Unity, which reports the platform it actually runs
        /// on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>English unless the host sets it.</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The one game log handler (Unity 4); null removes it.</summary>
        public static void RegisterLogCallback(LogCallback handler) { _logCallback = handler; }

        /// <summary>
        /// Only logs the URL here; Unity opens it in the browser or the app that handles it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        /// <summary>OnApplicationQuit to every behaviour, then Loop.IsQuit.</summary>
        public static void Quit() { Loop.Quit(); }

        internal static void Clear()
        {
            _logCallback = null;
            targetFrameRate = -1;
        }
    }

    public static class Debug
    {
        /// <summary>Host-facing: receives every log line too.</summary>
        public static Application.LogCallback Listener;

        /// <summary>
        /// Log lines carry an empty stack trace here, while Unity passes the call stack to log
        /// callbacks.
        /// </summary>
        public static void Log(object message) { Write(message, "", LogType.Log); }
        public static void LogWarning(object message) { Write(message, "", LogType.Warning); }
        public static void LogError(object message) { Write(message, "", LogType.Error); }

        internal static void Write(object message, string stackTrace, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Application.LogCallback game = Application._logCallback, host = Listener;
            if (game != null) game(text, stackTrace, type);
            if (host != null) host(text, stackTrace, type);
        }
    }

    public static class Handheld
    {
        public static void Vibrate() { Debug.Log("Vibrate"); }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Text asset from &lt;output&gt;/Resources/&lt;path&gt;.xml or .txt; null when missing.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            // The type argument is ignored and only .xml or .txt files under the output folder are
            // found, unlike Unity, which loads any asset type from Resources.
            foreach (string extension in new[] { ".xml", ".txt" })
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
                if (File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
            }
            return null;
        }

        /// <summary>Live components (or GameObjects) of the type, inactive ones included; the array's element type is <paramref name="type"/>.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.Find(type, true); }
    }
}
