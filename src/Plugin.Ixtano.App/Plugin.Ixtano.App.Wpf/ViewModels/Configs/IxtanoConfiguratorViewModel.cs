/*
 * Binds the Ixtano configurator window to an IxtanoConfiguratorModel, forwarding the URLs, tokens,
 * terminal id and both access statuses. When Model is null, getters return null or
 * AccessStatus.None. CheckAccessCommand and ApplyCommand are built from the model's action and
 * guard pairs. As a result, Apply is guarded by CanConfigSave, which needs both checks at Success.
 */
using System.Windows;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Enums;
using Plugin.Ixtano.App.Wpf.Models.Configs;

namespace Plugin.Ixtano.App.Wpf.ViewModels.Configs;

internal sealed class IxtanoConfiguratorViewModel : BaseViewModel
{
    #region Props

    public new IxtanoConfiguratorModel Model => base.Model as IxtanoConfiguratorModel;

    public string MenuUrl
    {
        get => Model?.MenuUrl;
        set => Model.MenuUrl = value;
    }

    public string MenuToken
    {
        get => Model?.MenuToken;
        set => Model.MenuToken = value;
    }

    public string OrganizationUrl
    {
        get => Model?.OrganizationUrl;
        set => Model.OrganizationUrl = value;
    }

    public string OrganizationToken
    {
        get => Model?.OrganizationToken;
        set => Model.OrganizationToken = value;
    }


    public string TerminalId
    {
        get => Model?.TerminalId;
        set => Model.TerminalId = value;
    }

    public AccessStatus AccessMenuItems
    {
        get => Model?.AccessMenuItems ?? AccessStatus.None;
        set => Model.AccessMenuItems = value;
    }

    public AccessStatus AccessOrganization
    {
        get => Model?.AccessOrganization ?? AccessStatus.None;
        set => Model.AccessOrganization = value;
    }

    #endregion

    #region Construct

    public IxtanoConfiguratorViewModel()
    {
        // Uses the model's parameterless constructor, which loads no IxtanoConfig.
        base.Model = new IxtanoConfiguratorModel();
    }

    #endregion

    #region Actions

    /// <summary>
    /// Each read builds a new command from the current Model.
    /// </summary>
    public RelayCommand CheckAccessCommand => new(Model.CheckAccess, Model.CanCheckAccess);

    public RelayCommand ApplyCommand => new(Model.ConfigSave, Model.CanConfigSave);

    public RelayCommand CloseCommand => new(Window.Close);

    #endregion
}
