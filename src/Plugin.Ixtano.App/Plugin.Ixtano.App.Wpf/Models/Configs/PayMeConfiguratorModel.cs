/*
 * Backs the PayMe settings window. It exposes the loaded PayMe config and the plugin's payment
 * wait time as bindable properties, tests the entered credentials against PayMe, and saves both
 * configs. Editing the server, cash register id or password resets Access to None, and saving
 * requires Access to be Success. Every credential change therefore needs a new successful check
 * before Save is allowed. The check and the save both run on a background task through
 * RunLoadingOperation. The Can methods read the view's raw text boxes rather than the model.
 */
using System;
using Clients.PayMe.Clients;
using Clients.PayMe.Models;
using LazyCache;
using Plugin.Ixtano.App.Helpers.Config;
using Plugin.Ixtano.App.Models;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Enums;
using Plugin.Ixtano.App.Wpf.ValidationRules;
using Plugin.Ixtano.App.Wpf.Views.Configs;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.Ixtano.App.Wpf.Models.Configs;

internal class PayMeConfiguratorModel : BaseModel
{
    #region Fields

    /// <summary>
    /// The only RPC error code ReceiptCheckAccess treats as rejected credentials; any other error
    /// code still counts as a successful check.
    /// </summary>
    private const int InsufficientPrivilegesErrorCode = -32504;
    private readonly IViewManager _viewManager;
    /// <summary>
    /// Null after the parameterless constructor, in which case CanCheckAccess and CanConfigSave
    /// both return false.
    /// </summary>
    private readonly PayMeConfig? _payMeConfig;
    private readonly IxtanoPluginConfig _ixtanoPluginConfig;
    private AccessStatus _access;

    #endregion

    #region Props

    public string Server
    {
        get => _payMeConfig.Server;
        set
        {
            // A credential edit invalidates the earlier check, which disables saving until
            // CheckAccess succeeds again. CashRegisterId and CashRegisterPassword follow the same
            // rule.
            if (_payMeConfig.Server != value)
            {
                _payMeConfig.Server = value;
                Access = AccessStatus.None;
                OnPropertyChanged(nameof(Server));
            }
        }
    }

    public string CashRegisterId
    {
        get => _payMeConfig.CashRegisterId;
        set
        {
            if (_payMeConfig.CashRegisterId != value)
            {
                _payMeConfig.CashRegisterId = value;
                Access = AccessStatus.None;
                OnPropertyChanged(nameof(CashRegisterId));
            }
        }
    }

    public string CashRegisterPassword
    {
        get => _payMeConfig.CashRegisterPassword;
        set
        {
            if (_payMeConfig.CashRegisterPassword != value)
            {
                _payMeConfig.CashRegisterPassword = value;
                Access = AccessStatus.None;
                OnPropertyChanged(nameof(CashRegisterPassword));
            }
        }
    }

    /// <summary>
    /// Not a credential, so changing it leaves Access untouched.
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

    /// <summary>
    /// Result of the last check. The setter notifies only on an actual change.
    /// </summary>
    public AccessStatus Access
    {
        get => _access;
        set
        {
            if (_access != value)
            {
                _access = value;
                OnPropertyChanged(nameof(Access));
            }
        }
    }

    #endregion

    #region Construct

    public PayMeConfiguratorModel()
    {
    }

    /// <summary>
    /// Both configs are loaded once here. Edits change these instances in memory until ConfigSave
    /// writes them.
    /// </summary>
    public PayMeConfiguratorModel(IViewManager viewManager)
    {
        _payMeConfig = new PayMeConfigLoader().Load();
        _ixtanoPluginConfig = new IxtanoPluginConfigLoader().Load();
        _viewManager = viewManager;
        Access = AccessStatus.None;
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Runs synchronously; CheckAccess calls it on a pool thread, so Access is updated from there.
    /// </summary>
    public void ReceiptCheckAccess()
    {
        try
        {
            // Чек с придуманным id: PayMe ответит, что чека нет, либо откажет в доступе, если касса или пароль не верны.
            var receiptClient = new ReceiptClient(_payMeConfig, Log.Logger);
            // The first 24 of the 32 hex digits of a new GUID, so the id matches no real receipt.
            var response = receiptClient.CheckReceipt(Guid.NewGuid().ToString("N").Substring(0, 24));
            // A null Data covers both a failed HTTP call and a JSON null answer.
            if (response?.Data == null)
            {
                Access = AccessStatus.Fail;
                Log.Warning("Проверка доступа PayMe: сервер {Server} не ответил", _payMeConfig.Server);
                return;
            }

            // Any other error, such as receipt not found, means PayMe accepted the credentials, so
            // control falls through to Success.
            if (response.Data.Error?.Code == InsufficientPrivilegesErrorCode)
            {
                Access = AccessStatus.Fail;
                Log.Warning("Проверка доступа PayMe: касса {CashRegisterId} не прошла авторизацию", _payMeConfig.CashRegisterId);
                return;
            }

            Access = AccessStatus.Success;
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            Access = AccessStatus.Fail;
        }
    }

    #endregion

    #region Actions

    public void CheckAccess()
    {
        // Returns at once; Access changes later, when the background check ends.
        RunLoadingOperation(ReceiptCheckAccess);
    }

    /// <summary>
    /// Checks the view's text boxes with the same validation rules the view uses. If ViewModel or
    /// its Window is null, or the window is another type, the dereference throws and the catch
    /// returns false.
    /// </summary>
    public bool CanCheckAccess()
    {
        try
        {
            if (_payMeConfig == null)
            {
                return false;
            }

            var view = ViewModel.Window as PayMeConfiguratorView;

            if (!new ServerAddressValidationRule().Validate(view.ServerTextBox.Text, null).IsValid)
            {
                return false;
            }

            if (!new NotNullStringValidationRule().Validate(view.CashRegisterIdTextBox.Text, null).IsValid)
            {
                return false;
            }

            if (!new NotNullStringValidationRule().Validate(view.CashRegisterPasswordTextBox.Text, null).IsValid)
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
        // Asks for permission on the calling thread before any background work; a refusal saves
        // nothing.
        if (!ViewModel.ShowCheckPermissionPopup(_viewManager))
        {
            return;
        }

        RunLoadingOperation(() =>
        {
            // Each config is written through its loader, and then the cached copy under its key is
            // replaced for one minute, so readers of the app cache get the new object.
            new PayMeConfigLoader().Save(_payMeConfig);
            PluginContext.AppCache.Remove("PayMeConfig");
            PluginContext.AppCache.Add("PayMeConfig", _payMeConfig, DateTimeOffset.Now.AddMinutes(1));

            new IxtanoPluginConfigLoader().Save(_ixtanoPluginConfig);
            PluginContext.AppCache.Remove("IxtanoPluginConfig");
            PluginContext.AppCache.Add("IxtanoPluginConfig", _ixtanoPluginConfig, DateTimeOffset.Now.AddMinutes(1));

            // The session closes only after both saves succeed. If a save throws,
            // RunLoadingOperation logs the exception and the window stays open.
            PluginContext.ViewSession.Close();
        });
    }

    /// <summary>
    /// Requires valid credential text in the view, a successful check since the last credential
    /// edit, a loaded plugin config, and a valid wait time.
    /// </summary>
    public bool CanConfigSave()
    {
        try
        {
            if (!CanCheckAccess())
            {
                return false;
            }

            if (Access is not AccessStatus.Success)
            {
                return false;
            }

            if (_ixtanoPluginConfig == null)
            {
                return false;
            }

            var view = ViewModel.Window as PayMeConfiguratorView;

            return new WaitingForPaymentInMinutesValidationRule().Validate(view.WaitingForPaymentInMinutesTextBox.Text, null).IsValid;
        }
        catch
        {
            return false;
        }
    }

    #endregion
}
