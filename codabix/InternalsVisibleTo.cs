using System.Runtime.CompilerServices;

// the tests run the program through HostConsole.Run
[assembly: InternalsVisibleTo("Codabix.Tests")]
