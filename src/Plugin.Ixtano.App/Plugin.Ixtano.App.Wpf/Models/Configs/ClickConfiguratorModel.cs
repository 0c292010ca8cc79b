/*
 * Holds the editable Click payment settings, plus the plugin-wide payment wait time, for the
 * configurator window. The constructor that takes an IViewManager loads ClickConfig and
 * IxtanoPluginConfig from their loaders. Each property reads and writes straight through to one of
 * those two objects and raises a change notification only when the value actually differs.
 * CanConfigSave allows saving only when both configs are loaded and every text box of the
 * ClickConfiguratorView passes its validation rule. ConfigSave then asks for permission, persists
 * both configs, refreshes their cache entries and closes the view session.
 */
using System;
using System.Windows.Controls;
using Clients.Click.Models;
using LazyCache;
using Plugin.Ixtano.App.Helpers.Config;
using Plugin.Ixtano.App.Models;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.ValidationRules;
using Plugin.Ixtano.App.Wpf.Views.Configs;
using Resto.Front.Api.UI;

namespace Plugin.Ixtano.App.Wpf.Models.Configs;

internal class ClickConfiguratorModel : BaseModel
{
    #region Fields

    private readonly IViewManager _viewManager;
    /// <summary>
    /// Null when the parameterless constructor was used; in that case CanConfigSave returns false.
    /// </summary>
    private readonly ClickConfig? _clickConfig;
    private readonly IxtanoPluginConfig _ixtanoPluginConfig;

    #endregion

    #region Props

    public string Server
    {
        get => _clickConfig.Server;
        set
        {
            if (_clickConfig.Server != value)
            {
                _clickConfig.Server = value;
                OnPropertyChanged(nameof(Server));
            }
        }
    }

    public int ServiceId
    {
        get => _clickConfig.ServiceId;
        set
        {
            if (_clickConfig.ServiceId != value)
            {
                _clickConfig.ServiceId = value;
                OnPropertyChanged(nameof(ServiceId));
            }
        }
    }

    public int MerchantId
    {
        get => _clickConfig.MerchantId;
        set
        {
            if (_clickConfig.MerchantId != value)
            {
                _clickConfig.MerchantId = value;
                OnPropertyChanged(nameof(MerchantId));
            }
        }
    }

    public string SecretKey
    {
        get => _clickConfig.SecretKey;
        set
        {
            if (_clickConfig.SecretKey != value)
            {
                _clickConfig.SecretKey = value;
                OnPropertyChanged(nameof(SecretKey));
            }
        }
    }

    public int MerchantUserId
    {
        get => _clickConfig.MerchantUserId;
        set
        {
            if (_clickConfig.MerchantUserId != value)
            {
                _clickConfig.MerchantUserId = value;
                OnPropertyChanged(nameof(MerchantUserId));
            }
        }
    }
    
    /// <summary>
    /// This value is stored in IxtanoPluginConfig, not ClickConfig, so ConfigSave saves and caches
    /// it under the separate IxtanoPluginConfig key.
    /// </summary>
    public int WaitingForPaymentInMinutes
    {
        get => _ixtanoPluginConfig.WaitingForPaymentInMinutes;
        set
        {
            if (_ixtanoPluginConfig.WaitingForPaymentInMinutes != value)
            {
                _ixtanoPluginConfig.WaitingForPaymentInMinutes = value;
                OnPropertyChanged(nameof(WaitingForPaymentInMinutes));
            }
        }
    }

    #endregion

    #region Construct

    /// <summary>
    /// Leaves every field unset; only the IViewManager constructor loads the two configs.
    /// </summary>
    public ClickConfiguratorModel()
    {
    }

    public ClickConfiguratorModel(IViewManager viewManager)
    {
        _clickConfig = new ClickConfigLoader().Load();
        _ixtanoPluginConfig = new IxtanoPluginConfigLoader().Load();
        _viewManager = viewManager;
    }

    #endregion

    #region Actions

    public void ConfigSave()
    {
        // Nothing is saved when the permission popup does not return true.
        if (!ViewModel.ShowCheckPermissionPopup(_viewManager))
        {
            return;
        }

        RunLoadingOperation(() =>
        {
            new ClickConfigLoader().Save(_clickConfig);
            // The entry is removed and re-added with an absolute expiry one minute after saving,
            // so the cache holds the instance just written.
            PluginContext.AppCache.Remove("ClickConfig");
            PluginContext.AppCache.Add("ClickConfig", _clickConfig, DateTimeOffset.Now.AddMinutes(1));
            
            new IxtanoPluginConfigLoader().Save(_ixtanoPluginConfig);
            PluginContext.AppCache.Remove("IxtanoPluginConfig");
            PluginContext.AppCache.Add("IxtanoPluginConfig", _ixtanoPluginConfig, DateTimeOffset.Now.AddMinutes(1));

            // Runs only after both configs have been saved and recached.
            PluginContext.ViewSession.Close();
        });
    }

    public bool CanConfigSave()
    {
        try
        {
            if (_clickConfig == null)
            {
                return false;
            }

            if (_ixtanoPluginConfig == null)
            {
                return false;
            }

            // The checks read the raw text of the view's text boxes rather than the bound
            // properties, so text that never converted into an int property still blocks saving.
            // If the window is not a ClickConfiguratorView, the cast gives null and the access
            // below throws, which the catch turns into false.
            var view = ViewModel.Window as ClickConfiguratorView;

            if (!new ServerAddressValidationRule().Validate(view.ServerTextBox.Text, null).IsValid)
            {
                return false;
            }

            if (!new NotNullIntValidationRule().Validate(view.ServiceIdTextBox.Text, null).IsValid)
            {
                return false;
            }

            if (!new NotNullIntValidationRule().Validate(view.MerchantIdTextBox.Text, null).IsValid)
            {
                return false;
            }

            if (!new NotNullStringValidationRule().Validate(view.SecretKeyTextBox.Text, null).IsValid)
            {
                return false;
            }

            if (!new NotNullIntValidationRule().Validate(view.MerchantUserIdTextBox.Text, null).IsValid)
            {
                return false;
            }

            // Accepts only whole minutes from 1 to 60.
            if (!new WaitingForPaymentInMinutesValidationRule().Validate(view.WaitingForPaymentInMinutesTextBox.Text, null).IsValid)
            {
                return false;
            }

            return true;
        }
        catch
        {
            // Any exception makes the check fail instead of propagating to the command.
            return false;
        }
    }

    #endregion
}
