using System;
using Codabix;
using Jurassic.Library;

internal sealed partial class BlobPrototype : ObjectInstance
{
    private readonly ScriptRuntime r_runtime;

    public BlobPrototype(NodeScriptObject2 r_scriptObject) : base(r_scriptObject.Engine)
    {
        r_runtime = r_scriptObject.GetRuntime();
        r_runtime.DefineProperty<BlobHandle>(this, StringLookup.beb(2120454330), new Func<BlobHandle, object>(GetFirst), null, false);
        r_runtime.DefineProperty<BlobHandle>(this, StringLookup.beb(2120454351), new Func<BlobHandle, object>(GetSecond), null, false);
        r_runtime.DefineProperty<BlobHandle>(this, StringLookup.beb(2120454366), new Func<BlobHandle, object>(GetThird), null, false);
        r_runtime.DefineFunction<BlobHandle>(this, StringLookup.beb(2120454382), new Func<BlobHandle, object[], object>(GetFirst), 0, false);
        r_runtime.DefineFunction<BlobHandle>(this, StringLookup.beb(2120454395), new Func<BlobHandle, object[], object>(GetSecond), 0, false);
        r_runtime.DefineFunction<BlobHandle>(this, StringLookup.beb(2120454423), new Func<BlobHandle, object[], object>(GetThird), 0, false);
    }

    public readonly partial struct BlobHandle
    {
        private readonly CodabixBlob r_blob;

        public BlobHandle(CodabixBlob r_value)
        {
            r_blob = r_value;
        }
    }
}
