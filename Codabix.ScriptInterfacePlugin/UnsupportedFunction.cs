/*
 * A script function for blob handles that cannot be called directly: every direct call raises a
 * TypeError. Blobs are made instead through the static methods Create and CreateFrom, which the
 * constructor attaches with a declared length of 1 each.
 */
using System;
using System.Diagnostics;
using Codabix;
using Jurassic;
using Jurassic.Library;

internal sealed partial class UnsupportedFunction : GenericNativeFunction<BlobPrototype.BlobHandle>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly NodeScriptObject2 nodeObject;

	public UnsupportedFunction(NodeScriptObject2 nodeObject, BlobPrototype prototype)
		: base(nodeObject.GetRuntime(), null, prototype, StringLookup.GetString(2120455161), 0)
	{
		this.nodeObject = nodeObject;
		engine.DefineFunction(this, StringLookup.GetString(2120454156), new Func<object, object[], object>(Create), 1, false, null);
		engine.DefineFunction(this, StringLookup.GetString(2120454182), new Func<object, object[], object>(CreateFrom), 1, false, null);
	}

	protected override object CallLateBoundCore(object thisObject, params object[] arguments)
	{
		// No arguments are inspected; every direct call fails in the same way, whatever is passed.
		throw new JavaScriptException(ErrorType.TypeError, StringLookup.GetString(2120454193));
	}

	private sealed class ModuleInfo
	{
		public string name;

		public string path;

		public string moduleId;
	}

	private sealed class BlobHolder
	{
		public CodabixBlob blob;
	}

	private sealed class FileContent
	{
		public byte[] data;

		public string fileName;

		public string mimeType;
	}
}
