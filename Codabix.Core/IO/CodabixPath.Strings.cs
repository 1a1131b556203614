namespace Codabix.IO
{
    public static partial class CodabixPath
    {
        /// <summary>
        /// String table of <see cref="CodabixPath"/>: the file names that are reserved and not valid on their own.
        /// </summary>
        private static string bug(int id) => id switch
        {
            527 => ".",
            528 => "..",
            _ => throw new ArgumentOutOfRangeException(nameof(id), id, null),
        };
    }
}
