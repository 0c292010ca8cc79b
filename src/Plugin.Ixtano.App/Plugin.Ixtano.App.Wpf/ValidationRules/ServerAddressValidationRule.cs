/*
 * Treats a string as a valid server address when UriBuilder can parse it. Malformed text fails
 * through the caught UriFormatException, and non-string values, including null, fail without
 * parsing.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Plugin.Ixtano.App.Wpf.ValidationRules;

internal sealed class ServerAddressValidationRule : ValidationRule
{
    #region Validation

    public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
    {
        if (value is string stringValue)
        {
            try
            {
                // UriBuilder falls back to http when the text has no scheme, so a bare host name
                // passes.
                _ = new UriBuilder(stringValue);
                return new ValidationResult(true, null);
            }
            catch (UriFormatException)
            {
                return new ValidationResult(false, "Введен не корректный сервер");
            }
            catch (ArgumentNullException)
            {
                return new ValidationResult(false, "Необходимо ввести адрес сервера");
            }
        }
        else
        {
            return new ValidationResult(false, "Адрес сервера не корректен");
        }
    }

    #endregion
}
