/*
 * Rejects a bound value that is not a string or that PlcAddress.TryParse can't parse, each with
 * its own German message; any other value passes with no error content.
 */
using System.Globalization;
using System.Windows.Controls;

using IPS7Lnk.Advanced;

namespace Ui {
    public sealed class PlcAddressValidationRule: ValidationRule {
        public override ValidationResult Validate(object? value, CultureInfo cultureInfo) {
            if (value is not string s) {
                return new ValidationResult(false, "Wert ist nicht angegeben.");
            }

            if (!PlcAddress.TryParse(s, out _)) {
                return new ValidationResult(false, "Ungültige Adresse.");
            }

            return new ValidationResult(true, null);
        }
    }
}
