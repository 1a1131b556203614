/*
 * Builds a script object whose constructor registers six host callbacks as members under names
 * taken from StringLookup. Each callback is a delegate that takes the script this value and an
 * argument array and returns an object, and the last argument to DefineMember gives its declared
 * length. The module keeps the runtime it was built from. One name comparison delegate is shared
 * by all modules, and the nested classes are plain field holders.
 */
using System;
using System.IO;
using Jurassic;
using Jurassic.Library;

internal sealed partial class FileSystemModule : ObjectInstance
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    /// <summary>
    /// The base constructor receives the runtime's script engine, so the object belongs to that
    /// engine. The runtime field is set before any member is registered.
    /// </summary>
    public FileSystemModule(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetScriptEngine())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, StringLookup.Get(2120453203), new Func<object, object[], object>(this.ListFiles), 1);
        runtime.DefineMember(this, StringLookup.Get(2120453217), new Func<object, object[], object>(ListDirectories), 1);
        runtime.DefineMember(this, StringLookup.Get(2120453247), new Func<object, object[], object>(FileExists), 1);
        // ReadText is the only member registered with a declared length of 2; the other five use
        // 1.
        runtime.DefineMember(this, StringLookup.Get(2120453261), new Func<object, object[], object>(ReadText), 2);
        runtime.DefineMember(this, StringLookup.Get(2120453277), new Func<object, object[], object>(WriteText), 1);
        runtime.DefineMember(this, StringLookup.Get(2120453289), new Func<object, object[], object>(DeletePath), 1);
    }

    /// <summary>
    /// This is static readonly and is built once from PathSelectors.Instance.CompareNames, so every
    /// module instance shares the same delegate bound to that single selector object.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private static readonly Comparison<string> nameComparison = new Comparison<string>(PathSelectors.Instance.CompareNames);

    [global::System.Serializable]
    private sealed partial class PathSelectors
    {
        /// <summary>
        /// These static selector fields are shared by the whole process and are not readonly. Each
        /// starts as null until something assigns it.
        /// </summary>
        public static Func<FileInfo, string> FileNameSelector;

        public static Func<DirectoryInfo, string> DirectoryNameSelector;

        public static readonly PathSelectors Instance = new PathSelectors();
    }

    /// <summary>
    /// Groups a search path, the owning module and a delegate that yields entry names as a string
    /// array.
    /// </summary>
    private sealed class DirectoryListingContext
    {
        public string SearchPath;

        public FileSystemModule Owner;

        public Func<string[]> GetEntries;
    }

    private sealed class FileNameContext
    {
        public string Name;
    }

    /// <summary>
    /// Has the same shape as DirectoryListingContext: a directory string, an owner and an entry
    /// delegate.
    /// </summary>
    private sealed class DirectoryContext
    {
        public string Directory;

        public FileSystemModule Owner;

        public Func<string[]> GetEntries;
    }

    private sealed class ValueContext
    {
        public string Value;
    }

    /// <summary>
    /// Carries a key, text content and a callback that returns Undefined.
    /// </summary>
    private sealed class ReadContext
    {
        public string Key;

        public string Content;

        public Func<Undefined> Callback;
    }

    private sealed class PrefixSuffixContext
    {
        public string Prefix;

        public string Suffix;
    }

    private sealed class MessageContext
    {
        public string Message;
    }

    private sealed class TextCallbackContext
    {
        public string Text;

        public Func<Undefined> Callback;
    }

    private sealed class RequestContext
    {
        public string Url;

        public ChunkContext Options;
    }

    private sealed class HeaderContext
    {
        public string Header;
    }

    /// <summary>
    /// IsFinal marks whether Data is the last piece, and Complete is a callback that returns
    /// Undefined.
    /// </summary>
    private sealed class ChunkContext
    {
        public string Data;

        public bool IsFinal;

        public Func<Undefined> Complete;
    }

    private sealed class PredicateContext
    {
        public string Label;

        public Func<bool> Predicate;
    }
}
