// Stand-in for Beckhoff's TwinCAT.Ads library, which no package registry serves here.
// Only the members the Beckhoff device plugin uses: a client of an ADS target held in memory (AdsTarget), no ADS protocol.

using TwinCAT.Ads.TypeSystem;
using TwinCAT.TypeSystem;

namespace TwinCAT.Ads
{
    /// <summary>The address of an ADS device: its AMS NetId (six numbers, e.g. 127.0.0.1.1.1) and AMS port.</summary>
    public sealed class AmsAddress
    {
        public AmsAddress(string netId, int port)
        {
            var parts = netId?.Split('.') ?? Array.Empty<string>();
            if (parts.Length != 6 || !parts.All(part => byte.TryParse(part, out _)))
                throw new FormatException($"'{netId}' is not an AMS NetId.");
            if (port is < 1 or > ushort.MaxValue)
                throw new ArgumentOutOfRangeException(nameof(port));
            this.NetId = netId!;
            this.Port = port;
        }

        public string NetId { get; }

        public int Port { get; }

        public override string ToString() => this.NetId + ":" + this.Port;
    }

    /// <summary>An error the ADS device answered.</summary>
    public sealed class AdsErrorException : Exception
    {
        public AdsErrorException(string message) : base(message)
        {
        }
    }

    /// <summary>The state of an ADS device.</summary>
    public enum AdsState
    {
        Invalid,
        Stop,
        Run,
    }

    /// <summary>The result of a read of the device state.</summary>
    public sealed class ResultReadDeviceState
    {
        internal ResultReadDeviceState(AdsState state) => this.State = state;

        public AdsState State { get; }

        public bool Succeeded => this.State == AdsState.Run;

        public void ThrowOnError()
        {
            if (!this.Succeeded)
                throw new AdsErrorException("The ADS device is not in the RUN state (" + this.State + ").");
        }
    }

    /// <summary>A client of an ADS device.</summary>
    public sealed class AdsClient : IDisposable
    {
        private AdsTarget? target;

        public int Timeout { get; set; } = 5000;

        public bool IsConnected => this.target is not null;

        internal AdsTarget Target => this.target ?? throw new InvalidOperationException("The client is not connected.");

        public void Connect(AmsAddress address) => this.target = AdsTarget.Get(address.NetId, address.Port);

        public Task<ResultReadDeviceState> ReadStateAsync(CancellationToken cancel) => Task.FromResult(new ResultReadDeviceState(this.Target.State));

        /// <summary>Reads the value of a symbol as <paramref name="type"/>.</summary>
        public object ReadValue(string symbolPath, Type type) => this.Target.Read(symbolPath, type);

        /// <summary>Writes the value of a symbol (converted to the symbol's type).</summary>
        public void WriteValue(string symbolPath, object value) => this.Target.Write(symbolPath, value);

        public void Dispose() => this.target = null;
    }

    /// <summary>
    /// An ADS device held in memory: its state and its symbols (name → value; the symbol's type is the type of its value).
    /// Symbols are declared with <see cref="Define"/>; a dot in a name ("MAIN.counter") makes the part before it a container
    /// symbol of the symbol upload.
    /// </summary>
    public sealed class AdsTarget
    {
        private static readonly Dictionary<string, AdsTarget> targets = new();
        private readonly Dictionary<string, object> symbols = new(StringComparer.OrdinalIgnoreCase);

        private AdsTarget()
        {
        }

        public AdsState State { get; set; } = AdsState.Run;

        /// <summary>Gets the device at an address (a new device in the RUN state without symbols the first time).</summary>
        public static AdsTarget Get(string netId, int port)
        {
            lock (targets)
            {
                var key = netId + ":" + port;
                if (!targets.TryGetValue(key, out var target))
                    targets[key] = target = new AdsTarget();
                return target;
            }
        }

        /// <summary>Declares a symbol with its initial value (its type is the type of the value).</summary>
        public void Define(string path, object value)
        {
            lock (this.symbols)
                this.symbols[path] = value;
        }

        /// <summary>Returns the value of a symbol.</summary>
        public object GetValue(string path)
        {
            lock (this.symbols)
                return this.symbols.TryGetValue(path, out var value) ? value : throw NotFound(path);
        }

        internal object Read(string path, Type type)
        {
            var value = this.GetValue(path);
            return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal void Write(string path, object value)
        {
            lock (this.symbols)
            {
                if (!this.symbols.TryGetValue(path, out var current))
                    throw NotFound(path);
                if (current is Array currentArray)
                {
                    if (value is not Array array || array.Length != currentArray.Length)
                        throw new AdsErrorException($"The symbol '{path}' is an array of {currentArray.Length} elements.");
                    var converted = Array.CreateInstance(currentArray.GetType().GetElementType()!, array.Length);
                    for (int i = 0; i < array.Length; i++)
                        converted.SetValue(Convert.ChangeType(array.GetValue(i), converted.GetType().GetElementType()!, System.Globalization.CultureInfo.InvariantCulture), i);
                    value = converted;
                }
                else
                {
                    value = Convert.ChangeType(value, current.GetType(), System.Globalization.CultureInfo.InvariantCulture);
                }
                this.symbols[path] = value;
            }
        }

        /// <summary>The symbol tree: containers for the dotted prefixes, the symbols as their leaves.</summary>
        internal SymbolCollection GetSymbols()
        {
            var root = new SymbolCollection();
            lock (this.symbols)
            {
                foreach (var (path, value) in this.symbols.OrderBy(entry => entry.Key, StringComparer.OrdinalIgnoreCase))
                {
                    var parts = path.Split('.');
                    var level = root;
                    for (int i = 0; i < parts.Length; i++)
                    {
                        var instancePath = string.Join(".", parts.Take(i + 1));
                        var symbol = level.FirstOrDefault(item => item.InstanceName == parts[i]) as Symbol;
                        if (symbol is null)
                        {
                            symbol = new Symbol(parts[i], instancePath, i == parts.Length - 1 ? value.GetType() : null);
                            level.Add(symbol);
                        }
                        level = symbol.SubSymbolsCollection;
                    }
                }
            }
            return root;
        }

        private static AdsErrorException NotFound(string path) => new($"Symbol '{path}' not found (ADS error 0x710).");
    }
}

namespace TwinCAT.TypeSystem
{
    /// <summary>A symbol of an ADS device.</summary>
    public interface ISymbol
    {
        string InstanceName { get; }

        /// <summary>The full name to read and write the symbol with.</summary>
        string InstancePath { get; }

        /// <summary>The .NET type of the symbol's value, or <see langword="null"/> for a container (struct, program).</summary>
        Type? ManagedType { get; }

        ISymbolCollection<ISymbol> SubSymbols { get; }
    }

    public interface ISymbolCollection<out T> : IReadOnlyList<T>
    {
    }

    /// <summary>Loads the symbols of a device.</summary>
    public interface ISymbolServer
    {
        Task<ResultSymbols> GetSymbolsAsync(CancellationToken cancel);
    }

    /// <summary>The result of a symbol upload.</summary>
    public sealed class ResultSymbols
    {
        internal ResultSymbols(ISymbolCollection<ISymbol> symbols) => this.Symbols = symbols;

        public bool Succeeded => true;

        public ISymbolCollection<ISymbol> Symbols { get; }

        public void ThrowOnError()
        {
        }
    }
}

namespace TwinCAT.Ads.TypeSystem
{
    using TwinCAT.TypeSystem;

    public sealed class SymbolLoaderSettings
    {
        public static SymbolLoaderSettings Default { get; } = new();
    }

    /// <summary>Creates the symbol loader of a connected client.</summary>
    public static class SymbolLoaderFactory
    {
        public static object Create(AdsClient client, SymbolLoaderSettings settings) => new SymbolLoader(client);

        private sealed class SymbolLoader : ISymbolServer
        {
            private readonly AdsClient client;

            public SymbolLoader(AdsClient client) => this.client = client;

            public Task<ResultSymbols> GetSymbolsAsync(CancellationToken cancel) => Task.FromResult(new ResultSymbols(this.client.Target.GetSymbols()));
        }
    }

    internal sealed class SymbolCollection : List<ISymbol>, ISymbolCollection<ISymbol>
    {
    }

    internal sealed class Symbol : ISymbol
    {
        public Symbol(string instanceName, string instancePath, Type? managedType)
        {
            this.InstanceName = instanceName;
            this.InstancePath = instancePath;
            this.ManagedType = managedType;
        }

        public string InstanceName { get; }

        public string InstancePath { get; }

        public Type? ManagedType { get; }

        public SymbolCollection SubSymbolsCollection { get; } = new();

        public ISymbolCollection<ISymbol> SubSymbols => this.SubSymbolsCollection;
    }
}
