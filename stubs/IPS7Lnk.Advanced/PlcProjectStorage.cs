// Stand-in for the IPS7Lnk.Advanced SDK (the maker's S7 SDK, served by no registry): the base of the storages a project
// is read from and written to (a file, a directory, the data of a file, an archive), which the IPS7Lnk toolkit (IPS7Lnk.Advanced.Toolkit)
// derives from, and the SDK's licence registration, which records the objects that register (it checks nothing).
using System.Collections.Generic;
using System.IO;

namespace IPS7Lnk.Advanced.ProjectModel.Storage
{
    public enum PlcProjectStorageType
    {
        File,
        Directory,
    }

    public enum PlcProjectStorageMode
    {
        Read,
        Write,
    }

    public abstract class PlcProjectStorage
    {
        protected PlcProjectStorage(PlcProjectStorageType type)
        {
            this.Type = type;
        }

        public PlcProjectStorageType Type { get; }

        public abstract bool Exists { get; }

        public abstract string Name { get; }

        public virtual string? Extension => Path.GetExtension(this.Name);

        public virtual PlcProjectStorage? Parent => null;

        public virtual void Create() => throw new NotSupportedException();

        public virtual IDisposable? NormalizeAccess() => null;

        // the item of that name; one that does not exist (Exists is false) where the storage holds none
        public virtual PlcProjectStorage? Item(string name, PlcProjectStorageType type)
        {
            return this.Items(type).FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? new MissingStorage(name, type, this);
        }

        public virtual IEnumerable<PlcProjectStorage> Items() => Array.Empty<PlcProjectStorage>();

        public IEnumerable<PlcProjectStorage> Items(bool preload) => preload ? this.Items().ToList() : this.Items();

        public virtual IEnumerable<PlcProjectStorage> Items(string pattern) => this.Items();

        public virtual IEnumerable<PlcProjectStorage> Items(string pattern, bool recursive) => this.Items(pattern);

        public virtual IEnumerable<PlcProjectStorage> Items(PlcProjectStorageType type) => this.Items().Where(item => item.Type == type);

        public virtual IEnumerable<PlcProjectStorage> Items(PlcProjectStorageType type, string pattern) => this.Items(type);

        public virtual IEnumerable<PlcProjectStorage> Items(PlcProjectStorageType type, string pattern, bool recursive) => this.Items(type, pattern);

        public virtual bool TryOpen(PlcProjectStorageMode mode, out Stream? stream)
        {
            stream = null;
            return false;
        }

        public virtual bool TryRead(out StreamReader? reader)
        {
            reader = this.TryOpen(PlcProjectStorageMode.Read, out Stream? stream) ? new StreamReader(stream!) : null;
            return reader != null;
        }

        public virtual bool TryRead(out BinaryReader? reader)
        {
            reader = this.TryOpen(PlcProjectStorageMode.Read, out Stream? stream) ? new BinaryReader(stream!) : null;
            return reader != null;
        }

        // writes the storage anew (what it held before is dropped)
        public virtual bool TryWrite(out StreamWriter? writer)
        {
            writer = null;
            if (this.TryOpen(PlcProjectStorageMode.Write, out Stream? stream) && stream!.CanWrite)
            {
                stream.SetLength(0);
                writer = new StreamWriter(stream);
            }
            return writer != null;
        }

        public override string ToString() => this.Name;

        private sealed class MissingStorage : PlcProjectStorage
        {
            private readonly PlcProjectStorage parent;

            public MissingStorage(string name, PlcProjectStorageType type, PlcProjectStorage parent)
                : base(type)
            {
                this.Name = name;
                this.parent = parent;
            }

            public override bool Exists => false;

            public override string Name { get; }

            public override PlcProjectStorage? Parent => this.parent;
        }
    }
}

namespace IPS7Lnk.Advanced
{
    public static class Licenser
    {
        private static readonly List<object> Handlers = new List<object>();

        public static void RegisterLicenseHandler(object handler)
        {
            lock (Handlers)
                Handlers.Add(handler);
        }

        public static void RegisterLicenseHandler<T>(T handler, object[] contexts) where T : class
        {
            RegisterLicenseHandler(handler);
        }
    }
}
