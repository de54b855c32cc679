using System;
using System.Runtime.Serialization;

namespace AlteTia {
	/// <summary>
	/// A camera served by another CameraService on the network. Name, address and service id are saved;
	/// Service is the open connection to it, whose events are not passed on.
	/// </summary>
	[DataContract]
	public class NetworkCamera : INWDCameraServiceCallback {
		[DataMember] public string Name { get; set; }
		[DataMember] public string Address { get; set; }
		[DataMember] public Guid ServiceID { get; set; }
		public ICameraService Service { get; set; }

		public void CameraDisconnected() { }
		public void CameraConnected() { }
		public void NetworkCamerasFound(string cameras) { }
		public void ActiveCameraChanged(string camera) { }
		public void CameraSettingsChanged() { }
		public void ShotTaken(bool manualShot) { }
		public void CancelImageCapture() { }
		public void LogServerEvent(string serverLogItem) { }
		public bool PingClient() { return true; }
	}
}
