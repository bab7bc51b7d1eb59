/*
 * Keeps a local index of asset bundles and the resources they hold, downloads and checks bundle
 * files, and serves resources from bundles or from Resources. CheckForUpdates_Internal fetches a
 * remote configuration, which ReadNewConfig either collects into a pending update or merges
 * straight into m_BundlesInfo and m_ResourcesInfos. Queued update routines download into a temp
 * folder and check MD5 hashes, then FinalizeUpdate moves the files into place and marks the
 * entries Valid. Both indexes persist through ProfileManager, and LoadConfig must run before any
 * server check. InternalLoader routes requests either to reference-counted, time-limited opened
 * bundles or to Resources and SceneManager.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using AllalorTools;
using AllalorTools.Net;
using File = AllalorTools.IO.File;
using BelmeZa;
using BelmeZa.Logging;
using BelmeZa.CommonInterface;
using OptimizedSerialization;

namespace BelmeZa
{
    /// <summary>
    /// Singleton manager that owns the bundle indexes below; Init wires it to Data and
    /// ProfileManager, so the public calls assume Init has already run.
    /// </summary>
    [AllalorManager]
    public class ResourcesLoader : MonoSingleton<ResourcesLoader>
    {
        /// <summary>
        /// Error types for the AssetBundles.
        /// </summary>
        public enum AssetBundleError
        {
            DownloadFailed,
            ParsingBinaryFailed,
            NotEnoughDiskSpace,
            WritingAssetBundleFailed,
            OpenAssetBundleFailed,
            /// <summary>
            /// Raised by ReadNewConfig when the remote configuration's minimum app version is above
            /// the version in the current settings.
            /// </summary>
            DeprecatedApplication,
            /// <summary>
            /// Raised when a downloaded file's MD5 hash differs from the one listed for it, by
            /// DownloadedBundlesMatchHash or DownloadBundles_Internal.
            /// </summary>
            Md5NotMatching,
            AddingError,
            /// <summary>
            /// Raised when a server check starts before LoadConfig or LoadConfigAsync has set
            /// m_ConfigLoaded.
            /// </summary>
            ConfigurationLoading,
            /// <summary>
            /// Raised when CheckFileIntegrity_Internal cannot fetch the remote configuration.
            /// </summary>
            CheckIntegrityFailed
        }

        #region private const

        /// <summary>
        /// Appended to a bundle key to form the m_BundlesInfo key of that bundle's separate
        /// .unity3d streamed-scene file; key "ui" gives "ui_StreamedScene".
        /// </summary>
        private const string STREAMED_SCENE_TAG = "_StreamedScene";

        /// <summary>
        /// Name under which ProfileManager saves and loads this manager's data; DecryptSavedFile
        /// also builds its output file name from it.
        /// </summary>
        private const string DATA_FILE_NAME = "ResourcesLoaderData";

        /// <summary>
        /// Save format version handed to ProfileManager; BundleLoadAsync reads formats 0 and 1, and
        /// only format 1 carries m_LastBundleReadPath.
        /// </summary>
        private const int SERIALIZE_VERSION = 1;

        #endregion private const

        #region public var

        /// <summary>
        /// Settings used by CheckForUpdates when none were set before; its target is cast to
        /// AssetBundleSettings.
        /// </summary>
        public RData m_DefaultSettings;
        /// <summary>
        /// Number of downloads UpdateAllBundle_Internal lets run together before it waits for one
        /// to finish.
        /// </summary>
        public int m_ParallelDownloadNb = 1;

        #endregion public var

        #region private var

        /// <summary>
        /// Set by CheckParallelDownload when a download fails and by UpdateAllBundle_Internal when
        /// hashes don't match; both loops stop on it, and it is cleared at the start of each update
        /// routine.
        /// </summary>
        private bool m_UpdateFailed = false;
        /// <summary>
        /// Downloads in flight; UpdateAllBundle_Internal adds them, and CheckParallelDownload
        /// removes completed ones and credits their size to progress.
        /// </summary>
        private readonly List<ParallelDownload> m_ParallelDownloads = new List<ParallelDownload>();
        /// <summary>
        /// Bundle key to the resources last known in that bundle, built by BundleLoadAsync and used
        /// by UpdateResourcesInfos to find resources dropped from a bundle; FinalizeUpdate sets it
        /// to null.
        /// </summary>
        private Dictionary<string, List<RData>> m_ExistingResourcesLookup;
        /// <summary>
        /// Client of the configuration download in CheckForUpdates_Internal, disposed once the
        /// download completes.
        /// </summary>
        private DownloadClient m_Request;
        private InternalLoader m_Loader;
        /// <summary>
        /// Pending update built by ReadNewConfig or LoadBundle; its size and progress feed
        /// UpdateSize and DownloadProgress, and UpdateAllBundle runs it.
        /// </summary>
        private AssetbundleUpdateContent m_OldUpdateWayContent;
        private static TaggedLogger m_Logger = TaggedLogger.Get(typeof(ResourcesLoader).ToString());

        #endregion private var

        #region game loop 

        /// <summary>
        /// Adds the InternalLoader component and registers it with Data, picks the disk writer and
        /// folders, then registers the load, save and reset callbacks with ProfileManager under
        /// DATA_FILE_NAME; the lookup is created here so it exists before any load.
        /// </summary>
        protected override void Init()
        {
            m_Loader = gameObject.AddComponent<InternalLoader>();
            m_Loader.Init(this);
            m_ExistingResourcesLookup = new Dictionary<string, List<RData>>();

            Data.RegisterDataLoader(m_Loader);

            InitFileWriter();

            ProfileManager.InstanceQuick.Register(DATA_FILE_NAME, BundleLoadAsync, 100, BundleSave, BundleReset, SERIALIZE_VERSION);
        }
        
        /// <summary>
        /// Undoes both registrations made in Init before the base cleanup runs.
        /// </summary>
        protected void OnDestroy()
        {
            ProfileManager.InstanceQuick.Unregister(DATA_FILE_NAME);

            Data.UnRegisterDataLoader(m_Loader);

            base.OnDestroy();
        }

        #endregion

        #region external information 

        /// <summary>
        /// True once m_BundlesInfo holds any entry, after a saved index was loaded or a
        /// configuration was merged.
        /// </summary>
        public bool LocalConfigExist { get { return m_BundlesInfo.Count > 0; } }
        /// <summary>
        /// True once any resource is mapped to a bundle.
        /// </summary>
        public bool AssetBundleReady { get { return m_ResourcesInfos.Count > 0; } }
        /// <summary>
        /// Total size of the pending update as summed by AddBundleToUpdate, or 0 with nothing
        /// pending.
        /// </summary>
        public int UpdateSize { get { return m_OldUpdateWayContent == null ? 0 : m_OldUpdateWayContent.m_UpdateSize; } }
        public float DownloadProgress
        {
            get
            {
                if (m_OldUpdateWayContent == null)
                    return 0;
                // Fraction of the pending update received so far, so 1500 of 6000 gives 0.25; the
                // progress field grows through download callbacks and CheckParallelDownload.
                return (float)m_OldUpdateWayContent.m_DownloadProgress / (float)m_OldUpdateWayContent.m_UpdateSize;
            }
        }
        public int AssetBundleVersion { get { return m_BundleVersion; } }

        #endregion

        #region Data loading 

        /// <summary>
        /// Opens the resource's bundle with the default timer, so it stays open for
        /// m_DefaultOpenTimer seconds after this load, waits for the request, then yields the
        /// loaded asset as the routine's last value. Each CloseBundle call balances the count taken
        /// by OpenBundleForTime; when the bundle is null, no entry was added and CloseBundle finds
        /// nothing to do.
        /// </summary>
        private IEnumerator LoadDataFromBundle(RData aData)
        {
            WWW bundle = OpenBundleForTime(m_ResourcesInfos[aData], m_DefaultOpenTimer);

            if (bundle != null)
            {
                yield return bundle;

                // A failed or unfinished request ends the routine without an asset, after
                // releasing its open count.
                if (!(string.IsNullOrEmpty(bundle.error) && bundle.isDone))
                {
                    CloseBundle(m_ResourcesInfos[aData]);
                    yield break;
                }

                yield return bundle.assetBundle.LoadAsset(aData.AssetBundleName, aData.type);
            }

            CloseBundle(m_ResourcesInfos[aData]);
        }

        /// <summary>
        /// Synchronous load that only works when the bundle is already open, by an earlier Load or
        /// a caller's OpenBundle; it takes and releases one extra open count around LoadAsset, so
        /// the caller's own count is left as it was.
        /// </summary>
        private UnityEngine.Object GetDataFromBundle(RData aData)
        {
            if (m_OpenedBundles.ContainsKey(m_ResourcesInfos[aData]))
            {
                WWW bundle = OpenBundle(m_ResourcesInfos[aData], m_BundlesInfo[m_ResourcesInfos[aData]].m_Version);

                if (bundle.isDone && string.IsNullOrEmpty(bundle.error))
                {
                    UnityEngine.Object obj =  bundle.assetBundle.LoadAsset(aData.AssetBundleName, aData.type);
                    CloseBundle(m_ResourcesInfos[aData]);
                    return obj;
                }
                else
                    CloseBundle(m_ResourcesInfos[aData]);
            }

            // Reached when the bundle wasn't open or its request hadn't finished or had an error.
            m_Logger.LogError("You are trying to .target a resources in an AssetBundle without having the assetbundle opened before or the resources in the caching system.\n" +
                    "Try to use .Load() on your RData before the .target or keep your assetbundle open with ResourcesLoader.Instance.OpenBundle()\n" +
                    "Resource : " + aData + "\nassetbundle : " + m_ResourcesInfos[aData]);
            return null;
        }

        #endregion
     
        #region Asset bundles informations

        /// <summary>
        /// Settings for the current server; set by the CheckForUpdates and UpdateRData overloads
        /// and read for the root URL, config name, app version and include filters.
        /// </summary>
        protected AssetBundleSettings m_CurrentSettings;

        /// <summary>
        /// Bundle set version, stored by FinalizeUpdate from the update content and persisted by
        /// BundleSave.
        /// </summary>
        protected int m_BundleVersion;
        /// <summary>
        /// Bundle key to its info; a bundle linked to a streamed scene has a second entry under its
        /// key plus STREAMED_SCENE_TAG. Valid is set true by the finalize steps and false by
        /// UpdateBundleInfos for new or newer bundles.
        /// </summary>
        private Dictionary<string, BundleInfos> m_BundlesInfo = new Dictionary<string, BundleInfos>();

        /// <summary>
        /// Which bundle key holds each resource; InternalLoader treats any RData found here as
        /// bundle content and any other as a built-in resource.
        /// </summary>
        private Dictionary<RData, string> m_ResourcesInfos = new Dictionary<RData, string>();

        #endregion

        #region opened bundles informations

        /// <summary>
        /// Bundles currently opened, by bundle key, each with its request count.
        /// </summary>
        private readonly Dictionary<string, OpenedBundle> m_OpenedBundles = new Dictionary<string, OpenedBundle>();
        /// <summary>
        /// Seconds left before a time-opened bundle may close; CloseBundleForTime counts them down.
        /// </summary>
        private readonly Dictionary<string, float> m_OpenedBundlesTimer = new Dictionary<string, float>();
        /// <summary>
        /// Seconds LoadDataFromBundle keeps a bundle open after it asked for it.
        /// </summary>
        public float m_DefaultOpenTimer = 10;
        
		#endregion

        #region Callbacks 
        /// <summary>
        /// Listeners get the error type, the file or URL involved and a message; without listeners
        /// LogAssetBundleError logs instead.
        /// </summary>
        public static event Action<AssetBundleError, string, string> OnAssetBundleError;
        /// <summary>
        /// Raised at the end of each CheckForUpdates_Internal run, whether it downloaded, skipped
        /// or failed.
        /// </summary>
        public static event Action OnCheckForUpdatesDone;
        public static event Action OnBundleUpdateBegin;
        public static event Action OnBundleUpdateEnd;
        public static event Action OnBundleLoadEnd;

        /// <summary>
        /// Hands an error to OnAssetBundleError listeners or, when there are none, writes it to the
        /// error log.
        /// </summary>
        internal void LogAssetBundleError(AssetBundleError aErrorType, string aFile, string aMessage)
        {
            if (OnAssetBundleError != null)
            {
                OnAssetBundleError(aErrorType, aFile, aMessage);
            }
            else
            {
                m_Logger.LogError("An Asset bundle failed with error [" + aErrorType + "](" + aFile +
                                      ") and message [" + aMessage + "], but nobody is listening for OnAssetBundleError.");
            }
        }

        #endregion

        #region bundle save/load local config

        /// <summary>
        /// Reset callback for ProfileManager: swaps in empty dictionaries for both indexes; the
        /// bundle version and last read path keep their values.
        /// </summary>
        public void BundleReset()
        {
            m_BundlesInfo = new Dictionary<string, BundleInfos>();
            m_ResourcesInfos = new Dictionary<RData, string>();
        }

        /// <summary>
        /// Save callback; the write order of version, last read path, bundle infos and resource map
        /// must match what BundleLoadAsync reads for format 1.
        /// </summary>
        private void BundleSave(BinaryWriter aOutStrm)
        {
            OptzSerializer<int>.Write(aOutStrm, m_BundleVersion);
            OptzSerializer<string>.Write(aOutStrm, m_LastBundleReadPath);

			OptzSerializerClassValue<Dictionary<string, BundleInfos>, string, BundleInfos>.Write(aOutStrm, m_BundlesInfo);
			OptzSerializerClassKey<Dictionary<RData, string>, RData, string>.Write(aOutStrm, m_ResourcesInfos);
        }

        /// <summary>
        /// Load callback that restores the saved state in format order, rebuilds
        /// m_ExistingResourcesLookup from the resource map, and registers each resource of a known
        /// type with RDataDictionary. It yields between stages and after a set number of entries,
        /// so a large index is spread over several frames.
        /// </summary>
        private IEnumerator BundleLoadAsync(BinaryReader aInStrm, int aVersion, uint aMaxIterations)
        {
            // Format 0 holds only the version before the dictionaries; format 1 also holds the
            // last read path.
            if (aVersion == 0)
            {
				OptzSerializer<int>.Read(aInStrm, out m_BundleVersion);
            }
            else if (aVersion == 1)
            {
				OptzSerializer<int>.Read(aInStrm, out m_BundleVersion);
				OptzSerializer<string>.Read(aInStrm, out m_LastBundleReadPath);
            }

			m_BundlesInfo = new Dictionary<string, BundleInfos>();
			OptzSerializerClassValue<Dictionary<string, BundleInfos>, string, BundleInfos>.Read(aInStrm, out m_BundlesInfo);

			yield return null;

			m_ResourcesInfos = new Dictionary<RData, string>();
			OptzSerializerClassKey<Dictionary<RData, string>, RData, string>.Read(aInStrm, out m_ResourcesInfos);

            // Inverts m_ResourcesInfos so each bundle key lists its resources: {a: ui, b: ui, c:
            // fx} gives {ui: [a, b], fx: [c]}.
            m_ExistingResourcesLookup = new Dictionary<string, List<RData>>();
            foreach (KeyValuePair<RData, string> resource in m_ResourcesInfos)
            {
                List<RData> resData;
                if (!m_ExistingResourcesLookup.TryGetValue(resource.Value, out resData))
                {
                    resData = new List<RData>();
                    m_ExistingResourcesLookup[resource.Value] = resData;
                }
                resData.Add(resource.Key);
            }

            yield return null;

            HashSet<string> ignoredTypes = null;
            int itr = 0;
			foreach (RData l_RData in m_ResourcesInfos.Keys)
            {
                // The post-increment puts the first yield before entry aMaxIterations + 2 and then
                // one every aMaxIterations + 2 entries; with 100 it yields before entries 102, 204
                // and so on.
                if (itr++ > aMaxIterations)
                {
                    itr = 0;
                    yield return null;
                }

                // Resources whose type this build doesn't have stay in m_ResourcesInfos but are
                // not registered; their type names are gathered and logged once.
                if (!l_RData.TypeExists (null)) 
                {
                    if (ignoredTypes == null)
                    {
                        ignoredTypes = new HashSet<string>();
                    }

                    ignoredTypes.Add(l_RData.TypeName);
                    continue;
                }
                RDataDictionary.AddValue(l_RData.GUID, new RDataValue(l_RData));
            }

            // The message is built only when info logging is on and something was skipped.
            if (m_Logger.CanLog(LogType.Log) && ignoredTypes != null)
            {
                var sb = new StringBuilder();

                foreach (string value in ignoredTypes)
                {
                    sb.AppendLine(value);
                }

                m_Logger.LogFormat(LogType.Log,
                                   "Some types wasn't found but was ignored from AssetBundle loading:\n{0}", sb);
            }
        }
        #endregion

        #region AssetBundle init 

        /// <summary>
        /// Chooses the web writer on the web player and the disk writer elsewhere; downloads land
        /// in SavedAssets/Temp and the finalize steps move them to SavedAssets.
        /// </summary>
        protected virtual void InitFileWriter()
        {
            m_FileWriter = Application.isWebPlayer ? (IAssetBundleWriter)(new AssetBundleWebWriter()) : (new AssetBundleWriter());

			m_DirectoryOutput = string.Format("{0}/SavedAssets", Application.persistentDataPath);

            m_DirectoryTmpOutput = string.Format("{0}/SavedAssets/Temp", Application.persistentDataPath);
        }

        #endregion

        #region loading and checking 

        /// <summary>
        /// Has to run before CheckForUpdates or UpdateRData; it loads the saved state through
        /// ProfileManager, which calls BundleLoadAsync, and then sets m_ConfigLoaded.
        /// </summary>
        public void LoadConfig()
        {
            DecryptSavedFile();
            ProfileManager.InstanceQuick.LoadDataFromFile(DATA_FILE_NAME);
            m_ConfigLoaded = true;
        }

        /// <summary>
        /// Same as LoadConfig but waits for the asynchronous load before setting m_ConfigLoaded.
        /// </summary>
        public IEnumerator LoadConfigAsync()
        {
            DecryptSavedFile();
            yield return ProfileManager.InstanceQuick.LoadDataFromFileAsync(DATA_FILE_NAME);
            m_ConfigLoaded = true;
        }

        /// <summary>
        /// If a file named after this class exists in the persistent folder, decrypts it and, when
        /// decryption returns data, writes it under the DATA_FILE_NAME file name that
        /// ProfileManager then loads; the source file is deleted in both cases.
        /// </summary>
        private void DecryptSavedFile()
        {
            FileInfo file = new FileInfo(ProfileManager.Instance.Persistent + "/" + GetType().Name + "_Qu.svg");
            if (file.Exists)
            {
                byte[] res;
                using (Stream stream = File.OpenRead(file.FullName))
                {
                    res = EncryptData.Decrypt(stream);
                }
                if (res != null)
                {
                    var newFile = new FileInfo(ProfileManager.Instance.Persistent + "/" + DATA_FILE_NAME + "_Qu.svg");
                    File.CreateAndWriteAllBytes(newFile.FullName, res);
                }

                file.Delete();
                GC.Collect();
            }
        }

        /// <summary>
        /// A target that isn't AssetBundleSettings passes null, and the no-argument overload then
        /// falls back to m_DefaultSettings.
        /// </summary>
        public Coroutine CheckForUpdates(RData aSettings)
        {
            return CheckForUpdates(aSettings.target as AssetBundleSettings);
        }

        public Coroutine CheckForUpdates(AssetBundleSettings aSettings)
        {
            m_CurrentSettings = aSettings;
            return CheckForUpdates();
        }

        /// <summary>
        /// Collects changed bundles into the pending update instead of applying them;
        /// UpdateAllBundle downloads them afterwards.
        /// </summary>
        public Coroutine CheckForUpdates()
        {
            if (m_CurrentSettings == null) 
            {
                m_CurrentSettings = m_DefaultSettings.target as AssetBundleSettings;
            }
            return StartCoroutine(CheckForUpdates_Internal(false));
        }

        /// <summary>
        /// Returns null when no check or LoadBundle produced a pending update; otherwise resets its
        /// progress and queues the download.
        /// </summary>
        public Coroutine UpdateAllBundle()
        {
            if (m_OldUpdateWayContent == null)
            {
                return null;
            }
            m_OldUpdateWayContent.m_DownloadProgress = 0;
            return StartUpdateAllBundle_Internal(m_OldUpdateWayContent);
        }

        /// <summary>
        /// Unlike CheckForUpdates, these overloads merge the configuration straight into the
        /// indexes, marking new or newer bundles not Valid, and save at once without building a
        /// pending update.
        /// </summary>
        public Coroutine UpdateRData(RData aSettings)
        {
            return UpdateRData(aSettings.target as AssetBundleSettings);
        }

        public Coroutine UpdateRData (AssetBundleSettings aSettings)
        {
            m_CurrentSettings = aSettings;
            return UpdateRData();
        }

        public Coroutine UpdateRData()
        {
            return StartCoroutine(CheckForUpdates_Internal(true));
        }

        /// <summary>
        /// Set by LoadConfig or LoadConfigAsync; CheckForUpdates_Internal refuses to merge before
        /// it, so a merge never runs on an index that wasn't loaded first.
        /// </summary>
        bool m_ConfigLoaded = false;

        /// <summary>
        /// Check for asset bundles configurations updates
        /// </summary>
        private IEnumerator CheckForUpdates_Internal(bool aUpdateRDataEntry)
        {
            // Each exit path of this routine raises OnCheckForUpdatesDone once, so a listener
            // always hears back. aUpdateRDataEntry picks ReadNewConfig's mode: false builds the
            // pending update, true merges into the indexes.
            if (!m_ConfigLoaded)
            {
                LogAssetBundleError(AssetBundleError.ConfigurationLoading, "", "You have to call LoadConfig before any server access or your local configuration will be corrupted !");

                if (OnCheckForUpdatesDone != null)
                    OnCheckForUpdatesDone();

                yield break;
            }

            // With m_ForceConfigDownload off, a root equal to the one last read, which is saved
            // with the index, skips the download.
            if (!m_ForceConfigDownload && m_LastBundleReadPath == m_CurrentSettings.m_AssetsBundleRoot)
            {
                if (OnCheckForUpdatesDone != null)
                    OnCheckForUpdatesDone();

                yield break;
            }

            // Clears the shared completion state before starting; the completion callback fills it
            // and the loop below polls it once per frame.
            m_DownloadCompletedState.Reset();
            string bundleUrl = m_CurrentSettings.m_AssetsBundleRoot + m_CurrentSettings.m_AssetsBundleName;
            m_Request = new DownloadClient();
            m_Request.DownloadDataAsync(new Uri(bundleUrl));
            m_Request.DownloadDataCompleted += (aBytes, aException, aCancelled) => m_DownloadCompletedState.Complete(aBytes, aException);

            while (!m_DownloadCompletedState.IsCompleted)
                yield return null;

            if (m_DownloadCompletedState.Error != null)
            {
                m_Request.Dispose();
                LogAssetBundleError(AssetBundleError.DownloadFailed, bundleUrl,
                                    m_DownloadCompletedState.Error.ToString());

                if (OnCheckForUpdatesDone != null)
                    OnCheckForUpdatesDone();

                yield break;
            }

            // m_Request is disposed on success here, and on an error above.
            m_Request.Dispose();

            // A completed download with no error can still carry no bytes.
            if (m_DownloadCompletedState.Data == null)
            {
                LogAssetBundleError(AssetBundleError.DownloadFailed, bundleUrl,
                                    "Invalid data received, got zero byte");

                if (OnCheckForUpdatesDone != null)
                    OnCheckForUpdatesDone();

                yield break;
            }

            // FromBytes returns null on data it can't parse, which is reported as a parsing
            // failure.
            AssetBundleData newConfig = AssetBundleData.FromBytes(m_DownloadCompletedState.Data);
            if (newConfig == null)
            {
                LogAssetBundleError(AssetBundleError.ParsingBinaryFailed, bundleUrl, "Error parsing binary file");
            }
            else
            {
                // Remembered before merging, so the next check with m_ForceConfigDownload off
                // skips this root.
                m_LastBundleReadPath = m_CurrentSettings.m_AssetsBundleRoot;
                yield return ReadNewConfig(newConfig, !aUpdateRDataEntry);
            }

            if (OnCheckForUpdatesDone != null)
                OnCheckForUpdatesDone();
        }

        /// <summary>
        /// Starts the update routine and queues it under an id from the hash of the current time;
        /// UpdateAllBundle_Internal waits until that id heads the queue and no other update runs,
        /// so updates run one at a time in start order.
        /// </summary>
        private Coroutine StartUpdateAllBundle_Internal(AssetbundleUpdateContent aAssetbundleUpdate)
        {
            int hash = Time.realtimeSinceStartup.GetHashCode();
            Coroutine routine = this.StartCoroutineAdvanced(UpdateAllBundle_Internal(hash, aAssetbundleUpdate));
            m_PendingRoutines.Enqueue(new PendingRoutine(hash, routine));

            return routine;
        }

        private IEnumerator UpdateAllBundle_Internal(int aHash, AssetbundleUpdateContent aAssetbundleUpdate)
        {
            m_UpdateFailed = false;
            // Loops until no update is running and this routine's id is at the head of the queue.
            while (!(m_CurentDownloadCoroutine == null && m_PendingRoutines.Count > 0 && m_PendingRoutines.Peek().m_RoutineId == aHash))
            {
                yield return null;
            }

            PendingRoutine routine = m_PendingRoutines.Dequeue();
            m_CurentDownloadCoroutine = routine.m_Routine;

            if (OnBundleUpdateBegin != null)
                OnBundleUpdateBegin();

            // The whole update size, bundle and scene parts together, must fit in free storage
            // before anything downloads.
            if (!CurrentDevice.HasStorageFreeSpace(aAssetbundleUpdate.m_UpdateSize))
            {
                LogAssetBundleError(AssetBundleError.NotEnoughDiskSpace,
                                    aAssetbundleUpdate.m_BundleVersionToUpdate.ToString(),
                                    "Unable to download an update because there is not enough available space on disk.");

                if (OnBundleUpdateEnd != null)
                    OnBundleUpdateEnd();

                StopCoroutine(m_CurentDownloadCoroutine);
                m_CurentDownloadCoroutine = null;

                yield break;
            }

            // Starts the monitor that retires finished downloads, credits their size and flags
            // failures.
            StartCoroutine(CheckParallelDownload());

            foreach (KeyValuePair<string, BundleInfos> bundle in aAssetbundleUpdate.m_BundlesInfoToUpdate)
            {
                int downloadProgress = 0;
                // Each loop pass has its own downloadProgress, so the callback adds the received
                // count to the progress saved just before this bundle started: saved 4000 with 250
                // received reports 4250.
                Action<long, long> progressCallback = (aReceived, aTotal) => aAssetbundleUpdate.m_DownloadProgress = Mathf.CeilToInt(downloadProgress + aReceived);
                Action<long, long> secondProgressCallback = (aReceived, aTotal) => aAssetbundleUpdate.m_DownloadProgress = Mathf.CeilToInt(downloadProgress + aReceived);

                // Skips a bundle with no MD5 or already Valid locally, unless it is linked to a
                // streamed scene whose scene entry is missing or not Valid.
                if (string.IsNullOrEmpty(bundle.Value.m_MD5) || (m_BundlesInfo.ContainsKey(bundle.Key) && m_BundlesInfo[bundle.Key].Valid))
                {
                    if (!bundle.Value.m_LinkedToStreamedScene ||
                        (m_BundlesInfo.ContainsKey(bundle.Key + STREAMED_SCENE_TAG) && m_BundlesInfo[bundle.Key + STREAMED_SCENE_TAG].Valid))
                    {
                        continue;
                    }
                }

                string fullpath = GetAssetBundleTempDiskPosition(bundle.Value.m_Path);
                
                downloadProgress = aAssetbundleUpdate.m_DownloadProgress;

                // A temp file left by an earlier run that already matches the MD5 is kept and not
                // downloaded again.
                if (!Application.isWebPlayer && File.Exists(fullpath) &&
                    MD5Hash.CompareHashToFile(bundle.Value.m_MD5, fullpath))
                {
                    continue;
                }

                // Cuts the root back by two slashes, so a root of base/cdn/V5/ gives base/cdn, and
                // version 7 of a bundle is fetched from base/cdn/V7/ plus its path.
                string urlPath = m_CurrentSettings.m_AssetsBundleRoot.Substring(0, m_CurrentSettings.m_AssetsBundleRoot.LastIndexOf("/", StringComparison.Ordinal));
                urlPath = urlPath.Substring(0, urlPath.LastIndexOf("/", StringComparison.Ordinal));
                string bundleUrl = urlPath + "/V" + bundle.Value.m_Version + "/" + bundle.Value.m_Path;
                string savingLocation = fullpath;

                ParallelDownload parallelDownload = new ParallelDownload();

                parallelDownload.m_DownloadClient = CreateAndStartDownloadClient(bundleUrl, savingLocation, progressCallback, parallelDownload);
                parallelDownload.m_BundleInfos = bundle.Value;
                parallelDownload.m_AssetbundleUpdate = aAssetbundleUpdate;
                // With m_ParallelDownloadNb at 2, adding the second download makes the loop below
                // wait until CheckParallelDownload removes a finished one.
                m_ParallelDownloads.Add(parallelDownload);
                // wait for a client to complete
                while (!m_UpdateFailed && m_ParallelDownloads.Count == m_ParallelDownloadNb)
                {
                    yield return null;
                }

                if (m_UpdateFailed)
                {
                    // pending download abort         
                    foreach (ParallelDownload download in m_ParallelDownloads)
                    {
                        download.m_DownloadClient.Dispose();
                    }
                    m_ParallelDownloads.Clear();
                    StopCoroutine(CheckParallelDownload());
                    // No further download is started once one has failed.
                    break;
                }
                // The .unity3d scene file of a linked bundle is fetched as a second download from
                // the version folder beside the root.
                if (bundle.Value.m_LinkedToStreamedScene)
                {
                    savingLocation = GetAssetBundleTempDiskPosition(bundle.Value.m_Path).Replace(".assetbundle", ".unity3d");
                    bundleUrl = m_CurrentSettings.m_AssetsBundleRoot + "../V" + bundle.Value.m_Version + "/" + bundle.Value.m_Path.Replace(".assetbundle", ".unity3d");
                    if (!Application.isWebPlayer && File.Exists(savingLocation) &&
                        MD5Hash.CompareHashToFile(bundle.Value.m_SceneMD5, savingLocation))
                    {
                        continue;
                    }
                    downloadProgress = aAssetbundleUpdate.m_DownloadProgress;
                    parallelDownload = new ParallelDownload();
                    parallelDownload.m_DownloadClient = CreateAndStartDownloadClient(bundleUrl, savingLocation, secondProgressCallback, parallelDownload);
                    parallelDownload.m_BundleInfos = bundle.Value;
                    parallelDownload.m_AssetbundleUpdate = aAssetbundleUpdate;
                    m_ParallelDownloads.Add(parallelDownload);
                }
            }

            // wait for downloads to complete
            while (!m_UpdateFailed && m_ParallelDownloads.Count > 0)
            {
                yield return null;
            }
            // Once all downloads are done, the temp files are hashed again before anything is
            // moved, and a mismatch fails the update.
            if (!m_UpdateFailed && !Application.isWebPlayer && !DownloadedBundlesMatchHash(aAssetbundleUpdate))
            {
                m_UpdateFailed = true;
            }
            // Only a fully successful update is finalized; on failure the temp files stay where
            // they are and the indexes are unchanged.
            if(!m_UpdateFailed)
                FinalizeUpdate(aAssetbundleUpdate);

            if (OnBundleUpdateEnd != null)
                OnBundleUpdateEnd();

            // Releases the update slot so the next queued routine can start.
            StopCoroutine(m_CurentDownloadCoroutine);
            m_CurentDownloadCoroutine = null;
        }

        /// <summary>
        /// Checks each bundle of the update that isn't already Valid: its temp file must exist and
        /// match the MD5 when one is given, and so must a linked bundle's scene file when it has a
        /// scene MD5. The first mismatch is reported and returns false.
        /// </summary>
        private bool DownloadedBundlesMatchHash(AssetbundleUpdateContent aUpdateContent)
        {
            foreach (KeyValuePair<string, BundleInfos> bundle in aUpdateContent.m_BundlesInfoToUpdate)
            {
                BundleInfos current;
                if (m_BundlesInfo.TryGetValue(bundle.Key, out current) && current.Valid)
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(bundle.Value.m_MD5))
                {
                    string path = GetAssetBundleTempDiskPosition(bundle.Value.m_Path);
                    if (!File.Exists(path) || !MD5Hash.CompareHashToFile(bundle.Value.m_MD5, path))
                    {
                        LogAssetBundleError(AssetBundleError.Md5NotMatching, path, "Downloaded file does not match its expected MD5 hash.");
                        return false;
                    }
                }

                if (bundle.Value.m_LinkedToStreamedScene && !string.IsNullOrEmpty(bundle.Value.m_SceneMD5))
                {
                    string scenePath = GetAssetBundleTempDiskPosition(bundle.Value.m_Path).Replace(".assetbundle", ".unity3d");
                    if (!File.Exists(scenePath) || !MD5Hash.CompareHashToFile(bundle.Value.m_SceneMD5, scenePath))
                    {
                        LogAssetBundleError(AssetBundleError.Md5NotMatching, scenePath, "Downloaded file does not match its expected MD5 hash.");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs while m_UpdateFailed is false, polling the download list once per frame from the
        /// end so RemoveAt doesn't shift entries still to visit; a success adds the bundle's full
        /// m_Size to progress.
        /// </summary>
        IEnumerator CheckParallelDownload()
        {
            Exception exception = null;
            string failedUrl = null;
            while (m_UpdateFailed == false)
            {
                exception = null;
                failedUrl = null;
                for (int i = m_ParallelDownloads.Count - 1; i >= 0; --i)
                {
                    ParallelDownload download = m_ParallelDownloads[i];
                    if (download.m_DownloadCompletedState.IsCompleted)
                    {
                        m_ParallelDownloads.RemoveAt(i);
                        if(download.m_DownloadCompletedState.Error != null)
                        {
                            exception = download.m_DownloadCompletedState.Error;
                            failedUrl = download.m_DownloadClient.DownloadUrl;
                            m_UpdateFailed = true;
                        }
                        else
                        {
                            download.m_AssetbundleUpdate.m_DownloadProgress += download.m_BundleInfos.m_Size;
                        }
                        download.m_DownloadClient.Dispose();
                    }
                }
                if(m_UpdateFailed)
                {
                    // Only the last failure found in this pass is reported.
                    LogAssetBundleError(AssetBundleError.DownloadFailed, failedUrl, exception.ToString());
                }
                yield return null;
            }
        }
        /// <summary>
        /// Creates the target folder, starts a file download, and routes its completion into the
        /// ParallelDownload's state, which CheckParallelDownload polls.
        /// </summary>
        DownloadClient CreateAndStartDownloadClient(string aBundleUrl, string aFullPath, Action<long, long> aProgressCallback, ParallelDownload aParallelDownload)
        {
            string directory = Path.GetDirectoryName(aFullPath);
            Directory.CreateDirectory(directory);
            m_Logger.LogFormat(LogType.Log, "Starting download of file: {0}", aBundleUrl);
            DownloadClient download = new DownloadClient();
            // Cleared before the download starts, so a completion left from an earlier use doesn't
            // count.
            aParallelDownload.m_DownloadCompletedState.Reset();
            download.DownloadFileAsync(new Uri(aBundleUrl), aFullPath);
            download.DownloadFileCompleted += (Exception aException, bool aCancelled) =>
                {
                    aParallelDownload.m_DownloadCompletedState.Complete(aException);
                    if(aException == null)
                    {
                        m_Logger.LogFormat(LogType.Log, "Completed download of file: {0}", aBundleUrl);
                    }
                    else
                    {
                        m_Logger.LogFormat(LogType.Error, "Failed to download file: {0}", aBundleUrl);
                    }
                };
            download.DownloadProgressChanged += aProgressCallback;
            return download;
        }
        /// <summary>
        /// Updates the local configuration if required
        /// </summary>
        private IEnumerator ReadNewConfig(AssetBundleData aNewConfig, bool aAddToUpdate)
        {
            // Nothing is merged when the app version is below the configuration's minimum.
            if (aNewConfig.m_MinimumAppVersion <= m_CurrentSettings.mAppVersion)
            {
                // In pending mode a new update content replaces any earlier one, starting at size
                // 0 with the configuration's version and removal list.
                if (aAddToUpdate)
                {
                    m_OldUpdateWayContent = new AssetbundleUpdateContent
                    {
                        m_UpdateSize = 0,
                        m_BundleVersionToUpdate = aNewConfig.m_BundleVersion,
                        m_BundlesInfoToRemove = aNewConfig.m_RemovedBundles
                    };
                }
                for (int i = 0; i < aNewConfig.m_AssetBundleInfos.Count; ++i)
                {
                    BundleInfos bundle = aNewConfig.m_AssetBundleInfos[i];
                    string bundleKeyName = bundle.GetKeyName();

                    // A bundle must pass the include filters and differ from what is known before
                    // it is queued or merged.
                    bool shouldWeGetThis =  ShouldWeGetThisBundle(bundleKeyName);
                    if(shouldWeGetThis)
                    {
                        if (ShouldWeUpdateThisBundle(bundleKeyName, bundle))
                        {
                            if (aAddToUpdate)
                            {
                                AddBundleToUpdate(bundleKeyName, bundle);
                            }
                            else
                            {
                                UpdateBundleInfos(bundleKeyName, bundle);
                            }
                        }
                   }
                    // Yields one frame every 3000 entries, counting from the first, so 7000
                    // entries yield at 0, 3000 and 6000.
                    if ((i % 3000) == 0)
                        yield return null;
                }

                // In direct mode the configuration's removed bundles are dropped and the index is
                // saved at once.
                if (!aAddToUpdate)
                {
                    RemoveBundles(aNewConfig.m_RemovedBundles);
                    ProfileManager.InstanceQuick.SaveDataToFile(DATA_FILE_NAME);
                }
            }
            else
            {
                LogAssetBundleError(AssetBundleError.DeprecatedApplication, m_CurrentSettings.m_AssetsBundleRoot + "/" + m_CurrentSettings.m_AssetsBundleName,
                                    "Minimum app version is " + aNewConfig.m_MinimumAppVersion + " while current app is at version " + m_CurrentSettings.mAppVersion);
            }
        }

        /// <summary>
        /// Removes the given AssetBundles and the resources they hold
        /// </summary>
        public void RemoveBundles(List<string> aResourcesInfosToUpdate)
        {
            // For each key, drops its info and, when resources map to that key, those resource
            // entries and its files on disk.
            foreach (string bundleInfo in aResourcesInfosToUpdate)
            {
                m_BundlesInfo.Remove(bundleInfo);
				if(m_ResourcesInfos.ContainsValue(bundleInfo))
				{
					// Keys are gathered first because a dictionary can't be changed while it is
					// being enumerated.
					List<RData> rdataToRemove = new List<RData>();
					foreach(KeyValuePair<RData, string> keyValue in m_ResourcesInfos)
					{
						if(keyValue.Value == bundleInfo)
						{
							rdataToRemove.Add(keyValue.Key);
						}
					}
					foreach(RData rdata in rdataToRemove)
					{
						m_ResourcesInfos.Remove(rdata);
					}
					RemoveBundleFromDisk(bundleInfo);
				}
			}
        }

        public void RemoveBundles(params string[] aResourcesInfosToUpdate)
        {
            RemoveBundles(new List<string>(aResourcesInfosToUpdate));
        }

        /// <summary>
        /// Deletes the final-folder file for this name and the .unity3d file beside it.
        /// </summary>
        protected virtual void RemoveBundleFromDisk(string aBundlePath)
        {
            m_FileWriter.Delete(GetAssetBundleDiskPosition(aBundlePath));
            m_FileWriter.Delete(GetAssetBundleDiskPosition(aBundlePath).Replace(".assetbundle", ".unity3d"));
        }

        /// <summary>
        /// Updates all the known information about the AssetBundle
        /// </summary>
        private void UpdateBundleInfos(string aBundleKey, BundleInfos aBundleInfo)
        {
            // Direct-mode merge: updates resource ownership, replaces the scene entry with a
            // non-Valid one, then stores the new info, marking it not Valid when it is new or of a
            // higher version so its files are fetched before use.
            UpdateResourcesInfos(aBundleKey, aBundleInfo);
            if (aBundleInfo.m_LinkedToStreamedScene)
            {
                BundleInfos streamedInfos = new BundleInfos(
                    aBundleInfo.m_Path.Replace(".assetbundle", ".unity3d"),
                    aBundleInfo.m_Version,
                    aBundleInfo.m_StreamedSceneSize,
                    aBundleInfo.m_SceneMD5,
                    false);

                if (m_BundlesInfo.ContainsKey(aBundleKey + STREAMED_SCENE_TAG))
                {
                    m_BundlesInfo[aBundleKey + STREAMED_SCENE_TAG] = streamedInfos;
                }
                else
                {
                    m_BundlesInfo.Add(aBundleKey + STREAMED_SCENE_TAG, streamedInfos);
                }
            }
            if (m_BundlesInfo.ContainsKey(aBundleKey))
            {
				// A same or lower version keeps the incoming Valid value.
				if (m_BundlesInfo[aBundleKey].m_Version < aBundleInfo.m_Version)
				{
					aBundleInfo.Valid = false;
				}
                m_BundlesInfo[aBundleKey] = aBundleInfo;
            }
            else
            {
				aBundleInfo.Valid = false;
                m_BundlesInfo.Add(aBundleKey, aBundleInfo);
            }
        }

        /// <summary>
        /// Updates infos about new RData.
        /// </summary>
        private void UpdateResourcesInfos(string aBundleKey, BundleInfos aBundleInfo)
        {
            // Points every resource of the bundle at this key, registering new ones of known types
            // with RDataDictionary, then removes the resources the lookup listed for this key that
            // the bundle no longer holds. With a lookup of ui: [a, b] and a bundle now holding b
            // and c, c is added and a is removed.
            List<RData> currentRDatas;
            // m_ExistingResourcesLookup is dropped after a finalize; it is rebuilt here from the
            // resource index, as a load builds it.
            if (m_ExistingResourcesLookup == null)
                m_ExistingResourcesLookup = m_ResourcesInfos.GroupBy(r => r.Value).ToDictionary(g => g.Key, g => g.Select(r => r.Key).ToList());
            if (!m_ExistingResourcesLookup.TryGetValue(aBundleKey, out currentRDatas))
            {
                // No earlier list means there is nothing to remove afterwards.
                currentRDatas = new List<RData>();
            }
            List<string> ignoredTypes = null;
            foreach (BundleData bundleData in aBundleInfo.m_BundleData)
            {
                if (!m_ResourcesInfos.ContainsKey(bundleData.m_RData))
                {
                    m_ResourcesInfos.Add(bundleData.m_RData, aBundleKey);

                    // Unknown types are mapped but not registered, as in BundleLoadAsync.
                    if (!bundleData.m_RData.TypeExists (null)) 
                    {
                        if (ignoredTypes == null) 
                        {
                            ignoredTypes = new List<string>();
                        }
                        ignoredTypes.Add(bundleData.m_RData.TypeName);
                        continue;
                    }

                    RDataAddResult res = RDataDictionary.AddValue(bundleData.m_RData.GUID, new RDataValue(bundleData.m_RData));

                    if (res == RDataAddResult.Error)
                    {
                        LogAssetBundleError(AssetBundleError.AddingError,
                                            m_CurrentSettings.m_AssetsBundleRoot + "/" +
                                            m_CurrentSettings.m_AssetsBundleName,
                                            string.Format("An error occured while adding value {0} to the RDataDictionary.", bundleData.m_RData));
                    }
                }
                else
                {
                    m_ResourcesInfos[bundleData.m_RData] = aBundleKey;
                }

                // What remains in the list after this loop no longer belongs to the bundle; when
                // the list came from the lookup, this edits the stored list itself.
                if (currentRDatas.Contains(bundleData.m_RData))
                {
                    currentRDatas.Remove(bundleData.m_RData);
                }
            }

            if (ignoredTypes != null)
            {
                m_Logger.LogFormat(LogType.Log,
                                   "Some types wasn't found but was ignored from AssetBundle loading:\n{0}",
                                   String.Join("\n", ignoredTypes.ToArray()));
            }

            foreach (RData currentRData in currentRDatas)
            {
                m_ResourcesInfos.Remove(currentRData);
            }
        }

        /// <summary>
        /// Adds an AssetBundle to the list of asset bundles to be updated
        /// </summary>
        private void AddBundleToUpdate(string aBundleKey, BundleInfos aBundleInfo)
        {
            // Adds bundle and scene size to the total; a second add of the same key is logged and
            // otherwise ignored.
            if (!m_OldUpdateWayContent.m_BundlesInfoToUpdate.ContainsKey(aBundleKey))
            {
                m_OldUpdateWayContent.m_BundlesInfoToUpdate.Add(aBundleKey, aBundleInfo);
                m_OldUpdateWayContent.m_UpdateSize += aBundleInfo.m_Size + aBundleInfo.m_StreamedSceneSize;
            }
            else
            {
                m_Logger.LogError(string.Format("Attempting to add twice AssetBundle with name '{0}'", aBundleKey));
            }
        }

        /// <summary>
        /// Flattens the bundle path into one file name, so ui/menu.assetbundle becomes
        /// SavedAssets/ui_menu.assetbundle.
        /// </summary>
        protected virtual string GetAssetBundleDiskPosition(string aBundlePath)
        {
			return string.Format("{0}/{1}", m_DirectoryOutput,  aBundlePath.Replace ("/", "_"));
        }

        /// <summary>
        /// Same flattening under the Temp folder, where downloads land before the finalize steps
        /// move them.
        /// </summary>
        protected virtual string GetAssetBundleTempDiskPosition (string aBundlePath)
        {
			return string.Format("{0}/{1}", m_DirectoryTmpOutput,  aBundlePath.Replace ("/", "_"));
        }

        /// <summary>
        /// Called to know if we need to get this specific AssetBundle
        /// </summary>
        private bool ShouldWeGetThisBundle(string aBundleKey)
        {
            // An empty include list accepts every bundle; otherwise the key must match at least
            // one non-null pattern.
            if (m_CurrentSettings.m_IncludedAssetbundles.Count > 0)
            {
                for (int i = 0; i < m_CurrentSettings.m_IncludedAssetbundles.Count; ++i)
                {
                    Regex r = m_CurrentSettings.GetRegexByIndex(i);
                    if (r != null && r.IsMatch(aBundleKey))
                        return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Called to know if we need to update an AssetBundle
        /// </summary>
        private bool ShouldWeUpdateThisBundle(string aBundleKey, BundleInfos aBundleInfo)
        {
            // Checks run in order: a missing or non-Valid entry, then a higher remote version,
            // then, at the same version off the web player with a remote MD5, an MD5 difference
            // decides and returns. The scene entry is checked only when none of these returned.
            if (!IsBundleAvailable(new []{ aBundleKey }))
            {
                return true;
            }

            if (m_BundlesInfo[aBundleKey].m_Version < aBundleInfo.m_Version)
            {
				return true;
            }

            if (!Application.isWebPlayer && m_BundlesInfo[aBundleKey].m_Version == aBundleInfo.m_Version && !string.IsNullOrEmpty(aBundleInfo.m_MD5))
            {
                return m_BundlesInfo[aBundleKey].m_MD5 != aBundleInfo.m_MD5;
            }

            if (aBundleInfo.m_LinkedToStreamedScene)
            {
                aBundleKey += STREAMED_SCENE_TAG;

                if (!m_BundlesInfo.ContainsKey(aBundleKey))
                    return true;

                if (!Application.isWebPlayer)
                {
                    return aBundleInfo.m_SceneMD5 != m_BundlesInfo[aBundleKey].m_SceneMD5;
                }
            }

            return false;
        }

        /// <summary>
        /// Make a bundle available, If not already if will be update
        /// </summary>
        /// <returns>the coroutine</returns>
        public Coroutine LoadBundle(params RData[] aData)
        {
            return LoadBundle(new List<RData>(aData));
        }

        public Coroutine LoadBundle(List<RData> aData)
        {
            // Without a config check, the update keeps the current bundle version.
            m_OldUpdateWayContent = m_OldUpdateWayContent == null ? new AssetbundleUpdateContent { m_BundleVersionToUpdate = m_BundleVersion } : m_OldUpdateWayContent;

            // For each given resource held in a bundle, queues that bundle when it isn't Valid and
            // not yet queued, then starts the update; resources outside any bundle are ignored.
            // The main key is expected to be in m_BundlesInfo.
            foreach(RData rdata in aData) 
            {
                if(m_ResourcesInfos.ContainsKey(rdata)) 
                {
                    string assetBundleKey = m_ResourcesInfos[rdata];
                    if(assetBundleKey.EndsWith(STREAMED_SCENE_TAG))
                    {
                        // A streamed scene's resource is loaded through its main bundle's entry.
                        assetBundleKey = assetBundleKey.Remove(assetBundleKey.Length - STREAMED_SCENE_TAG.Length);
                    }
                    BundleInfos bundleInfos = m_BundlesInfo[assetBundleKey];
                    if(!bundleInfos.Valid && !m_OldUpdateWayContent.m_BundlesInfoToUpdate.ContainsKey(assetBundleKey))
                    {
                        AddBundleToUpdate(assetBundleKey, bundleInfos);
                    }
                }
            }

            return StartUpdateAllBundle_Internal(m_OldUpdateWayContent);
        }

        /// <summary>
        /// Saves the asset bundle on the device
        /// </summary>
        /// <param name="aUrl">Request url, used for error display</param>
        /// <param name="aTemporaryPath">Path to the saved asset bundle, this location contains the final data on platforms other than web</param>
        /// <returns>true if operation went well, false otherwise</returns>
        protected virtual bool SaveWwwOnDisk(byte[] aDownload, string aUrl, string aTemporaryPath)
        {
            // Any exception from the writer becomes a WritingAssetBundleFailed error and a false
            // result.
            bool isSaveSuccess = true;

            try
            {
                m_FileWriter.WriteOnDisk(aTemporaryPath, aDownload);
            }
            catch (Exception e)
            {
                LogAssetBundleError(AssetBundleError.WritingAssetBundleFailed, aUrl, e.Message);
                isSaveSuccess = false;
            }

            return isSaveSuccess;
        }

         /// <summary>
        /// Saves the asset bundle on the device
        /// </summary>
        /// <param name="aDownload">The asset bundle to save on device</param>
        /// <param name="aTemporaryPath">Path to the saved asset bundle, this location contains the final data on platforms other than web</param>
        /// <returns>true if operation went well, false otherwise</returns>
        private bool SaveBundleOnDisk(WWW aDownload, string aTemporaryPath)
        {
            // On the web player nothing is written and the save counts as done.
            return Application.isWebPlayer || SaveWwwOnDisk(aDownload.bytes, aDownload.url, aTemporaryPath);
        }
        #endregion

        #region finalize 

        /// <summary>
        /// Moves each bundle of the update that isn't yet Valid from the temp to the final folder,
        /// rebuilds its resource ownership, stores its info and marks it and its scene entry Valid;
        /// then applies removals, records the new bundle version, saves and drops the lookup. It
        /// runs only after DownloadedBundlesMatchHash succeeded.
        /// </summary>
        private void FinalizeUpdate(AssetbundleUpdateContent aUpdateContent)
        {
            foreach (var bundle in aUpdateContent.m_BundlesInfoToUpdate)
            {
                // Only entries still invalid, or not yet in m_BundlesInfo, are finalized.
                BundleInfos current;
                if(!m_BundlesInfo.TryGetValue(bundle.Key, out current) || !current.Valid)
                {
                    UpdateResourcesInfos(bundle.Key, bundle.Value);

                    // Only a bundle with an MD5 has its main file moved.
                    if (!string.IsNullOrEmpty(bundle.Value.m_MD5))
                    {
                        m_FileWriter.Move(GetAssetBundleTempDiskPosition(bundle.Value.m_Path), GetAssetBundleDiskPosition(bundle.Value.m_Path));
                    }

                    if (bundle.Value.m_LinkedToStreamedScene)
                    {
                        m_FileWriter.Move(GetAssetBundleTempDiskPosition(bundle.Value.m_Path).Replace(".assetbundle", ".unity3d"), GetAssetBundleDiskPosition(bundle.Value.m_Path).Replace(".assetbundle", ".unity3d"));
                    
                        BundleInfos streamedInfos = new BundleInfos(
                            bundle.Value.m_Path.Replace(".assetbundle", ".unity3d"),
                            bundle.Value.m_Version,
                            bundle.Value.m_StreamedSceneSize,
                            bundle.Value.m_SceneMD5,
                            false);

                        if (m_BundlesInfo.ContainsKey(bundle.Key + STREAMED_SCENE_TAG))
                        {
                            m_BundlesInfo[bundle.Key + STREAMED_SCENE_TAG] = streamedInfos;
                        }
                        else
                        {
                            m_BundlesInfo.Add(bundle.Key + STREAMED_SCENE_TAG, streamedInfos);
                        }
                        m_BundlesInfo[bundle.Key + STREAMED_SCENE_TAG].Valid = true;
                    }
                    
					if (m_BundlesInfo.ContainsKey(bundle.Key))
					{
						m_BundlesInfo[bundle.Key] = bundle.Value;
					}
					else
					{
						m_BundlesInfo.Add(bundle.Key, bundle.Value);
					}
					m_BundlesInfo[bundle.Key].Valid = true;
				}
            }
           
            // Removals and the version change happen only here, after the files are in place.
            RemoveBundles(aUpdateContent.m_BundlesInfoToRemove);

            m_BundleVersion = aUpdateContent.m_BundleVersionToUpdate;

            ProfileManager.InstanceQuick.SaveDataToFile(DATA_FILE_NAME);

            // The lookup no longer matches once ownership changed; UpdateResourcesInfos rebuilds
            // it when it is next needed.
            if (m_ExistingResourcesLookup != null)
            {
                m_ExistingResourcesLookup.Clear();
                m_ExistingResourcesLookup = null;
            }
        }

        /// <summary>
        /// Rebuilds m_ResourcesInfos from each bundle's content list; when a resource appears in
        /// two bundles, the first one met in dictionary order keeps it and the clash is logged.
        /// </summary>
        private IEnumerator PreLoadAllBundle_Internal()
        {
            m_ResourcesInfos.Clear();
            foreach(var bundlesInfo in m_BundlesInfo)
            {
                foreach(var bundleData in bundlesInfo.Value.m_BundleData)
                {
                    RData rdata = bundleData.m_RData;
                    if (m_ResourcesInfos.ContainsKey(rdata))
                    {
                        if (bundlesInfo.Key != m_ResourcesInfos[rdata])
                        {
                            m_Logger.LogError("A RData exist in two assetbundle : " + rdata + "\nAsset 1 : "
                                          + m_ResourcesInfos[rdata] + "\nAsset 2 : " + bundlesInfo.Key);
                        }
                    }
                    else
                    {
                        m_ResourcesInfos.Add(rdata, bundlesInfo.Key);
                    }
                }
            }

            if (OnBundleLoadEnd != null)
                OnBundleLoadEnd();

            yield break;
        }

        /// <summary>
        /// Public entry that checks the key exists and uses its stored version.
        /// </summary>
        public WWW OpenBundle(string aBundleKey)
        {
            int version;

            if(m_BundlesInfo.ContainsKey (aBundleKey))
            {
                version = m_BundlesInfo[aBundleKey].m_Version;
            }
            else
            {
				m_Logger.LogError("This Bundle does not exist : " + aBundleKey);
                return null;
            }

            return OpenBundle(aBundleKey, version);
        }

        /// <summary>
        /// A bundle already open gets its count raised and the same request back, whatever version
        /// is asked for. Otherwise only a Valid entry is opened: from the remote version folder on
        /// the web player, or from the final folder as a file URL elsewhere, with the version as
        /// the cache version.
        /// </summary>
        private WWW OpenBundle(string aBundleKey, int aVersion)
        {
            if (m_OpenedBundles.ContainsKey(aBundleKey))
            {
                ++m_OpenedBundles[aBundleKey].m_Request;
                
                return m_OpenedBundles[aBundleKey].m_Bundle;
            }

            if (m_BundlesInfo[aBundleKey].Valid)
            {
                WWW bundle = Application.isWebPlayer
                                    ? WWW.LoadFromCacheOrDownload(
                                        m_CurrentSettings.m_AssetsBundleRoot + "../V" + aVersion + "/" +
                                        m_BundlesInfo[aBundleKey].m_Path, aVersion)
                                    : WWW.LoadFromCacheOrDownload(
                                        "file:///" +
                                        GetAssetBundleDiskPosition(m_BundlesInfo[aBundleKey].m_Path), aVersion);

                m_OpenedBundles.Add(aBundleKey, new OpenedBundle(bundle));

                return m_OpenedBundles[aBundleKey].m_Bundle;
            }

            m_Logger.LogError("The Bundle " + aBundleKey + " is not yet made available. Was it downloaded");

            return null;
        }

        /// <summary>
        /// Lowers the count; at zero the bundle closes right away unless a timer still holds it, in
        /// which case CloseBundleForTime closes it when the time runs out. The count is held at
        /// zero rather than going below it.
        /// </summary>
        public void CloseBundle(string aBundleKey)
        {
            if (m_OpenedBundles.ContainsKey(aBundleKey))
            {
                if (--m_OpenedBundles[aBundleKey].m_Request <= 0)
                {
                    m_OpenedBundles[aBundleKey].m_Request = 0;

                    if (!m_OpenedBundlesTimer.ContainsKey(aBundleKey))
                    {
                        m_OpenedBundles[aBundleKey].CloseBundle();
                        m_OpenedBundles.Remove(aBundleKey);
                    }
                }
            }
        }

        /// <summary>
        /// Called when a timer expires; closes the bundle only if no caller still holds a count on
        /// it.
        /// </summary>
        private void TryCloseBundle(string aBundleKey)
        {
            if (m_OpenedBundles[aBundleKey].m_Request <= 0)
            {
                m_OpenedBundles[aBundleKey].CloseBundle();
                m_OpenedBundles.Remove(aBundleKey);
            }
        }

        /// <summary>
        /// Opens the bundle and holds it for at least aTimeToClose seconds; a repeat call keeps the
        /// longer time, so 10 then 5 stays 10 while 10 then 15 becomes 15. The countdown routine
        /// starts when the first timer is added.
        /// </summary>
        private WWW OpenBundleForTime(string aBundleKey, float aTimeToClose)
        {
            WWW bundle = OpenBundle(aBundleKey, m_BundlesInfo[aBundleKey].m_Version);

            if (bundle != null)
            {
                if (m_OpenedBundlesTimer.ContainsKey(aBundleKey))
                {
                    if (aTimeToClose > m_OpenedBundlesTimer[aBundleKey])
                    {
                        m_OpenedBundlesTimer[aBundleKey] = aTimeToClose;
                    }
                }
                else
                {
                    m_OpenedBundlesTimer.Add(aBundleKey, aTimeToClose);

                    if (m_OpenedBundlesTimer.Count == 1)
                    {
                        StartCoroutine(CloseBundleForTime());
                    }
                }
            }

            return bundle;
        }

        /// <summary>
        /// Every half second subtracts the real time that passed from each timer and closes the
        /// expired ones; it ends when no timers remain and is started again by the next
        /// OpenBundleForTime. A 10 second timer expires after about 20 passes.
        /// </summary>
        private IEnumerator CloseBundleForTime()
        {
            while (m_OpenedBundlesTimer.Count > 0)
            {
                float deltaTime = Time.realtimeSinceStartup;
                yield return new WaitForSeconds(0.5f);

                //warning, it will skip if there is lag
                deltaTime = Time.realtimeSinceStartup - deltaTime;

                // Keys are copied so entries can be removed inside the loop.
                foreach (string key in new List<string>(m_OpenedBundlesTimer.Keys))
                {
                    m_OpenedBundlesTimer[key] -= deltaTime;

                    if (m_OpenedBundlesTimer[key] <= 0f)
                    {
                        m_OpenedBundlesTimer.Remove(key);
                        TryCloseBundle(key);
                    }
                }
            }
        }

        #endregion


        #region streamed level

        /// <summary>
        /// Loads a streamed scene asynchronously
        /// </summary>
        /// <param name="aStreamedName">streamed scene name</param>
        private IEnumerator LoadStreamedLevel(RData aStreamedName)
        {            
            // The scene lives under the key plus STREAMED_SCENE_TAG but is opened with the main
            // entry's version.
            WWW bundle = OpenBundle(m_ResourcesInfos[aStreamedName] + STREAMED_SCENE_TAG, m_BundlesInfo[m_ResourcesInfos[aStreamedName]].m_Version);

            yield return bundle;

            // On error the bundle is closed again, so its open count goes back down.
            if (bundle == null || !(string.IsNullOrEmpty(bundle.error) && bundle.isDone))
            {
                m_Logger.LogError("LoadStreamedLevel : Unable to load the corresponding streamed scene : " + (bundle == null ? "not available" : bundle.error));
                CloseBundle(m_ResourcesInfos[aStreamedName] + STREAMED_SCENE_TAG);
            }
            else
            {
                // Reading assetBundle loads the bundle, which lets SceneManager find the scene by
                // name.
                AssetBundle streamedLevel = bundle.assetBundle;

                yield return SceneManager.LoadSceneAsync(aStreamedName.name);

                CloseBundle(m_ResourcesInfos[aStreamedName] + STREAMED_SCENE_TAG);
            }
        }

		#endregion

        public bool IsBundleAvailable(params string[] aBundles)
        {
            return IsBundleAvailable(new List<string>(aBundles));
        }
        /// <summary>
        /// True only when each key has an entry and that entry is Valid; an empty list gives true.
        /// </summary>
        public bool IsBundleAvailable(List<string> aBundles)
        {
            foreach (string bundle in aBundles)
            {
                if (!m_BundlesInfo.ContainsKey(bundle)) 
                {
                    return false;
                }

                if (!m_BundlesInfo[bundle].Valid)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts the check; the list it fills holds the bundles whose local files fail their hash
        /// and is yielded as the routine's last value.
        /// </summary>
        public Coroutine<List<BundleInfos>> CheckFileIntegrity()
        {
            List<BundleInfos> returnList = new List<BundleInfos>();
            return this.StartCoroutine<List<BundleInfos>>(CheckFileIntegrity_Internal(returnList));
        }

        /// <summary>
        /// Fetches the remote configuration and, for each included bundle, hashes the final-folder
        /// file when the local entry has the same version and a remote MD5 is given; a linked
        /// bundle's scene file is hashed whenever not on the web player. A bundle is added once per
        /// failing file, so it can appear twice.
        /// </summary>
        private IEnumerator CheckFileIntegrity_Internal(ICollection<BundleInfos> aList)
        {
            using (WWW config = new WWW(m_CurrentSettings.m_AssetsBundleRoot + m_CurrentSettings.m_AssetsBundleName))
            {
                yield return config;
                if (string.IsNullOrEmpty(config.error) && config.bytes != null)
                {
                    AssetBundleData assetBundleData = AssetBundleData.FromBytes(config.bytes);
                    foreach (BundleInfos bundle in assetBundleData.m_AssetBundleInfos)
                    {
                        string bundleKeyName = bundle.GetKeyName();
                        bool shouldWeGetThis = ShouldWeGetThisBundle(bundleKeyName);
                        if (shouldWeGetThis)
                        {
                            // A bundle of the remote config with no local entry has no local
                            // file of its version to check.
                            BundleInfos local;
                            if (!Application.isWebPlayer && m_BundlesInfo.TryGetValue(bundleKeyName, out local) && local.m_Version == bundle.m_Version && !string.IsNullOrEmpty(bundle.m_MD5))
                            {
                                string fullpath = m_DirectoryOutput + "/" + bundle.m_Path.Replace("/", "_");
                                if (!MD5Hash.CompareHashToFile(bundle.m_MD5, fullpath))
                                {
                                    aList.Add(bundle);
                                }
                            }
                            if (bundle.m_LinkedToStreamedScene && !Application.isWebPlayer)
                            {
                                string fullpath = m_DirectoryOutput + "/" + bundle.m_Path.Replace("/", "_").Replace(".assetbundle", ".unity3d");
                                if (!MD5Hash.CompareHashToFile(bundle.m_SceneMD5, fullpath))
                                {
                                    aList.Add(bundle);
                                }
                            }
                        }
                    }
                }
                else
                {
                    LogAssetBundleError(AssetBundleError.CheckIntegrityFailed, config.url, config.error);
                }
            }

            yield return aList;
        }

        /// <summary>
        /// Progress holder for DownloadBundles: Init sums the expected size and
        /// DownloadBundles_Internal reports the running total through SetProgression.
        /// </summary>
        public class BundleDownloadProgress
        {
            public int TotalDownload { get; private set; }

            public int CurrentProgress { get; private set; }

            private System.Action Update;

            public BundleDownloadProgress()
            {
                TotalDownload = 0;
                CurrentProgress = 0;
            }

            /// <summary>
            /// A null or empty list sets both values to 0.
            /// </summary>
            internal void Init (ICollection<BundleInfos> aBundleList)
            {
                if (aBundleList == null || aBundleList.Count == 0)
                {
                    TotalDownload = 0;
                    CurrentProgress = 0;
                    return;
                }

                foreach (BundleInfos bundle in aBundleList)
                {
                    // A bundle linked to a streamed scene counts both sizes, as the download adds
                    // both to progress.
                    TotalDownload += bundle.m_LinkedToStreamedScene ? bundle.m_Size + bundle.m_StreamedSceneSize : bundle.m_Size;
                }
                CurrentProgress = 0;
            }

            /// <summary>
            /// Stores the running total and invokes Update when one is set.
            /// </summary>
            internal void SetProgression(int aBytes)
            {
                CurrentProgress = aBytes;

                if (Update != null)
                {
                    Update();
                }
            }
        }

        /// <summary>
        /// Sets up the progress totals before starting; the overload without progress uses a fresh
        /// holder whose total stays 0.
        /// </summary>
        public Coroutine DownloadBundles(List<BundleInfos> aBundleList, BundleDownloadProgress aProgression)
        {
            aProgression.Init(aBundleList);
            return StartCoroutine(DownloadBundles_Internal(aBundleList, aProgression));
        }

        public Coroutine DownloadBundles(List<BundleInfos> aBundleList)
        {
            return StartCoroutine(DownloadBundles_Internal(aBundleList, new BundleDownloadProgress()));
        }

        /// <summary>
        /// Downloads each listed bundle and its scene file, checks them and saves them into the
        /// temp folder, stopping at the first failure; only when every one succeeded does
        /// FinalizeUpdate(List) move them and mark them Valid.
        /// </summary>
        private IEnumerator DownloadBundles_Internal(List<BundleInfos> aBundleList, BundleDownloadProgress aProgression)
        {
            if (aBundleList != null && aBundleList.Count > 0)
            {
                bool downloadFailed = false;
                foreach (BundleInfos bundle in aBundleList)
                {
                    string bundleKeyName = bundle.GetKeyName();
                    string savingLocation = GetAssetBundleTempDiskPosition(bundle.m_Path);

                    // Check if the bundle we are trying to download is already on cache.
                    WWW download = null;
                    // A temp file that already matches is read back through a file URL instead of
                    // being downloaded again.
                    if (!Application.isWebPlayer && File.Exists(savingLocation) && MD5Hash.CompareHashToFile(bundle.m_MD5, savingLocation))
                    {
                        download = new WWW("file:///" + savingLocation);
                    }

                    if (download == null && !string.IsNullOrEmpty(bundle.m_MD5))
                    {
                        string urlPath = m_CurrentSettings.m_AssetsBundleRoot.Substring(0, m_CurrentSettings.m_AssetsBundleRoot.LastIndexOf("/", StringComparison.Ordinal));
                        urlPath =  urlPath.Substring(0, urlPath.LastIndexOf("/", StringComparison.Ordinal));
                        if (Application.isWebPlayer)
                        {
                            download = WWW.LoadFromCacheOrDownload(urlPath + "/V" + bundle.m_Version + "/" + bundle.m_Path, bundle.m_Version);
                        }
                        else
                        {
                            download = new WWW(urlPath + "/V" + bundle.m_Version + "/" + bundle.m_Path);
                        }
                    }

                    // Progress before this bundle, so the loop reports base plus fraction: base
                    // 2000, size 1000 and progress 0.4 report 2400.
                    int currentProgress = aProgression.CurrentProgress;

                    if (download != null)
                    {
                        // Wait until download completes
                        while(!(download.isDone || !string.IsNullOrEmpty(download.error)))
                        {
                            aProgression.SetProgression(Mathf.CeilToInt(currentProgress + (download.progress * bundle.m_Size)));
                            yield return null;
                        }

                        // After the wait the full size is credited even when the request failed.
                        aProgression.SetProgression(Mathf.CeilToInt(currentProgress + bundle.m_Size));

                        // Validate downloaded file
                        if (!string.IsNullOrEmpty(download.error) || !download.isDone)
                        {
                            LogAssetBundleError(AssetBundleError.DownloadFailed, download.url, download.error);
                            downloadFailed = true;
                        }
                        else
                        {
                            // Reading assetBundle forces the data to load; an exception means the
                            // bytes don't form a usable bundle.
                            try
                            {
                                AssetBundle assetBundle = download.assetBundle;
                            }
                            catch(Exception)
                            {
                                LogAssetBundleError(AssetBundleError.DownloadFailed, download.url, download.error);
                                downloadFailed = true;
                            }
                        }

                        if (!downloadFailed && !Application.isWebPlayer && !string.IsNullOrEmpty(bundle.m_MD5)
                            && MD5Hash.GetHash(download.bytes) != bundle.m_MD5)
                        {
                            LogAssetBundleError(AssetBundleError.Md5NotMatching, download.url, "Downloaded file does not match its expected MD5 hash.");
                            downloadFailed = true;
                        }

                        // Save the downloaded file to disk if properly downloaded
                        if (!downloadFailed)
                        {
                            // The file is written to the temp folder, also when it was read from
                            // there; the loaded bundle is then unloaded while objects already
                            // loaded from it are kept.
                            if (!SaveBundleOnDisk(download, savingLocation))
                            {
                                m_Logger.LogWarning("Failed : " + bundleKeyName);
                                downloadFailed = true;
                            }
                            else
                            {
                                // We do want to unload the downloaded assetBundle from memory
                                download.assetBundle.Unload(false);
                            }
                        }

                        download.Dispose();
                    }

                    if (bundle.m_LinkedToStreamedScene)
                    {
                        string bundleUrl;
                        savingLocation = GetAssetBundleTempDiskPosition(bundle.m_Path).Replace(".assetbundle",
                                                                                       ".unity3d");
                        bundleUrl = m_CurrentSettings.m_AssetsBundleRoot + "../V" + bundle.m_Version + "/" + bundle.m_Path.Replace(".assetbundle", ".unity3d");

                        WWW bundleScene = null;
                        // The existing scene file is hashed in full, and a match reuses it through
                        // a file URL.
                        if (!Application.isWebPlayer && File.Exists(savingLocation))
                        {
                            using (Stream stream = File.OpenRead(savingLocation))
                            {
                                using (BinaryReader reader = new BinaryReader(stream))
                                {
                                    var checksum = MD5Hash.GetHash(reader.ReadBytes((int)stream.Length));
                                    if (checksum == bundle.m_SceneMD5)
                                    {
                                        bundleScene = new WWW("file:///" + savingLocation);
                                    }
                                }
                            }
                        }

                        if (bundleScene == null)
                        {
                            if (Application.isWebPlayer)
                            {
                                bundleScene = WWW.LoadFromCacheOrDownload(bundleUrl, bundle.m_Version);
                            }
                            else
                            {
                                bundleScene = new WWW(bundleUrl);
                            }
                        }

                        currentProgress = aProgression.CurrentProgress;

                        while (!bundleScene.isDone)
                        {
                            aProgression.SetProgression(Mathf.CeilToInt(currentProgress + (bundleScene.progress * bundle.m_StreamedSceneSize)));
                            yield return null;
                        }

                        aProgression.SetProgression(Mathf.CeilToInt(currentProgress + bundle.m_StreamedSceneSize));

                        if (!string.IsNullOrEmpty(bundleScene.error) || !bundleScene.isDone)
                        {
                            LogAssetBundleError(AssetBundleError.DownloadFailed, bundleScene.url, bundleScene.error);
                            downloadFailed = true;
                        }
                        else if (!Application.isWebPlayer && !string.IsNullOrEmpty(bundle.m_SceneMD5)
                                 && MD5Hash.GetHash(bundleScene.bytes) != bundle.m_SceneMD5)
                        {
                            LogAssetBundleError(AssetBundleError.Md5NotMatching, bundleScene.url, "Downloaded file does not match its expected MD5 hash.");
                            downloadFailed = true;
                        }
                        else
                        {
                            if (!Application.isWebPlayer && !SaveWwwOnDisk(bundleScene.bytes, bundleScene.url, savingLocation))
                            {
                                m_Logger.LogWarning("Failed : " + savingLocation);
                                downloadFailed = true;
                            }
                        }

                        bundleScene.Dispose();
                    }

                    // One failure ends the loop, so later bundles are neither fetched nor
                    // finalized.
                    if (downloadFailed)
                        break;
                }

                // Final finalize
                if (!downloadFailed)
                {
                    FinalizeUpdate(aBundleList);
                }
            }
        }

        /// <summary>
        /// Unlike the update-content overload, this finalizes every listed bundle, including ones
        /// already Valid, and applies no removals or version change.
        /// </summary>
        private void FinalizeUpdate(List<BundleInfos> aBundleList)
        {
            foreach (BundleInfos bundle in aBundleList)
            {
                string bundleKeyName = bundle.GetKeyName();
                UpdateResourcesInfos(bundleKeyName, bundle);

                if (!string.IsNullOrEmpty(bundle.m_MD5))
                {
                    m_FileWriter.Move(GetAssetBundleTempDiskPosition(bundle.m_Path), GetAssetBundleDiskPosition(bundle.m_Path));
                }

                if (bundle.m_LinkedToStreamedScene)
                {
                    m_FileWriter.Move(GetAssetBundleTempDiskPosition(bundle.m_Path).Replace(".assetbundle", ".unity3d"), GetAssetBundleDiskPosition(bundle.m_Path).Replace(".assetbundle", ".unity3d"));

                    BundleInfos streamedInfos = new BundleInfos(
                        bundle.m_Path.Replace(".assetbundle", ".unity3d"),
                        bundle.m_Version,
                        bundle.m_StreamedSceneSize,
                        bundle.m_SceneMD5,
                        false);

                    if (m_BundlesInfo.ContainsKey(bundleKeyName + STREAMED_SCENE_TAG))
                    {
                        m_BundlesInfo[bundleKeyName + STREAMED_SCENE_TAG] = streamedInfos;
                    }
                    else
                    {
                        m_BundlesInfo.Add(bundleKeyName + STREAMED_SCENE_TAG, streamedInfos);
                    }
                    m_BundlesInfo[bundleKeyName + STREAMED_SCENE_TAG].Valid = true;
                }

                if (m_BundlesInfo.ContainsKey(bundleKeyName))
                {
                    m_BundlesInfo[bundleKeyName] = bundle;
                }
                else
                {
                    m_BundlesInfo.Add(bundleKeyName, bundle);
                }
                m_BundlesInfo[bundleKeyName].Valid = true;
            }

            ProfileManager.InstanceQuick.SaveDataToFile(DATA_FILE_NAME);

            if (m_ExistingResourcesLookup != null)
            {
                m_ExistingResourcesLookup.Clear();
                m_ExistingResourcesLookup = null;
            }
        }

        #region internal information 

        /// <summary>
        /// Completion state of the configuration download, a mutable struct kept in a field;
        /// Complete and Reset change it in place because they are called on the field, and a copy
        /// taken into a local would not see later changes.
        /// </summary>
        private DownloadCompletedState m_DownloadCompletedState = new DownloadCompletedState();

		/// <summary>
		/// Root URL of the last parsed configuration; saved in format 1 and compared in
		/// CheckForUpdates_Internal.
		/// </summary>
		protected string m_LastBundleReadPath = string.Empty;

		protected string m_DirectoryOutput = string.Empty;

		protected  string m_DirectoryTmpOutput = string.Empty;

        /// <summary>
        /// Writer chosen in InitFileWriter, used for writes, moves and deletes.
        /// </summary>
        protected IAssetBundleWriter m_FileWriter;

        /// <summary>
        /// The update now running, or null; null is what lets the next queued update start.
        /// </summary>
        private Coroutine m_CurentDownloadCoroutine;

        /// <summary>
        /// True by default, so every check downloads the configuration; false skips it for a root
        /// already read.
        /// </summary>
        public bool m_ForceConfigDownload = true;
        #endregion

        #region download internal 

        /// <summary>
        /// Updates waiting for their turn, in start order.
        /// </summary>
        private readonly Queue<PendingRoutine> m_PendingRoutines = new Queue<PendingRoutine>();

        /// <summary>
        /// Filled from download callbacks and polled by coroutines each frame; the overload with
        /// bytes sets the flag and error first, then the data.
        /// </summary>
        internal struct DownloadCompletedState
        {
            public bool IsCompleted { get; private set; }
            public Exception Error { get; private set; }
            public byte[] Data { get; private set; }

            public void Complete(Exception aError)
            {
                IsCompleted = true;
                Error = aError;
            }

            public void Complete(byte[] aBytes, Exception aError)
            {
                Complete(aError);
                Data = aBytes;
            }

            public void Reset()
            {
                IsCompleted = false;
                Error = null;
            }
        }

        /// <summary>
        /// Pairs a started update with the id it waits for in the queue.
        /// </summary>
        private class PendingRoutine
        {
            public readonly Coroutine m_Routine;
            public readonly int m_RoutineId;

            public PendingRoutine(int aHash, Coroutine aRoutine)
            {
                m_RoutineId = aHash;
                m_Routine = aRoutine;
            }
        }

        /// <summary>
        /// One batch of work: bundles to fetch by key, keys to remove afterwards, the bundle
        /// version to record, and size and progress in the same units as BundleInfos.m_Size.
        /// </summary>
        private class AssetbundleUpdateContent
        {
            public readonly Dictionary<string, BundleInfos> m_BundlesInfoToUpdate = new Dictionary<string, BundleInfos>();
            public List<string> m_BundlesInfoToRemove = new List<string>();
            public int m_BundleVersionToUpdate;
            public int m_DownloadProgress;
            public int m_UpdateSize;
        }

        /// <summary>
        /// One running download; its state struct lives in this class, so the completion lambda,
        /// which captures the instance, writes to the same value CheckParallelDownload reads.
        /// </summary>
        private class ParallelDownload
        {
            public DownloadClient m_DownloadClient;
            public BundleInfos m_BundleInfos;
            public AssetbundleUpdateContent m_AssetbundleUpdate;
            public DownloadCompletedState m_DownloadCompletedState = new DownloadCompletedState();
        }
        #endregion

        #region Nested type : InternalLoader

        /// <summary>
        /// IDataLoader registered with Data: resources mapped in m_ResourcesInfos come from
        /// bundles, all others from Resources or, for scenes, from SceneManager by name.
        /// </summary>
        internal class InternalLoader : MonoBehaviour, IDataLoader
        {
            private ResourcesLoader m_ResourcesLoader;

            public void Init(ResourcesLoader aLoader)
            {
                m_ResourcesLoader = aLoader;
            }

            public MonoBehaviour GetInstance()
            {
                return this;
            }

            /// <summary>
            /// Runs LoadDataFromBundle as a typed coroutine, waits for it, then yields its value so
            /// the caller receives the asset.
            /// </summary>
            public IEnumerator LoadResources(RData aData)
            {
                if (m_ResourcesLoader.m_ResourcesInfos.ContainsKey(aData))
                {
                    Coroutine<UnityEngine.Object> routine = this.StartCoroutine<UnityEngine.Object>(m_ResourcesLoader.LoadDataFromBundle(aData));
                    yield return routine.coroutine;

                    yield return routine.Value;
                }
                else
                {
                    yield return Resources.Load(aData.ResourcesName, aData.type);
                }
            }

            /// <summary>
            /// A bundled scene goes through LoadStreamedLevel; any other is loaded by name.
            /// </summary>
            public IEnumerator LoadLevel(RData aData)
            {
                if (m_ResourcesLoader.m_ResourcesInfos.ContainsKey(aData))
                {
                    yield return this.StartCoroutineAdvanced(m_ResourcesLoader.LoadStreamedLevel(aData));
                }
                else
                {
                    yield return SceneManager.LoadSceneAsync(aData.name);
                }
            }

            public UnityEngine.Object GetResources(RData aData)
            {
                if (m_ResourcesLoader.m_ResourcesInfos.ContainsKey(aData))
                {
                    return m_ResourcesLoader.GetDataFromBundle(aData);
                }
                else
                {
                    return Resources.Load (aData.ResourcesName, aData.type);
                }
            }

            /// <summary>
            /// A resource outside any bundle counts as available; a bundled one only when its
            /// bundle entry is Valid, and otherwise the message names the bundle to download.
            /// </summary>
            public bool IsAvailable(RData aData, out string aErrorMessage)
            {
                bool isInAssetBundle = m_ResourcesLoader.m_ResourcesInfos.ContainsKey(aData);
                if (!isInAssetBundle)
                {
                    aErrorMessage = null;
                    return true;
                }

                bool isRDataValid =
                    m_ResourcesLoader.m_BundlesInfo[
                        m_ResourcesLoader.m_ResourcesInfos[aData]].Valid;
                if (isRDataValid)
                {
                    aErrorMessage = null;
                    return true;
                }

                aErrorMessage =
                    string.Format(
                        "The Data {0} is not yet available, did you check for updates and download the Assetbundle {1} ?",
                        aData, m_ResourcesLoader.m_ResourcesInfos[aData]);
                return false;
            }
        }
        #endregion
    }
}
