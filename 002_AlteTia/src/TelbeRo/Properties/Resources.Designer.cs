using System.Runtime.CompilerServices;

namespace TelbeRo.Properties
{
	internal static class Resources
	{
		public static string PortSeparator;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static Resources()
		{
			PortSeparator = " on port ";
		}
	}
}
