using System.Windows;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Models.Configs;
using Plugin.Ixtano.App.Wpf.Resources;
using Plugin.Ixtano.App.Wpf.ViewModels.Configs;
using Resto.Front.Api.UI;

namespace Plugin.Ixtano.App.Wpf.Views.Configs;

public partial class IxtanoConfiguratorView : Window
{
    #region Construct

    /// <summary>
    /// Settings window for the Ixtano configuration, pairing an IxtanoConfiguratorViewModel with a
    /// model built on the host's view manager and binding the window to it.
    /// </summary>
    public IxtanoConfiguratorView(IViewManager viewManager)
    {
        // The shared Styles dictionary has to be in place before InitializeComponent, because the
        // markup is loaded during that call.
        Resources.MergedDictionaries.Add(new Styles());
        InitializeComponent();

        BaseViewModel viewModel = new IxtanoConfiguratorViewModel();
        viewModel.Model = new IxtanoConfiguratorModel(viewManager);
        viewModel.Window = this;
        DataContext = viewModel;
    }

    #endregion
}
