using System.Runtime.CompilerServices;

namespace PelleVio.Properties
{
	internal static class Resources
	{
		public static string CorruptedSettingsMessage;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static Resources()
		{
			CorruptedSettingsMessage = "Your settings have become corrupted";
		}
	}
}
