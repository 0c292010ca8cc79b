/*
 * Builds the guest-facing window bound to a GuestQrCodeModel. The constructor is private, so
 * Generator is the only way to create it from outside, and Generator moves the window onto the
 * first non-primary screen before maximizing it.
 */
using System.Windows;
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.Ixtano.App.Wpf.Models.GuestScreen;

namespace Plugin.Ixtano.App.Wpf.Views.GuestScreen;

public partial class GuestQrCodeView : Window
{
    #region Props

    public GuestQrCodeModel Model { get; } = new();

    #endregion

    #region Construct

    private GuestQrCodeView()
    {
        InitializeComponent();
        DataContext = Model;
    }

    #endregion

    #region Actions

    /// <summary>Окно для гостя: развёрнуто на весь второй (не основной) экран.</summary>
    public static Window Generator()
    {
        var view = new GuestQrCodeView();
        // When no non-primary screen is found and null comes back, the bounds are left as the XAML
        // sets them.
        var screen = ScreenHelper.GetScreen(item => !item.Primary);
        if (screen != null)
        {
            view.Left = screen.Bounds.Left;
            view.Top = screen.Bounds.Top;
            view.Width = screen.Bounds.Width;
            view.Height = screen.Bounds.Height;
        }

        // Maximizing waits for Loaded: a window maximizes on the monitor it is placed on, so the
        // bounds set above have to take effect first.
        view.Loaded += (_, _) => view.WindowState = WindowState.Maximized;
        return view;
    }

    #endregion
}
