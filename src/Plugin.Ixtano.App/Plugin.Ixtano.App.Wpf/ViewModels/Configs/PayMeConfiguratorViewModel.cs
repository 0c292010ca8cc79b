/*
 * Binds the PayMe configurator window to a PayMeConfiguratorModel, forwarding the server, cash
 * register credentials, wait time and a single access status. When Model is null, getters fall
 * back to null, to the IxtanoPluginConfig default wait time or to AccessStatus.None, while setters
 * assume a model. The three commands wrap the model's check and save methods with their guards,
 * plus the window's Close.
 */
using System.Windows;
using Plugin.Ixtano.App.Models;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Enums;
using Plugin.Ixtano.App.Wpf.Models.Configs;

namespace Plugin.Ixtano.App.Wpf.ViewModels.Configs;

internal sealed class PayMeConfiguratorViewModel : BaseViewModel
{
    #region Props

    public new PayMeConfiguratorModel Model => base.Model as PayMeConfiguratorModel;

    public string Server
    {
        get => Model?.Server;
        set => Model.Server = value;
    }

    public string CashRegisterId
    {
        get => Model?.CashRegisterId;
        set => Model.CashRegisterId = value;
    }

    public string CashRegisterPassword
    {
        get => Model?.CashRegisterPassword;
        set => Model.CashRegisterPassword = value;
    }

    public int WaitingForPaymentInMinutes
    {
        // Without a model this shows the default from IxtanoPluginConfig.Default rather than 0.
        get => Model?.WaitingForPaymentInMinutes ?? IxtanoPluginConfig.Default.WaitingForPaymentInMinutes;
        set => Model.WaitingForPaymentInMinutes = value;
    }

    public AccessStatus Access
    {
        get => Model?.Access ?? AccessStatus.None;
        set => Model.Access = value;
    }

    #endregion

    #region Construct

    public PayMeConfiguratorViewModel()
    {
        base.Model = new PayMeConfiguratorModel();
    }

    #endregion

    #region Actions

    /// <summary>
    /// Expression-bodied, so each read creates a new command from the current Model.
    /// </summary>
    public RelayCommand CheckAccessCommand => new(Model.CheckAccess, Model.CanCheckAccess);

    public RelayCommand ApplyCommand => new(Model.ConfigSave, Model.CanConfigSave);

    public RelayCommand CloseCommand => new(Window.Close);

    #endregion
}
