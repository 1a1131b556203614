using System.Linq;
using System.Text;
using Codabix;
using Jurassic;

// A blob (the value of a Blob node): length, fileName, mimeType; getBytes() (an array of bytes), getText() (UTF-8), toString().
internal sealed partial class BlobPrototype
{
    private object GetFirst(BlobHandle handle) => (double)handle.GetBlob().Count;

    private object GetSecond(BlobHandle handle) => (object)handle.GetBlob().FileName ?? Null.Value;

    private object GetThird(BlobHandle handle) => (object)handle.GetBlob().MediaType ?? Null.Value;

    private object GetFirst(BlobHandle handle, object[] arguments) => Engine.Array.New(handle.GetBlob().Select(b => (object)(int)b).ToArray());

    private object GetSecond(BlobHandle handle, object[] arguments) => Encoding.UTF8.GetString(handle.GetBlob().ToArray());

    private object GetThird(BlobHandle handle, object[] arguments) => handle.GetBlob().ToString();

    public readonly partial struct BlobHandle
    {
        public CodabixBlob GetBlob() => blob;
    }
}

// The Blob constructor: Blob.create(bytesOrText[, fileName[, mimeType]]) makes a blob (text as UTF-8),
// Blob.createFrom(path[, mimeType]) resolves with a blob of a file's bytes; calling Blob itself is refused.
internal sealed partial class UnsupportedFunction
{
    public BoxedValue<BlobPrototype.BlobHandle> Wrap(CodabixBlob blob) => new BoxedValue<BlobPrototype.BlobHandle>(GetPrototype(), new BlobPrototype.BlobHandle(blob));

    private static string GetOptional(object[] arguments, int index) =>
        arguments.Length > index && arguments[index] is not Undefined and not Null ? TypeConverter.ToString(arguments[index]) : null;

    private object Create(object thisObject, object[] arguments)
    {
        object data = arguments.Length > 0 ? arguments[0] : Undefined.Value;
        byte[] bytes = data is Jurassic.Library.ObjectInstance items ? FileSystemModule2.ToBytes(items) : Encoding.UTF8.GetBytes(TypeConverter.ToString(data));
        return Wrap(new CodabixBlob(bytes, GetOptional(arguments, 2), GetOptional(arguments, 1)));
    }

    private object CreateFrom(object thisObject, object[] arguments)
    {
        string path = System.IO.Path.GetFullPath(TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : Undefined.Value), engine.GetSession().GetServiceHost().GetDataDirectory());
        string mimeType = GetOptional(arguments, 1);
        return engine.CreatePromise(() => System.IO.File.ReadAllBytesAsync(path), bytes => Wrap(new CodabixBlob(bytes, mimeType, System.IO.Path.GetFileName(path))));
    }
}
