/*
 * WPF binding validation rule that accepts only dotted-quad IPv4 text.
 */
using System.Globalization;
using System.Windows.Controls;

namespace BravoLin;

public class IpAddressValidationRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        if (value is not string s)
        {
            return new ValidationResult(false, "This is not a valid IP Address");
        }

        var valid = false;
        if (!string.IsNullOrWhiteSpace(s))
        {
            var parts = s.Split('.');
            if (parts.Length == 4)
            {
                valid = parts.All(r => byte.TryParse(r, out _));
            }
        }

        return valid
            ? ValidationResult.ValidResult
            : new ValidationResult(false, "This is not a valid IP Address");
    }
}
