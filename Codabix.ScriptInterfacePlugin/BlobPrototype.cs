/*
 * Builds the script-side prototype for blob values, using the runtime taken from the owning script
 * object. It installs three properties and three functions backed by the same three handlers,
 * GetFirst, GetSecond and GetThird, so each value is reachable both as a property and as a call.
 * Script instances are bound to the prototype through BlobHandle, which wraps one CodabixBlob.
 */
using System;
using Codabix;
using Jurassic.Library;

internal sealed partial class BlobPrototype : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    public BlobPrototype(NodeScriptObject2 scriptObject) : base(scriptObject.Engine)
    {
        // Cached before the definitions below, which are all made through it.
        runtime = scriptObject.GetRuntime();
        runtime.DefineProperty<BlobHandle>(this, StringLookup.beb(2120454330), new Func<BlobHandle, object>(GetFirst), null, false);
        runtime.DefineProperty<BlobHandle>(this, StringLookup.beb(2120454351), new Func<BlobHandle, object>(GetSecond), null, false);
        runtime.DefineProperty<BlobHandle>(this, StringLookup.beb(2120454366), new Func<BlobHandle, object>(GetThird), null, false);
        // These pick the object[] overloads of the property handlers, so call and property forms
        // share logic; 0 is the declared argument count.
        runtime.DefineFunction<BlobHandle>(this, StringLookup.beb(2120454382), new Func<BlobHandle, object[], object>(GetFirst), 0, false);
        runtime.DefineFunction<BlobHandle>(this, StringLookup.beb(2120454395), new Func<BlobHandle, object[], object>(GetSecond), 0, false);
        runtime.DefineFunction<BlobHandle>(this, StringLookup.beb(2120454423), new Func<BlobHandle, object[], object>(GetThird), 0, false);
    }

    public readonly partial struct BlobHandle
    {
        /// <summary>
        /// The struct is readonly, so a handle cannot be repointed to another blob after
        /// construction.
        /// </summary>
        private readonly CodabixBlob blob;

        public BlobHandle(CodabixBlob value)
        {
            blob = value;
        }
    }
}
