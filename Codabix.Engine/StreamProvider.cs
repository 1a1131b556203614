using System;
using System.IO;
using Lorvirix;

internal sealed class StreamProvider
	: ScanItem
{
	private readonly Func<Stream> openStream;
	private readonly string[] path;

	public StreamProvider(Func<Stream> openStream, string[] path)
	{
		Guard.DenyNull(openStream, nameof(openStream), false);
		Guard.DenyNull(path, nameof(path), false);
		this.openStream = openStream;
		this.path = path;
	}

	public Stream OpenDataStream() => openStream();

	/// <summary>The path of the file relative to the project directory, one segment per directory.</summary>
	public string[] GetFilePath() => path;
}
