using System.Windows;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Models.Configs;
using Plugin.Ixtano.App.Wpf.Resources;
using Plugin.Ixtano.App.Wpf.ViewModels.Configs;
using Resto.Front.Api.UI;

namespace Plugin.Ixtano.App.Wpf.Views.Configs;

public partial class PayMeConfiguratorView : Window
{
    #region Construct

    /// <summary>
    /// Settings window for the PayMe configuration: the view model gets a PayMeConfiguratorModel
    /// made from the host's view manager and a back reference to this window, then becomes its
    /// DataContext.
    /// </summary>
    public PayMeConfiguratorView(IViewManager viewManager)
    {
        // The styles are added ahead of InitializeComponent, so lookups made while the XAML loads
        // can resolve them.
        Resources.MergedDictionaries.Add(new Styles());
        InitializeComponent();

        BaseViewModel viewModel = new PayMeConfiguratorViewModel();
        viewModel.Model = new PayMeConfiguratorModel(viewManager);
        viewModel.Window = this;
        DataContext = viewModel;
    }

    #endregion
}
