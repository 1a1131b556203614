namespace Codabix.Plugin
{
  /// <summary>
  /// The strings of this assembly behind their ids (the texts stand in the second copy of the worker, Codabix.Plugin/CodabixBasicChannelWorker.cs).
  /// </summary>
  internal static class StringResources
  {
    internal static string em(int id) => id switch {
      -130866910 => "<",
      -130866886 => ">",
      -130866863 => "(",
      -130866842 => "): ",
      _ => throw new System.ArgumentOutOfRangeException(nameof(id)),
    };
  }
}
