using System;
using System.Buffers;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Codabix.Common
{
    /// <summary>
    /// Provides shared utility methods for BeltanixEngine.
    /// </summary>
    public static class Commons
    {
        /// <summary>
        /// Formats the current process architecture as a string.
        /// </summary>
        /// <returns>
        /// A lower-case string representing the process architecture:
        /// <list type="bullet">
        /// <item><description><c>x64</c></description></item>
        /// <item><description><c>x86</c></description></item>
        /// <item><description><c>arm64</c></description></item>
        /// <item><description><c>arm</c></description></item>
        /// <item><description><c>wasm</c></description></item>
        /// </list>
        /// </returns>
        public static string FormatProcessArchitecture()
        {
            Architecture architecture = RuntimeInformation.ProcessArchitecture;
            string architectureFull;

            switch (architecture)
            {
                case Architecture.X64:
                    {
                        architectureFull = "x64";
                        break;
                    }

                case Architecture.X86:
                    {
                        architectureFull = "x86";
                        break;
                    }

                case Architecture.Arm64:
                    {
                        architectureFull = "arm64";
                        break;
                    }

                case Architecture.Arm:
                    {
                        architectureFull = "arm";
                        break;
                    }

                case Architecture.Wasm:
                    {
                        architectureFull = "wasm";
                        break;
                    }

                default:
                    {
                        architectureFull = architecture.ToString().ToLowerInvariant();
                        break;
                    }
            }

            return architectureFull;
        }

        /// <summary>
        /// Converts byte arra to corresponding character array.
        /// </summary>
        /// <param name="bytes">A list of bytes</param>
        /// <param name="chars">Character set</param>
        /// <returns>Output string's length representing converted bytes from hexadecimal</returns>
        /// <exception cref="ArgumentException">Thrown when <paramref name="chars"/> is too short to hold the result.</exception>
        public static int GetBytesAsHexString(ReadOnlySpan<byte> bytes, Span<char> chars)
        {
            if (chars.Length < (bytes.Length * 2))
            {
                throw new ArgumentException();
            }

            for (int i = 0; i < bytes.Length; i++)
            {
                chars[i * 2] = ToHexDigit(bytes[i] >> 4);
                chars[(i * 2) + 1] = ToHexDigit(bytes[i] & 0xF);
            }

            return bytes.Length * 2;
        }

        /// <summary>
        /// Converts a string of hexadecimal to array of bytes
        /// </summary>
        /// <param name="hexString">A string or character array containing hexadecimal value including numbers from 0 to 9 and characters A-F</param>
        /// <returns>Converted byte array</returns>
        public static byte[] GetBytesFromHexString(ReadOnlySpan<char> hexString)
        {
            byte[] data = new byte[hexString.Length / 2];

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = (byte)((FromHexDigit(hexString[i * 2]) << 4) | FromHexDigit(hexString[(i * 2) + 1]));
            }

            return data;
        }

        /// <summary>
        /// Fills the span with cryptographically random characters taken from a fixed character table.
        /// </summary>
        /// <param name="span">Character array to fill</param>
        /// <param name="base64">Determines if to pick from 64 instead of 32 characters</param>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void GenerateSecureTextID(Span<char> span, bool base64 = false)
        {
            byte[] lotteryNumbers = ArrayPool<byte>.Shared.Rent(span.Length);
            RandomNumberGenerator.Fill(lotteryNumbers.AsSpan(0, span.Length));

            for (int i = 0; i < span.Length; i++)
            {
                int id = lotteryNumbers[i] & (base64 ? 0b111111 : 0b11111);

                span[i] = StringTable.GetString2(-1202375654)[id];
            }

            ArrayPool<byte>.Shared.Return(lotteryNumbers, true);
        }

        /// <summary>
        /// Attempts to open embedded resource within Beltanix Engine assembly.
        /// </summary>
        /// <param name="name">Resource filename including extension omitting the first directory</param>
        /// <returns>Stream pointed to embedded resource</returns>
        internal static Stream GetEmbeddedResourceStream(string name)
        {
            return typeof(Commons).Assembly.GetManifestResourceStream("Beltanix.Engine.Resources." + name);
        }

        /// <summary>
        /// Replaces line breaks and tabs with spaces and other control characters with the replacement character.
        /// </summary>
        /// <param name="str">String to format</param>
        /// <returns>Formatted string</returns>
        internal static string SanitizeControlCharacters(string str)
        {
            char[] array = null;

            for (int i = 0; i < str.Length; i++)
            {
                char ch = str[i];

                if (ch == '\r' || ch == '\n' || ch == '\t')
                {
                    if (array == null)
                    {
                        array = str.ToCharArray();
                    }

                    ch = ' ';
                }
                else if (ch < ' ' || ch == 127 || (ch >= 128 && ch < 160))
                {
                    if (array == null)
                    {
                        array = str.ToCharArray();
                    }

                    ch = '\uFFFD';
                }

                if (array != null)
                {
                    array[i] = ch;
                }
            }

            if (array != null)
            {
                return new string(array);
            }

            return str;
        }

        /// <summary>
        /// Formats the current process architecture as a string with the number of bits.
        /// </summary>
        /// <returns>
        /// A string combining <see cref="FormatProcessArchitecture"/> result with the pointer size:
        /// <list type="bullet">
        /// <item><description><c>32</c> appended for 32-bit pointers</description></item>
        /// <item><description><c>64</c> appended for 64-bit pointers</description></item>
        /// <item><description><c>xx</c> appended for unknown pointer sizes</description></item>
        /// </list>
        /// </returns>
        internal static string GetPlatformDescription()
        {
            string bits;
            switch (IntPtr.Size)
            {
                case 4:
                    {
                        bits = "32";
                        break;
                    }

                case 8:
                    {
                        bits = "64";
                        break;
                    }

                default:
                    {
                        bits = "xx";
                        break;
                    }
            }

            return FormatProcessArchitecture() + bits;
        }

        /// <summary>
        /// Converts a decimal number into Base16 hexadecimal character.
        /// </summary>
        /// <param name="num">Decimal number between 0 (inclusive) to 16 (exclusive)</param>
        /// <returns>Hexadecimal character</returns>
        internal static char ToHexDigit(int num)
        {
            return (char)((num) + (num < 10 ? '0' : 'W'));
        }

        /// <summary>
        /// Converts a single hexadecimal character into decimal number representing its value.
        /// </summary>
        /// <param name="hex">Single hexadecimal character with value between 0-9, a-f or A-F.</param>
        /// <returns>Value of the character</returns>
        internal static byte FromHexDigit(char hex)
        {
            if (hex >= '0' && hex <= '9')
            {
                return (byte)(hex - '0');
            }

            if (hex >= 'a' && hex <= 'z')
            {
                return (byte)((hex + 10) - 'a');
            }

            return (byte)((hex + 10) - 'A');
        }
    }
}
