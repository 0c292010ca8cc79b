using System.Windows;

namespace Plugin.Ixtano.App.Wpf.Resources;

/// <summary>Общие стили окон плагина: окна добавляют их в Resources.MergedDictionaries до InitializeComponent.</summary>
public partial class Styles : ResourceDictionary
{
    #region Construct

    /// <summary>
    /// Loads the XAML dictionary. Without it this instance has no styles.
    /// </summary>
    public Styles()
    {
        InitializeComponent();
    }

    #endregion
}
