namespace GalviNia {
	// Defines the supported camera types.
	public enum CameraTypes {
		// Invalid camera type. The camera type can not yet be determined.
		Invalid = 0,
		/// <summary>
		/// Values are explicit so a stored or transmitted number keeps meaning the same camera type
		/// when members are added or reordered.
		/// </summary>
		Canon = 1,
		Webcam = 2,
		PiRaw = 3,
		IPCam = 4,
		Scanner = 5,
		Basler = 6
	}
}
