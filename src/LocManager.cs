using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

[Serializable]
public class LocEntry
{
    public string m_Section;
    public string m_Key;
    public string m_Text;
}

/// <summary>
/// The strings of one language, an asset of the game under "Loc/" and the language code.
/// </summary>
public class LocStrings : ScriptableObject
{
    public List<LocEntry> m_Entries;
}

/// <summary>
/// The game's strings in the player's language, by section and key.
/// </summary>
public class LocManager : MonoSingleton<LocManager>
{
    readonly Dictionary<string, Dictionary<string, string>> m_Languages = new Dictionary<string, Dictionary<string, string>>();

    Dictionary<string, string> Strings(string aLanguage)
    {
        Dictionary<string, string> strings;
        if (!m_Languages.TryGetValue(aLanguage, out strings))
        {
            strings = new Dictionary<string, string>();
            LocStrings asset = Resources.Load<LocStrings>("Loc/" + aLanguage) ?? Resources.Load<LocStrings>("Loc/" + LocData.LANG_EN);
            foreach (LocEntry entry in asset.m_Entries)
            {
                strings[entry.m_Section + "/" + entry.m_Key] = entry.m_Text;
            }
            m_Languages[aLanguage] = strings;
        }
        return strings;
    }

    /// <summary>
    /// The string with the arguments put in its {0}, {1}...; a string that is missing is its key.
    /// </summary>
    public string GetString(string aSection, string aKey, params object[] aArgs)
    {
        string text;
        if (!Strings(PlayerProfile.Instance.Lang).TryGetValue(aSection + "/" + aKey, out text))
        {
            return aKey;
        }
        return aArgs.Length == 0 ? text : string.Format(text, aArgs);
    }
}
