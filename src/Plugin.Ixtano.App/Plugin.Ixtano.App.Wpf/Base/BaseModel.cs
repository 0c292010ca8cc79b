/*
 * Base for WPF models: raises property change notifications and runs long work on a thread-pool
 * task while its linked view model shows a loading state.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Serilog;

namespace Plugin.Ixtano.App.Wpf.Base;

public abstract class BaseModel : INotifyPropertyChanged
{
    #region Props

    public event PropertyChangedEventHandler PropertyChanged;

    public BaseViewModel ViewModel { get; set; }

    #endregion

    #region Implementation

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns at once. An exception from operation is logged and swallowed, and the finally block
    /// clears loading even on failure. ViewModel is read again at the end, so when it is null both
    /// toggles are skipped.
    /// </summary>
    protected void RunLoadingOperation(Action operation)
    {
        if (ViewModel != null)
        {
            ViewModel.SetLoading(true);
        }

        Task.Run(() =>
        {
            try
            {
                operation();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
            finally
            {
                if (ViewModel != null)
                {
                    ViewModel.SetLoading(false);
                }
            }
        });
    }

    #endregion
}
