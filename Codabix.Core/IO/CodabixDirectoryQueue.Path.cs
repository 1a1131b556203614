#nullable disable

using System.IO;

namespace Codabix.IO
{
    public partial class CodabixDirectoryQueue<T>
    {
        public CodabixDirectoryQueue(string directoryPath, SerializeDelegate serialize, DeserializeDelegate deserialize) : this(new DirectoryInfo(directoryPath), serialize, deserialize)
        {
        }
    }
}
