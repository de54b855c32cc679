namespace AlteTia
{
    using global::CameraSettings;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.ServiceModel;
    using System.ServiceModel.Discovery;
    using System.Threading;
    using System.Windows;
    using DirectShowLib;
    using GalviNia;
    using NWDIO;
    using Serilog;

    /// <summary>
    /// WCF creates one instance per client session and lets calls run concurrently without a
    /// synchronization context, so instance fields belong to one session while the static fields
    /// below are shared by every session and need their own locking, such as CaptureLock.
    /// </summary>
    [ServiceBehavior(AutomaticSessionShutdown = false, InstanceContextMode=InstanceContextMode.PerSession, ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public sealed class CameraService : ICameraService, IDisposable
    {
        /// <summary>
        /// One identifier for the whole process, returned to clients by GetServiceID and shared by
        /// every session.
        /// </summary>
        public static Guid ServiceID;
        private static readonly DataStreamDVR _dataStreamDvr;
        public static List<NetworkCamera> NetworkCameraList;
        /// <summary>
        /// The subscriber list is static and shared across concurrent sessions, so any code that
        /// adds, removes or prunes entries runs against calls from other sessions at the same time.
        /// </summary>
        private static List<OperationContext> _subscribers;
        private static string ScancodeSet2;
        private static Mutex CaptureLock;
        private static ICanonControl CanonControl;
        private static CanonCameraSettings CanonSettings;
        public static int SDKVersion;
        public static string DVRTarget { [MethodImpl(MethodImplOptions.NoInlining)] get { return null; } [MethodImpl(MethodImplOptions.NoInlining)] set { } } [MethodImpl(MethodImplOptions.NoInlining)] private static void AddSubscriber(OperationContext context) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void RemoveSubscriber(OperationContext context) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void NotifySession(string sessionId, Action<INWDCameraServiceCallback> disconnectClient) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void NotifyAllClients(Action<INWDCameraServiceCallback> client) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void RunSafely(Action msg) { } [MethodImpl(MethodImplOptions.NoInlining)] public static void PingCamera() { } [MethodImpl(MethodImplOptions.NoInlining)] public static void DestroyCanonControl() { } [MethodImpl(MethodImplOptions.NoInlining)] public static void InitializeCanonControl(int version = -1) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void LogError(string message) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void ReportCameraConnect(string cameraName, bool success) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void ReleaseCamera() { } [MethodImpl(MethodImplOptions.NoInlining)] private static void ShutdownCamera(bool disposing) { }
        private bool _disposed;
        /// <summary>
        /// Recording state is static, so starting or stopping recording in one session affects
        /// every connected client.
        /// </summary>
        private static bool _enableRecord;
        private static string _fileName;
        private static Timer _statusTimer;
        private static CameraSettings _cameraSettings;
        /// <summary>
        /// The two HDR flags are instance fields, unlike the camera state, so each session keeps
        /// its own setting.
        /// </summary>
        private bool _piRawHDREnabled;
        private bool _piRawFlashHDREnabled;
        private static bool _pingCamera;
        private static string _statusString;
        private static DateTime _statusTime;
        /// <summary>
        /// Holds the most recent capture for the whole process. GetCapturedImageData returns this
        /// shared buffer, so the result one client gets can depend on captures made by other
        /// sessions.
        /// </summary>
        private static byte[] _capturedImage;
        public static NWDIO.DataStreamDVR.OperatingModes OperatingMode { [MethodImpl(MethodImplOptions.NoInlining)] get { return default(NWDIO.DataStreamDVR.OperatingModes); } [MethodImpl(MethodImplOptions.NoInlining)] set { } } [MethodImpl(MethodImplOptions.NoInlining)] public CameraService() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() { }
        public bool Disposed { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } } [MethodImpl(MethodImplOptions.NoInlining)] private void Dispose(bool disposing) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void LogInfo(string message) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void UpdateStatus(string value) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void ReportCameraChange(string cameraName, bool success) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void StopCamera(bool restart) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void ReportCaptureResult(bool success) { } [MethodImpl(MethodImplOptions.NoInlining)] private static void StartStatusTimer() { } [MethodImpl(MethodImplOptions.NoInlining)] private static void StatusTimerTick(object state) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Status() { return default(int); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PruneSubscribers(List<OperationContext> keepConnections = null) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ClientConnect() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ClientDisconnect() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Guid GetServiceID() { return default(Guid); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CaptureDepthInfo(bool enabled) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TakePhoto(bool raw) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TakeDepthCapture() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PingService() { return true; } [MethodImpl(MethodImplOptions.NoInlining)] private static CameraSettings GetCurrentSettings() { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static CameraSettings LoadSettings(string cameraName) { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static string GetSessionId(OperationContext clientContext) { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static string GetCameraKey(string cameraName) { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSettings GetSettings() { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraAvailableSettings GetAvailableSettings() { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static bool EnsureCamera() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetISO(string iso) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetAperture(string aperture) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetShutterSpeed(string shutterSpeed) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetImageQuality(string imageQuality) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetWhiteBalance(string whiteBalance) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetWBShift(int ab, int gm) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetDateTime(DateTime dateTime) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetStatus() { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetCameras() { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static MemoryStream CaptureImageStream() { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static MemoryStream CaptureDepthStream() { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private bool ConnectNetworkCamera(NetworkCamera camera) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindNetworkCameras() { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddNetworkCamera(string camera) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveNetworkCamera(string camera) { return true; } [MethodImpl(MethodImplOptions.NoInlining)] private static void SaveNetworkCameras() { } [MethodImpl(MethodImplOptions.NoInlining)] private static void LoadNetworkCameras() { } public static bool IsWebcam { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } } public static bool IsPiRaw { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } } public static bool IsScanner { [MethodImpl(MethodImplOptions.NoInlining)] get { return true; } } public static NWDIO.DataStreamDVR DVR { [MethodImpl(MethodImplOptions.NoInlining)] get { return null; } }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetCamera(string cameraName) { return true; } [MethodImpl(MethodImplOptions.NoInlining)] private static NetworkCamera FindNetworkCameraById(Guid serviceID) { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static NetworkCamera FindNetworkCameraByName(string cameraName) { return null; } [MethodImpl(MethodImplOptions.NoInlining)] private static bool IsNetworkCamera(string cameraName) { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetActiveCamera() { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetCapturedImageData() { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PackageRecordedStreams() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Record(string zipName) { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Playback(string zipName) { }

        /// <summary>
        /// The type initializer runs once before any static member is used. If it throws, every
        /// later use of CameraService fails with TypeInitializationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static CameraService()
        {
            // The DVR is built once for the whole process with five stream names, "SLR", "Kinect",
            // "Webcam", "PiRaw" and "Scanner". Because the field is static readonly, every session
            // records into and replays from this same instance, and it cannot be replaced after
            // the type initializer runs.
            _dataStreamDvr = new DataStreamDVR(new List<string> { "SLR", "Kinect", "Webcam", "PiRaw", "Scanner" });
            // Created empty here; the network camera list fills only when cameras are loaded,
            // found or added.
            NetworkCameraList = new List<NetworkCamera>();
            _subscribers = new List<OperationContext>();
            // A single process-wide Mutex guards capture. A Mutex is owned by the thread that
            // acquired it, so it must be released on that same thread; it must not be handed
            // across threads or asynchronous continuations.
            CaptureLock = new Mutex();
            // SDKVersion starts at 1317. InitializeCanonControl takes a version argument whose
            // default is -1, so this static value is the one every session sees unless something
            // reassigns it.
            SDKVersion = 1317;
            // The file name and status text start as empty strings rather than null, so readers of
            // them get a string without first checking for null.
            _fileName = "";
            _statusString = "";
            // The status time starts at the moment the type initializer runs, so the first status
            // has a timestamp from service start-up rather than DateTime.MinValue.
            _statusTime = DateTime.Now;
        }

    }

}
