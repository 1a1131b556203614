/*
 * Accepts a binding value only if it is a string that IPAddress.TryParse can read, so IPv6 and
 * shortened forms pass too; non-strings are treated like null.
 */
using System.Globalization;
using System.Net;
using System.Windows.Controls;

public sealed class IpAddressValidationRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        string text = value as string;
        if (text == null)
        {
            return new ValidationResult(false, "Please enter an IP address.");
        }

        IPAddress address = null;
        if (IPAddress.TryParse(text, out address))
        {
            return new ValidationResult(true, null);
        }

        return new ValidationResult(false, "The IP address is not valid.");
    }
}
