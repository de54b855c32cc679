using System.Reflection;

[assembly: AssemblyVersion("2025.10.13.0")]
[assembly: AssemblyFileVersion("2025.10.13.0")]
[assembly: AssemblyInformationalVersion("2025.10.13+11.Branch.master.Sha.9112063ab6fb3038d98d0c25ebc0b48e0d494287")]
