/*
 * Accepts whole numbers from 1 to 60 inclusive as the payment wait in minutes: 0 or -3 fail the
 * first check, 61 fails the second, and non-integer text fails outright.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Plugin.Ixtano.App.Wpf.ValidationRules;

internal sealed class WaitingForPaymentInMinutesValidationRule : ValidationRule
{
    #region Validation

    public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
    {
        if (int.TryParse(value?.ToString(), out var intValue))
        {
            if (intValue <= 0)
            {
                return new ValidationResult(false, "Время ожидание не может быть меньше или равно нулю");
            }

            if (intValue > 60)
            {
                return new ValidationResult(false, "Время ожидание не может превышать 60 минут");
            }
            
            return new ValidationResult(true, null);
        }
        else
        {
            return new ValidationResult(false, "Адрес сервера не корректен");
        }
    }

    #endregion
}
