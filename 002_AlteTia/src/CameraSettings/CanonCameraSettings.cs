using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using AlteTia;

namespace CameraSettings
{
	/// <summary>
	/// Settings for one camera. The static label fields are shared by every instance, and the
	/// lists, maps and name tables are per-instance state.
	/// </summary>
	internal class CanonCameraSettings
	{
		/// <summary>
		/// A struct used only as a holder of static labels. No instance data is declared, so
		/// creating one carries nothing.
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

			/// <summary>
			/// The labels are static readonly and set here once, at type initialisation. After that
			/// they cannot be reassigned, so any other text needs a change to this constructor.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			static WhiteBalanceModes()
			{
				ModePc5Click = "PC5 Click coordinates";
				ModeAuto = "Auto";
				ModeDaylight = "Daylight";
				ModeCloudy = "Cloudy";
				ModeTungsten = "Tungsten";
				// This text is kept exactly as it stands. Any code that compares against it must
				// use the same spelling.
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
		/// The quality and format labels are static readonly and set once, in the static
		/// constructor below.
		/// </summary>
		public static readonly string QualityFine;

		public static readonly string QualityLossless;

		public static readonly string QualityNormal;

		public static readonly string QualitySuperFine;

		public static readonly string FormatJpeg;

		public static readonly string FormatRaw;

		public static readonly string FormatCrw;

		public static readonly string FormatCr2;

		private AlteTia.ICanonControl canonControl;

		/// <summary>
		/// A public mutable field, so callers can replace the handle after construction without any
		/// check here.
		/// </summary>
		public IntPtr Handle;

		private string deviceName;

		private List<string> supportedApertures;

		private List<string> supportedIsoValues;

		private List<string> supportedShutterSpeeds;

		private List<string> supportedImageQualities;

		private List<string> supportedWhiteBalances;

		/// <summary>
		/// These maps go from a label to an int. The public name tables further down go the other
		/// way, from a uint code to a label. Keep the two directions in step when entries are
		/// added.
		/// </summary>
		private Dictionary<string, int> apertureMap;

		private Dictionary<string, int> isoMap;

		private Dictionary<string, int> shutterSpeedMap;

		private Dictionary<string, int> imageQualityMap;

		private Dictionary<string, int> whiteBalanceMap;

		public Dictionary<uint, string> ShutterSpeedNames;

		public Dictionary<uint, string> IsoNames;

		public Dictionary<uint, string> ApertureNames;

		private string lensName;

		public Dictionary<uint, string> ImageFormatNames;

		/// <summary>
		/// This table is keyed by int, unlike the other name tables, which use uint. A uint key
		/// must be cast before it can be used for a lookup here.
		/// </summary>
		private Dictionary<int, string> aeModeNames;

		private Dictionary<uint, string> afModeNames;

		private Dictionary<uint, string> colorSpaceNames;

		private Dictionary<uint, string> pictureStyleNames;

		public DateTime DateTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return default(DateTime);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string Aperture
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string ISO
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string ShutterSpeed
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string SerialNumber
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
		}

		public string ImageQuality
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string AEMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
		}

		public string AFMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string ColorSpace
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string PictureStyle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string Sharpness
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string Contrast
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string Saturation
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string ColorTone
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string ImageFormat
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public string Compression
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		/// <summary>
		/// The white-balance shifts are signed ints, so negative values can be held as well as
		/// positive ones.
		/// </summary>
		public int WBShiftAB
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return 0;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		public int WBShiftGM
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return 0;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		/// <summary>
		/// This runs once, before the first use of any static member of this class. Nested
		/// WhiteBalanceModes has its own static constructor and initialises separately.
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

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CanonCameraSettings(AlteTia.ICanonControl control)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CanonCameraSettings(AlteTia.ICanonControl control, IntPtr handle)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDeviceName()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetDeviceName(string value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedApertures()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedApertures(List<string> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedIsoValues()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedIsoValues(List<string> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedShutterSpeeds()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedShutterSpeeds(List<string> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedImageQualities()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedImageQualities(List<string> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetSupportedWhiteBalances()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetSupportedWhiteBalances(List<string> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetApertureMap()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetApertureMap(Dictionary<string, int> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetIsoMap()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetIsoMap(Dictionary<string, int> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetShutterSpeedMap()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetShutterSpeedMap(Dictionary<string, int> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetImageQualityMap()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetImageQualityMap(Dictionary<string, int> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<string, int> GetWhiteBalanceMap()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetWhiteBalanceMap(Dictionary<string, int> value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeNameTables()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string FormatValue(string value)
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetLensName()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetLensName(string value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsReady()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Refresh()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadApertures()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadIsoValues()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadShutterSpeeds()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadImageQualities()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadWhiteBalances()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetPropertyValue(int propertyId)
		{
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetPropertyDataSize(int propertyId)
		{
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int GetPropertyDataType(int propertyId)
		{
			return 0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetPropertyValue(int propertyId, int value)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandlePropertyChange(int propertyId)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RequestPropertyDescription(int propertyId)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateProperty(int propertyId)
		{
		}
	}
}
