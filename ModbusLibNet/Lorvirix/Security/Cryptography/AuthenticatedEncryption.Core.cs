using System;
using System.Security.Cryptography;
using ReadOnlyByteSpan = System.ReadOnlySpan<byte>;
using ByteSpan = System.Span<byte>;

namespace Lorvirix.Security.Cryptography
{
    // Encrypt-then-MAC: IV | AES-CBC (PKCS7) ciphertext | HMAC over IV and ciphertext, then the associated data and its length (UpdateHmac).
    internal partial class AuthenticatedEncryption
    {
        private bool InternalTryEncrypt(ReadOnlyByteSpan plaintext, ByteSpan ciphertext, bool hasAssociatedData, ReadOnlyByteSpan associatedData, out int actualOut)
        {
            actualOut = 0;
            if (ciphertext.Length < GetCiphertextLength(plaintext.Length))
            {
                return false;
            }

            var iv = ciphertext.Slice(0, blockSizeInBytes);
            RandomNumberGenerator.Fill(iv);

            int innerLength;
            using (var aes = UseAes(true))
            {
                if (!aes.TryEncryptCbc(plaintext, iv, ciphertext.Slice(blockSizeInBytes), out innerLength, PaddingMode.PKCS7))
                {
                    return false;
                }
            }

            var signed = ciphertext.Slice(0, blockSizeInBytes + innerLength);
            using (var hmac = UseHmac())
            {
                hmac.AppendData(signed);
                UpdateHmac(hasAssociatedData, associatedData, hmac);
                if (!hmac.TryGetHashAndReset(ciphertext.Slice(signed.Length, signatureSizeInBytes), out _))
                {
                    return false;
                }
            }

            actualOut = signed.Length + signatureSizeInBytes;
            return true;
        }

        private bool InternalTryDecrypt(ReadOnlyByteSpan ciphertext, ByteSpan plaintext, bool hasAssociatedData, ReadOnlyByteSpan associatedData, bool throwOnError, out int actualOut)
        {
            actualOut = 0;
            int innerLength = ciphertext.Length - blockSizeInBytes - signatureSizeInBytes;
            if (innerLength <= 0 || innerLength % blockSizeInBytes != 0)
            {
                return Fail(throwOnError, "The ciphertext has an invalid length.");
            }

            var signed = ciphertext.Slice(0, blockSizeInBytes + innerLength);
            ByteSpan signature = stackalloc byte[signatureSizeInBytes];
            using (var hmac = UseHmac())
            {
                hmac.AppendData(signed);
                UpdateHmac(hasAssociatedData, associatedData, hmac);
                hmac.GetHashAndReset(signature);
            }

            if (!CryptographicOperations.FixedTimeEquals(ciphertext.Slice(signed.Length, signatureSizeInBytes), signature))
            {
                return Fail(throwOnError, "The ciphertext could not be authenticated.");
            }

            using (var aes = UseAes(true))
            {
                try
                {
                    return aes.TryDecryptCbc(signed.Slice(blockSizeInBytes), signed.Slice(0, blockSizeInBytes), plaintext, out actualOut, PaddingMode.PKCS7)
                        || Fail(throwOnError, "The destination is too short.");
                }
                catch (CryptographicException) when (!throwOnError)
                {
                    return false;
                }
            }
        }

        private static bool Fail(bool throwOnError, string message)
        {
            if (throwOnError)
            {
                throw new CryptographicException(message);
            }

            return false;
        }
    }
}
