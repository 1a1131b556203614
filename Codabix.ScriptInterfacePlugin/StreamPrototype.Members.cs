using System;
using System.IO;
using System.Threading.Tasks;
using Jurassic;

// streams.openFile(path) resolves with the file's text, streams.createFile(path, text) writes it, streams.deleteFile(path)
// deletes it; a relative path is taken from the project directory.
internal sealed partial class StreamPrototype
{
    private string GetPath(object[] arguments)
    {
        string path = TypeConverter.ToString(arguments.Length > 0 ? arguments[0] : Undefined.Value);
        return Path.GetFullPath(path, runtime.GetSession().GetServiceHost().GetDataDirectory());
    }

    private object OpenFile(object thisObject, object[] arguments)
    {
        string path = GetPath(arguments);
        return runtime.CreatePromise(() => File.ReadAllTextAsync(path));
    }

    private object CreateFile(object thisObject, object[] arguments)
    {
        string path = GetPath(arguments);
        string text = arguments.Length > 1 ? TypeConverter.ToString(arguments[1]) : string.Empty;
        return runtime.CreatePromise(async () =>
        {
            await File.WriteAllTextAsync(path, text);
            return Undefined.Value;
        });
    }

    private object DeleteFile(object thisObject, object[] arguments)
    {
        string path = GetPath(arguments);
        return runtime.CreatePromise(() =>
        {
            File.Delete(path);
            return Task.FromResult(Undefined.Value);
        });
    }
}
