/*
 * Accepts only strings with at least one non-whitespace character; blank strings and any
 * non-string value, including null, fail with separate messages.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Plugin.Ixtano.App.Wpf.ValidationRules;

internal sealed class NotNullStringValidationRule : ValidationRule
{
    #region Validation

    public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
    {
        if (value is string stringValue)
        {
            return string.IsNullOrWhiteSpace(stringValue) ? new ValidationResult(false, "Значение не может быть пустым") : new ValidationResult(true, null);
        }

        return new ValidationResult(false, "Значение должно быть строкой");
    }

    #endregion
}
