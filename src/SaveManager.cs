using System;
using System.Collections.Generic;
using System.IO;
using BelmeZa;
using UnityEngine;

/// <summary>
/// Data a manager keeps in its own save file.
/// </summary>
public interface ISavable
{
    void OnSaveToCloud(string a_GuidSave);
    string OnLoadToCloud();
    void OnSaveToFile(BinaryWriter a_BinWriter);
    void OnLoadFromFile(BinaryReader a_BinReader, int a_Version);
    void OnResetData();
    int GetSaveVersion();
    void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion);
}

/// <summary>
/// The application's version, in four numbers.
/// </summary>
public class ApplicationVersion : IComparable<ApplicationVersion>
{
    readonly Version m_Version;

    public ApplicationVersion(string a_Version)
    {
        Version l_Version = Version.Parse(a_Version);
        m_Version = new Version(l_Version.Major, l_Version.Minor, Math.Max(l_Version.Build, 0), Math.Max(l_Version.Revision, 0));
    }

    /// <summary>
    /// The version of the running application.
    /// </summary>
    public static ApplicationVersion Current
    {
        get { return new ApplicationVersion(Application.version); }
    }

    public bool IsVersion(int a_Major, int a_Minor, int a_Build, int a_Revision)
    {
        return m_Version.Equals(new Version(a_Major, a_Minor, a_Build, a_Revision));
    }

    public int CompareTo(ApplicationVersion a_Other)
    {
        return m_Version.CompareTo(a_Other.m_Version);
    }

    public override string ToString()
    {
        return m_Version.ToString();
    }
}

public static class ApplicationConfig
{
    public const string SUPPORT_URL = "https://support.example.com/mobs";

    /// <summary>
    /// The save file names of the managers.
    /// </summary>
    public enum ManagerId
    {
        CurrencyManager,
        EndlessDataManager,
        PlayerProfile
    }
}

/// <summary>
/// Keeps each registered savable in a file of its own under the application's persistent data
/// path: the savable's save version, the application version that wrote it, then its data.
/// </summary>
public class SaveManager : MonoSingleton<SaveManager>
{
    class Entry
    {
        public string m_Id;
    }

    readonly Dictionary<ISavable, Entry> m_Savables = new Dictionary<ISavable, Entry>();

    public void Register(ISavable a_Savable, string a_Id, UnityEngine.Object a_Owner)
    {
        m_Savables[a_Savable] = new Entry { m_Id = a_Id };
    }

    public void Unregister(ISavable a_Savable)
    {
        m_Savables.Remove(a_Savable);
    }

    string PathOf(ISavable a_Savable)
    {
        return Path.Combine(Application.persistentDataPath, m_Savables[a_Savable].m_Id + ".sav");
    }

    /// <summary>
    /// Saves the savable registered under that id.
    /// </summary>
    public void Save(string a_Id)
    {
        foreach (KeyValuePair<ISavable, Entry> l_Pair in m_Savables)
        {
            if (l_Pair.Value.m_Id == a_Id)
            {
                Save(l_Pair.Key);
                return;
            }
        }
    }

    public void Save(ISavable a_Savable)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        using (BinaryWriter l_Writer = new BinaryWriter(File.Create(PathOf(a_Savable))))
        {
            l_Writer.Write(a_Savable.GetSaveVersion());
            l_Writer.Write(ApplicationVersion.Current.ToString());
            a_Savable.OnSaveToFile(l_Writer);
        }
    }

    /// <summary>
    /// False when nothing is saved. Data that an older application version wrote is cleaned for
    /// the current one, and saved again.
    /// </summary>
    public bool Load(ISavable a_Savable)
    {
        string l_Path = PathOf(a_Savable);
        if (!File.Exists(l_Path))
        {
            return false;
        }
        ApplicationVersion l_SavedVersion;
        using (BinaryReader l_Reader = new BinaryReader(File.OpenRead(l_Path)))
        {
            int l_SaveVersion = l_Reader.ReadInt32();
            l_SavedVersion = new ApplicationVersion(l_Reader.ReadString());
            a_Savable.OnLoadFromFile(l_Reader, l_SaveVersion);
        }
        ApplicationVersion l_Current = ApplicationVersion.Current;
        if (l_SavedVersion.CompareTo(l_Current) < 0)
        {
            a_Savable.CleanDataForAppVersionUpgrade(l_SavedVersion, l_Current);
            Save(a_Savable);
        }
        return true;
    }

    public void Reset(ISavable a_Savable)
    {
        a_Savable.OnResetData();
    }

    public void SaveAll()
    {
        foreach (ISavable l_Savable in new List<ISavable>(m_Savables.Keys))
        {
            Save(l_Savable);
        }
    }

    /// <summary>
    /// Loads every registered savable again; one with nothing saved is reset.
    /// </summary>
    public void LoadAll()
    {
        foreach (ISavable l_Savable in new List<ISavable>(m_Savables.Keys))
        {
            if (!Load(l_Savable))
            {
                Reset(l_Savable);
            }
        }
    }
}
