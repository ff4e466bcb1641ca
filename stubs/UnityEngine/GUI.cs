// Stand-in for the Unity engine (UnityEngine): GUI, GUILayout and their styles as state holders (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static int depth;

        internal static void Clear()
        {
            skin = new GUISkin();
            depth = 0;
            GUILayout.Labels.Clear();
        }
    }

    public static class GUILayout
    {
        /// <summary>Host-facing: texts of the labels laid out in the last frame's OnGUI.</summary>
        public static readonly List<string> Labels = new List<string>();

        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            Labels.Add(text);
        }
    }

    public sealed class GUILayoutOption
    {
    }

    public class GUISkin : Object
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }
}
