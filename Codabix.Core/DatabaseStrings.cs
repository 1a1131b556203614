namespace Codabix
{
    /// <summary>
    /// Names and descriptions of the legacy user types <see cref="CodabixTypes.Password"/> and
    /// <see cref="CodabixTypes.PasswordBlob"/>.
    /// </summary>
    internal static class DatabaseStrings
    {
        internal const string CommonPassword = "Password";

        internal const string CommonPasswordDescription = "A password; its value is stored encrypted.";

        internal const string CommonPasswordBinary = "PasswordBinary";

        internal const string CommonPasswordBinaryDescription = "Binary password data; its value is stored encrypted.";
    }
}
