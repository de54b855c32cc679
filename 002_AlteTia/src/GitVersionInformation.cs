using System.Runtime.CompilerServices;

[CompilerGenerated]
[System.CodeDom.Compiler.GeneratedCode("GitVersion", "6.0.0.0")]
internal static class GitVersionInformation
{
	public static string Major;

	public static string Minor;

	public static string Patch;

	public static string PreReleaseTag;

	public static string PreReleaseTagWithDash;

	public static string PreReleaseLabel;

	public static string PreReleaseNumber;

	public static string WeightedPreReleaseNumber;

	public static string BuildMetaData;

	public static string BuildMetaDataPadded;

	public static string FullBuildMetaData;

	public static string MajorMinorPatch;

	public static string SemVer;

	public static string LegacySemVer;

	public static string LegacySemVerPadded;

	public static string AssemblySemVer;

	public static string AssemblySemFileVer;

	public static string FullSemVer;

	public static string InformationalVersion;

	public static string BranchName;

	public static string Sha;

	public static string ShortSha;

	public static string NuGetVersionV2;

	public static string NuGetVersion;

	public static string NuGetPreReleaseTagV2;

	public static string NuGetPreReleaseTag;

	public static string VersionSourceSha;

	public static string CommitsSinceVersionSource;

	public static string CommitsSinceVersionSourcePadded;

	public static string CommitDate;

	[MethodImpl(MethodImplOptions.NoInlining)]
	static GitVersionInformation()
	{
		Major = "2025";
		Minor = "10";
		Patch = "13";
		PreReleaseTag = "";
		PreReleaseTagWithDash = "";
		PreReleaseLabel = "";
		PreReleaseNumber = "";
		WeightedPreReleaseNumber = "60000";
		BuildMetaData = "11";
		BuildMetaDataPadded = "0011";
		FullBuildMetaData = "11.Branch.master.Sha.9112063ab6fb3038d98d0c25ebc0b48e0d494287";
		MajorMinorPatch = "2025.10.13";
		SemVer = "2025.10.13";
		LegacySemVer = "2025.10.13";
		LegacySemVerPadded = "2025.10.13";
		AssemblySemVer = "2025.10.13.0";
		AssemblySemFileVer = "2025.10.13.0";
		FullSemVer = "2025.10.13+11";
		InformationalVersion = "2025.10.13+11.Branch.master.Sha.9112063ab6fb3038d98d0c25ebc0b48e0d494287";
		BranchName = "master";
		Sha = "9112063ab6fb3038d98d0c25ebc0b48e0d494287";
		ShortSha = "9112063";
		NuGetVersionV2 = "2025.10.13";
		NuGetVersion = "2025.10.13";
		NuGetPreReleaseTagV2 = "";
		NuGetPreReleaseTag = "";
		VersionSourceSha = "c9934f97e35569b5548c737148aeac66df1b0785";
		CommitsSinceVersionSource = "11";
		CommitsSinceVersionSourcePadded = "0011";
		CommitDate = "2026-03-20";
	}
}
