/*
 * Runs a WCF camera service that lets clients pick a camera, change its settings, take shots and
 * fetch the image bytes. The camera can be a Canon camera driven through CanonControl, a
 * DirectShow video input device, or another instance of this service reached over the network.
 * Each client session gets its own instance, but the active camera, its settings, the last
 * captured image, the subscriber list and the network camera list are static and shared by every
 * session. Clients register through ClientConnect, and every status change, shot and settings
 * change then goes to each registered callback channel through NotifyAllClients. A five-second
 * timer pings those clients and drops any that do not answer. Local shots go through
 * CaptureImageStream, which either replays a recorded frame or takes a live one and records it;
 * camera settings and the network camera list are saved as XML files.
 */
namespace AlteTia
{
    using global::CameraSettings;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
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
    /// PerSession gives each client session its own instance, so _disposed belongs to one session
    /// while the static fields are shared by all of them. ConcurrencyMode.Multiple lets calls run
    /// at the same time, which is why the subscriber and network camera lists are locked and local
    /// captures take CaptureLock.
    /// </summary>
    [ServiceBehavior(AutomaticSessionShutdown = false, InstanceContextMode=InstanceContextMode.PerSession, ConcurrencyMode=ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public sealed class CameraService : ICameraService, IDisposable
    {
        /// <summary>
        /// GetServiceID returns this value, and AddNetworkCamera refuses an endpoint that reports
        /// the same ID, so the service cannot add itself as a network camera.
        /// </summary>
        public static Guid ServiceID;
        /// <summary>
        /// Created in the static constructor with five stream names; every stream name passed to
        /// AddFrame or NextFrame in this class must be one of them.
        /// </summary>
        private static readonly DataStreamDVR _dataStreamDvr;
        /// <summary>
        /// Every access in this class locks on the list itself. Entries are matched by Name (host,
        /// separator and port) or by ServiceID.
        /// </summary>
        public static List<NetworkCamera> NetworkCameraList;
        /// <summary>
        /// Holds the operation contexts of sessions that called ClientConnect, with at most one per
        /// session ID. It is locked on itself, and entries whose channel is no longer Opened are
        /// pruned.
        /// </summary>
        private static List<OperationContext> _subscribers;
        private static string ScancodeSet2;
        /// <summary>
        /// Serializes local captures so that concurrent TakePhoto and TakeDepthCapture calls cannot
        /// interleave the RAW quality switch or the reads of DVR frames. A Mutex is owned by a
        /// thread, so WaitOne and ReleaseMutex stay on the same thread inside try/finally.
        /// </summary>
        private static Mutex CaptureLock;
        /// <summary>
        /// Null until InitializeCanonControl runs and again after DestroyCanonControl, so callers
        /// use null checks or EnsureCamera.
        /// </summary>
        private static ICanonControl CanonControl;
        /// <summary>
        /// Non-null only while a Canon camera is the active camera; SetCamera creates it and
        /// ReleaseCamera clears it.
        /// </summary>
        private static CanonCameraSettings CanonSettings;
        /// <summary>
        /// The SDK version that InitializeCanonControl passes to CanonControl when it is called
        /// without a version.
        /// </summary>
        public static int SDKVersion;
        /// <summary>
        /// Shares its backing field with Record; PackageRecordedStreams writes the recording to
        /// this path.
        /// </summary>
        public static string DVRTarget
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        private bool _disposed;
        private static bool _enableRecord;
        private static string _fileName;
        private static Timer _statusTimer;
        private static CameraSettings _cameraSettings;
        private bool _piRawHDREnabled;
        private bool _piRawFlashHDREnabled;
        /// <summary>
        /// Set when a Canon camera becomes active and cleared by ReleaseCamera; the status timer
        /// pings the camera only while it is set.
        /// </summary>
        private static bool _pingCamera;
        /// <summary>
        /// Together with _statusTime, this holds the latest UpdateStatus message for GetStatus.
        /// </summary>
        private static string _statusString;
        private static DateTime _statusTime;
        /// <summary>
        /// Holds the bytes of the last shot or depth frame from any session. A failed capture
        /// leaves the previous bytes in place.
        /// </summary>
        private static byte[] _capturedImage;
        /// <summary>
        /// Set while the service itself takes a shot, so that the camera's PhotoTakenEvent for it is not taken for
        /// a manual shot.
        /// </summary>
        private static bool _capturing;
        /// <summary>
        /// Set by CaptureDepthInfo for all sessions at once; while it is true, each successful
        /// local TakePhoto also pulls a depth frame.
        /// </summary>
        private static bool _captureDepth;

        /// <summary>
        /// Passes through to the DVR; in Playback mode, captures read recorded frames instead of
        /// using a camera.
        /// </summary>
        public static NWDIO.DataStreamDVR.OperatingModes OperatingMode
        {
            get { return _dataStreamDvr.OperatingMode; }
            set { _dataStreamDvr.OperatingMode = value; }
        }

        private static string DataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlteTia");

        /// <summary>
        /// A session does not receive callbacks until it calls ClientConnect.
        /// </summary>
        public CameraService()
        {
            LogInfo("Client session opened");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool Disposed
        {
            get { return _disposed; }
        }

        /// <summary>
        /// Guarded by _disposed, so a second call does nothing. The prune removes every subscriber
        /// whose channel is not Opened, not only this session's.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (disposing)
            {
                // The session has ended; its callback channel is closed now.
                PruneSubscribers();
            }
        }

        /// <summary>
        /// Matches on session ID, so a repeated ClientConnect from the same session does not add a
        /// second entry.
        /// </summary>
        private static void AddSubscriber(OperationContext context)
        {
            lock (_subscribers)
            {
                if (!_subscribers.Any(subscriber => GetSessionId(subscriber) == GetSessionId(context)))
                {
                    _subscribers.Add(context);
                }
            }
        }

        private static void RemoveSubscriber(OperationContext context)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(subscriber => GetSessionId(subscriber) == GetSessionId(context));
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can loop and call out to clients without
        /// holding the lock while a callback blocks or throws.
        /// </summary>
        private static List<OperationContext> Subscribers()
        {
            lock (_subscribers)
            {
                return _subscribers.ToList();
            }
        }

        /// <summary>
        /// Sends to one session only if that session is still subscribed; if it is not, nothing is
        /// sent.
        /// </summary>
        private static void NotifySession(string sessionId, Action<INWDCameraServiceCallback> notify)
        {
            var subscriber = Subscribers().FirstOrDefault(context => GetSessionId(context) == sessionId);
            if (subscriber != null)
            {
                RunSafely(() => notify(subscriber.GetCallbackChannel<INWDCameraServiceCallback>()));
            }
        }

        /// <summary>
        /// Each callback runs through RunSafely, so a client that throws does not stop the others.
        /// The prune afterwards drops channels that have closed in the meantime.
        /// </summary>
        private static void NotifyAllClients(Action<INWDCameraServiceCallback> notify)
        {
            foreach (var subscriber in Subscribers())
            {
                RunSafely(() => notify(subscriber.GetCallbackChannel<INWDCameraServiceCallback>()));
            }

            PruneSubscribers();
        }

        /// <summary>
        /// Swallows every exception and logs only its message, so callers cannot tell from here
        /// whether the action failed.
        /// </summary>
        private static void RunSafely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                LogError(e.Message);
            }
        }

        public static void PingCamera()
        {
            CanonControl?.PingCamera();
        }

        /// <summary>
        /// The camera is released before the control is disposed, so ConnectedCamera is reset while
        /// the control is still usable. The cast means Dispose runs only if the implementation is
        /// IDisposable.
        /// </summary>
        public static void DestroyCanonControl()
        {
            ReleaseCamera();
            (CanonControl as IDisposable)?.Dispose();
            CanonControl = null;
        }

        /// <summary>
        /// A version of -1 means SDKVersion. The three handlers connect camera events to the shared
        /// state: manual shots, errors that stop the camera, and changes to the camera list.
        /// </summary>
        public static void InitializeCanonControl(int version = -1)
        {
            CanonControl = new global::AlteTia.CanonControl(version == -1 ? SDKVersion : version);
            CanonControl.PhotoTakenEvent += (cameraRef, imagePath) =>
            {
                // A shot that the service did not ask for was taken on the camera itself.
                if (!_capturing)
                {
                    // The file is read on the event's thread. ShotTaken(true) marks a shot made on
                    // the camera itself, while ReportCaptureResult sends false for a shot the
                    // service took.
                    _capturedImage = File.ReadAllBytes(imagePath);
                    NotifyAllClients(client => client.ShotTaken(true));
                }
            };
            CanonControl.ErrorEvent += (errorCode, errorText) =>
            {
                LogError($"Canon error 0x{errorCode:x}: {errorText}");
                // Forgets the active camera, asks the control to rebuild its camera list, and
                // reports a disconnect if a camera was active.
                StopCamera(true);
            };
            CanonControl.OnCameraListChanged += () => UpdateStatus("Camera list changed");
        }

        private static void LogError(string message)
        {
            Log.Error(message);
        }

        private static void ReportCameraConnect(string cameraName, bool success)
        {
            UpdateStatus(success ? $"Camera connected: {cameraName}" : $"Camera disconnected: {cameraName}");
            NotifyAllClients(client =>
            {
                if (success)
                {
                    client.CameraConnected();
                }
                else
                {
                    client.CameraDisconnected();
                }
            });
        }

        /// <summary>
        /// Clears only the Canon side of the active camera; _cameraSettings is left for StopCamera
        /// or SetCamera to handle.
        /// </summary>
        private static void ReleaseCamera()
        {
            _pingCamera = false;
            CanonSettings = null;
            if (CanonControl != null)
            {
                CanonControl.ConnectedCamera = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Stopping the camera here does not rebuild the camera list. When disposing, the status
        /// timer is also stopped and any recording is written out.
        /// </summary>
        internal static void ShutdownCamera(bool disposing)
        {
            StopCamera(false);
            if (disposing)
            {
                _statusTimer?.Dispose();
                _statusTimer = null;
                PackageRecordedStreams();
            }
        }

        private static void LogInfo(string message)
        {
            Log.Information(message);
        }

        /// <summary>
        /// Stores the message and its time for GetStatus, then logs it and broadcasts it to every
        /// subscriber.
        /// </summary>
        private static void UpdateStatus(string value)
        {
            _statusString = value;
            _statusTime = DateTime.Now;
            LogInfo(value);
            NotifyAllClients(client => client.LogServerEvent(value));
        }

        /// <summary>
        /// ActiveCameraChanged is sent only on success; a failure is reported only as a status
        /// message.
        /// </summary>
        private static void ReportCameraChange(string cameraName, bool success)
        {
            UpdateStatus(success ? $"Active camera: {cameraName}" : $"Camera not available: {cameraName}");
            if (success)
            {
                NotifyAllClients(client => client.ActiveCameraChanged(cameraName));
            }
        }

        private static void StopCamera(bool restart)
        {
            // The name is read before _cameraSettings is cleared so the disconnect can still be
            // reported. If no camera was active, nothing is reported.
            var cameraName = _cameraSettings?.CameraName;
            ReleaseCamera();
            _cameraSettings = null;
            if (restart)
            {
                CanonControl?.RebuildCameraListAfterError();
            }
            if (cameraName != null)
            {
                ReportCameraConnect(cameraName, false);
            }
        }

        /// <summary>
        /// On success clients get ShotTaken(false) and can fetch the bytes; on failure they get
        /// CancelImageCapture.
        /// </summary>
        private static void ReportCaptureResult(bool success)
        {
            UpdateStatus(success ? "Shot taken" : "Shot failed");
            NotifyAllClients(client =>
            {
                if (success)
                {
                    client.ShotTaken(false);
                }
                else
                {
                    client.CancelImageCapture();
                }
            });
        }

        /// <summary>
        /// Created only once: the first tick comes 5000 ms after the first ClientConnect and then
        /// repeats every 5000 ms. After ShutdownCamera disposes it, the next ClientConnect creates
        /// it again.
        /// </summary>
        private static void StartStatusTimer()
        {
            if (_statusTimer == null)
            {
                _statusTimer = new Timer(StatusTimerTick, null, 5000, 5000);
            }
        }

        /// <summary>
        /// Runs on a timer thread. answered stays false when PingClient throws or returns false;
        /// aborting that channel moves it out of Opened, so the prune that follows removes it.
        /// </summary>
        private static void StatusTimerTick(object state)
        {
            foreach (var subscriber in Subscribers())
            {
                var answered = false;
                RunSafely(() => answered = subscriber.GetCallbackChannel<INWDCameraServiceCallback>().PingClient());
                if (!answered)
                {
                    subscriber.Channel.Abort();
                }
            }

            PruneSubscribers();
            if (_pingCamera)
            {
                PingCamera();
            }
        }

        /// <summary>The number of connected clients.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Status()
        {
            return Subscribers().Count;
        }

        /// <summary>
        /// With keepConnections, any subscriber not in that list is removed too; the callers in
        /// this class pass none, so only channels that are not Opened are dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PruneSubscribers(List<OperationContext> keepConnections = null)
        {
            lock (_subscribers)
            {
                _subscribers.RemoveAll(subscriber => subscriber.Channel.State != CommunicationState.Opened
                    || (keepConnections != null && !keepConnections.Contains(subscriber)));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ClientConnect()
        {
            // Registers this session for callbacks and makes sure the status timer is running.
            AddSubscriber(OperationContext.Current);
            StartStatusTimer();
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ClientDisconnect()
        {
            // The session is told before it is removed, because NotifySession only finds sessions
            // that are still subscribed.
            NotifySession(GetSessionId(OperationContext.Current), client => client.CameraDisconnected());
            RemoveSubscriber(OperationContext.Current);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Guid GetServiceID()
        {
            return ServiceID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CaptureDepthInfo(bool enabled)
        {
            // The flag is shared, so it changes depth capture for every session.
            _captureDepth = enabled;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TakePhoto(bool raw)
        {
            // A network camera is found only when the active camera's name matches an entry in
            // NetworkCameraList.
            var networkCamera = _cameraSettings == null ? null : FindNetworkCameraByName(_cameraSettings.CameraName);
            if (networkCamera != null)
            {
                // The remote service takes the shot and its bytes are then fetched. This path
                // takes no CaptureLock and records nothing to the local DVR.
                var taken = ConnectNetworkCamera(networkCamera) && networkCamera.Service.TakePhoto(raw);
                _capturedImage = taken ? networkCamera.Service.GetCapturedImageData() : _capturedImage;
                ReportCaptureResult(taken);
                return taken;
            }

            // With no active camera this returns false without reporting a result to clients.
            if (_cameraSettings == null)
            {
                return false;
            }

            MemoryStream image;
            CaptureLock.WaitOne();
            try
            {
                // A RAW shot switches the Canon camera to a RAW image quality for that shot alone.
                var quality = raw && EnsureCamera() ? CanonSettings.ImageQuality : null;
                var rawQuality = quality == null ? null
                    : CanonSettings.GetSupportedImageQualities().FirstOrDefault(label => !label.Contains(CanonCameraSettings.FormatJpeg));
                if (rawQuality != null)
                {
                    CanonSettings.ImageQuality = rawQuality;
                }
                // A RAW request that finds no RAW quality yields no image and is reported as a
                // failed shot. This also happens for a webcam and in playback mode.
                image = raw && rawQuality == null ? null : CaptureImageStream();
                if (rawQuality != null)
                {
                    // The quality from before the shot is restored while CaptureLock is still
                    // held, so no other capture sees the RAW setting.
                    CanonSettings.ImageQuality = quality;
                }
                // With depth capture on, each shot takes its depth frame too, which keeps a played back
                // "Kinect" stream in step with the images.
                if (image != null && _captureDepth)
                {
                    CaptureDepthStream();
                }
            }
            finally
            {
                CaptureLock.ReleaseMutex();
            }

            if (image != null)
            {
                // The bytes are copied after the mutex is released; the stream is not used again.
                _capturedImage = image.ToArray();
            }
            ReportCaptureResult(image != null);
            return image != null;
        }

        /// <summary>
        /// Depth data exists only in playback mode, so outside it this always reports a failed
        /// shot. A depth frame replaces _capturedImage, so GetCapturedImageData then returns depth
        /// bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TakeDepthCapture()
        {
            MemoryStream depth;
            CaptureLock.WaitOne();
            try
            {
                depth = CaptureDepthStream();
            }
            finally
            {
                CaptureLock.ReleaseMutex();
            }

            if (depth != null)
            {
                _capturedImage = depth.ToArray();
            }
            ReportCaptureResult(depth != null);
            return depth != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PingService() { return true; }

        /// <summary>
        /// For cameras other than Canon, this returns the stored object itself. For Canon, it reads
        /// the live values from the camera and takes the name and type from _cameraSettings, which
        /// must not be null.
        /// </summary>
        private static CameraSettings GetCurrentSettings()
        {
            if (CanonSettings == null)
            {
                return _cameraSettings;
            }

            return new CameraSettings
            {
                CameraName = _cameraSettings.CameraName,
                CameraType = _cameraSettings.CameraType,
                ISO = CanonSettings.ISO,
                Aperture = CanonSettings.Aperture,
                ShutterSpeed = CanonSettings.ShutterSpeed,
                ImageQuality = CanonSettings.ImageQuality,
                WhiteBalance = CanonSettings.WhiteBalance,
                WBShiftAB = CanonSettings.WBShiftAB,
                WBShiftGM = CanonSettings.WBShiftGM,
                DateTime = CanonSettings.DateTime,
            };
        }

        private static CameraSettings LoadSettings(string cameraName)
        {
            // A missing or unreadable file gives a default that carries only the name.
            return Load<CameraSettings>(GetCameraKey(cameraName)) ?? new CameraSettings { CameraName = cameraName };
        }

        private static void SaveSettings()
        {
            // Requires an active camera, because it reads _cameraSettings.CameraName.
            Save(GetCameraKey(_cameraSettings.CameraName), _cameraSettings);
        }

        private static string GetSessionId(OperationContext clientContext)
        {
            // Uses the context's session ID and falls back to the channel's session ID when that
            // is null.
            return clientContext.SessionId ?? clientContext.Channel.SessionId;
        }

        private static string GetCameraKey(string cameraName)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Replaces each character that is not allowed in a file name with '_', so the name
            // "A/B" gives "Camera A_B.xml".
            return "Camera " + new string(cameraName.Select(c => invalid.Contains(c) ? '_' : c).ToArray()) + ".xml";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSettings GetSettings()
        {
            // Returns null when no camera is active.
            return _cameraSettings == null ? null : GetCurrentSettings();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraAvailableSettings GetAvailableSettings()
        {
            // Lists of allowed values exist only for an active Canon camera; for other cameras
            // this returns null.
            if (!EnsureCamera())
            {
                return null;
            }

            return new CameraAvailableSettings
            {
                ISO = CanonSettings.GetSupportedIsoValues(),
                Apertures = CanonSettings.GetSupportedApertures(),
                ShutterSpeeds = CanonSettings.GetSupportedShutterSpeeds(),
                ImageQualities = CanonSettings.GetSupportedImageQualities(),
                WhiteBalances = CanonSettings.GetSupportedWhiteBalances(),
            };
        }

        private static bool EnsureCamera()
        {
            return CanonSettings != null && CanonControl != null && !CanonControl.Disposed;
        }

        /// <summary>
        /// Changes a setting of the active Canon camera; a change that the camera took is saved for that camera and
        /// told to the clients.
        /// </summary>
        private static bool ChangeSetting(Func<bool> change)
        {
            // The change lambda runs only after EnsureCamera passes, so the setters below can use
            // CanonSettings without a null check.
            if (!EnsureCamera() || !change())
            {
                return false;
            }

            // The values are read back from the camera before saving, so the file and the clients
            // get what the camera actually holds.
            _cameraSettings = GetCurrentSettings();
            SaveSettings();
            NotifyAllClients(client => client.CameraSettingsChanged());
            return true;
        }

        /// <summary>Sets a value from the camera's list of allowed values; true when the camera took it.</summary>
        private static bool ChangeTo(List<string> supported, string value, Action<string> set, Func<string> get)
        {
            // A null value or one missing from the camera's list is refused before the camera is
            // touched.
            if (value == null || !supported.Contains(value))
            {
                return false;
            }

            set(value);
            // Reading the value back makes the result false when the camera did not apply it.
            return get() == value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetISO(string iso)
        {
            // Each of these setters follows the same path: check the value against the camera's
            // list, set it, read it back, then save and broadcast through ChangeSetting.
            return ChangeSetting(() => ChangeTo(CanonSettings.GetSupportedIsoValues(), iso, value => CanonSettings.ISO = value, () => CanonSettings.ISO));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetAperture(string aperture)
        {
            return ChangeSetting(() => ChangeTo(CanonSettings.GetSupportedApertures(), aperture, value => CanonSettings.Aperture = value, () => CanonSettings.Aperture));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetShutterSpeed(string shutterSpeed)
        {
            return ChangeSetting(() => ChangeTo(CanonSettings.GetSupportedShutterSpeeds(), shutterSpeed, value => CanonSettings.ShutterSpeed = value, () => CanonSettings.ShutterSpeed));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetImageQuality(string imageQuality)
        {
            return ChangeSetting(() => ChangeTo(CanonSettings.GetSupportedImageQualities(), imageQuality, value => CanonSettings.ImageQuality = value, () => CanonSettings.ImageQuality));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetWhiteBalance(string whiteBalance)
        {
            return ChangeSetting(() => ChangeTo(CanonSettings.GetSupportedWhiteBalances(), whiteBalance, value => CanonSettings.WhiteBalance = value, () => CanonSettings.WhiteBalance));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetWBShift(int ab, int gm)
        {
            // The shift values are not checked against a list; the change succeeds only if both
            // read back unchanged.
            return ChangeSetting(() =>
            {
                CanonSettings.WBShiftAB = ab;
                CanonSettings.WBShiftGM = gm;
                return CanonSettings.WBShiftAB == ab && CanonSettings.WBShiftGM == gm;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetDateTime(DateTime dateTime)
        {
            // The change succeeds only if the camera's date and time read back exactly equal to
            // the value sent.
            return ChangeSetting(() =>
            {
                CanonSettings.DateTime = dateTime;
                return CanonSettings.DateTime == dateTime;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetStatus()
        {
            // The format is year-month-day hours:minutes:seconds, then the message. Before any
            // status update, the message is empty and the time is when the class was first used.
            return $"{_statusTime:yyyy-MM-dd HH:mm:ss} {_statusString}";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetCameras()
        {
            // The order is Canon descriptions, then DirectShow device names, then network camera
            // names. These strings are the names that SetCamera accepts.
            var cameras = new List<string>();
            if (CanonControl != null)
            {
                cameras.AddRange(CanonControl.ConnectedCameraRefs.Select(CanonControl.GetCameraDescription));
            }
            cameras.AddRange(DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).Select(device => device.Name));
            lock (NetworkCameraList)
            {
                cameras.AddRange(NetworkCameraList.Select(camera => camera.Name));
            }
            return cameras;
        }

        private static MemoryStream CaptureImageStream()
        {
            // The stream is chosen by camera type. A Canon camera, a network camera or no active
            // camera all map to "SLR".
            var stream = IsWebcam ? "Webcam" : IsPiRaw ? "PiRaw" : IsScanner ? "Scanner" : "SLR";
            byte[] image = null;
            // Playback comes before any live source, so in playback mode every camera type reads
            // the next recorded frame of its stream.
            if (OperatingMode == DataStreamDVR.OperatingModes.Playback)
            {
                image = _dataStreamDvr.NextFrame(stream);
            }
            else if (IsWebcam)
            {
                image = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice)
                    .FirstOrDefault(device => device.Name == _cameraSettings.CameraName)?.CaptureFrame();
            }
            else if (EnsureCamera())
            {
                // While this is set, the PhotoTakenEvent raised for this shot is not treated as a
                // manual shot; the finally clears it even if the download throws.
                _capturing = true;
                try
                {
                    var imagePath = CanonControl.TakePhotoAndDownloadImage();
                    image = imagePath == null ? null : File.ReadAllBytes(imagePath);
                }
                finally
                {
                    _capturing = false;
                }
            }

            if (image == null)
            {
                return null;
            }
            // Playback turns recording off, so replayed frames are never appended to the
            // recording.
            if (_enableRecord)
            {
                _dataStreamDvr.AddFrame(stream, image);
            }
            return new MemoryStream(image);
        }

        /// <summary>
        /// No depth device is attached to this service: depth comes from the "Kinect" stream of a recording that is
        /// played back.
        /// </summary>
        private static MemoryStream CaptureDepthStream()
        {
            // Returns null unless in playback mode and the "Kinect" stream still has a frame.
            var depth = OperatingMode == DataStreamDVR.OperatingModes.Playback ? _dataStreamDvr.NextFrame("Kinect") : null;
            return depth == null ? null : new MemoryStream(depth);
        }

        private bool ConnectNetworkCamera(NetworkCamera camera)
        {
            try
            {
                // An open channel is reused. Otherwise a new duplex channel is built, with the
                // NetworkCamera object receiving the remote service's callbacks.
                if (!(camera.Service is ICommunicationObject channel) || channel.State != CommunicationState.Opened)
                {
                    camera.Service = new DuplexChannelFactory<ICameraService>(new InstanceContext(camera),
                        Program.Binding(), camera.Address).CreateChannel();
                }
                // A remote service with no cameras gets SetCamera(null). Only communication and
                // timeout errors are caught here; any other exception reaches the caller.
                camera.ServiceID = camera.Service.GetServiceID();
                // The other service's own camera answers for it; one is chosen when it has none active.
                if (camera.Service.GetActiveCamera() == null)
                {
                    camera.Service.SetCamera(camera.Service.GetCameras().FirstOrDefault());
                }
                return true;
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                LogError($"Network camera {camera.Name} at {camera.Address}: {e.Message}");
                // Dropping the channel makes the next call build a new one.
                camera.Service = null;
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindNetworkCameras()
        {
            try
            {
                // UDP discovery blocks the caller for about five seconds while it looks for other
                // instances of this service.
                var found = new DiscoveryClient(new UdpDiscoveryEndpoint())
                    .Find(new FindCriteria(typeof(ICameraService)) { Duration = TimeSpan.FromSeconds(5) });
                var added = new List<string>();
                foreach (var endpoint in found.Endpoints)
                {
                    var name = NetworkCameraName(endpoint.Address.Uri);
                    // Endpoints whose name is already known are skipped.
                    if (FindNetworkCameraByName(name) == null && AddNetworkCamera(endpoint.Address.Uri.ToString()))
                    {
                        added.Add(name);
                    }
                }
                // Clients get the added names joined with ", ", or an empty string when none were
                // added.
                NotifyAllClients(client => client.NetworkCamerasFound(string.Join(", ", added)));
                return true;
            }
            catch (Exception e)
            {
                LogError($"Network camera discovery failed: {e.Message}");
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddNetworkCamera(string camera)
        {
            // Only absolute URIs are accepted; anything else returns false without a status
            // message.
            if (!Uri.TryCreate(camera, UriKind.Absolute, out var address))
            {
                return false;
            }

            var networkCamera = new NetworkCamera
            {
                Name = NetworkCameraName(address),
                Address = camera,
            };
            if (!ConnectNetworkCamera(networkCamera) || networkCamera.ServiceID == ServiceID)
            {
                return false;
            }

            lock (NetworkCameraList)
            {
                // Any entry with the same name or the same ServiceID is replaced, so a service
                // reached at a second address keeps only its latest entry.
                NetworkCameraList.RemoveAll(known => known.Name == networkCamera.Name || known.ServiceID == networkCamera.ServiceID);
                NetworkCameraList.Add(networkCamera);
            }
            SaveNetworkCameras();
            UpdateStatus($"Network camera added: {networkCamera.Name}");
            return true;
        }

        /// <summary>A network camera is named after the host and port of its service.</summary>
        private static string NetworkCameraName(Uri address)
        {
            // For example, an address on host H at port 8000 gives H, then the resource separator,
            // then 8000.
            return address.Host + TelbeRo.Properties.Resources.PortSeparator + address.Port;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveNetworkCamera(string camera)
        {
            bool removed;
            lock (NetworkCameraList)
            {
                // Matches the exact name. A camera with that name that is active stays active in
                // _cameraSettings.
                removed = NetworkCameraList.RemoveAll(known => known.Name == camera) > 0;
            }
            if (removed)
            {
                SaveNetworkCameras();
                UpdateStatus($"Network camera removed: {camera}");
            }
            return removed;
        }

        private static void SaveNetworkCameras()
        {
            // The lock keeps the list from changing while it is being serialized.
            lock (NetworkCameraList)
            {
                Save("NetworkCameras.xml", NetworkCameraList);
            }
        }

        internal static void LoadNetworkCameras()
        {
            // Appends to whatever the list already holds; a missing or unreadable file adds
            // nothing.
            var cameras = Load<List<NetworkCamera>>("NetworkCameras.xml");
            lock (NetworkCameraList)
            {
                NetworkCameraList.AddRange(cameras ?? new List<NetworkCamera>());
            }
        }

        private static void Save<T>(string fileName, T value)
        {
            // Creates the folder when needed and overwrites any existing file.
            Directory.CreateDirectory(DataFolder);
            using (var file = File.Create(Path.Combine(DataFolder, fileName)))
            {
                new DataContractSerializer(typeof(T)).WriteObject(file, value);
            }
        }

        /// <summary>
        /// File-not-found and directory-not-found are IOExceptions, so a first run returns null.
        /// Other failures, such as access denied, reach the caller.
        /// </summary>
        private static T Load<T>(string fileName) where T : class
        {
            var path = Path.Combine(DataFolder, fileName);
            try
            {
                using (var file = File.OpenRead(path))
                {
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(file);
                }
            }
            catch (Exception e) when (e is IOException || e is SerializationException)
            {
                return null;
            }
        }

        public static bool IsWebcam
        {
            // These type checks are false when no camera is active.
            get { return _cameraSettings?.CameraType == CameraTypes.Webcam; }
        }

        public static bool IsPiRaw
        {
            get { return _cameraSettings?.CameraType == CameraTypes.PiRaw; }
        }

        public static bool IsScanner
        {
            get { return _cameraSettings?.CameraType == CameraTypes.Scanner; }
        }

        public static NWDIO.DataStreamDVR DVR
        {
            get { return _dataStreamDvr; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetCamera(string cameraName)
        {
            // The name is compared with each connected Canon camera's description; IntPtr.Zero
            // means no Canon match.
            var cameraRef = CanonControl?.ConnectedCameraRefs.FirstOrDefault(camera => CanonControl.GetCameraDescription(camera) == cameraName) ?? IntPtr.Zero;
            // The type is chosen in this order: Canon, DirectShow device, network camera. A name
            // that is both a webcam and a network camera is treated as a webcam.
            var type = cameraRef != IntPtr.Zero ? CameraTypes.Canon
                : DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).Any(device => device.Name == cameraName) ? CameraTypes.Webcam
                : IsNetworkCamera(cameraName) ? CameraTypes.IPCam : CameraTypes.Invalid;
            // On failure the previous camera stays active and only the failure is reported. A
            // network camera must also connect now.
            if (type == CameraTypes.Invalid || (type == CameraTypes.IPCam && !ConnectNetworkCamera(FindNetworkCameraByName(cameraName))))
            {
                ReportCameraChange(cameraName, false);
                return false;
            }

            // From here the previous camera is replaced without a disconnect report. Saved values
            // are used only for a Canon camera.
            ReleaseCamera();
            var saved = LoadSettings(cameraName);
            _cameraSettings = new CameraSettings { CameraName = cameraName, CameraType = type };
            if (type == CameraTypes.Canon)
            {
                CanonControl.ConnectedCamera = cameraRef;
                CanonSettings = new CanonCameraSettings(CanonControl, cameraRef);
                // The values saved for this camera come back.
                ChangeTo(CanonSettings.GetSupportedIsoValues(), saved.ISO, value => CanonSettings.ISO = value, () => CanonSettings.ISO);
                ChangeTo(CanonSettings.GetSupportedApertures(), saved.Aperture, value => CanonSettings.Aperture = value, () => CanonSettings.Aperture);
                ChangeTo(CanonSettings.GetSupportedShutterSpeeds(), saved.ShutterSpeed, value => CanonSettings.ShutterSpeed = value, () => CanonSettings.ShutterSpeed);
                ChangeTo(CanonSettings.GetSupportedImageQualities(), saved.ImageQuality, value => CanonSettings.ImageQuality = value, () => CanonSettings.ImageQuality);
                ChangeTo(CanonSettings.GetSupportedWhiteBalances(), saved.WhiteBalance, value => CanonSettings.WhiteBalance = value, () => CanonSettings.WhiteBalance);
                // The white balance shift is written without a check; the read-back just below
                // records what the camera kept.
                CanonSettings.WBShiftAB = saved.WBShiftAB;
                CanonSettings.WBShiftGM = saved.WBShiftGM;
                _cameraSettings = GetCurrentSettings();
                _pingCamera = true;
                // Only Canon cameras get a connect report and camera pings.
                ReportCameraConnect(cameraName, true);
            }

            ReportCameraChange(cameraName, true);
            return true;
        }

        private static NetworkCamera FindNetworkCameraById(Guid serviceID)
        {
            lock (NetworkCameraList)
            {
                // Returns the first entry with that ServiceID, or null.
                return NetworkCameraList.FirstOrDefault(camera => camera.ServiceID == serviceID);
            }
        }

        private static NetworkCamera FindNetworkCameraByName(string cameraName)
        {
            lock (NetworkCameraList)
            {
                return NetworkCameraList.FirstOrDefault(camera => camera.Name == cameraName);
            }
        }

        private static bool IsNetworkCamera(string cameraName)
        {
            return FindNetworkCameraByName(cameraName) != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetActiveCamera()
        {
            return _cameraSettings?.CameraName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetCapturedImageData()
        {
            // The data is shared by all sessions, so this returns the latest capture of any
            // session, or null before the first one.
            return _capturedImage;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PackageRecordedStreams()
        {
            // Nothing is written unless Record was called; the DVR writes everything to _fileName.
            if (_enableRecord)
            {
                _dataStreamDvr.Save(_fileName);
                LogInfo($"Recorded streams written to {_fileName}");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Record(string zipName)
        {
            // From now on CaptureImageStream adds each live frame to the DVR, until
            // PackageRecordedStreams writes them out.
            _fileName = zipName;
            _enableRecord = true;
            OperatingMode = DataStreamDVR.OperatingModes.Record;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Playback(string zipName)
        {
            // The recording is loaded before the mode changes. Recording is turned off so that
            // replayed frames are not recorded again.
            _dataStreamDvr.Load(zipName);
            _enableRecord = false;
            OperatingMode = DataStreamDVR.OperatingModes.Playback;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static CameraService()
        {
            // These are the only stream names the DVR knows; _fileName starts empty until Record
            // or DVRTarget sets it.
            _dataStreamDvr = new DataStreamDVR(new List<string> { "SLR", "Kinect", "Webcam", "PiRaw", "Scanner" });
            NetworkCameraList = new List<NetworkCamera>();
            _subscribers = new List<OperationContext>();
            CaptureLock = new Mutex();
            SDKVersion = 1317;
            _fileName = "";
            _statusString = "";
            _statusTime = DateTime.Now;
        }

    }

}
