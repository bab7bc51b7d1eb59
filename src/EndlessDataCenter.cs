/*
 * Persists one legacy face-level integer through SaveManager and keeps obsolete accessors that
 * redirect to LevelManager. Init starts a coroutine that only waits for FormulaManager to
 * initialize, then registers, loads or resets, and clears m_LockIO afterwards.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using BelmeZa;

public class EndlessDataCenter : MonoSingleton<EndlessDataCenter>, ISavable
{
    private const int SAVE_VERSION = 0;

    // Removing it would cause Data Corruption. Cannot remove this
    public string CurrentFaceLevelID { get { return "Level"; } }    // Used just for ItemConfig key. Still, an ItemConfigData does exist for [Level]
    
    int m_LegacyFaceLevel = 1;
    [System.Obsolete("Do Not Use! See LevelManager.Instance.FaceLevel instead")] public int LegacyFaceLevel { get { return m_LegacyFaceLevel; } }
    [System.Obsolete("Use LevelManager.Instance.FaceLevel instead")] public int CurrentFaceLevel { get { return LevelManager.Instance.FaceLevel; } }

    bool m_LockIO = true;

    #region MonoSingleton
    protected override void Init()
    {
        // Init does not wait on this coroutine; the load below runs at once, and the coroutine
        // ends once FormulaManager reports Initialized.
        StartCoroutine(WaitForManagers());
        m_LockIO = true;
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.EndlessDataManager.ToString(), this);

        if (!SaveManager.Instance.Load(this))
        {
            SaveManager.Instance.Reset(this);
        }
        m_LockIO = false;
    }
    #endregion

    #region ISavable Members

    public void OnSaveToCloud(string a_GuidSave)
    {
    }

    public string OnLoadToCloud()
    {
        return string.Empty;
    }

    IEnumerator WaitForManagers()
    {
        while (!FormulaManager.Instance.Initialized)
        {
            yield return null;
        }
    }

    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        // A single Int32 is the whole save format, matched by OnLoadFromFile.
        a_BinWriter.Write(m_LegacyFaceLevel);
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        m_LegacyFaceLevel = a_BinReader.ReadInt32();
    }

    /// <summary>
    /// Leaves m_LegacyFaceLevel untouched, so a reset keeps what it holds, 1 on a fresh instance.
    /// </summary>
    public void OnResetData()
    {
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
        // Runs for every upgrade regardless of versions, setting the legacy value back to 1.
        m_LegacyFaceLevel = 1;
    }
    #endregion

    protected override void OnDestroy()
    {
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }

        base.OnDestroy();
    }
}
