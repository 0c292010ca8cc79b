/*
 * One-way converter that compares an AccessStatus with the ConverterParameter by the enum member's
 * name. For example, the parameter "Success" shows the element only for AccessStatus.Success. A
 * value of another type or a non-string parameter collapses the element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Plugin.Ixtano.App.Wpf.Enums;

namespace Plugin.Ixtano.App.Wpf.Converters;

/// <summary>Visible, когда статус совпадает с именем из ConverterParameter.</summary>
internal sealed class AccessStatusToVisibilityConverter : IValueConverter
{
    #region Implementation

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is AccessStatus status && status.ToString() == parameter as string ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    #endregion
}
