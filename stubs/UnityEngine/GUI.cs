// Stand-in for the game engine (UnityEngine): the immediate-mode GUI.
using System;

namespace UnityEngine
{
    public static class GUI
    {
        internal static void RunOnGUI(Action aOnGUI) { aOnGUI(); }
    }
}
