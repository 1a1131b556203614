using System;
using System.IO;

/// <summary>
/// The RFC1006 packet.
/// </summary>
internal readonly partial struct FrameHeader
{
	#region "constructors and destructors"

	/// <summary>
	/// Initializes an instance of the <see cref="FrameHeader"/> struct.
	/// </summary>
	/// <param name="span">The data span.</param>
	/// <exception cref="InvalidDataException">
	/// Thrown when the supplied <paramref name="span"/> is out of bounds.
	/// </exception>
	public FrameHeader(ReadOnlyMemory<byte> span)
	{
		if (span.Length < 1)
			throw new InvalidDataException("Body too small");

		// Body is set before validating, since the checks are instance members called on this
		// struct.
		this.Body = span;

		// The length must fit in the span and lie in 2..255; data frames need exactly 3, connect
		// and disconnect frames at least 7.
		if (this.GetCotpLength() > span.Length || this.GetCotpLength() is < 2 or > 0xFF ||
			(this.IsData() && this.GetCotpLength() != 0x003) ||
			(this.IsConnectionRequest() || this.IsConnectionConfirm() || this.IsDisconnectRequest()) && this.GetCotpLength() < 0x007)
			throw new InvalidDataException("Invalid header values");
	}

	#endregion

	#region "properties"

	/// <summary>
	/// Gets the body.
	/// </summary>
	public ReadOnlyMemory<byte> Body { get; }

	#endregion
}
