/*
 * Edits the Ixtano menu and organization connection settings and verifies them against the remote
 * services before a save is allowed. Properties write through to the loaded IxtanoConfig. Changing
 * a menu field resets AccessMenuItems to None, and changing an organization or terminal field
 * resets AccessOrganization to None. CheckAccess runs the menu check and then the organization
 * check, and each sets its status to Success or Fail. CanConfigSave requires valid text boxes and
 * both statuses at Success, so any edit made after a successful check forces a new check before
 * saving. ConfigSave then persists the config, recaches it and closes the session.
 */
using System;
using System.Linq;
using Clients.Ixtano.Clients;
using Clients.Ixtano.Models;
using LazyCache;
using Plugin.Ixtano.App.Extensions;
using Plugin.Ixtano.App.Helpers.Config;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Enums;
using Plugin.Ixtano.App.Wpf.ValidationRules;
using Plugin.Ixtano.App.Wpf.Views.Configs;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.Ixtano.App.Wpf.Models.Configs;

internal class IxtanoConfiguratorModel : BaseModel
{
    #region Fields

    private readonly IViewManager _viewManager;
    private readonly IxtanoConfig? _ixtanoConfig;
    /// <summary>
    /// Result of the last menu check; None means not checked since load or since MenuToken or
    /// MenuUrl last changed.
    /// </summary>
    private AccessStatus _accessMenuItems;
    /// <summary>
    /// Result of the last organization check; OrganizationToken, TerminalId and OrganizationUrl
    /// each reset it to None.
    /// </summary>
    private AccessStatus _accessOrganization;

    #endregion

    #region Props
    
    public string MenuToken
    {
        get => _ixtanoConfig.MenuToken;
        set
        {
            if (_ixtanoConfig.MenuToken != value)
            {
                _ixtanoConfig.MenuToken = value;
                // Resetting here keeps CanConfigSave false until MenuItemsCheckAccess succeeds
                // with the new token.
                AccessMenuItems = AccessStatus.None;
                OnPropertyChanged(nameof(MenuToken));
            }
        }
    }
    
    public string OrganizationToken
    {
        get => _ixtanoConfig.OrganizationToken;
        set
        {
            if (_ixtanoConfig.OrganizationToken != value)
            {
                _ixtanoConfig.OrganizationToken = value;
                AccessOrganization = AccessStatus.None;
                OnPropertyChanged(nameof(OrganizationToken));
            }
        }
    }

    public string TerminalId
    {
        get => _ixtanoConfig.TerminalId;
        set
        {
            if (_ixtanoConfig.TerminalId != value)
            {
                _ixtanoConfig.TerminalId = value;
                // The terminal id only feeds the organization lookup, so only that status is
                // cleared.
                AccessOrganization = AccessStatus.None;
                OnPropertyChanged(nameof(TerminalId));
            }
        }
    }
    
    public string MenuUrl
    {
        get => _ixtanoConfig.MenuUrl;
        set
        {
            if (_ixtanoConfig.MenuUrl != value)
            {
                _ixtanoConfig.MenuUrl = value;
                AccessMenuItems = AccessStatus.None;
                OnPropertyChanged(nameof(MenuUrl));
            }
        }
    }
    
    public string OrganizationUrl
    {
        get => _ixtanoConfig.OrganizationUrl;
        set
        {
            if (_ixtanoConfig.OrganizationUrl != value)
            {
                _ixtanoConfig.OrganizationUrl = value;
                AccessOrganization = AccessStatus.None;
                OnPropertyChanged(nameof(OrganizationUrl));
            }
        }
    }

    public AccessStatus AccessMenuItems
    {
        get => _accessMenuItems;
        set
        {
            if (_accessMenuItems != value)
            {
                _accessMenuItems = value;
                OnPropertyChanged(nameof(AccessMenuItems));
            }
        }
    }

    public AccessStatus AccessOrganization
    {
        get => _accessOrganization;
        set
        {
            if (_accessOrganization != value)
            {
                _accessOrganization = value;
                OnPropertyChanged(nameof(AccessOrganization));
            }
        }
    }
    
    #endregion

    #region Construct

    public IxtanoConfiguratorModel()
    {
    }

    public IxtanoConfiguratorModel(IViewManager viewManager)
    {
        _ixtanoConfig = new IxtanoConfigLoader().Load();
        _viewManager = viewManager;
        // Both checks start at None, so saving first needs a successful CheckAccess.
        AccessMenuItems = AccessStatus.None;
        AccessOrganization = AccessStatus.None;
    }

    #endregion
    
    #region Implementation
    
    /// <summary>
    /// Builds the client from the current, still unsaved config, so the check uses what was typed
    /// into the form. Success needs at least one menu item; an empty list counts as Fail, and any
    /// exception is logged and also counts as Fail.
    /// </summary>
    public void MenuItemsCheckAccess()
    {
        try
        {
            var menuItemsClient = new MenuItemsClient(_ixtanoConfig, Log.Logger, PluginContext.AppCache);
            var menuItems = menuItemsClient.GetMenuItems();
            AccessMenuItems = menuItems.Any() ? AccessStatus.Success : AccessStatus.Fail;
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            AccessMenuItems = AccessStatus.Fail;
        }
    }
    
    public void OrganizationCheckAccess()
    {
        try
        {
            var organizationClient = new OrganizationClient(_ixtanoConfig, Log.Logger, PluginContext.AppCache);
            var organizations = organizationClient.GetOrganizations();
            // An empty organization list counts as a failure, and the operator gets an error
            // message.
            if (!organizations.Any())
            {
                AccessOrganization = AccessStatus.Fail;
                PluginContext.Operations.AddErrorMessage("Не удалось получить доступ к списку организаций. Возможно введенный адрес или токен не верны.");
                return;
            }
            
            // Reached only when the list was non-empty; a null result here fails with its own
            // operator message.
            var organization = organizationClient.GetOrganization();
            if (organization == null)
            {
                AccessOrganization = AccessStatus.Fail;
                PluginContext.Operations.AddErrorMessage("Не удалось получить информацию об организации. Введенный id терминала не найден в ответе сервера.");
                return;
            }
            
            AccessOrganization = AccessStatus.Success;
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            AccessOrganization = AccessStatus.Fail;
        }
    }

    #endregion
    
    #region Actions
  
    public void CheckAccess()
    {
        // Both checks always run in this order; a failed menu check does not skip the organization
        // check.
        RunLoadingOperation(() =>
        {
            MenuItemsCheckAccess();
            OrganizationCheckAccess();
            
        });
    }

    public bool CanCheckAccess()
    {
        try
        {
            if (_ixtanoConfig == null)
            {
                return false;
            }
            
             // If the window is some other type, the cast gives null and the next line throws,
             // which the catch turns into false.
             var view = ViewModel.Window as IxtanoConfiguratorView;
             
             if (!new NotNullStringValidationRule().Validate(view.MenuTokenTextBox.Text, null).IsValid)
             {
                 return false;
             }
             
             if (!new NotNullStringValidationRule().Validate(view.OrganizationTokenTextBox.Text, null).IsValid)
             {
                 return false;
             }
        
             if (!new NotNullStringValidationRule().Validate(view.TerminalIdTextBox.Text, null).IsValid)
             {
                 return false;
             }
             
             // Only the two URLs get the server address rule; the tokens and terminal id just need
             // non-blank text.
             if (!new ServerAddressValidationRule().Validate(view.MenuUrlTextBox.Text, null).IsValid)
             {
                 return false;
             }
        
             if (!new ServerAddressValidationRule().Validate(view.OrganizationUrlTextBox.Text, null).IsValid)
             {
                 return false;
             }
            
            return true;
        }
        catch
        {
            return false;
        }
    }
    
    public void ConfigSave()
    {
        if (!ViewModel.ShowCheckPermissionPopup(_viewManager))
        {
            return;
        }
        
        RunLoadingOperation(() =>
        {
            new IxtanoConfigLoader().Save(_ixtanoConfig);
            PluginContext.AppCache.Remove("IxtanoConfig");
            // Replaces the cached IxtanoConfig with the saved instance, expiring one minute after
            // saving.
            PluginContext.AppCache.Add("IxtanoConfig", _ixtanoConfig, DateTimeOffset.Now.AddMinutes(1));
         
            PluginContext.ViewSession.Close();
        });
    }
    
    public bool CanConfigSave()
    {
        if (!CanCheckAccess())
        {
            return false;
        }

        // Both statuses must come from a check run after the last relevant edit, because the
        // setters reset them to None.
        if (AccessMenuItems is not AccessStatus.Success)
        {
            return false;
        }

        if (AccessOrganization is not AccessStatus.Success)
        {
            return false;
        }

        return true;
    }
    
    #endregion
}
