/*
 * Attached property that, when set to true on a Window, closes that window when the Escape key is
 * released.
 */
using System.Windows;
using System.Windows.Input;

namespace Plugin.Ixtano.App.Wpf.Behaviors;

public static class WindowKeyUpBehavior
{
    #region Props

    public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached(
        "Enable", typeof(bool), typeof(WindowKeyUpBehavior), new PropertyMetadata(false, OnEnableChanged));

    public static bool GetEnable(DependencyObject element)
    {
        return (bool)element.GetValue(EnableProperty);
    }

    public static void SetEnable(DependencyObject element, bool value)
    {
        element.SetValue(EnableProperty, value);
    }

    #endregion

    #region Implementation

    private static void OnEnableChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        if (element is Window window)
        {
            // Unsubscribing first stops repeated true assignments from stacking handlers, and
            // setting false leaves the handler removed. Elements that are not a Window are
            // ignored.
            window.KeyUp -= OnKeyUp;
            if ((bool)e.NewValue)
            {
                window.KeyUp += OnKeyUp;
            }
        }
    }

    private static void OnKeyUp(object sender, KeyEventArgs e)
    {
        // Only Escape reacts, on key release. Other keys pass through, and e.Handled is never set.
        if (e.Key == Key.Escape)
        {
            ((Window)sender).Close();
        }
    }

    #endregion
}
