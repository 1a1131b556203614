using System.Reflection;

[assembly: AssemblyTitle("Codabix Automatically Subscribe Plugin")]
[assembly: AssemblyVersion("1.10.0.0")]
[assembly: AssemblyFileVersion("1.10.0.0")]
[assembly: AssemblyBuildInfo("2025-01-30T15:55:14.7097620Z", 136, "dVG92Nk0LhlCvmE0YONX0Q==")]
