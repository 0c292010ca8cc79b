/*
 * Settings window for the Click configuration: it hosts a ClickConfiguratorViewModel whose model
 * receives the host's view manager, with this window as both the view model's Window and the
 * data-binding source.
 */
using System.Windows;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Models.Configs;
using Plugin.Ixtano.App.Wpf.Resources;
using Plugin.Ixtano.App.Wpf.ViewModels.Configs;
using Resto.Front.Api.UI;

namespace Plugin.Ixtano.App.Wpf.Views.Configs;

public partial class ClickConfiguratorView : Window
{
    #region Construct

    public ClickConfiguratorView(IViewManager viewManager)
    {
        // Merged before InitializeComponent so that styles the XAML refers to can already be found
        // while the markup is loaded.
        Resources.MergedDictionaries.Add(new Styles());
        InitializeComponent();

        BaseViewModel viewModel = new ClickConfiguratorViewModel();
        viewModel.Model = new ClickConfiguratorModel(viewManager);
        viewModel.Window = this;
        DataContext = viewModel;
    }

    #endregion
}
