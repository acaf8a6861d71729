using System.Globalization;
using System.Windows.Controls;

namespace PlatinumTools.Validators;

/// <summary>
/// A device serial number is 1 to 9 letters or digits: the device keeps it in a 9-byte field.
/// </summary>
public class PTISerialNumberValidator : ValidationRule
{
    private const int MaxLength = 9;

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var serialNumber = value as string ?? string.Empty;
        if (serialNumber.Length is < 1 or > MaxLength || !serialNumber.All(char.IsAsciiLetterOrDigit))
        {
            return new ValidationResult(false, $"A serial number is 1 to {MaxLength} letters or digits.");
        }

        return ValidationResult.ValidResult;
    }
}
