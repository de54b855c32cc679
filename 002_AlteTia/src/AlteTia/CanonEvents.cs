using System;

namespace AlteTia {
	/// <summary>
	/// The delegate types of ICanonControl's events.
	/// </summary>
	public static class CanonEvents {
		// A photo was taken and downloaded to imagePath.
		public delegate void PhotoTakenHandler(IntPtr cameraRef, string imagePath);
		// A Canon operation failed with the SDK's error code.
		public delegate void ErrorHandler(uint errorCode, string errorText);
		// A property of the camera (by its SDK property id) changed.
		public delegate void CameraPropertiesChangedHandler(IntPtr cameraRef, uint propertyId);
		public delegate void CameraListChangedEventHandler();
	}
}
