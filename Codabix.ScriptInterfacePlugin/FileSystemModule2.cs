/*
 * Exposes file and directory operations to scripts as global functions on a Jurassic object,
 * backed by async helpers. Each helper first opens its FileStream through a caller-supplied
 * factory on the Codabix thread pool, then reads or writes it asynchronously. Whole-file reads are
 * buffered in memory and capped at 524,288,000 bytes. The reader and writer helpers do not return
 * streams; they add them to a shared handle under the engine's sync root and return the caller's
 * box.
 */
using System;
using System.Buffers;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Codabix.Threading;
using Jurassic;
using Jurassic.Library;

internal sealed partial class FileSystemModule2: ObjectInstance
{
	/// <summary>
	/// Runtime whose engine object supplies the prototype, the global-function registration and the
	/// sync root used when handles are filled.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	readonly ScriptRuntime engine;

	/// <summary>
	/// Registered as a global object below; OpenReaderAsync adds streams to its FileReaderContext
	/// handles.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	readonly StreamReaderHost streamReaderHost;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	readonly FileWriter fileWriter;

	public FileSystemModule2(ScriptRuntime engine): base(engine.GetEngineObject().GetObjectPrototype())
	{
		this.engine = engine;

		// Both hosts must exist before the SetGlobalFunction calls that publish them.
		streamReaderHost = new StreamReaderHost(engine);
		fileWriter = new FileWriter(engine);

		// The integer after each delegate is the declared argument count for the script function.
		engine.SetGlobalFunction(this, StringLookup.Get(2120453203), ListFiles, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453392), ListDirectories, 2, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453261), ReadAllText, 2, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453247), Exists, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453408), ReadAllBytes, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453435), WriteAllText, 2, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453459), DeleteFile, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453483), WriteAllBytes, 2, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453504), CreateDirectory, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453530), DeleteDirectory, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453556), MoveFile, 2, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453568), CopyFile, 2, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453596), OpenReader, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120453622), OpenWriter, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120450572), GetDirectoryName, 1, false, null);
		engine.SetGlobalFunction(this, StringLookup.Get(2120450594), streamReaderHost);
		engine.SetGlobalFunction(this, StringLookup.Get(2120450615), fileWriter);
	}

	/// <summary>
	/// throwOnInvalidBytes makes decoding raise DecoderFallbackException on malformed UTF-8, which
	/// ReadAllTextAsync relies on to switch encodings.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly UTF8Encoding EncodingNoBom = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly UTF8Encoding EncodingWithBom = new(encoderShouldEmitUTF8Identifier: true, throwOnInvalidBytes: true);
	/// <summary>
	/// Fallback encoding for text that is not valid UTF-8.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly Encoding DestinationEncoding = Encoding.GetEncoding(StringLookup.Get(2120450616));

	/// <summary>
	/// Reads the whole file into memory, then decodes it as strict UTF-8 and, if that fails, again
	/// with DestinationEncoding.
	/// </summary>
	private async Task<string> ReadAllTextAsync(Func<FileStream> openStream)
	{
		FileStream fileStream = await CodabixSimpleThreadPool.RunUserWorkItemAsync(openStream);
		using MemoryStream memoryStream = new MemoryStream();
		await using (fileStream)
		{
			// Rent may return an array longer than 4096; ReadAsync fills up to its full length.
			byte[] array = ArrayPool<byte>.Shared.Rent(4096);
			try
			{
				int bytesRead;
				long totalRead = 0L;
				while ((bytesRead = await fileStream.ReadAsync(array)) > 0)
				{
					// 500 * 1024 * 1024 = 524,288,000; the running total is checked per chunk, so
					// a file of that size passes and one byte more throws.
					if ((totalRead += bytesRead) > 500 * 1024 * 1024)
						throw new ArgumentException(StringLookup.Get(2120453327) + StringLookup.Get(2120453372) + 500 + StringLookup.Get(2120457061) + StringLookup.Get(2120453389));
					memoryStream.Write(array.AsSpan(0, bytesRead));
				}
			}
			finally
			{
				ArrayPool<byte>.Shared.Return(array);
			}
		}

		try
		{
			memoryStream.Position = 0L;
			using StreamReader streamReader = new(memoryStream, EncodingWithBom, true, -1, true);
			return streamReader.ReadToEnd();
		}
		catch (DecoderFallbackException _)
		{
		}

		// Reached only after a decoding failure; the partial result of the first pass is
		// discarded.
		memoryStream.Position = 0L;
		using StreamReader fallbackReader = new(memoryStream, DestinationEncoding, true, -1, true);
		return fallbackReader.ReadToEnd();
	}

	private async Task<Memory<byte>> ReadAllBytesAsync(Func<FileStream> openStream)
	{
		FileStream fileStream = await CodabixSimpleThreadPool.RunUserWorkItemAsync(openStream);
		using MemoryStream memoryStream = new MemoryStream();
		await using (fileStream)
		{
			byte[] array = ArrayPool<byte>.Shared.Rent(4096);
			try
			{
				int bytesRead;
				long totalRead = 0L;
				while ((bytesRead = await fileStream.ReadAsync(array)) > 0)
				{
					if ((totalRead += bytesRead) > 500 * 1024 * 1024)
						throw new ArgumentException(StringLookup.Get(2120453327) + StringLookup.Get(2120453372) + 500 + StringLookup.Get(2120457061) + StringLookup.Get(2120453389));
					memoryStream.Write(array.AsSpan(0, bytesRead));
				}
			}
			finally
			{
				ArrayPool<byte>.Shared.Return(array);
			}
		}

		// A MemoryStream built with the parameterless constructor exposes its buffer, so this
		// throw is not expected to run.
		if (!memoryStream.TryGetBuffer(out ArraySegment<byte> buffer))
			throw new InvalidOperationException();

		// The segment covers only the bytes written, not the buffer's spare capacity.
		return buffer.AsMemory();
	}

	private async Task<Undefined> WriteBytesAsync(Func<FileStream> openStream, byte[] bytes)
	{
		// The stream is disposed when the method returns, after the write completes.
		await using FileStream stream = await CodabixSimpleThreadPool.RunUserWorkItemAsync(openStream);
		await stream.WriteAsync(bytes);
		return Undefined.Value;
	}

	private async Task<Undefined> WriteAllTextAsync(Func<FileStream> openStream, bool writeBom, string content)
	{
		FileStream stream = await CodabixSimpleThreadPool.RunUserWorkItemAsync(openStream);
		// The writer owns the stream, so disposing it flushes the text and closes the file.
		await using StreamWriter streamWriter = new StreamWriter(stream, writeBom ? EncodingWithBom : EncodingNoBom);
		await streamWriter.WriteAsync(content);
		return Undefined.Value;
	}

	private async Task<BoxedValue<StreamReaderHost.FileReaderContext>> OpenReaderAsync(Func<FileStream> openStream, StreamReaderHost.FileReaderContext handle, BoxedValue<StreamReaderHost.FileReaderContext> result)
	{
		FileStream fileStream = await CodabixSimpleThreadPool.RunUserWorkItemAsync(openStream);
		// leaveOpen is true, so the FileStream is added to the handle on its own to be closed
		// separately; Encoding.UTF8 replaces invalid bytes instead of throwing.
		StreamReader streamReader = new StreamReader(fileStream, Encoding.UTF8, true, -1, true);

		// Opening happens outside the lock; only the handle update is serialized with other engine
		// work.
		lock (engine.GetEngineObject().GetSyncRoot())
		{
			handle.Add(fileStream);
			handle.Add(streamReader);
		}

		return result;
	}

	private async Task<BoxedValue<FileWriter.FileWriterSession>> OpenWriterAsync(Func<FileStream> openStream, bool writeBom, FileWriter.FileWriterSession handle, BoxedValue<FileWriter.FileWriterSession> result)
	{
		FileStream fileStream = await CodabixSimpleThreadPool.RunUserWorkItemAsync(openStream);
		// Unlike the reader, this writer does not leave the stream open, yet both are added to the
		// session.
		StreamWriter streamWriter = new StreamWriter(fileStream, writeBom ? EncodingWithBom : EncodingNoBom);

		lock (engine.GetEngineObject().GetSyncRoot())
		{
			handle.Add(fileStream);
			handle.Add(streamWriter);
		}

		return result;
	}
}
