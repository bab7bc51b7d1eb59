// Stand-in for the outside audio plug-in: no device plays anything; the sounds asked for are kept,
// in order, for the host to read.
using System.Collections.Generic;

public static class AudioController
{
    static readonly List<string> s_Played = new List<string>();

    /// <summary>Host-facing: the audio ids played so far.</summary>
    public static IList<string> Played { get { return s_Played; } }

    public static bool MusicEnabled { get; private set; } = true;
    public static bool SoundEnabled { get; private set; } = true;

    public static void EnableMusic(bool aEnable) { MusicEnabled = aEnable; }
    public static void EnableSound(bool aEnable) { SoundEnabled = aEnable; }

    public static void Play(string aAudioId) { s_Played.Add(aAudioId); }

    public static void Play(string aAudioId, float aVolume, float aDelay, float aStartTime) { s_Played.Add(aAudioId); }
}
