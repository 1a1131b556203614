using System;
using System.Security.Cryptography;

namespace Lorvirix.Security.Cryptography
{
	// Encrypt-then-MAC with AES-CBC (PKCS7) and HMAC (see CreateHmac). Ciphertext layout: IV | AES-CBC ciphertext | MAC.
	// The MAC covers IV and AES ciphertext; a key that supports associated data also authenticates the associated data
	// and its length (AuthenticateData, -1 when there is none).
	public partial class AuthenticatedEncryption
	{
		private bool TryEncrypt(ReadOnlySpan<byte> plaintext, Span<byte> destination, bool useAssociatedData, ReadOnlySpan<byte> associatedData, out int bytesWritten)
		{
			if (useAssociatedData && !this.keySupportsAssociatedData)
				throw new NotSupportedException("The key does not support associated data.");

			bytesWritten = 0;
			var ciphertextLength = this.GetCiphertextLength(plaintext.Length);
			if (destination.Length < ciphertextLength)
				return false;

			var iv = destination.Slice(0, this.blockSize);
			RandomNumberGenerator.Fill(iv);

			int innerLength;
			using (var aesAlgorithm = this.CreateSymmetricAlgorithm(true))
			{
				if (!aesAlgorithm.TryEncryptCbc(plaintext, iv, destination.Slice(this.blockSize), out innerLength, PaddingMode.PKCS7))
					return false;
			}

			var authenticated = destination.Slice(0, this.blockSize + innerLength);
			using (var hmac = this.CreateHmac())
			{
				hmac.AppendData(authenticated);
				if (this.keySupportsAssociatedData)
					AuthenticateData(useAssociatedData, associatedData, hmac);

				if (!hmac.TryGetHashAndReset(destination.Slice(authenticated.Length, this.macLengthInBytes), out _))
					return false;
			}

			bytesWritten = authenticated.Length + this.macLengthInBytes;
			return true;
		}

		private bool TryDecrypt(ReadOnlySpan<byte> ciphertext, Span<byte> destination, bool useAssociatedData, ReadOnlySpan<byte> associatedData, bool throwOnError, out int bytesWritten)
		{
			if (useAssociatedData && !this.keySupportsAssociatedData)
				throw new NotSupportedException("The key does not support associated data.");

			bytesWritten = 0;
			var innerLength = ciphertext.Length - this.blockSize - this.macLengthInBytes;
			if (innerLength <= 0 || innerLength % this.blockSize != 0)
				return Fail(throwOnError, "The ciphertext has an invalid length.");

			var authenticated = ciphertext.Slice(0, this.blockSize + innerLength);
			var mac = ciphertext.Slice(authenticated.Length, this.macLengthInBytes);

			Span<byte> computedMac = stackalloc byte[this.macLengthInBytes];
			using (var hmac = this.CreateHmac())
			{
				hmac.AppendData(authenticated);
				if (this.keySupportsAssociatedData)
					AuthenticateData(useAssociatedData, associatedData, hmac);

				hmac.GetHashAndReset(computedMac);
			}

			if (!CryptographicOperations.FixedTimeEquals(mac, computedMac))
				return Fail(throwOnError, "The ciphertext could not be authenticated.");

			using (var aesAlgorithm = this.CreateSymmetricAlgorithm(true))
			{
				if (throwOnError)
				{
					bytesWritten = aesAlgorithm.DecryptCbc(authenticated.Slice(this.blockSize), authenticated.Slice(0, this.blockSize), destination, PaddingMode.PKCS7);
					return true;
				}

				try
				{
					return aesAlgorithm.TryDecryptCbc(authenticated.Slice(this.blockSize), authenticated.Slice(0, this.blockSize), destination, out bytesWritten, PaddingMode.PKCS7);
				}
				catch (CryptographicException)
				{
					bytesWritten = 0;
					return false;
				}
			}
		}

		private static bool Fail(bool throwOnError, string message)
		{
			if (throwOnError)
				throw new CryptographicException(message);

			return false;
		}
	}
}
