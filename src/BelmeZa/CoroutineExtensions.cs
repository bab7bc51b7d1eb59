using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BelmeZa
{
    public static class CoroutineExtensions
    {
        /// <summary>
        /// Stops the coroutine on its owner; a null coroutine or a destroyed owner does nothing.
        /// </summary>
        public static void SafeStop(Coroutine aCoroutine, MonoBehaviour aOwner)
        {
            if (aCoroutine != null && aOwner != null)
            {
                aOwner.StopCoroutine(aCoroutine);
            }
        }
    }

    /// <summary>
    /// A coroutine with the value it ends with.
    /// </summary>
    public class Coroutine<T>
    {
        public Coroutine coroutine;
        public T Value;
    }

    /// <summary>
    /// Marks a static method as a cheat of the cheat menu, under a section and a name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class CheatAttribute : Attribute
    {
        public readonly string m_Section;
        public readonly string m_Name;
        public readonly bool m_CloseMenu;

        public CheatAttribute(string aSection, string aName, bool aCloseMenu)
        {
            m_Section = aSection;
            m_Name = aName;
            m_CloseMenu = aCloseMenu;
        }
    }
}

/// <summary>
/// Runs the cheats of the game: the static methods marked [Cheat].
/// </summary>
public class CheatManager : BelmeZa.MonoSingleton<CheatManager>
{
    /// <summary>
    /// Runs the cheat of that section and name; false when there is none.
    /// </summary>
    public static bool RunCheat(string aSection, string aName)
    {
        MethodInfo cheat = typeof(CheatManager).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .FirstOrDefault(m => m.GetCustomAttributes(typeof(BelmeZa.CheatAttribute), false).Cast<BelmeZa.CheatAttribute>()
                .Any(a => a.m_Section == aSection && a.m_Name == aName));
        if (cheat == null)
        {
            return false;
        }
        cheat.Invoke(null, null);
        return true;
    }
}
