// Stand-in for the game engine (UnityEngine): the immediate-mode GUI and textures. Nothing is drawn:
// each OnGUI pass records the labels and buttons it shows, and a button the host clicks answers
// true in the next pass.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public FontStyle fontStyle;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string aText) { text = aText; }
    }

    public sealed class GUILayoutOption
    {
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int aWidth, int aHeight)
        {
            width = aWidth;
            height = aHeight;
        }

        /// <summary>Takes the size of a PNG image; false when the bytes are not one.</summary>
        public bool LoadImage(byte[] aData)
        {
            // Only the width and height are read here and no pixels are loaded, so anything other
            // than a PNG header returns false; Unity's LoadImage also accepts JPG data and loads
            // the pixels into the texture.
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (aData == null || aData.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++) if (aData[i] != signature[i]) return false;
            width = (aData[16] << 24) | (aData[17] << 16) | (aData[18] << 8) | aData[19];
            height = (aData[20] << 24) | (aData[21] << 16) | (aData[22] << 8) | aData[23];
            return true;
        }
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        internal static readonly List<string> s_Shown = new List<string>();
        internal static readonly List<string> s_Clicks = new List<string>();
        static bool s_PassStarted;

        internal static void BeginFrame() { s_PassStarted = false; }

        internal static void RunOnGUI(Action aOnGUI)
        {
            if (!s_PassStarted)
            {
                s_PassStarted = true;
                s_Shown.Clear();
            }
            aOnGUI();
        }

        internal static void Show(string aWhat) { s_Shown.Add(aWhat); }

        internal static bool TakeClick(string aText) { return s_Clicks.Remove(aText); }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The size argument is ignored and the option carries nothing, unlike Unity, where it
        /// fixes the element's width.
        /// </summary>
        public static GUILayoutOption Width(float aWidth) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float aHeight) { return new GUILayoutOption(); }
        public static void BeginHorizontal(params GUILayoutOption[] aOptions) { }
        public static void BeginHorizontal(GUIStyle aStyle, params GUILayoutOption[] aOptions) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] aOptions) { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }
        /// <summary>
        /// The position passed in is returned unchanged, whereas Unity returns the position as
        /// moved by the user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 aScrollPosition, params GUILayoutOption[] aOptions) { return aScrollPosition; }
        public static void EndScrollView() { }
        public static void Label(string aText, params GUILayoutOption[] aOptions) { GUI.Show("Label: " + aText); }
        public static void Label(string aText, GUIStyle aStyle, params GUILayoutOption[] aOptions) { GUI.Show("Label: " + aText); }
        public static void Label(GUIContent aContent, GUIStyle aStyle, params GUILayoutOption[] aOptions) { GUI.Show("Label: " + aContent.text); }

        public static bool Button(string aText, params GUILayoutOption[] aOptions)
        {
            GUI.Show("Button: " + aText);
            return GUI.TakeClick(aText);
        }
    }
}
