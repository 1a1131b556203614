using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jurassic;

// The prototype of the writers io.file.openWriterAsync gives: writeAsync(...texts), writeLineAsync(...texts), closeAsync().
internal sealed partial class FileWriter
{
	public FileWriter(ScriptRuntime runtime)
		: base(runtime)
	{
		runtime.DefineFunction<FileWriterSession>(this, "writeAsync", (session, arguments) => Write(session, false, arguments), 1, false);
		runtime.DefineFunction<FileWriterSession>(this, "writeLineAsync", (session, arguments) => Write(session, true, arguments), 1, false);
		runtime.DefineFunction<FileWriterSession>(this, "closeAsync", (session, arguments) => session.CloseByScript(), 0, false);
	}

	private object Write(FileWriterSession session, bool useWriteLine, object[] arguments)
	{
		session.Register(0);
		string[] lines = arguments.Select(TypeConverter.ToString).ToArray();
		return engine.CreatePromise(() => WriteLinesAsync(session, useWriteLine, lines));
	}

	public sealed partial class FileWriterSession
	{
		public FileWriterSession(ScriptRuntime runtime)
			: base(runtime)
		{
		}

		public void Add(FileStream stream) => fileStream = stream;

		public void Add(StreamWriter writer) => streamWriter = writer;

		public StreamWriter GetWriter() => streamWriter!;

		protected override Task HandleFaultAsync(Exception exception) => Task.CompletedTask;
	}
}
