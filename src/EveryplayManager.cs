/*
 * Wraps the Everyplay recording SDK in a singleton and republishes its callbacks as this class's
 * own events. Init defers SDK setup until ServerManager reports internet access. InternalInit then
 * initializes, subscribes and configures the SDK, and sets m_IsInit last. The public recording
 * methods do nothing, or return false, until that flag is set. Device support is cached and
 * re-queried at a limited rate. A shareable-content flag is set when a recording stops and cleared
 * when an upload completes.
 */
using UnityEngine;
using System;
using BelmeZa;

public class EveryplayManager : MonoSingleton<EveryplayManager>
{
    /*---------------------------------------------------------------------------------------------------------
	 ｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘ EVENTS
	 *-------------------------------------------------------------------------------------------------------*/
    public event Action<bool> OnDeviceSupportChanged;
    public event Action<bool> OnContentAvailabilityChange;

    public event Action OnRecordingStarted;
    public event Action OnRecordingStopped;

    /*---------------------------------------------------------------------------------------------------------
	 ｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘ CONSTS / READONLY
	 *-------------------------------------------------------------------------------------------------------*/
    public bool DISABLE_SINGLE_CORE_DEVICES = true;

    public int TARGET_CAPTURE_FPS = 30;

    /*---------------------------------------------------------------------------------------------------------
	 ｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘ PRIVATE VARS
	 *-------------------------------------------------------------------------------------------------------*/
    private bool m_DeviceListFetched;
    private bool m_IsDeviceSupported;
    /// <summary>
    /// Starts at construction time, so the first read of IsDeviceSupported can query the SDK at
    /// once.
    /// </summary>
    private DateTime m_DelayToReASK = DateTime.Now;
    /// <summary>
    /// Caps SDK support queries at five for this object's lifetime; after that the cached answer is
    /// returned unchanged.
    /// </summary>
    private int m_RemainingTimesToCheckEveryplay = 5;
    private bool m_HasContentToShare;
    private bool m_IsInit;

    /*---------------------------------------------------------------------------------------------------------
	 ｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘ UNITY_FUNCTIONS
	 *-------------------------------------------------------------------------------------------------------*/
    protected override void OnDestroy()
    {
        // Drops listeners of the support and content events, then removes this object's SDK
        // handlers. Removing a handler that was never added does nothing, so this runs safely even
        // if setup never happened.
        OnDeviceSupportChanged = null;
        OnContentAvailabilityChange = null;
        UnsubscribeEveryplayEvents();
        base.OnDestroy();
    }

    /*---------------------------------------------------------------------------------------------------------
	 ｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘ METHODS
	 *-------------------------------------------------------------------------------------------------------*/
    protected override void Init()
    {
        // When offline, setup waits for the OnInternetOnline callback; otherwise it runs
        // immediately.
        if (!ServerManager.Instance.InternetAvailable)
        {
            ServerManager.Instance.OnInternetOnline += OnInternetOnlineInternal;
            return;
        }
        InternalInit();
    }

    private void OnInternetOnlineInternal()
    {
        // Unsubscribes first so this handler runs only once, and m_IsInit stops a second setup if
        // one has already happened.
        ServerManager.Instance.OnInternetOnline -= OnInternetOnlineInternal;
        if (!m_IsInit)
        {
            InternalInit();
        }
    }

    private void InternalInit()
    {
        Everyplay.Initialize();
        SubscribeEveryplayEvents();
        Everyplay.SetDisableSingleCoreDevices(DISABLE_SINGLE_CORE_DEVICES);
        Everyplay.SetTargetFPS(TARGET_CAPTURE_FPS);
        Everyplay.SetLowMemoryDevice(true);
        // Set after configuration so the public methods stay inert until the SDK is fully set up.
        m_IsInit = true;
    }

    private void SubscribeEveryplayEvents()
    {
        Everyplay.ReadyForRecording += OnReadyForRecordingInternal;
        Everyplay.RecordingStarted += OnRecordingStartedInternal;
        Everyplay.RecordingStopped += OnRecordingStoppedInternal;
        Everyplay.UploadDidComplete += OnUploadCompletedInternal;
    }

    private void UnsubscribeEveryplayEvents()
    {
        Everyplay.ReadyForRecording -= OnReadyForRecordingInternal;
        Everyplay.RecordingStarted -= OnRecordingStartedInternal;
        Everyplay.RecordingStopped -= OnRecordingStoppedInternal;
        Everyplay.UploadDidComplete -= OnUploadCompletedInternal;
    }

    private void OnReadyForRecordingInternal(bool a_Ready)
    {
        if (a_Ready)
        {
            m_DeviceListFetched = true;
            // OnDeviceSupportChanged fires only on a change from unsupported to supported, never
            // with false.
            if (!m_IsDeviceSupported)
            {
                // The property re-asks within its own delay and count limits.
                if (IsDeviceSupported)
                {
                    PublishEvent(OnDeviceSupportChanged, true);
                }
            }
        }
        else
        {
            // A not-ready signal during a recording stops that recording.
            if (Everyplay.IsRecording())
            {
                Everyplay.StopRecording();
            }
        }
    }

    private void OnRecordingStartedInternal()
    {
        PublishEvent(OnRecordingStarted);
    }

    private void OnRecordingStoppedInternal()
    {
        // A stopped recording counts as shareable content; only a completed upload clears it.
        m_HasContentToShare = true;
        PublishEvent(OnRecordingStopped);
        // Raised with true on every stop, even when content was already available.
        PublishEvent(OnContentAvailabilityChange, true);
    }

    private void OnUploadCompletedInternal(int a_VideoId)
    {
        // Any completed upload clears the flag, whichever video it was for.
        m_HasContentToShare = false;
        PublishEvent(OnContentAvailabilityChange, false);
    }
    /*---------------------------------------------------------------------------------------------------------
	 ｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘｘ Ｐｒｏｐｅｒｔｉｅｓ
	*-------------------------------------------------------------------------------------------------------*/
    public bool FetchedSupportedDevices
    {
        get { return m_DeviceListFetched; }
    }

    /// <summary>
    /// Once true the cached value stays true. While false, the SDK is asked at most once a minute,
    /// up to five times. For example, a read at t0 queries the SDK; a read at t0 + 30 s returns the
    /// cached false; a read at t0 + 61 s queries again.
    /// </summary>
    public bool IsDeviceSupported
    {
        get
        {
            /// this is a shitty implementation,
            /// but everyplay now gives wrong response to ready for recording event
            /// so we ask again and its ok.
            if (!m_IsDeviceSupported
                && (m_DelayToReASK < DateTime.Now
                    && m_RemainingTimesToCheckEveryplay > 0))
            {
                m_RemainingTimesToCheckEveryplay--;
                m_DelayToReASK = DateTime.Now + TimeSpan.FromMinutes(1.0);
                m_IsDeviceSupported = Everyplay.IsRecordingSupported();
            }
            return m_IsDeviceSupported;
        }
    }

    public bool CanShare
    {
        get { return m_HasContentToShare; }
    }

    private void PublishEvent<T>(Action<T> a_Event, T a_Arguments)
    {
        // An event with no subscribers is null, so it is checked before it is invoked.
        if (a_Event != null)
        {
            a_Event(a_Arguments);
        }
    }

    private void PublishEvent(Action a_Event)
    {
        if (a_Event != null)
        {
            a_Event();
        }
    }

    public bool IsInitialized
    {
        get { return m_IsInit; }
    }

    /// <summary>
    /// This method and the three below do nothing, or return false, until InternalInit has
    /// completed.
    /// </summary>
    public bool IsRecording()
    {
        if (!m_IsInit) { return false; }
        return Everyplay.IsRecording();
    }

    public void StartRecording()
    {
        if (!m_IsInit) { return; }
        Everyplay.StartRecording();
    }

    public void StopRecording()
    {
        if (!m_IsInit) { return; }
        Everyplay.StopRecording();
    }

    public void ShowSharingModal()
    {
        if (!m_IsInit) { return; }
        Everyplay.ShowSharingModal();
    }
}
