/*
 * Holds the state of a gain editor: a mute flag, a Minimum to Maximum range, a value and a label,
 * all as dependency properties for a theme template to bind to. The class itself only stores these
 * values and has no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIControl
{
    /// <summary>
    /// Gain editor with mute flag, range and value; Value binds two-way by default.
    /// </summary>
    public class GainControl : Control
    {
        /// <summary>
        /// Defaults to false, and nothing in this class reacts to it.
        /// </summary>
        public static readonly DependencyProperty IsMutedProperty =
            DependencyProperty.Register("IsMuted", typeof(bool), typeof(GainControl));

        /// <summary>
        /// Default range -10 to 10 applies unless the template or caller sets another.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(GainControl), new PropertyMetadata(10.0));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(GainControl), new PropertyMetadata(-10.0));

        /// <summary>
        /// Starts at 0.0, the middle of the default range. No coercion callback is registered, so a
        /// value outside Minimum and Maximum is stored as given.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(GainControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Defaults to null until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty DisplayedNameProperty =
            DependencyProperty.Register("DisplayedName", typeof(string), typeof(GainControl));

        public bool IsMuted
        {
            get { return (bool)GetValue(IsMutedProperty); }
            set { SetValue(IsMutedProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string DisplayedName
        {
            get { return (string)GetValue(DisplayedNameProperty); }
            set { SetValue(DisplayedNameProperty, value); }
        }

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the style keyed by GainControl's type.
        /// Without it, the inherited Control key would be used and this control's template would
        /// not be found.
        /// </summary>
        static GainControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GainControl), new FrameworkPropertyMetadata(typeof(GainControl)));
        }
    }
}
