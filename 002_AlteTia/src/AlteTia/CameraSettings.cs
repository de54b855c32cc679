using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalviNia;

namespace AlteTia {
	/// <summary>
	/// The active camera and its current values, as GetSettings returns them and as they are saved per camera.
	/// </summary>
	[DataContract]
	public class CameraSettings {
		[DataMember] public string CameraName { get; set; }
		[DataMember] public CameraTypes CameraType { get; set; }
		[DataMember] public string ISO { get; set; }
		[DataMember] public string Aperture { get; set; }
		[DataMember] public string ShutterSpeed { get; set; }
		[DataMember] public string ImageQuality { get; set; }
		[DataMember] public string WhiteBalance { get; set; }
		[DataMember] public int WBShiftAB { get; set; }
		[DataMember] public int WBShiftGM { get; set; }
		[DataMember] public DateTime DateTime { get; set; }
	}

	/// <summary>
	/// The values that SetISO, SetAperture, SetShutterSpeed, SetImageQuality and SetWhiteBalance accept.
	/// </summary>
	[DataContract]
	public class CameraAvailableSettings {
		[DataMember] public List<string> ISO { get; set; }
		[DataMember] public List<string> Apertures { get; set; }
		[DataMember] public List<string> ShutterSpeeds { get; set; }
		[DataMember] public List<string> ImageQualities { get; set; }
		[DataMember] public List<string> WhiteBalances { get; set; }
	}
}
