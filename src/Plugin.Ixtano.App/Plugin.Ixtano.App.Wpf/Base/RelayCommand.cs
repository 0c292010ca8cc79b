/*
 * ICommand that forwards Execute to an action and CanExecute to an optional predicate, and leaves
 * requerying to WPF's CommandManager.
 */
using System;
using System.Windows.Input;

namespace Plugin.Ixtano.App.Wpf.Base;

public class RelayCommand : ICommand
{
    #region Fields

    private readonly Action<object> _execute;
    private readonly Func<bool> _canExecute;

    #endregion

    #region Construct

    /// <summary>
    /// Adapts a parameterless action, which then ignores the command parameter.
    /// </summary>
    public RelayCommand(Action execute, Func<bool> canExecute = null)
        : this(_ => execute(), canExecute)
    {
    }

    public RelayCommand(Action<object> execute, Func<bool> canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Handlers attach to CommandManager.RequerySuggested, so CanExecute is re-checked on WPF's
    /// global requery, for example after user input, and not when the predicate's data changes.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object parameter)
    {
        // With no predicate the command is always executable; the parameter is never passed to the
        // predicate.
        return _canExecute?.Invoke() ?? true;
    }

    public void Execute(object parameter)
    {
        _execute(parameter);
    }

    #endregion
}
