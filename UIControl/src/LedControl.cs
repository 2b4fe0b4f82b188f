/*
 * WPF control exposing IsActive and Radius as dependency properties for a control template to bind
 * to; the static constructor makes the theme supply its look.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIControl;

public class LedControl : Control
{
    /// <summary>
    /// Registered without metadata, so the default is false and changes run no callback.
    /// </summary>
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
        nameof(IsActive),
        typeof(bool),
        typeof(LedControl)
    );

    public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register(
        nameof(Radius),
        typeof(CornerRadius),
        typeof(LedControl)
    );

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public CornerRadius Radius
    {
        get => (CornerRadius)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    static LedControl()
    {
        // Without this, the Control base style key is used instead of one keyed by LedControl.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(LedControl), new FrameworkPropertyMetadata(typeof(LedControl)));
    }
}
