using System;
using System.Collections.Generic;

namespace AlteTia {
	/// <summary>
	/// Wraps a Canon SDK session; cameras are addressed by native IntPtr references, and these stay
	/// valid only while the SDK is initialized and the component is not disposed.
	/// </summary>
	public interface ICanonControl {
		// An option which determines if AutoConnect is turned on or off.
		bool AutoConnect { get; set; }
		// Gets fired whenever a photo has been taken
		event CanonEvents.PhotoTakenHandler PhotoTakenEvent;
		// Gets invoked whenever any of the Canon operation errors. 
		event CanonEvents.ErrorHandler ErrorEvent;
		
		// Fired whenever a camera property (like ISO, Av, Tv, etc) has changed
		event CanonEvents.CameraPropertiesChangedHandler CameraPropertiesChangedEvent;
		// Raised when the list of cameras has changed.
		event CanonEvents.CameraListChangedEventHandler OnCameraListChanged;

		// The text of the last error. 
		string ErrorText { get; }

		// Determines whether the SDK has been initialized.
		bool Initialized { get; }

		// Dispatches whatever action we need. 
		void Dispatch(Action method);

		// Performs a ping on the camera. 
		void PingCamera();
		
		// Determines whether the component has been disposed.
		bool Disposed { get; }

		// The currently connected camera. 
		IntPtr ConnectedCamera { get; set; }

		// Reads the serial number off of the current camera. 
		string GetSerialNumber(IntPtr cameraRef);

		/// <summary>
		/// Learns the available values of a camera property.
		/// </summary>
		/// <param name="cameraRef">the camera reference</param>
		/// <param name="canonPropID">Camera property to get desc for</param>
		/// <param name="propDesc">The property desc</param>
		uint GetCameraPropertyDesc(IntPtr cameraRef, uint canonPropID, out int[] propDesc);

		/// <summary>
		/// Gets a specific camera's setting given the camera reference. 
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="cameraRef">The camera instance</param>
		/// <param name="canonPropID">The canon property fetch</param>
		/// <param name="property">The property to set the value to</param>
		uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, ref T property);
		/// <summary>
		/// These overloads take the property by value, so no read result can come back through this
		/// parameter, only the uint status code.
		/// </summary>
		uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, uint property);
		/// <summary>
		/// canonPropIDAdditional selects a sub-entry of properties that hold several values under
		/// one property ID.
		/// </summary>
		uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, int canonPropIDAdditional, uint property);
		/// <summary>
		/// Same as the ref overload above, with an additional index for properties that hold
		/// several values.
		/// </summary>
		uint GetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, int canonPropIDAdditional, ref T property);
		
		/// <summary>
		/// Set a specific camera's setting given the camera reference. 
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="cameraRef">The camera instance</param>
		/// <param name="canonPropID">The canon property to set</param>
		/// <param name="value">The value to set</param>
		uint SetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, T value);
		/// <summary>
		/// Writes one sub-entry of a property with several values; the uint return is the SDK
		/// status code, not a boolean.
		/// </summary>
		uint SetCameraSetting<T>(IntPtr cameraRef, uint canonPropID, int canonPropIDAdditional, T value);

		// Gets the description of a Canon D/SLR given the camera reference. 
		string GetCameraDescription(IntPtr cameraRef);

		/// <summary>
		/// A list of camera refs that can be used to fetch info about the current connected cameras.
		/// </summary>
		List<IntPtr> ConnectedCameraRefs { get; set; }

		// Rebuilds the list of cameras after an error.
		void RebuildCameraListAfterError();

		// The last image path downloaded.
		string LastDownloadedImage { get; set; }

		// Returns a value indicating whether the photo has finished downloading.
		bool PhotoDone { get; }
		
		// Takes a photo with the current camera. 
		bool TakePhoto();

		/// <summary>
		/// Combines TakePhoto with waiting for the download, so the caller gets the stored image
		/// path, the same value LastDownloadedImage holds afterwards.
		/// </summary>
		string TakePhotoAndDownloadImage();
	}
}
