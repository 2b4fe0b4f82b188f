/*
 * Shows a device state as a background colour plus a text description. Changing State, through a
 * binding or in code, runs the static callback. The callback forwards to the instance method,
 * which picks a brush and a text for each state. OnApplyTemplate runs the same method once the
 * template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UIControl.Services;

namespace UIControl
{
    public class DeviceStatusControl : Control
    {
        Border _indicator;

        /// <summary>
        /// Defaults to UnActive and binds two-way by default; the change callback does not run for
        /// the default value, which is why OnApplyTemplate also applies the state.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(DeviceStatusType), typeof(DeviceStatusControl), new FrameworkPropertyMetadata(DeviceStatusType.UnActive, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnStateChanged));

        /// <summary>
        /// No default is given, so Radius starts as a zero CornerRadius.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(CornerRadius), typeof(DeviceStatusControl));

        public static readonly DependencyProperty StatusDescriptionProperty =
            DependencyProperty.Register("StatusDescription", typeof(string), typeof(DeviceStatusControl));

        public CornerRadius Radius
        {
            get { return (CornerRadius)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public DeviceStatusType State
        {
            get { return (DeviceStatusType)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public string StatusDescription
        {
            get { return (string)GetValue(StatusDescriptionProperty); }
            set { SetValue(StatusDescriptionProperty, value); }
        }

        static DeviceStatusControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DeviceStatusControl), new FrameworkPropertyMetadata(typeof(DeviceStatusControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Needed for the default UnActive state: without this call, a control whose State
            // never changes would get no colour or description from this class.
            OnStateChanged();
        }

        private static void OnStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (!(obj is DeviceStatusControl target))
            {
                return;
            }
            target.OnStateChanged();
        }

        private void OnStateChanged()
        {
            // Each case builds a new brush from a hex colour and sets StatusDescription locally,
            // which replaces any value or one-way binding set on it from outside. A state not
            // listed leaves both unchanged.
            switch (State)
            {
                case DeviceStatusType.UnActive:
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#48484A"));
                    StatusDescription = "Inactive";
                    break;
                case DeviceStatusType.Active:
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#18CC45"));
                    StatusDescription = "Active";
                    break;
                case DeviceStatusType.Standby:
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E28C12"));
                    StatusDescription = "Standby";
                    break;
                case DeviceStatusType.Emergency:
                    Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF3B30"));
                    StatusDescription = "Emergency";
                    break;
                default:
                    break;
            }
        }
    }
}
