using Codabix.Configuration;
using Codabix.Security;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Codabix.IO
{
    /// <summary>
    /// Provides various path-related utilities
    /// </summary>
    public static partial class CodabixPath
    {
        #region Variables (private)
        /// <summary>
        /// <see cref="Path.GetInvalidFileNameChars"/> but sorted, so searching is faster
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly char[] invalidFileNameChars;
        #endregion

        #region Constructors (static)
        static CodabixPath()
        {
            invalidFileNameChars = Path.GetInvalidFileNameChars();
            Array.Sort(invalidFileNameChars);
        }
        #endregion

        #region Functions (static only)
        /// <summary>
        /// Checks whether the current context allows read access to the provided path via the <see cref="CodabixAccessSecurity"/>
        /// </summary>
        /// <param name="path">The path  to verify</param>
        /// <returns>The access context that must be kept alive until you don't need access anymore</returns>
        public static CodabixFileAccessContext VerifyReadAccess(string path)
        {
            return CodabixProjectSettings.Instance.AccessSecurity.GetAccessContext(path, true, false);
        }

        /// <summary>
        /// Checks whether the current context allows write access to the provided path via the <see cref="CodabixAccessSecurity"/>
        /// </summary>
        /// <param name="path">The path  to verify</param>
        /// <returns>The access context that must be kept alive until you don't need access anymore</returns>
        public static CodabixFileAccessContext VerifyWriteAccess(string path)
        {
            return CodabixProjectSettings.Instance.AccessSecurity.GetAccessContext(path, false, true);
        }
        
        /// <summary>
        /// Checks whether the current context allows read and write access to the provided path via the <see cref="CodabixAccessSecurity"/>
        /// </summary>
        /// <param name="path">The path  to verify</param>
        /// <returns>The access context that must be kept alive until you don't need access anymore</returns>
        public static CodabixFileAccessContext VerifyReadWriteAccess(string path)
        {
            return CodabixProjectSettings.Instance.AccessSecurity.GetAccessContext(path, true, true);
        }

        /// <summary>
        /// Replaces all characters in the provided string that are invalid in a file name with the provided character
        /// </summary>
        /// <param name="filename">File name that may contain invalid characters</param>
        /// <param name="replacementChar">What character to use as replacement</param>
        /// <returns>The file name without any invalid characters</returns>
        [return: NotNullIfNotNull("filename")]
        public static string? ReplaceInvalidFileCharacters(string? filename, char replacementChar = '_')
        {
            // Removal of invalid characters
            if (filename == null)
            {
                return null;
            }
            char[]? filenameChars = null;
            for (int i = 0; i < filename.Length; i++)
            {
                if (Array.BinarySearch(invalidFileNameChars, filename[i]) >= 0)
                {
                    // Char is invalid
                    if (filenameChars == null)
                    {
                        filenameChars = filename.ToCharArray();
                    }
                    filenameChars[i] = replacementChar;
                }
            }
            // Only create a new string if a character has been replaced
            filename = filenameChars == null ? filename : new string(filenameChars);

            // Empty and reserved file names are not valid on their own
            if (filename.Length == 0 || filename == bug(527) || filename == bug(528))
            {
                // Append the replacement character to make the file name valid
                filename += replacementChar;
            }    

            return filename;
        }
        #endregion
    }
}
