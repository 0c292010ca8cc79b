/*
 * Base for view models that wraps a BaseModel and re-raises its property change events as its own.
 * It also holds the window that receives the loading spinner and runs the settings permission
 * check.
 */
using System.ComponentModel;
using System.Windows;
using Plugin.Ixtano.App.Behaviors;
using Resto.Front.Api.UI;

namespace Plugin.Ixtano.App.Wpf.Base;

public abstract class BaseViewModel : INotifyPropertyChanged
{
    #region Fields

    private BaseModel _model;

    // Окно хранится как object: без окна (Mono, тесты) типы WPF не загружаются.
    private object _window;

    #endregion

    #region Props

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Setting Model links the model back to this view model, so that RunLoadingOperation can
    /// toggle loading. Assigning null throws.
    /// </summary>
    public BaseModel Model
    {
        get => _model;
        set
        {
            _model = value;
            _model.ViewModel = this;
            _model.PropertyChanged += (_, e) => PropertyChanged?.Invoke(this, e);
        }
    }

    public Window Window
    {
        get => _window as Window;
        set => _window = value;
    }

    #endregion

    #region Implementation

    public bool ShowCheckPermissionPopup(IViewManager viewManager)
    {
        // Asks for the EDIT_PLUGIN_SETTINGS right; ConfigSave stops when this returns false.
        return PluginContext.Operations.ShowCheckPermissionPopup(viewManager, "EDIT_PLUGIN_SETTINGS");
    }

    /// <summary>
    /// Does nothing until a window has been set.
    /// </summary>
    internal void SetLoading(bool loading)
    {
        if (_window != null)
        {
            SetWindowLoading(loading);
        }
    }

    private void SetWindowLoading(bool loading)
    {
        LoadingSpinnerBehavior.SetLoading(Window, loading);
    }

    #endregion
}
