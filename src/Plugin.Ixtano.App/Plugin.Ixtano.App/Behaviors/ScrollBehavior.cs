/*
 * Declares two attached properties for horizontal and vertical scroll-bar visibility, each with
 * getter and setter helpers. Both default to Auto. The class only stores the values: it registers
 * no change callback, so setting one has an effect only where something, such as a style or
 * template, binds to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Plugin.Ixtano.App.Behaviors;

public static class ScrollBehavior
{
    #region Props

    /// <summary>
    /// Default Auto means an element on which nothing was set reports Auto from the getter.
    /// </summary>
    public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached(
        "HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollBehavior), new PropertyMetadata(ScrollBarVisibility.Auto));

    public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached(
        "VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollBehavior), new PropertyMetadata(ScrollBarVisibility.Auto));

    /// <summary>
    /// The unboxing cast holds because the property is registered with type ScrollBarVisibility and
    /// a default of that type, so GetValue does not return null here.
    /// </summary>
    public static ScrollBarVisibility GetHorizontalScrollBarVisibility(DependencyObject element)
    {
        return (ScrollBarVisibility)element.GetValue(HorizontalScrollBarVisibilityProperty);
    }

    public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value)
    {
        element.SetValue(HorizontalScrollBarVisibilityProperty, value);
    }

    public static ScrollBarVisibility GetVerticalScrollBarVisibility(DependencyObject element)
    {
        return (ScrollBarVisibility)element.GetValue(VerticalScrollBarVisibilityProperty);
    }

    public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility value)
    {
        element.SetValue(VerticalScrollBarVisibilityProperty, value);
    }

    #endregion
}
