namespace Codabix.IO
{
    public partial class CodabixFileWatcher
    {
        /// <summary>
        /// String table of <see cref="CodabixFileWatcher"/>.
        /// </summary>
        private static string bug(int id) => id switch
        {
            243 => "waitInterval",
            531 => "An error occurred ",
            _ => throw new ArgumentOutOfRangeException(nameof(id), id, null),
        };
    }
}
