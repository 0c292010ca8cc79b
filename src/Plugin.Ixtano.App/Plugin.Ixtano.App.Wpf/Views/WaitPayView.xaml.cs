/*
 * Window shown while a payment is awaited. Generator builds a WaitPayModel from the title, the
 * description and the paid, cancel and pay-check callbacks, and once the window has loaded it
 * passes the window to onLoaded. Cancelling goes through the model both from CancelCommand and
 * when the window closes.
 */
using System;
using System.Windows;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Models;
using Plugin.Ixtano.App.Wpf.Resources;

namespace Plugin.Ixtano.App.Wpf.Views;

public partial class WaitPayView : Window
{
    #region Fields

    private readonly WaitPayModel _model;

    #endregion

    #region Construct

    private WaitPayView(WaitPayModel model)
    {
        _model = model;
        Resources.MergedDictionaries.Add(new Styles());
        InitializeComponent();
        DataContext = model;

        // Окно закрыли не через модель (Escape, крестик): ожидание оплаты прекращается.
        Closed += (_, _) => _model.Cancel();
    }

    #endregion

    #region Actions

    public RelayCommand CancelCommand => new(_model.Cancel, _model.CanCancel);

    public static Window Generator(
        string title,
        string description,
        Action<Window> onLoaded,
        Action onPaid,
        Action onCancel,
        Func<bool> checkPay)
    {
        var view = new WaitPayView(new WaitPayModel(title, description, onPaid, onCancel, checkPay));
        // The null-conditional call lets callers pass null for onLoaded. The handler receives the
        // window itself, not the model.
        view.Loaded += (_, _) => onLoaded?.Invoke(view);
        return view;
    }

    #endregion
}
