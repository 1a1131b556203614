/*
 * Rejects missing or blank text in WPF bindings, and each kind of blank is allowed by its own
 * flag. All flags default to false, so by default only text containing a non-whitespace character
 * passes; non-string values take the null branch.
 */
using System.Globalization;
using System.Windows.Controls;

public sealed class RequiredTextValidationRule : ValidationRule
{
    private bool allowEmpty;
    private bool allowNull;
    private bool allowWhitespace;

    public bool AllowNull
    {
        get { return this.allowNull; }
        set { this.allowNull = value; }
    }

    public bool AllowEmpty
    {
        get { return this.allowEmpty; }
        set { this.allowEmpty = value; }
    }

    public bool AllowWhitespace
    {
        get { return this.allowWhitespace; }
        set { this.allowWhitespace = value; }
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        string text = value as string;
        if (text == null)
        {
            if (!this.allowNull)
            {
                return new ValidationResult(false, "A value is required.");
            }

            return new ValidationResult(true, null);
        }

        if (text.Length == 0 && !this.allowEmpty)
        {
            return new ValidationResult(false, "The value must not be empty.");
        }

        // Empty text also reaches this check, and trimming it leaves length 0. With AllowEmpty
        // true and AllowWhitespace false, "" passes the empty check but is rejected here.
        if (text.Trim().Length == 0 && !this.allowWhitespace)
        {
            return new ValidationResult(false, "The value must not consist only of whitespace.");
        }

        return new ValidationResult(true, null);
    }
}
