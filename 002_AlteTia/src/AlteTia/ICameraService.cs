using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace AlteTia {
	/// <summary>
	/// SessionMode.Allowed lets bindings without sessions host the contract too, but callbacks
	/// through INWDCameraServiceCallback need a duplex binding, which keeps a session per client
	/// channel.
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.Allowed, CallbackContract = typeof(INWDCameraServiceCallback))]
	public interface ICameraService {
		/// <summary>
		/// Called when a client wants to receive camera and shot information back. Look at the Callback mechanism in WCF to find out more about callbacks. 
		/// It is basically a way for the service to interact with the client similar as you would do with an event.
		/// </summary>
		[OperationContract]
		bool ClientConnect();

		/// <summary>
		/// Counterpart of ClientConnect; a client that disconnects without calling it leaves its
		/// callback channel registered until a call on that channel fails.
		/// </summary>
		[OperationContract]
		bool ClientDisconnect();

		/// <summary>
		/// Gets the identifier of the service. This identifier can be used to uniquely identify the service.
		/// </summary>
		/// <returns>Returns the unique identifier (<see cref="System.Guid"/>) of the service.</returns>
		[OperationContract]
		Guid GetServiceID();

		/// <summary>
		/// Called by the Client to make sure our connection is still up. We can use this function
		/// as a heartbeat to check the status of the current camera.
		/// </summary>
		/// <returns>Returns <c>true</c> when the service can be reached, otherwise <c>false</c> if there is no
		/// connection</returns>
		[OperationContract]
		bool PingService();

		/// <summary>
		/// Returns a human readable string that represents the current status of the service.
		/// </summary>
		/// <returns>A human readable string that represents the current status of the service.</returns>
		[OperationContract]
		string GetStatus();

		/// <summary>
		/// Switches depth capture on or off for later shots, separately from TakeDepthCapture,
		/// which takes a single high resolution depth shot.
		/// </summary>
		[OperationContract]
		bool CaptureDepthInfo(bool enabled);

		/// <summary>
		/// Takes a photo with the current camera.
		/// </summary>
		/// <param name="raw">Pass in the type of photo (RAW or Normal) that you would like to take.</param>
		[OperationContract]
		bool TakePhoto(bool raw);

		/// <summary>
		/// Take high resolution photo with depth capture
		/// </summary>
		/// <returns>returns true if photo taken</returns>
		[OperationContract]
		bool TakeDepthCapture();

		/// <summary>
		/// Gets image data captured and serialized from the CameraService. 
		/// </summary>
		/// <returns>Returns captured image data, or null if no image was available</returns>
		[OperationContract]
		byte[] GetCapturedImageData();

		/// <summary>
		/// Retrieves a list of all available cameras. The list is a list of a string that represents the friendly (humanreadable) name of the camera.
		/// </summary>
		/// <returns><see cref="List{String}"/> of camera names</returns>
		[OperationContract]
		List<string> GetCameras();

		/// <summary>
		/// Sets the currently active camera. The camera string can be retrieved by a call to <see cref="GetCameras"/>.
		/// </summary>
		/// <param name="camera">The name of the camera to make active.</param>
		/// <returns>Set to <c>true</c> when successful, false when not.</returns>
		[OperationContract]
		bool SetCamera(string camera);

		/// <summary>
		/// Gets the current active camera. The camera string is a string that represents the friendly (humanreadable) name of the camera.
		/// </summary>
		/// <returns>The name of the currently active camera</returns>
		[OperationContract]
		string GetActiveCamera();

		/// <summary>
		/// Finds network-based cameras. 
		/// </summary>
		/// <returns>Set to <c>true</c> when successful, <c>false</c> when not.</returns>
		[OperationContract]
		bool FindNetworkCameras();

		/// <summary>
		/// Adds a network camera manually.
		/// </summary>
		[OperationContract]
		bool AddNetworkCamera(string camera);

		/// <summary>
		/// Forgets a network camera.
		/// </summary>
		/// <param name="camera">Pass in the name of the camera to forget.</param>
		/// <returns>Set to <c>true</c> when successful, <c>false</c> when not.</returns>
		[OperationContract]
		bool RemoveNetworkCamera(string camera);

		/// <summary>
		/// Gets the settings of the current camera.
		/// Returns a <see cref="CameraSettings" /> class that represents the values for ISO, Av, Tv and WhiteBalance.
		/// </summary>
		[OperationContract]
		CameraSettings GetSettings();

		/// <summary>
		/// Returns the values each setting may take; the strings passed to SetISO, SetAperture,
		/// SetShutterSpeed, SetImageQuality and SetWhiteBalance are meant to come from this list.
		/// </summary>
		[OperationContract]
		CameraAvailableSettings GetAvailableSettings();

		/// <summary>
		/// Sets the new ISO value.
		/// </summary>
		/// <param name="iso">Pass in the iso value (ex: ISO_400) from the drop down of available ISO values.</param>
		/// <returns>True on success, false when not.</returns>
		[OperationContract]
		bool SetISO(string iso);

		/// <summary>
		/// Sets the new aperature value.
		/// </summary>
		/// <param name="aperture">Pass in the aperture value (ex: Av_7_1) from the dropdown menu.</param>
		[OperationContract]
		bool SetAperture(string aperture);

		/// <summary>
		/// Sets the new shutter speed value.
		/// </summary>
		[OperationContract]
		bool SetShutterSpeed(string shutterSpeed);

		/// <summary>
		/// Sets the image quality of the camera.
		/// </summary>
		[OperationContract]
		bool SetImageQuality(string imageQuality);

		/// <summary>
		/// Sets the new white balance value.
		/// </summary>
		/// <param name="whiteBalance">Pass in the white balance value (ex: WhiteBalance_Shade) from the dropdown menu.</param>
		[OperationContract]
		bool SetWhiteBalance(string whiteBalance);

		/// <summary>
		/// Shifts the white balance along the amber/blue and green/magenta axes.
		/// </summary>
		[OperationContract]
		bool SetWBShift(int ab, int gm);

		/// <summary>
		/// Sets Date time.
		/// </summary>
		/// <param name="dateTime">The date time to set the camera to</param>
		/// <returns>true on success, false if otherwise</returns>
		[OperationContract]
		bool SetDateTime(DateTime dateTime);
	}
}
