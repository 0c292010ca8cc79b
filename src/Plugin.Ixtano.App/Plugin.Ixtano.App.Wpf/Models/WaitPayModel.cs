/*
 * Polls a payment check in the background until it reports paid or the user cancels, and exposes
 * the outcome through PayResult. The full constructor starts polling at once: a Polly policy
 * reruns ExecuteAsync every two seconds, forever, while neither _paid nor _canceled is set. _sync
 * keeps Cancel and a positive check from both succeeding. Each outcome sets PayResult, waits one
 * second and then calls its callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Ixtano.App.Wpf.Base;
using Polly;
using Polly.Retry;
using Serilog;

namespace Plugin.Ixtano.App.Wpf.Models;

internal class WaitPayModel : BaseModel
{
    #region Fields

    private readonly Action _onPaid;

    private readonly Action _onCancel;

    private readonly Func<bool> _checkPay;

    private readonly AsyncRetryPolicy<bool> _retryPolicy;

    private bool _canceled;

    private bool _paid;

    private readonly object _sync = new object();

    #endregion

    #region Props

    public enum WaitPayResultType
    {
        None,
        Paid,
        Canceled
    }

    private WaitPayResultType _payResult;

    public WaitPayResultType PayResult
    {
        get => _payResult;
        set
        {
            if (_payResult != value)
            {
                _payResult = value;
                OnPropertyChanged(nameof(PayResult));
            }
        }
    }

    public string Title { get; }

    public string Description { get; }

    #endregion

    #region Construct

    /// <summary>
    /// Starts no polling and leaves the callbacks null.
    /// </summary>
    public WaitPayModel()
    {
    }

    public WaitPayModel(
        string title,
        string description,
        Action onPaid,
        Action onCancel,
        Func<bool> checkPay)
    {
        Title = title;
        Description = description;
        _onPaid = onPaid;
        _onCancel = onCancel;
        _checkPay = checkPay;

        // The predicate ignores the returned value and reads the fields, so polling also stops
        // after Cancel even when the last check returned false.
        _retryPolicy = Policy
            .HandleResult<bool>(paid => !_canceled && !_paid)
            .WaitAndRetryForeverAsync(_ => TimeSpan.FromSeconds(2));

        _retryPolicy.ExecuteAsync(ExecuteAsync);
    }

    #endregion

    #region Implementation

    public Task<bool> ExecuteAsync()
    {
        return Task.Run(() =>
        {
            try
            {
                // An exception from _checkPay is logged and returns false, which the policy treats
                // as unpaid and retries two seconds later.
                var paid = _checkPay();
                lock (_sync)
                {
                    // A true result arriving after Cancel is ignored, so _onPaid never runs once
                    // cancellation has started.
                    _paid = paid && !_canceled;
                }

                if (_paid)
                {
                    PayResult = WaitPayResultType.Paid;
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                    _onPaid?.Invoke();
                }

                return _paid;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        });
    }

    #endregion

    #region Actions

    public void Cancel()
    {
        // Returns early if already canceled or paid, so repeated calls run _onCancel at most once.
        lock (_sync)
        {
            if (_canceled || _paid)
            {
                return;
            }

            _canceled = true;
        }

        // Runs on the thread pool, so the one-second pause before _onCancel does not block the
        // caller.
        Task.Run(() =>
        {
            PayResult = WaitPayResultType.Canceled;
            Thread.Sleep(TimeSpan.FromSeconds(1));
            _onCancel?.Invoke();
        });
    }

    public bool CanCancel()
    {
        return true;
    }

    #endregion
}
