/*
 * Keeps the player's options and persists them through SaveManager. Init registers the profile and
 * loads it, and calls Reset when loading fails. After that, every property setter saves at once,
 * and the music and sound setters also switch the audio. OnSaveToFile and OnLoadFromFile write and
 * read the same fields in the same order, and OnResetData restores the same defaults as the field
 * initializers.
 */
using System;
using System.IO;
using BelmeZa;

/// <summary>
/// The player's settings, saved.
/// </summary>
public class PlayerProfile : MonoSingleton<PlayerProfile>, ISavable
{
    /// <summary>
    /// Only HIGH reports true to QualityChangedEvent; LOW and NOONE both report false.
    /// </summary>
    public enum MobQuality
    {
        NOONE,
        LOW,
        HIGH
    }

    const int SAVE_VERSION = 0;

    MobQuality m_Quality = MobQuality.HIGH;
    bool m_MusicEnabled = true;
    bool m_SFXEnabled = true;
    bool m_EnableNotification = true;
    bool m_CanActivateNotifications;
    bool m_RecordAndShare;
    string m_Language = LocData.LANG_EN;

    /// <summary>
    /// Raised when the quality changes, with whether it is now high.
    /// </summary>
    public event Action<bool> QualityChangedEvent;

    public MobQuality Quality
    {
        get { return m_Quality; }
        // Saves and raises the event on every set, even when the value is unchanged, and the save
        // call happens before the handlers run.
        set
        {
            m_Quality = value;
            SaveManager.Instance.Save(this);
            if (QualityChangedEvent != null)
            {
                QualityChangedEvent(m_Quality == MobQuality.HIGH);
            }
        }
    }

    /// <summary>
    /// Setting it applies it to the audio, and saves it.
    /// </summary>
    public bool MusicEnabled
    {
        get { return m_MusicEnabled; }
        set
        {
            m_MusicEnabled = value;
            AudioController.EnableMusic(value);
            SaveManager.Instance.Save(this);
        }
    }

    public bool SFXEnabled
    {
        get { return m_SFXEnabled; }
        set
        {
            m_SFXEnabled = value;
            AudioController.EnableSound(value);
            SaveManager.Instance.Save(this);
        }
    }

    public bool EnableNotification
    {
        get { return m_EnableNotification; }
        set
        {
            m_EnableNotification = value;
            SaveManager.Instance.Save(this);
        }
    }

    public bool CanActivateNotifications
    {
        get { return m_CanActivateNotifications; }
        set
        {
            m_CanActivateNotifications = value;
            SaveManager.Instance.Save(this);
        }
    }

    public bool RecordAndShare
    {
        get { return m_RecordAndShare; }
        set
        {
            m_RecordAndShare = value;
            SaveManager.Instance.Save(this);
        }
    }

    public void CallSupportPage()
    {
        UnityEngine.Application.OpenURL(ApplicationConfig.SUPPORT_URL);
    }

    public string Lang
    {
        get { return m_Language; }
    }

    /// <summary>
    /// Registration under the PlayerProfile manager id comes before Load, and when Load returns
    /// false, SaveManager.Reset is called with this profile.
    /// </summary>
    protected override void Init()
    {
        SaveManager.Instance.Register(this, ApplicationConfig.ManagerId.PlayerProfile.ToString(), this);
        if (!SaveManager.Instance.Load(this))
        {
            SaveManager.Instance.Reset(this);
        }
    }

    protected override void OnDestroy()
    {
        // Unregisters only while a SaveManager instance exists, and base.OnDestroy runs in either
        // case.
        if (SaveManager.IsInstantiated)
        {
            SaveManager.Instance.Unregister(this);
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Nothing goes to the cloud: saving does nothing and loading returns an empty string.
    /// </summary>
    public void OnSaveToCloud(string a_GuidSave)
    {
    }

    public string OnLoadToCloud()
    {
        return string.Empty;
    }

    public void OnSaveToFile(BinaryWriter a_BinWriter)
    {
        // The layout is an int for quality, a string for language, then five booleans.
        // OnLoadFromFile must read them in exactly this order, so a new field has to be added at
        // the same position in both.
        a_BinWriter.Write((int)m_Quality);
        a_BinWriter.Write(m_Language);
        a_BinWriter.Write(m_MusicEnabled);
        a_BinWriter.Write(m_SFXEnabled);
        a_BinWriter.Write(m_EnableNotification);
        a_BinWriter.Write(m_CanActivateNotifications);
        a_BinWriter.Write(m_RecordAndShare);
    }

    public void OnLoadFromFile(BinaryReader a_BinReader, int a_Version)
    {
        // a_Version is not consulted, and the int is cast unchecked, so a stored number outside 0
        // to 2 gives an unnamed MobQuality. Fields are set directly, so loading neither applies
        // the audio, saves, nor raises QualityChangedEvent.
        m_Quality = (MobQuality)a_BinReader.ReadInt32();
        m_Language = a_BinReader.ReadString();
        m_MusicEnabled = a_BinReader.ReadBoolean();
        m_SFXEnabled = a_BinReader.ReadBoolean();
        m_EnableNotification = a_BinReader.ReadBoolean();
        m_CanActivateNotifications = a_BinReader.ReadBoolean();
        m_RecordAndShare = a_BinReader.ReadBoolean();
    }

    public void OnResetData()
    {
        m_Quality = MobQuality.HIGH;
        m_Language = LocData.LANG_EN;
        m_MusicEnabled = true;
        m_SFXEnabled = true;
        m_EnableNotification = true;
        m_CanActivateNotifications = false;
        m_RecordAndShare = false;
    }

    public int GetSaveVersion()
    {
        return SAVE_VERSION;
    }

    public void CleanDataForAppVersionUpgrade(ApplicationVersion a_StartingVersion, ApplicationVersion a_TargetVersion)
    {
    }
}
