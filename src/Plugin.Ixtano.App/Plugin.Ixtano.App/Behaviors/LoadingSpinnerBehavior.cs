/*
 * Attached Owner property plus SetLoading, which marks a window busy. SetLoading sets the wait
 * cursor and disables the content either on the window stored as Owner on the given window or,
 * when none is stored, on that window itself.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Plugin.Ixtano.App.Behaviors;

public static class LoadingSpinnerBehavior
{
    #region Props

    public static readonly DependencyProperty OwnerProperty = DependencyProperty.RegisterAttached(
        "Owner", typeof(Window), typeof(LoadingSpinnerBehavior));

    public static Window GetOwner(DependencyObject element)
    {
        return (Window)element.GetValue(OwnerProperty);
    }

    public static void SetOwner(DependencyObject element, Window value)
    {
        element.SetValue(OwnerProperty, value);
    }

    #endregion

    #region Actions

    /// <summary>Показывает, что окно занято: курсор ожидания и недоступное содержимое. Можно вызывать из любого потока.</summary>
    public static void SetLoading(Window window, bool loading)
    {
        // BeginInvoke queues the change on the window's UI thread and returns at once, so the
        // update happens later than the call.
        window.Dispatcher.BeginInvoke(new Action(() =>
        {
            var owner = GetOwner(window) ?? window;
            owner.Cursor = loading ? Cursors.Wait : null;
            // Only the root content is disabled; the window itself stays enabled, and content that
            // is not a UIElement is left as it is.
            if (owner.Content is UIElement content)
            {
                content.IsEnabled = !loading;
            }

            // Disabling content does not re-run CanExecute by itself, so commands are asked to
            // query their state again.
            CommandManager.InvalidateRequerySuggested();
        }));
    }

    #endregion
}
