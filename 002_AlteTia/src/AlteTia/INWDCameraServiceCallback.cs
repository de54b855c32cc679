using System.ServiceModel;

namespace AlteTia {
	/// <summary>
	/// Client side of the duplex contract; all callbacks but PingClient are one-way, so the service
	/// does not wait for the client to handle them and gets no error back from them.
	/// </summary>
	public interface INWDCameraServiceCallback {
		// Whenever the camera is disconnected.
		[OperationContract(IsOneWay = true)]
		void CameraDisconnected();
		// Camera has been connected. 
		[OperationContract(IsOneWay = true)]
		void CameraConnected();

		// Network cameras have been found.
		[OperationContract(IsOneWay = true)]
		void NetworkCamerasFound(string cameras);
		// Whenever the current camera has changed
		[OperationContract(IsOneWay = true)]
		void ActiveCameraChanged(string camera);
		// Whenever the camera settings have been changed
		[OperationContract(IsOneWay = true)]
		void CameraSettingsChanged();
		/// <summary>
		/// Sent whenever a shot has been taken.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ShotTaken(bool manualShot);

		// Sent whenever the image capture has been cancelled.
		[OperationContract(IsOneWay = true)]
		void CancelImageCapture();

		// A log event from the server that can be passed to the client for presentation. 
		[OperationContract(IsOneWay = true)]
		void LogServerEvent(string serverLogItem);

		/// <summary>
		/// Not one-way, so the service blocks until the client answers or the call times out; a
		/// client that cannot be reached shows up here as a fault, not as false.
		/// </summary>
		[OperationContract(IsOneWay = false)]
		bool PingClient();
	}
}
