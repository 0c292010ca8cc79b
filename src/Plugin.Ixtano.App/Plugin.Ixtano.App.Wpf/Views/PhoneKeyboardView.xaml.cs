/*
 * Phone-number entry window. Generator wraps the title, description and the apply and back
 * callbacks in a PhoneKeyboardModel, which becomes the DataContext. The view exposes commands that
 * forward to the model's actions and to its can-execute checks.
 */
using System;
using System.Windows;
using Plugin.Ixtano.App.Wpf.Base;
using Plugin.Ixtano.App.Wpf.Models;
using Plugin.Ixtano.App.Wpf.Resources;

namespace Plugin.Ixtano.App.Wpf.Views;

public partial class PhoneKeyboardView : Window
{
    #region Fields

    private readonly PhoneKeyboardModel _model;

    #endregion

    #region Construct

    private PhoneKeyboardView(PhoneKeyboardModel model)
    {
        _model = model;
        Resources.MergedDictionaries.Add(new Styles());
        InitializeComponent();
        DataContext = model;
    }

    #endregion

    #region Actions

    /// <summary>
    /// Each getter builds a new RelayCommand on every read. The number being typed lives in the
    /// model, so separate instances still act on the same input.
    /// </summary>
    public RelayCommand AddNumberCommand => new(_model.AddNumber, _model.CanAddNumber);

    public RelayCommand BackspaceCommand => new(_model.DoBackspace, _model.CanDoBackspace);

    public RelayCommand ClearCommand => new(_model.ClearNumber, _model.CanClear);

    public RelayCommand ApplyCommand => new(_model.Apply, _model.CanApply);

    /// <summary>
    /// No can-execute delegate is passed, so going back is not gated by any model check.
    /// </summary>
    public RelayCommand GoToBackCommand => new(_model.GoToBack);

    public static Window Generator(string title, string description, Action<string> onApply, Action onGoToBack)
    {
        return new PhoneKeyboardView(new PhoneKeyboardModel(title, description, onApply, onGoToBack));
    }

    #endregion
}
