// Stand-in for the maker's SINUMERIK SDK (Sinumerik.Advanced): only the members the Sinumerik device plugin (Codabix.SinumerikDevicePlugin) calls.
// An NCK is a table of variables held in memory per address (NckMemory.Get(address)); NckDevice reads and writes it.
// No S7/NCK protocol is spoken.
using System.Collections.Concurrent;
using System.Globalization;

namespace Sinumerik.Advanced;

/// <summary>The data type of an NCK variable.</summary>
public enum VariableType
{
    Int8,
    Int16,
    Int32,
    UInt8,
    UInt16,
    UInt32,
    Float32,
    Float64,
    String
}

/// <summary>The address of an NCK variable: its name (e.g. <c>/Channel/Parameter/R</c>) and an optional index.</summary>
public readonly struct NckIdentity : IEquatable<NckIdentity>
{
    public NckIdentity(string name, int? index = null)
    {
        Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentException("An NCK variable needs a name.", nameof(name)) : name;
        Index = index;
    }

    public string Name { get; }

    public int? Index { get; }

    public bool Equals(NckIdentity other) => string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && Index == other.Index;

    public override bool Equals(object? obj) => obj is NckIdentity other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Name.ToUpperInvariant(), Index);

    public override string ToString() => Index is null ? Name : Name + "[" + Index.Value.ToString(CultureInfo.InvariantCulture) + "]";
}

/// <summary>An error the NCK reports.</summary>
public sealed class NckException : Exception
{
    public NckException(string message)
        : base(message)
    {
    }
}

/// <summary>The variables of an NCK, held in memory per address.</summary>
public sealed class NckMemory
{
    private static readonly ConcurrentDictionary<string, NckMemory> memories = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<NckIdentity, object> variables = new();

    private NckMemory()
    {
    }

    public static NckMemory Get(string address) => memories.GetOrAdd(address, _ => new NckMemory());

    /// <summary>Declares a variable with its value (its type is the value's type).</summary>
    public void Define(NckIdentity identity, object value) => variables[identity] = value;

    public object GetValue(NckIdentity identity) => variables.TryGetValue(identity, out var value) ? value : throw new NckException($"Variable '{identity}' does not exist.");

    internal void SetValue(NckIdentity identity, object value)
    {
        var current = GetValue(identity);
        variables[identity] = Convert.ChangeType(value, current.GetType(), CultureInfo.InvariantCulture);
    }
}

/// <summary>A connection to the NCK at an address (with its MPI address).</summary>
public sealed class NckDevice : IDisposable
{
    private NckMemory? memory;

    public NckDevice(string address, int mpiAddress)
    {
        Address = address;
        MpiAddress = mpiAddress;
    }

    public string Address { get; }

    public int MpiAddress { get; }

    public bool IsConnected => memory is not null;

    public void Connect()
    {
        if (string.IsNullOrWhiteSpace(Address) || Address == "0.0.0.0")
        {
            throw new NckException($"Cannot connect to the NCK at '{Address}'.");
        }

        memory = NckMemory.Get(Address);
    }

    public object ReadVariable(NckIdentity identity) => (memory ?? throw new NckException("Not connected.")).GetValue(identity);

    public void WriteVariable(NckIdentity identity, object value) => (memory ?? throw new NckException("Not connected.")).SetValue(identity, value);

    public void Dispose() => memory = null;
}
