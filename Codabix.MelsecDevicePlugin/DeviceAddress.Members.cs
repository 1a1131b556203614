using System;
using System.Globalization;
using System.Linq;

internal sealed partial class DeviceAddress
{
	public DeviceCode Code => code;

	public int Address => address;

	public int? Bit => bit;

	public bool IsBit => isBit;

	/// <summary>Parses an address like <c>M100</c>, <c>X1F</c> (hexadecimal devices) or <c>D200.2</c> (a bit of a word).</summary>
	public static DeviceAddress FromString(string text)
	{
		text = text?.Trim() ?? string.Empty;
		foreach (var (code, descriptor) in melsecDeviceDescriptors.OrderByDescending(d => d.Value.Name.Length))
		{
			if (!text.StartsWith(descriptor.Name, StringComparison.OrdinalIgnoreCase)
				|| text.Length == descriptor.Name.Length || !Uri.IsHexDigit(text[descriptor.Name.Length]))
			{
				continue;
			}

			var rest = text.Substring(descriptor.Name.Length);
			var dot = rest.IndexOf('.');
			int? bit = null;
			if (dot >= 0)
			{
				if (!int.TryParse(rest.Substring(dot + 1), NumberStyles.None, CultureInfo.InvariantCulture, out var bitNumber))
				{
					break;
				}

				bit = bitNumber;
				rest = rest.Substring(0, dot);
			}

			if (!int.TryParse(rest, descriptor.IsHexadecimal ? NumberStyles.AllowHexSpecifier : NumberStyles.None, CultureInfo.InvariantCulture, out var number))
			{
				break;
			}

			return new DeviceAddress(code, number, bit);
		}

		throw new FormatException($"'{text}' is not a Melsec device address (e.g. D100, M20, X1F, D200.2).");
	}
}
