// the tests drive the channel's file sync (CsvFileServerSync and its storages) directly: a channel runs only with a licence volume
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Codabix.Tests")]
