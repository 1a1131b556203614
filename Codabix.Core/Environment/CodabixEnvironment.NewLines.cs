namespace Codabix.Environment;

public static partial class CodabixEnvironment
{
    /// <summary>
    /// The line endings a text stream can use.
    /// </summary>
    public static class NewLines
    {
        public const string CarriageReturn = "\r";

        public const string Newline = "\n";

        public const string CarriageReturnNewline = "\r\n";
    }
}
