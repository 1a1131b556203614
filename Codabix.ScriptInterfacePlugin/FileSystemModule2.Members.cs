using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Codabix.Threading;
using Jurassic;
using Jurassic.Library;

// io.file: files and directories (a relative path is taken from the plugin's data directory). The functions return
// promises: listFilesAsync(dir[, pattern]) and listDirectoriesAsync(dir[, pattern]) (full paths), readAllTextAsync(path),
// existsAsync(path), readAllBytesAsync(path) (an array of bytes), writeAllTextAsync(path, text[, writeBom]),
// deleteFileAsync(path), writeAllBytesAsync(path, bytes), createDirectoryAsync(path), deleteDirectoryAsync(path[, recursive]),
// moveFileAsync(from, to), copyFileAsync(from, to[, overwrite]), openReaderAsync(path) (readLineAsync(): null at the end,
// closeAsync()), openWriterAsync(path[, append]) (writeAsync(...texts), writeLineAsync(...texts), closeAsync());
// getDirectoryName(path) returns at once.
internal sealed partial class FileSystemModule2
{
	private string GetPath(object[] arguments, int index = 0)
	{
		string path = TypeConverter.ToString(arguments.Length > index ? arguments[index] : Undefined.Value);
		return Path.GetFullPath(path, engine.GetSession().GetServiceHost().GetDataDirectory());
	}

	private static bool GetFlag(object[] arguments, int index) => arguments.Length > index && TypeConverter.ToBoolean(arguments[index]);

	private static string GetPattern(object[] arguments) => arguments.Length > 1 && arguments[1] is not Undefined ? TypeConverter.ToString(arguments[1]) : "*";

	private static Func<FileStream> Open(string path, FileMode mode, FileAccess access) => () => new FileStream(path, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None, 4096, true);

	private object Run<T>(Func<T> operation, Func<T, object> transform) => engine.CreatePromise(() => CodabixSimpleThreadPool.RunUserWorkItemAsync(operation), transform);

	private object Run(Action operation) => Run<object>(() =>
	{
		operation();
		return Undefined.Value;
	}, null);

	private ArrayInstance ToArray(string[] items) => engine.GetSession().GetEngine().Array.New(items.Cast<object>().ToArray());

	private object ListFiles(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments), pattern = GetPattern(arguments);
		return Run(() => Directory.GetFiles(path, pattern), ToArray);
	}

	private object ListDirectories(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments), pattern = GetPattern(arguments);
		return Run(() => Directory.GetDirectories(path, pattern), ToArray);
	}

	private object ReadAllText(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		return engine.CreatePromise(() => ReadAllTextAsync(Open(path, FileMode.Open, FileAccess.Read)));
	}

	private object Exists(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		return Run(() => File.Exists(path) || Directory.Exists(path), null);
	}

	private object ReadAllBytes(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		return engine.CreatePromise(() => ReadAllBytesAsync(Open(path, FileMode.Open, FileAccess.Read)),
			bytes => engine.GetSession().GetEngine().Array.New(bytes.ToArray().Select(b => (object)(int)b).ToArray()));
	}

	private object WriteAllText(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		string content = TypeConverter.ToString(arguments.Length > 1 ? arguments[1] : Undefined.Value);
		bool writeBom = GetFlag(arguments, 2);
		return engine.CreatePromise(() => WriteAllTextAsync(Open(path, FileMode.Create, FileAccess.Write), writeBom, content));
	}

	private object DeleteFile(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		return Run(() => File.Delete(path));
	}

	private object WriteAllBytes(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		if (arguments.Length < 2 || arguments[1] is not ObjectInstance source)
		{
			throw new JavaScriptException(ErrorType.TypeError, "writeAllBytesAsync(path, bytes) needs an array of bytes.");
		}
		byte[] bytes = ToBytes(source);
		return engine.CreatePromise(() => WriteBytesAsync(Open(path, FileMode.Create, FileAccess.Write), bytes));
	}

	/// <summary>The bytes of an array (or a typed array, a blob's getBytes()).</summary>
	public static byte[] ToBytes(ObjectInstance source)
	{
		var bytes = new byte[TypeConverter.ToInt32(source["length"])];
		for (int i = 0; i < bytes.Length; i++)
		{
			bytes[i] = (byte)TypeConverter.ToInt32(source[(uint)i]);
		}
		return bytes;
	}

	private object CreateDirectory(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		return Run(() => Directory.CreateDirectory(path));
	}

	private object DeleteDirectory(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		bool recursive = GetFlag(arguments, 1);
		return Run(() => Directory.Delete(path, recursive));
	}

	private object MoveFile(object thisObject, object[] arguments)
	{
		string from = GetPath(arguments), to = GetPath(arguments, 1);
		return Run(() => File.Move(from, to));
	}

	private object CopyFile(object thisObject, object[] arguments)
	{
		string from = GetPath(arguments), to = GetPath(arguments, 1);
		bool overwrite = GetFlag(arguments, 2);
		return Run(() => File.Copy(from, to, overwrite));
	}

	private object OpenReader(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		var handle = new StreamReaderHost.FileReaderContext(engine);
		var result = new BoxedValue<StreamReaderHost.FileReaderContext>(streamReaderHost, handle);
		handle.SetScriptObject(result);
		return engine.CreatePromise(() => OpenReaderAsync(Open(path, FileMode.Open, FileAccess.Read), handle, result));
	}

	private object OpenWriter(object thisObject, object[] arguments)
	{
		string path = GetPath(arguments);
		FileMode mode = GetFlag(arguments, 1) ? FileMode.Append : FileMode.Create;
		var handle = new FileWriter.FileWriterSession(engine);
		var result = new BoxedValue<FileWriter.FileWriterSession>(fileWriter, handle);
		handle.SetScriptObject(result);
		return engine.CreatePromise(() => OpenWriterAsync(Open(path, mode, FileAccess.Write), false, handle, result));
	}

	private object GetDirectoryName(object thisObject, object[] arguments)
	{
		return (object)Path.GetDirectoryName(TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : Undefined.Value)) ?? Null.Value;
	}
}

/// <summary>The prototype of the readers io.file.openReaderAsync gives: readLineAsync(), closeAsync().</summary>
internal sealed class StreamReaderHost : EngineObject<StreamReaderHost.FileReaderContext>
{
	public StreamReaderHost(ScriptRuntime runtime)
		: base(runtime)
	{
		runtime.DefineFunction<FileReaderContext>(this, "readLineAsync", ReadLine, 0, false);
		runtime.DefineFunction<FileReaderContext>(this, "closeAsync", (context, arguments) => context.CloseByScript(), 0, false);
	}

	private object ReadLine(FileReaderContext context, object[] arguments)
	{
		context.Register(0);
		return engine.CreatePromise(() => context.GetReader().ReadLineAsync(), line => (object)line ?? Null.Value);
	}

	public sealed class FileReaderContext : DeferredActionBase
	{
		private FileStream fileStream;

		private StreamReader streamReader;

		public FileReaderContext(ScriptRuntime runtime)
			: base(runtime)
		{
		}

		public void Add(FileStream stream) => fileStream = stream;

		public void Add(StreamReader reader) => streamReader = reader;

		public StreamReader GetReader() => streamReader;

		protected override Task HandleFaultAsync(Exception exception) => Task.CompletedTask;

		public override async Task CloseAsync()
		{
			streamReader?.Dispose();
			if (fileStream != null)
			{
				await fileStream.DisposeAsync();
			}
		}
	}
}
