/*
 * Sink factory whose CreateSink ignores the scan options and returns a new ZipBackupWriter over
 * the stream getter.
 */
using System;
using System.IO;

internal sealed class StreamSource : IBackupSinkFactory
{
	private readonly Func<Stream> streamGetter;

	public StreamSource(Func<Stream> streamGetter)
	{
		this.streamGetter = streamGetter;
	}

	public IBackupSink CreateSink(Codabix.Engine.Backup.CodabixBackupScanOptions scanOptions)
		=> new ZipBackupWriter(streamGetter);
}
