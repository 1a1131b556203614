using System;
using System.Collections.Generic;
using System.Diagnostics;
using Codabix;

/// <summary>
/// Adresse eines Melsec-Geraeteelements, zum Beispiel <c>M100</c> oder <c>D200.2</c>.
/// </summary>
internal sealed partial class DeviceAddress
{
    private readonly DeviceCode code;

    private readonly int address;

    private readonly int? bit;

    private readonly bool isBit;

    private static readonly IDictionary<DeviceCode, (string Name, bool IsHexadecimal, bool IsBit)> melsecDeviceDescriptors = new Dictionary<DeviceCode, (string Name, bool IsHexadecimal, bool IsBit)>
    {
        { DeviceCode.InputRelay, ("X", true, true) },
        { DeviceCode.OutputRelay, ("Y", true, true) },
        { DeviceCode.LinkRelay, ("B", true, true) },
        { DeviceCode.InternalRelay, ("M", false, true) },
        { DeviceCode.SpecialRelay, ("SM", false, true) },
        { DeviceCode.LinkRegister, ("W", true, false) },
        { DeviceCode.DataRegister, ("D", false, false) },
        { DeviceCode.FileRegister, ("R", false, false) },
        { DeviceCode.SpecialLinkRegister, ("SW", true, false) },
        { DeviceCode.TsTimerContact, ("TS", false, true) },
        { DeviceCode.TcTimerCoil, ("TC", false, true) },
        { DeviceCode.TnTimerCurrentValue, ("TN", false, false) },
        { DeviceCode.SsRetenitiveTimerContact, ("SS", false, true) },
        { DeviceCode.ScRetenitiveTimerCoil, ("SC", false, true) },
        { DeviceCode.SnRetenitiveTimerCurrentValue, ("SN", false, false) },
        { DeviceCode.CsCounterContact, ("CS", false, true) },
        { DeviceCode.CcCounterCoil, ("CC", false, true) },
        { DeviceCode.CnCounterCurrentValue, ("CN", false, false) },
        { DeviceCode.LatchRelay, ("L", false, true) },
    };

    /// <summary>
    /// Initialisiert eine neue Instanz der <see cref="DeviceAddress"/>-Klasse mit dem angegebenen Geräte-Code, der Gerätenummer und optional einer Bitadresse.
    /// </summary>
    /// <param name="code">Der Geräte-Code der Melsec-Technologie.</param>
    /// <param name="address">Die Gerätenummer, die größer oder gleich 0 sein muss.</param>
    /// <param name="bit">Die optionale Bitadresse zwischen 0 und 15, die nur für Nicht-Bit-Geräte angegeben werden darf.</param>
    /// <exception cref="ArgumentException">Wird ausgelöst, wenn ein ungültiger Melsec-Gerätecode übergeben wird oder eine Bitadresse für ein Bit-Gerät angegeben wird.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Wird ausgelöst, wenn die Adresse kleiner als 0 ist oder die Bitadresse nicht zwischen 0 und 15 liegt.</exception>
    public DeviceAddress(DeviceCode code, int address, int? bit = null)
    {

        if (!melsecDeviceDescriptors.TryGetValue(code, out var descriptor))
        {
            throw new ArgumentException("Ungültiger Melsec-Gerätecode: " + code);
        }

        if (address < 0)
        {
            throw new ArgumentOutOfRangeException("Die Melsec-Gerätenummer muss größer oder gleich 0 sein.");
        }

        if (bit is not null)
        {
            if (descriptor.IsBit)
            {
                throw new ArgumentException("Für Bit-Geräte kann keine Bitadresse angegeben werden.");
            }

            if (bit.Value is < 0 or >= 16)
            {
                throw new ArgumentOutOfRangeException("Die Melsec-Bitadresse muss zwischen 0 und 15 liegen.");
            }
        }

        this.code = code;
        this.address = address;
        this.bit = bit;
        this.isBit = descriptor.IsBit;
    }

    [DebuggerStepThrough]
    public static implicit operator DeviceAddress(string a)
    {
        return FromString(a);
    }

    /// <inheritdoc/>
    public override string ToString()
    {
        var buffer = new System.Text.StringBuilder();

        if (!melsecDeviceDescriptors.TryGetValue(code, out var descriptor))
        {
            descriptor = new(code.ToString(), false, false);
        }

        buffer.Append(descriptor.Name);
        buffer.Append(address.ToString(descriptor.IsHexadecimal ? "X" : "D", System.Globalization.CultureInfo.InvariantCulture));

        if (bit is not null)
        {
            buffer.Append('.').Append(bit.Value.ToInvariantString());
        }

        return buffer.ToString();
    }
}
