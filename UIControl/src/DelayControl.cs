/*
 * A lookless control that only declares dependency properties for a distance value and a time
 * value, each with its own minimum and maximum, plus a display name. It has no logic of its own,
 * and its look and behaviour come from the default style keyed to its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace UIControl
{
    public class DelayControl : Control
    {
        /// <summary>
        /// Binds two-way by default, so a plain binding on DistanceValue writes edits back to the
        /// source without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty DistanceValueProperty =
            DependencyProperty.Register("DistanceValue", typeof(double), typeof(DelayControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The limits default to -10 and 10. Nothing in this class clamps DistanceValue or
        /// TimeValue to them or checks that the minimum is below the maximum.
        /// </summary>
        public static readonly DependencyProperty DistanceMinimumProperty =
            DependencyProperty.Register("DistanceMinimum", typeof(double), typeof(DelayControl), new PropertyMetadata(-10.0));

        public static readonly DependencyProperty DistanceMaximumProperty =
            DependencyProperty.Register("DistanceMaximum", typeof(double), typeof(DelayControl), new PropertyMetadata(10.0));

        /// <summary>
        /// Has the same two-way default as DistanceValue; the class itself never derives the time
        /// value from the distance value or the reverse.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty =
            DependencyProperty.Register("TimeValue", typeof(double), typeof(DelayControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty TimeMinimumProperty =
            DependencyProperty.Register("TimeMinimum", typeof(double), typeof(DelayControl), new PropertyMetadata(-10.0));

        public static readonly DependencyProperty TimeMaximumProperty =
            DependencyProperty.Register("TimeMaximum", typeof(double), typeof(DelayControl), new PropertyMetadata(10.0));

        /// <summary>
        /// No default is given, so DisplayedName starts as null.
        /// </summary>
        public static readonly DependencyProperty DisplayedNameProperty =
            DependencyProperty.Register("DisplayedName", typeof(string), typeof(DelayControl));

        public double DistanceValue
        {
            get { return (double)GetValue(DistanceValueProperty); }
            set { SetValue(DistanceValueProperty, value); }
        }
        public double DistanceMinimum
        {
            get { return (double)GetValue(DistanceMinimumProperty); }
            set { SetValue(DistanceMinimumProperty, value); }
        }
        public double DistanceMaximum
        {
            get { return (double)GetValue(DistanceMaximumProperty); }
            set { SetValue(DistanceMaximumProperty, value); }
        }

        public double TimeValue
        {
            get { return (double)GetValue(TimeValueProperty); }
            set { SetValue(TimeValueProperty, value); }
        }
        public double TimeMinimum
        {
            get { return (double)GetValue(TimeMinimumProperty); }
            set { SetValue(TimeMinimumProperty, value); }
        }
        public double TimeMaximum
        {
            get { return (double)GetValue(TimeMaximumProperty); }
            set { SetValue(TimeMaximumProperty, value); }
        }

        public string DisplayedName
        {
            get { return (string)GetValue(DisplayedNameProperty); }
            set { SetValue(DisplayedNameProperty, value); }
        }

        static DelayControl()
        {
            // Without this, the control would fall back to the Control style and show no template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DelayControl), new FrameworkPropertyMetadata(typeof(DelayControl)));
        }
    }
}
