/*
 * Binds the Click configurator window to a ClickConfiguratorModel by forwarding each property to
 * the model. When Model is null, getters fall back to null, to 0 or to the default wait time from
 * IxtanoPluginConfig.Default, while setters assume a model exists. ApplyCommand pairs ConfigSave
 * with its guard CanConfigSave, and CloseCommand closes the window.
 */
using System.Windows;
using Plugin.Ixtano.App.Models;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Models.Configs;

namespace Plugin.Ixtano.App.Wpf.ViewModels.Configs;

internal class ClickConfiguratorViewModel : BaseViewModel
{
    #region Props

    public new ClickConfiguratorModel Model => base.Model as ClickConfiguratorModel;

    public string Server
    {
        get => Model?.Server;
        set => Model.Server = value;
    }

    public int ServiceId
    {
        get => Model?.ServiceId ?? 0;
        set => Model.ServiceId = value;
    }

    public int MerchantId
    {
        get => Model?.MerchantId ?? 0;
        set => Model.MerchantId = value;
    }

    public string SecretKey
    {
        get => Model?.SecretKey;
        set => Model.SecretKey = value;
    }

    public int MerchantUserId
    {
        get => Model?.MerchantUserId ?? 0;
        set => Model.MerchantUserId = value;
    }
    
    public int WaitingForPaymentInMinutes
    {
        get => Model?.WaitingForPaymentInMinutes ?? IxtanoPluginConfig.Default.WaitingForPaymentInMinutes;
        set => Model.WaitingForPaymentInMinutes = value;
    }

    #endregion

    #region Construct

    public ClickConfiguratorViewModel()
    {
        // Uses the model's parameterless constructor, which loads no configuration.
        base.Model = new ClickConfiguratorModel();
    }

    #endregion

    #region Actions

    /// <summary>
    /// Expression-bodied, so every read creates a new RelayCommand bound to the current Model.
    /// </summary>
    public RelayCommand ApplyCommand => new(Model.ConfigSave, Model.CanConfigSave);

    public RelayCommand CloseCommand => new(Window.Close);

    #endregion
}
