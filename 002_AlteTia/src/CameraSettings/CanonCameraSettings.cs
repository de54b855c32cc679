/*
 * Presents one connected camera, reached through ICanonControl and a device handle, as
 * string-valued settings. Each getter reads a raw 32-bit code from the camera and turns it into a
 * label through a code-to-label table or a decoding helper. Each setter goes the other way, either
 * through a label-to-code map built from the values the camera currently allows or through a
 * reverse lookup in a name table. The constructor fills the name tables, subscribes to
 * property-change events and calls Refresh. Refresh reads the product and lens names and rebuilds
 * the allowed-value lists and maps for ISO, aperture, shutter speed, image quality and white
 * balance. Later change events for the same handle rebuild the affected list, so setters for those
 * five settings accept only labels in the latest map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using AlteTia;

namespace CameraSettings
{
	internal class CanonCameraSettings
	{
		/// <summary>
		/// Labels for white-balance codes. WhiteBalanceName returns these strings and
		/// LoadWhiteBalances uses them as map keys, so the WhiteBalance setter needs exactly this
		/// text.
		/// </summary>
		public struct WhiteBalanceModes
		{
			public static readonly string ModePc5Click;

			public static readonly string ModeAuto;

			public static readonly string ModeDaylight;

			public static readonly string ModeCloudy;

			public static readonly string ModeTungsten;

			public static readonly string ModeFluorescent;

			public static readonly string ModeFlash;

			public static readonly string ModeCustom;

			public static readonly string ModeShade;

			public static readonly string ModeColorTemp;

			public static readonly string ModePcSet1;

			public static readonly string ModePcSet2;

			public static readonly string ModePcSet3;

			[MethodImpl(MethodImplOptions.NoInlining)]
			static WhiteBalanceModes()
			{
				ModePc5Click = "PC5 Click coordinates";
				ModeAuto = "Auto";
				ModeDaylight = "Daylight";
				ModeCloudy = "Cloudy";
				ModeTungsten = "Tungsten";
				ModeFluorescent = "Flourescent";
				ModeFlash = "Flash";
				ModeCustom = "Custom";
				ModeShade = "Shade";
				ModeColorTemp = "Color Temp";
				ModePcSet1 = "PCSet1";
				ModePcSet2 = "PCSet2";
				ModePcSet3 = "PCSet3";
			}
		}

		/// <summary>
		/// Compression labels; CompressionName and CompressionCode pair them with codes 2 to 5, and
		/// QualityName places them in quality labels.
		/// </summary>
		public static readonly string QualityFine;

		public static readonly string QualityLossless;

		public static readonly string QualityNormal;

		public static readonly string QualitySuperFine;

		/// <summary>
		/// Format labels copied into ImageFormatNames by InitializeNameTables.
		/// </summary>
		public static readonly string FormatJpeg;

		public static readonly string FormatRaw;

		public static readonly string FormatCrw;

		public static readonly string FormatCr2;

		private AlteTia.ICanonControl canonControl;

		/// <summary>
		/// Every camera call passes this handle, the change-event filter compares against it, and
		/// IsReady treats IntPtr.Zero as not connected.
		/// </summary>
		public IntPtr Handle;

		private string deviceName;

		/// <summary>
		/// Labels of the values the camera currently allows, rebuilt by the Load methods; they stay
		/// null until the first load runs.
		/// </summary>
		private List<string> supportedApertures;

		private List<string> supportedIsoValues;

		private List<string> supportedShutterSpeeds;

		private List<string> supportedImageQualities;

		private List<string> supportedWhiteBalances;

		/// <summary>
		/// Label-to-code maps used by the setters of Aperture, ISO, ShutterSpeed, ImageQuality and
		/// WhiteBalance. A label not in the map makes the indexer throw KeyNotFoundException, and a
		/// map that is still null throws NullReferenceException.
		/// </summary>
		private Dictionary<string, int> apertureMap;

		private Dictionary<string, int> isoMap;

		private Dictionary<string, int> shutterSpeedMap;

		private Dictionary<string, int> imageQualityMap;

		private Dictionary<string, int> whiteBalanceMap;

		/// <summary>
		/// Code-to-label tables filled by InitializeNameTables; being public fields, callers can
		/// replace them and so change what Name returns.
		/// </summary>
		public Dictionary<uint, string> ShutterSpeedNames;

		public Dictionary<uint, string> IsoNames;

		public Dictionary<uint, string> ApertureNames;

		/// <summary>
		/// Set by UpdateProperty from the lens-name property and returned by GetLensName.
		/// </summary>
		private string lensName;

		public Dictionary<uint, string> ImageFormatNames;

		/// <summary>
		/// Keyed by int rather than uint, so AEMode looks codes up directly instead of going
		/// through Name.
		/// </summary>
		private Dictionary<int, string> aeModeNames;

		private Dictionary<uint, string> afModeNames;

		private Dictionary<uint, string> colorSpaceNames;

		private Dictionary<uint, string> pictureStyleNames;

		/// <summary>
		/// Reads and writes the camera clock through the DateTime overloads of GetCameraSetting and
		/// SetCameraSetting.
		/// </summary>
		public DateTime DateTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				var value = default(DateTime);
				canonControl.GetCameraSetting(Handle, PropDateTime, ref value);
				return value;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				canonControl.SetCameraSetting(Handle, PropDateTime, value);
			}
		}

		/// <summary>
		/// The getter turns the raw code into a label with Name, so 0x20 reads as "2.8" and an
		/// unlisted code as null. The setter goes the other way through apertureMap, so it accepts
		/// only currently allowed labels.
		/// </summary>
		public string Aperture
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Name(ApertureNames, GetPropertyValue(PropAv));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropAv, apertureMap[value]);
			}
		}

		/// <summary>
		/// Same pattern with IsoNames and isoMap: 0x48 reads as "100" and 0x00 as "Auto".
		/// </summary>
		public string ISO
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Name(IsoNames, GetPropertyValue(PropISOSpeed));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropISOSpeed, isoMap[value]);
			}
		}

		/// <summary>
		/// Same pattern with ShutterSpeedNames and shutterSpeedMap; for example, 0x70 reads as
		/// "1/125".
		/// </summary>
		public string ShutterSpeed
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Name(ShutterSpeedNames, GetPropertyValue(PropTv));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropTv, shutterSpeedMap[value]);
			}
		}

		public string SerialNumber
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return canonControl.GetSerialNumber(Handle);
			}
		}

		/// <summary>
		/// The getter decodes the whole quality code with QualityName. The setter accepts only
		/// labels that this decoding produced for codes the camera last reported as allowed.
		/// </summary>
		public string ImageQuality
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return QualityName(GetPropertyValue(PropImageQuality));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropImageQuality, imageQualityMap[value]);
			}
		}

		public string AEMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// There is no setter, and codes absent from aeModeNames, such as 16, give null.
				return aeModeNames.TryGetValue(GetPropertyValue(PropAEMode), out var name) ? name : null;
			}
		}

		/// <summary>
		/// AF mode, color space and picture style have no allowed-value map. Their setters look the
		/// label up in the name table with Code, which throws InvalidOperationException when no
		/// entry carries that label.
		/// </summary>
		public string AFMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Name(afModeNames, GetPropertyValue(PropAFMode));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropAFMode, Code(afModeNames, value));
			}
		}

		public string ColorSpace
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Name(colorSpaceNames, GetPropertyValue(PropColorSpace));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropColorSpace, Code(colorSpaceNames, value));
			}
		}

		public string PictureStyle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return Name(pictureStyleNames, GetPropertyValue(PropPictureStyle));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropPictureStyle, Code(pictureStyleNames, value));
			}
		}

		/// <summary>
		/// Sharpness, contrast, saturation and tone travel as decimal strings. The getter formats
		/// the signed code, and the setter uses int.Parse, which throws FormatException on text
		/// such as "high".
		/// </summary>
		public string Sharpness
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return GetPropertyValue(PropSharpness).ToString();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropSharpness, int.Parse(value));
			}
		}

		public string Contrast
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return GetPropertyValue(PropContrast).ToString();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropContrast, int.Parse(value));
			}
		}

		public string Saturation
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return GetPropertyValue(PropColorSaturation).ToString();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropColorSaturation, int.Parse(value));
			}
		}

		public string ColorTone
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return GetPropertyValue(PropColorTone).ToString();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetPropertyValue(PropColorTone, int.Parse(value));
			}
		}

		public string ImageFormat
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Bits 20 to 23 of the quality code hold the first image's format; for 0x0013FF0F
				// that nibble is 1, which gives JPEG.
				return Name(ImageFormatNames, (GetPropertyValue(PropImageQuality) >> 20) & 0xF);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Reads the current quality, clears bits 20 to 23 and writes the new format code
				// there, leaving size, compression and the second image as they were. Setting CR2
				// on 0x0013FF0F gives 0x0063FF0F. The read and the write are two separate camera
				// calls.
				SetPropertyValue(PropImageQuality, (GetPropertyValue(PropImageQuality) & ~0x00F00000) | (Code(ImageFormatNames, value) << 20));
			}
		}

		public string Compression
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Bits 16 to 19 hold the first image's compression; 0x0013FF0F gives 3, which is
				// Fine.
				return CompressionName((GetPropertyValue(PropImageQuality) >> 16) & 0xF);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Same read-modify-write on bits 16 to 19: setting Normal on 0x0013FF0F clears it
				// to 0x0010FF0F and ORs in 2 << 16, giving 0x0012FF0F. An unknown label throws
				// ArgumentException from CompressionCode before anything is written.
				SetPropertyValue(PropImageQuality, (GetPropertyValue(PropImageQuality) & ~0x000F0000) | (CompressionCode(value) << 16));
			}
		}

		/// <summary>
		/// WBShiftAB is element 0 of the white-balance shift array and WBShiftGM is element 1, each
		/// read and written on its own.
		/// </summary>
		public int WBShiftAB
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				var value = 0;
				canonControl.GetCameraSetting(Handle, PropWhiteBalanceShift, 0, ref value);
				return value;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				canonControl.SetCameraSetting(Handle, PropWhiteBalanceShift, 0, value);
			}
		}

		public int WBShiftGM
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				var value = 0;
				canonControl.GetCameraSetting(Handle, PropWhiteBalanceShift, 1, ref value);
				return value;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				canonControl.SetCameraSetting(Handle, PropWhiteBalanceShift, 1, value);
			}
		}

		/// <summary>
		/// Runs before any instance exists, so the format labels are already set when
		/// InitializeNameTables copies them into ImageFormatNames.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static CanonCameraSettings()
		{
			QualityFine = "Fine";
			QualityLossless = "Lossless";
			QualityNormal = "Normal";
			QualitySuperFine = "SuperFine";
			FormatJpeg = "JPEG";
			FormatRaw = "RAW";
			FormatCrw = "CRW";
			FormatCr2 = "CR2";
		}

		/// <summary>
		/// Copies the control's ConnectedCamera handle once; a later change of ConnectedCamera does
		/// not move this object to another camera.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CanonCameraSettings(AlteTia.ICanonControl control)
			: this(control, control.ConnectedCamera)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CanonCameraSettings(AlteTia.ICanonControl control, IntPtr handle)
		{
			canonControl = control;
			Handle = handle;
			// The tables must exist before Refresh, because the Load methods decode codes through
			// them.
			InitializeNameTables();
			// The camera reports each property that changes; the lists and names follow it.
			control.CameraPropertiesChangedEvent += (cameraRef, propertyId) =>
			{
				// Compares against the Handle field as it is when the event arrives, so events for
				// other cameras on the same control are ignored.
				if (cameraRef == Handle)
				{
					HandlePropertyChange((int)propertyId);
				}
			};
			// If the control is not ready here, the maps stay null until a later Refresh or change
			// event fills them.
			Refresh();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDeviceName()
		{
			return deviceName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetDeviceName(string value)
		{
			deviceName = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			// Each property used here is a fresh camera query, and FormatValue prints "-" for any
			// null or empty result.
			return $"{FormatValue(deviceName)} {FormatValue(SerialNumber)}: ISO {FormatValue(ISO)}, Av {FormatValue(Aperture)}, Tv {FormatValue(ShutterSpeed)}, {FormatValue(ImageQuality)}, {FormatValue(WhiteBalance)}";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedApertures()
		{
			return supportedApertures;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedApertures(List<string> value)
		{
			supportedApertures = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedIsoValues()
		{
			return supportedIsoValues;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedIsoValues(List<string> value)
		{
			supportedIsoValues = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedShutterSpeeds()
		{
			return supportedShutterSpeeds;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedShutterSpeeds(List<string> value)
		{
			supportedShutterSpeeds = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedImageQualities()
		{
			return supportedImageQualities;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedImageQualities(List<string> value)
		{
			supportedImageQualities = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedWhiteBalances()
		{
			return supportedWhiteBalances;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedWhiteBalances(List<string> value)
		{
			supportedWhiteBalances = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetApertureMap()
		{
			return apertureMap;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetApertureMap(Dictionary<string, int> value)
		{
			apertureMap = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetIsoMap()
		{
			return isoMap;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetIsoMap(Dictionary<string, int> value)
		{
			isoMap = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetShutterSpeedMap()
		{
			return shutterSpeedMap;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetShutterSpeedMap(Dictionary<string, int> value)
		{
			shutterSpeedMap = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetImageQualityMap()
		{
			return imageQualityMap;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetImageQualityMap(Dictionary<string, int> value)
		{
			imageQualityMap = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetWhiteBalanceMap()
		{
			return whiteBalanceMap;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetWhiteBalanceMap(Dictionary<string, int> value)
		{
			whiteBalanceMap = value;
		}

		/// <summary>
		/// Called from the constructor, so each instance builds its own tables, and all decoding
		/// depends on them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeNameTables()
		{
			// Canon SDK codes: ISO (kEdsPropID_ISOSpeed), Av, Tv in third stops, image formats, AE and AF modes,
			// color spaces and picture styles.
			IsoNames = new Dictionary<uint, string>
			{
				{ 0x00, "Auto" }, { 0x48, "100" }, { 0x4b, "125" }, { 0x4d, "160" }, { 0x50, "200" }, { 0x53, "250" },
				{ 0x55, "320" }, { 0x58, "400" }, { 0x5b, "500" }, { 0x5d, "640" }, { 0x60, "800" }, { 0x63, "1000" },
				{ 0x65, "1250" }, { 0x68, "1600" }, { 0x6b, "2000" }, { 0x6d, "2500" }, { 0x70, "3200" }, { 0x73, "4000" },
				{ 0x75, "5000" }, { 0x78, "6400" }, { 0x80, "12800" }, { 0x88, "25600" }
			};
			ApertureNames = new Dictionary<uint, string>
			{
				{ 0x10, "1.4" }, { 0x13, "1.6" }, { 0x15, "1.8" }, { 0x18, "2" }, { 0x1b, "2.2" }, { 0x1d, "2.5" },
				{ 0x20, "2.8" }, { 0x23, "3.2" }, { 0x25, "3.5" }, { 0x28, "4" }, { 0x2b, "4.5" }, { 0x2d, "5" },
				{ 0x30, "5.6" }, { 0x33, "6.3" }, { 0x35, "7.1" }, { 0x38, "8" }, { 0x3b, "9" }, { 0x3d, "10" },
				{ 0x40, "11" }, { 0x43, "13" }, { 0x45, "14" }, { 0x48, "16" }, { 0x4b, "18" }, { 0x4d, "20" }, { 0x50, "22" }
			};
			ShutterSpeedNames = new Dictionary<uint, string>
			{
				{ 0x0c, "Bulb" }, { 0x10, "30\"" }, { 0x18, "15\"" }, { 0x20, "8\"" }, { 0x28, "4\"" }, { 0x30, "2\"" },
				{ 0x38, "1\"" }, { 0x40, "0\"5" }, { 0x48, "1/4" }, { 0x50, "1/8" }, { 0x58, "1/15" }, { 0x60, "1/30" },
				{ 0x63, "1/40" }, { 0x65, "1/50" }, { 0x68, "1/60" }, { 0x6b, "1/80" }, { 0x6d, "1/100" }, { 0x70, "1/125" },
				{ 0x73, "1/160" }, { 0x75, "1/200" }, { 0x78, "1/250" }, { 0x7b, "1/320" }, { 0x7d, "1/400" }, { 0x80, "1/500" },
				{ 0x83, "1/640" }, { 0x85, "1/800" }, { 0x88, "1/1000" }, { 0x90, "1/2000" }, { 0x98, "1/4000" }, { 0xa0, "1/8000" }
			};
			// These codes are the format nibble that ImageFormat and QualityName extract.
			ImageFormatNames = new Dictionary<uint, string> { { 1, FormatJpeg }, { 2, FormatCrw }, { 4, FormatRaw }, { 6, FormatCr2 } };
			aeModeNames = new Dictionary<int, string>
			{
				{ 0, "Program" }, { 1, "Tv" }, { 2, "Av" }, { 3, "Manual" }, { 4, "Bulb" }, { 5, "A-DEP" }, { 6, "DEP" },
				{ 7, "Custom" }, { 8, "Lock" }, { 9, "Green" }, { 10, "Night Portrait" }, { 11, "Sports" }, { 12, "Portrait" },
				{ 13, "Landscape" }, { 14, "Close-up" }, { 15, "Flash Off" }, { 19, "Creative Auto" }, { 22, "Scene Intelligent Auto" }
			};
			afModeNames = new Dictionary<uint, string> { { 0, "One-Shot AF" }, { 1, "AI Servo AF" }, { 2, "AI Focus AF" }, { 3, "Manual Focus" } };
			colorSpaceNames = new Dictionary<uint, string> { { 1, "sRGB" }, { 2, "Adobe RGB" } };
			pictureStyleNames = new Dictionary<uint, string>
			{
				{ 0x81, "Standard" }, { 0x82, "Portrait" }, { 0x83, "Landscape" }, { 0x84, "Neutral" }, { 0x85, "Faithful" },
				{ 0x86, "Monochrome" }, { 0x87, "Auto" }, { 0x21, "User Def. 1" }, { 0x22, "User Def. 2" }, { 0x23, "User Def. 3" }
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string FormatValue(string value)
		{
			return string.IsNullOrEmpty(value) ? "-" : value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetLensName()
		{
			return lensName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetLensName(string value)
		{
			lensName = value;
		}

		/// <summary>
		/// Gate for Refresh and for change events: it needs a control that is not disposed and a
		/// nonzero handle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsReady()
		{
			return canonControl != null && !canonControl.Disposed && Handle != IntPtr.Zero;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Refresh()
		{
			if (!IsReady())
			{
				return;
			}

			// Two ids are text read into fields; the other five rebuild an allowed-value list, in
			// this fixed order.
			foreach (var propertyId in new[] { PropProductName, PropLensName, PropISOSpeed, PropAv, PropTv, PropImageQuality, PropWhiteBalance })
			{
				UpdateProperty(propertyId);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadApertures()
		{
			// Stores the map and its keys together, so the supported list and the setter map stay
			// in step.
			var map = LoadMap(PropAv, code => Name(ApertureNames, code));
			SetApertureMap(map);
			SetSupportedApertures(map.Keys.ToList());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadIsoValues()
		{
			var map = LoadMap(PropISOSpeed, code => Name(IsoNames, code));
			SetIsoMap(map);
			SetSupportedIsoValues(map.Keys.ToList());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadShutterSpeeds()
		{
			var map = LoadMap(PropTv, code => Name(ShutterSpeedNames, code));
			SetShutterSpeedMap(map);
			SetSupportedShutterSpeeds(map.Keys.ToList());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadImageQualities()
		{
			// Image quality and white balance decode through QualityName and WhiteBalanceName
			// instead of a name table.
			var map = LoadMap(PropImageQuality, QualityName);
			SetImageQualityMap(map);
			SetSupportedImageQualities(map.Keys.ToList());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadWhiteBalances()
		{
			var map = LoadMap(PropWhiteBalance, WhiteBalanceName);
			SetWhiteBalanceMap(map);
			SetSupportedWhiteBalances(map.Keys.ToList());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetPropertyValue(int propertyId)
		{
			// The value is read as uint and cast to int, so 0xFFFFFFFF becomes -1, which
			// WhiteBalanceName maps to ModePc5Click.
			uint value = 0;
			canonControl.GetCameraSetting(Handle, (uint)propertyId, ref value);
			return (int)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetPropertyDataSize(int propertyId)
		{
			// A string's size is its length plus one terminator byte, read live from the camera.
			// The time value takes 24 bytes, the shift array 8 bytes for its two elements, and any
			// other id 4 bytes.
			switch (propertyId)
			{
				case PropProductName:
				case PropBodyIDEx:
				case PropLensName:
					var text = string.Empty;
					canonControl.GetCameraSetting(Handle, (uint)propertyId, ref text);
					return text.Length + 1;
				case PropDateTime:
					return 24;
				case PropWhiteBalanceShift:
					return 8;
				default:
					return 4;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetPropertyDataType(int propertyId)
		{
			// Canon SDK data types: String 2, UInt32 9, Time 23, Int32_Array 33.
			switch (propertyId)
			{
				case PropProductName:
				case PropBodyIDEx:
				case PropLensName:
					return 2;
				case PropDateTime:
					return 23;
				case PropWhiteBalanceShift:
					return 33;
				default:
					return 9;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetPropertyValue(int propertyId, int value)
		{
			// Casting to uint keeps the bit pattern, so -1 goes back to the camera as 0xFFFFFFFF.
			canonControl.SetCameraSetting(Handle, (uint)propertyId, (uint)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandlePropertyChange(int propertyId)
		{
			// Drops events once the control is disposed or the handle is zero.
			if (IsReady())
			{
				UpdateProperty(propertyId);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RequestPropertyDescription(int propertyId)
		{
			// Only the five properties with allowed-value lists reload; other ids, such as
			// PropDateTime, change nothing here.
			switch (propertyId)
			{
				case PropAv:
					LoadApertures();
					break;
				case PropISOSpeed:
					LoadIsoValues();
					break;
				case PropTv:
					LoadShutterSpeeds();
					break;
				case PropImageQuality:
					LoadImageQualities();
					break;
				case PropWhiteBalance:
					LoadWhiteBalances();
					break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateProperty(int propertyId)
		{
			// Product and lens names arrive as strings and are stored; every other id falls
			// through to RequestPropertyDescription.
			var text = string.Empty;
			switch (propertyId)
			{
				case PropProductName:
					canonControl.GetCameraSetting(Handle, PropProductName, ref text);
					SetDeviceName(text);
					break;
				case PropLensName:
					canonControl.GetCameraSetting(Handle, PropLensName, ref text);
					SetLensName(text);
					break;
				default:
					RequestPropertyDescription(propertyId);
					break;
			}
		}

		public string WhiteBalance
		{
			get
			{
				// Decoded by WhiteBalanceName, so codes -1 to 12 other than 7 have labels and any
				// other code gives null.
				return WhiteBalanceName(GetPropertyValue(PropWhiteBalance));
			}
			set
			{
				SetPropertyValue(PropWhiteBalance, whiteBalanceMap[value]);
			}
		}

		// Canon SDK property ids.
		private const int PropProductName = 0x002, PropDateTime = 0x006, PropBodyIDEx = 0x015, PropImageQuality = 0x100,
			PropWhiteBalance = 0x106, PropWhiteBalanceShift = 0x108, PropContrast = 0x109, PropColorSaturation = 0x10a,
			PropColorTone = 0x10b, PropSharpness = 0x10c, PropColorSpace = 0x10d, PropPictureStyle = 0x114,
			PropAEMode = 0x400, PropISOSpeed = 0x402, PropAFMode = 0x404, PropAv = 0x405, PropTv = 0x406, PropLensName = 0x40d;

		/// <summary>
		/// Casts the signed code back to uint, so a code read as negative still finds its entry; an
		/// absent code gives null.
		/// </summary>
		private static string Name(Dictionary<uint, string> names, int code)
		{
			return names.TryGetValue((uint)code, out var name) ? name : null;
		}

		private static int Code(Dictionary<uint, string> names, string name)
		{
			// Takes the first pair whose label matches; if none matches, First throws
			// InvalidOperationException.
			return (int)names.First(pair => pair.Value == name).Key;
		}

		private static string WhiteBalanceName(int code)
		{
			switch (code)
			{
				case -1: return WhiteBalanceModes.ModePc5Click;
				case 0: return WhiteBalanceModes.ModeAuto;
				case 1: return WhiteBalanceModes.ModeDaylight;
				case 2: return WhiteBalanceModes.ModeCloudy;
				case 3: return WhiteBalanceModes.ModeTungsten;
				case 4: return WhiteBalanceModes.ModeFluorescent;
				case 5: return WhiteBalanceModes.ModeFlash;
				case 6: return WhiteBalanceModes.ModeCustom;
				case 8: return WhiteBalanceModes.ModeShade;
				case 9: return WhiteBalanceModes.ModeColorTemp;
				case 10: return WhiteBalanceModes.ModePcSet1;
				case 11: return WhiteBalanceModes.ModePcSet2;
				case 12: return WhiteBalanceModes.ModePcSet3;
				default: return null;
			}
		}

		private static string CompressionName(int code)
		{
			// Codes 2 to 5 map to Normal, Fine, Lossless and SuperFine; any other code, including
			// 0, gives null.
			return code == 2 ? QualityNormal : code == 3 ? QualityFine : code == 4 ? QualityLossless : code == 5 ? QualitySuperFine : null;
		}

		private static int CompressionCode(string name)
		{
			// Exact, case-sensitive inverse of CompressionName.
			return name == QualityNormal ? 2 : name == QualityFine ? 3 : name == QualityLossless ? 4 : name == QualitySuperFine ? 5 : throw new ArgumentException(name);
		}

		/// <summary>
		/// An image quality code holds the first image in its upper half and the second (0xff0f: none) in its lower
		/// half, each as size (0 large, 1 middle, 2 small), format and compression, for example "L JPEG Fine".
		/// </summary>
		private string QualityName(int code)
		{
			// Decodes a 16-bit part: the bits above 8 select the size (0 is L, 1 is M, anything
			// else S), bits 4 to 7 the format and bits 0 to 3 the compression. An unknown format
			// or compression prints as an empty field.
			string Part(int part) => $"{(part >> 8 == 0 ? "L" : part >> 8 == 1 ? "M" : "S")} {Name(ImageFormatNames, part >> 4 & 0xF)} {CompressionName(part & 0xF)}";
			// Rebuilds the upper half as a 16-bit part; for 0x0013FF0F it is 0x0013, which gives
			// "L JPEG Fine".
			var first = Part((code >> 24 & 0xFF) << 8 | (code >> 16 & 0xFF));
			// For 0x00640013 the lower half is not 0xFF0F, so the result is "L CR2 Lossless + L
			// JPEG Fine".
			return (code & 0xFFFF) == 0xFF0F ? first : first + " + " + Part(code & 0xFFFF);
		}

		/// <summary>Maps the label of each value that the camera allows now to its code.</summary>
		private Dictionary<string, int> LoadMap(int propertyId, Func<int, string> name)
		{
			var map = new Dictionary<string, int>();
			// A nonzero result leaves the map empty, which empties the supported list and makes
			// every setter lookup on it throw.
			if (canonControl.GetCameraPropertyDesc(Handle, (uint)propertyId, out var codes) == 0)
			{
				foreach (var code in codes)
				{
					var label = name(code);
					// Codes without a label are dropped. When two codes share a label, the first
					// one is kept and is the code the setter writes.
					if (label != null && !map.ContainsKey(label))
					{
						map[label] = code;
					}
				}
			}
			return map;
		}
	}
}
