/*
 * Accepts a value only when its string form parses as an int; null, empty or non-numeric text and
 * numbers outside the int range all fail.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Plugin.Ixtano.App.Wpf.ValidationRules;

internal sealed class NotNullIntValidationRule : ValidationRule
{
    #region Validation

    public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
    {
        return int.TryParse(value?.ToString(), out _) ? new ValidationResult(true, null) : new ValidationResult(false, "Адрес сервера не корректен");
    }

    #endregion
}
