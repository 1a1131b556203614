/*
 * Holds an AES encryption key and a separate HMAC key, both checked at construction, and works out
 * sizes for a ciphertext made of PKCS7-padded CBC output plus one AES block and one HMAC tag. All
 * public Encrypt, Decrypt and Try methods forward to internal TryEncrypt and TryDecrypt overloads,
 * passing a flag that says whether associated data is used. AuthenticateData feeds the associated
 * data and an 8-byte length field into an incremental HMAC. The HMAC is SHA-256 when the MAC key
 * is 32 bytes or SHA-256 is forced, otherwise SHA-384, and that choice sets the tag length.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Lorvirix.Security.Cryptography
{
	public partial class AuthenticatedEncryption
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly byte[] encryptionKey;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly ReadOnlyMemory<byte> macKey;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool keySupportsAssociatedData;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly bool alwaysUseHmacSha256;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int blockSize;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly int macLengthInBytes;

		public AuthenticatedEncryption(byte[] encryptionKey, ReadOnlyMemory<byte> macKey, bool keySupportsAssociatedData = true, bool alwaysUseHmacSha256 = false)
		{
			Guard.DenyNull(encryptionKey, nameof(encryptionKey));
			Guard.DenyNull(macKey, nameof(macKey));

			// This keyless AES instance only validates the key size and supplies the block size,
			// and it is disposed when the constructor ends.
			using var aesAlgorithm = this.CreateSymmetricAlgorithm(false);
			// ValidKeySize takes bits, so a 32-byte key is checked as 256.
			if (!aesAlgorithm.ValidKeySize(encryptionKey.Length * 8))
				throw new ArgumentException("The input encryption key length does not match one of the supported lengths (128 bits, 192 bits, 256 bits).", nameof(encryptionKey));

			if (macKey.Length < 32)
				throw new ArgumentException("The supplied MAC key is less than 32 bytes. Keys of this length are not considered cryptographically secure.", nameof(macKey));

			// The array is stored by reference, so later changes the caller makes to it also
			// change this instance's key.
			this.encryptionKey = encryptionKey;
			this.macKey = macKey;
			this.keySupportsAssociatedData = keySupportsAssociatedData;
			this.alwaysUseHmacSha256 = alwaysUseHmacSha256;

			// The HMAC is created only to read its tag length (32 bytes for SHA-256, 48 for
			// SHA-384); this must follow the field assignments because CreateHmac reads macKey and
			// alwaysUseHmacSha256.
			using var hmac = this.CreateHmac();
			// BlockSize is in bits, so AES's 128 becomes 16 bytes.
			this.blockSize = aesAlgorithm.BlockSize / 8;
			this.macLengthInBytes = hmac.HashLengthInBytes;
		}

		/// <summary>
		/// The caller chooses both lengths, and the constructor then requires 16, 24 or 32 bytes
		/// for the encryption key and at least 32 for the MAC key.
		/// </summary>
		public static void GenerateKey(Span<byte> encryptionKey, Span<byte> macKey)
		{
			RandomNumberGenerator.Fill(encryptionKey);
			RandomNumberGenerator.Fill(macKey);
		}

		/// <summary>
		/// After any associated data, the 8-byte big-endian value is its byte length, e.g. 5 gives
		/// 00 00 00 00 00 00 00 05; without associated data -1 writes eight 0xFF bytes, so "none"
		/// and "empty" (length 0) produce different MAC input.
		/// </summary>
		private static void AuthenticateData(bool useAssociatedData, ReadOnlySpan<byte> associatedData, IncrementalHash hmac)
		{
			// https://www.rfc-editor.org/rfc/rfc7516
			if (useAssociatedData)
				hmac.AppendData(associatedData);

			long associatedDataLengthInBits = (useAssociatedData ? associatedData.Length : -1);
			Span<byte> macBuffer = stackalloc byte[8];
			BinaryPrimitives.WriteInt64BigEndian(macBuffer, associatedDataLengthInBits);
			hmac.AppendData(macBuffer);
		}

		/// <summary>
		/// Example with a 16-byte block and a SHA-256 tag: 20 plaintext bytes pad to 32, and 32 +
		/// 16 + 32 = 80; 0 bytes still pads to 16, giving 64.
		/// </summary>
		public int GetCiphertextLength(int plaintextLength)
		{
			if (plaintextLength < 0)
				throw new ArgumentOutOfRangeException(nameof(plaintextLength));

			using var aesAlgorithm = this.CreateSymmetricAlgorithm(false);
			
			int offset = 0;
			offset = this.blockSize + this.macLengthInBytes;

			var innerCiphertextLength = aesAlgorithm.GetCiphertextLengthCbc(plaintextLength, PaddingMode.PKCS7);
			// The check runs before the addition so the sum cannot wrap past int.MaxValue.
			if (innerCiphertextLength > int.MaxValue - offset)
				throw new ArgumentOutOfRangeException(nameof(plaintextLength));

			var ciphertextLength = innerCiphertextLength + offset;
			return ciphertextLength;
		}

		/// <summary>
		/// This is an upper bound because the padding is counted, e.g. 80 gives 32 although only 20
		/// bytes went in; any input shorter than block plus tag, negatives included, gives 0.
		/// </summary>
		public int GetMaxPlaintextLength(int ciphertextLength)
		{
			var offset = this.blockSize + this.macLengthInBytes;
			if (ciphertextLength < offset)
				return 0;

			return (ciphertextLength - offset);
		}

		/// <summary>
		/// The bool result is discarded and only bytesWritten is returned; passing false with
		/// default means no associated data, which is not the same as passing an empty span through
		/// the other overload.
		/// </summary>
		public int Encrypt(ReadOnlySpan<byte> plaintext, Span<byte> destination)
		{
			_ = this.TryEncrypt(plaintext, destination, false, default, out int bytesWritten);
			return bytesWritten;
		}

		public int Encrypt(ReadOnlySpan<byte> plaintext, Span<byte> destination, ReadOnlySpan<byte> associatedData)
		{
			_ = this.TryEncrypt(plaintext, destination, true, associatedData, out int bytesWritten);
			return bytesWritten;
		}

		/// <summary>
		/// The Decrypt forms pass true as TryDecrypt's fifth argument, whereas the public
		/// TryDecrypt forms pass false.
		/// </summary>
		public int Decrypt(ReadOnlySpan<byte> ciphertext, Span<byte> destination)
		{
			_ = this.TryDecrypt(ciphertext, destination, false, default, true, out int bytesWritten);
			return bytesWritten;
		}

		public int Decrypt(ReadOnlySpan<byte> ciphertext, Span<byte> destination, ReadOnlySpan<byte> associatedData)
		{
			_ = this.TryDecrypt(ciphertext, destination, true, associatedData, true, out int bytesWritten);
			return bytesWritten;
		}

		public bool TryEncrypt(ReadOnlySpan<byte> plaintext, Span<byte> destination, out int bytesWritten) =>
			this.TryEncrypt(plaintext, destination, false, default, out bytesWritten);

		public bool TryEncrypt(ReadOnlySpan<byte> plaintext, Span<byte> destination, ReadOnlySpan<byte> associatedData, out int bytesWritten) =>
			this.TryEncrypt(plaintext, destination, true, associatedData, out bytesWritten);

		public bool TryDecrypt(ReadOnlySpan<byte> ciphertext, Span<byte> destination, out int bytesWritten) =>
			this.TryDecrypt(ciphertext, destination, false, default, false, out bytesWritten);

		public bool TryDecrypt(ReadOnlySpan<byte> ciphertext, Span<byte> destination, ReadOnlySpan<byte> associatedData, out int bytesWritten) =>
			this.TryDecrypt(ciphertext, destination, true, associatedData, false, out bytesWritten);

		/// <summary>
		/// With setKey false, the instance serves only for size queries; with true, it gets the
		/// stored key.
		/// </summary>
		private SymmetricAlgorithm CreateSymmetricAlgorithm(bool setKey)
		{
			SymmetricAlgorithm aesAlgorithm = Aes.Create();
			if (setKey)
				aesAlgorithm.Key = this.encryptionKey;
			return aesAlgorithm;
		}

		/// <summary>
		/// The constructor rejects keys under 32 bytes, so the length test matches only keys of
		/// exactly 32 bytes.
		/// </summary>
		private IncrementalHash CreateHmac()
		{
			return ((this.macKey.Length <= 32) || this.alwaysUseHmacSha256 ? IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, this.macKey.Span) : IncrementalHash.CreateHMAC(HashAlgorithmName.SHA384, this.macKey.Span));
		}
	}
}
