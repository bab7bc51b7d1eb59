// Stand-in for the outside video-recording SDK (Everyplay). No device records here: recording is
// not supported unless a host says it is (HostSetRecordingSupported); the SDK's own events (ready,
// upload complete) come only from a host's calls.
using System;

public static class Everyplay
{
    static bool s_Supported;
    static bool s_Recording;

    public static event Action<bool> ReadyForRecording;
    public static event Action RecordingStarted;
    public static event Action RecordingStopped;
    public static event Action<int> UploadDidComplete;

    /// <summary>Host-facing: how many times the game asked whether recording is supported.</summary>
    public static int HostSupportQueries { get; private set; }
    public static bool HostInitialized { get; private set; }
    public static int HostSharingModalsShown { get; private set; }

    public static void HostSetRecordingSupported(bool aSupported) { s_Supported = aSupported; }
    public static void HostReady(bool aReady) { if (ReadyForRecording != null) ReadyForRecording(aReady); }
    public static void HostUploadComplete(int aVideoId) { if (UploadDidComplete != null) UploadDidComplete(aVideoId); }

    public static void HostReset()
    {
        s_Supported = s_Recording = false;
        HostSupportQueries = HostSharingModalsShown = 0;
        HostInitialized = false;
        ReadyForRecording = null;
        RecordingStarted = RecordingStopped = null;
        UploadDidComplete = null;
    }

    public static void Initialize() { HostInitialized = true; }
    public static void SetDisableSingleCoreDevices(bool aDisable) { }
    public static void SetTargetFPS(int aFps) { }
    public static void SetLowMemoryDevice(bool aLowMemory) { }

    public static bool IsRecordingSupported()
    {
        HostSupportQueries++;
        return s_Supported;
    }

    public static bool IsRecording() { return s_Recording; }

    public static void StartRecording()
    {
        if (!s_Supported || s_Recording) return;
        s_Recording = true;
        if (RecordingStarted != null) RecordingStarted();
    }

    public static void StopRecording()
    {
        if (!s_Recording) return;
        s_Recording = false;
        if (RecordingStopped != null) RecordingStopped();
    }

    public static void ShowSharingModal() { HostSharingModalsShown++; }
}
