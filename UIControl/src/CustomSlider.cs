/*
 * A slider that moves its value by exactly 1 per mouse-wheel notch, routing the wheel through two
 * static routed commands bound once for the whole class. OnMouseWheel picks a command by wheel
 * direction and executes it on this slider. The class handlers change Value only while it has not
 * yet reached the relevant limit. The three Thumb properties are only stored here for styles or
 * bindings to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UIControl
{
    public class CustomSlider : Slider
    {
        /// <summary>
        /// Thumb Visibility
        /// </summary>
        public static readonly DependencyProperty ThumbVisibilityProperty =
            DependencyProperty.Register("ThumbVisibility", typeof(bool), typeof(CustomSlider));

        /// <summary>
        /// Registered without metadata, so ThumbIsEnabled and ThumbVisibility default to false and
        /// ThumbAdditionalText defaults to null.
        /// </summary>
        public static readonly DependencyProperty ThumbIsEnabledProperty =
            DependencyProperty.Register("ThumbIsEnabled", typeof(bool), typeof(CustomSlider));

        public static readonly DependencyProperty ThumbAdditionalTextProperty =
            DependencyProperty.Register("ThumbAdditionalText", typeof(string), typeof(CustomSlider));

        public string ThumbAdditionalText
        {
            get { return (string)GetValue(ThumbAdditionalTextProperty); }
            set { SetValue(ThumbAdditionalTextProperty, value); }
        }

        public bool ThumbVisibility
        {
            get { return (bool)GetValue(ThumbVisibilityProperty); }
            set { SetValue(ThumbVisibilityProperty, value); }
        }
        public bool ThumbIsEnabled
        {
            get { return (bool)GetValue(ThumbIsEnabledProperty); }
            set { SetValue(ThumbIsEnabledProperty, value); }
        }

        public static RoutedCommand MouseWheelCommandUp { get; set; }
        public static RoutedCommand MouseWheelCommandDown { get; set; }

        /// <summary>
        /// Runs once per type: the class bindings make every CustomSlider answer the two commands,
        /// and the style key makes WPF look up a default style keyed by CustomSlider.
        /// </summary>
        static CustomSlider()
        {
            InitializeCommand();
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomSlider), new FrameworkPropertyMetadata(typeof(CustomSlider)));
        }
        private static void InitializeCommand()
        {
            MouseWheelCommandUp = new RoutedCommand("MouseWheelCommandUp", typeof(CustomSlider));
            MouseWheelCommandDown = new RoutedCommand("MouseWheelCommandDown", typeof(CustomSlider));
            CommandManager.RegisterClassCommandBinding(typeof(CustomSlider), new CommandBinding(MouseWheelCommandUp, OnMouseWheelCommandUp));
            CommandManager.RegisterClassCommandBinding(typeof(CustomSlider), new CommandBinding(MouseWheelCommandDown, OnMouseWheelCommandDown));

        }
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            (e.Delta > 0 ? MouseWheelCommandUp : MouseWheelCommandDown).Execute(null, this);
            // Marking the event handled stops it bubbling, so a parent such as a ScrollViewer does
            // not scroll as well.
            e.Handled = true;
        }

        protected static void OnMouseWheelCommandUp(object sender, ExecutedRoutedEventArgs e)
        {
            var slider = sender as CustomSlider; if (slider is null)
                return;
            // The step ignores SmallChange and the wheel delta. Near the edge, for example Value
            // 9.5 with Maximum 10, it overshoots to 10.5, and RangeBase coerces it back to 10.
            if (slider.Maximum > slider.Value)
                slider.Value += 1;
        }
        protected static void OnMouseWheelCommandDown(object sender, ExecutedRoutedEventArgs e)
        {
            var slider = sender as CustomSlider; if (slider is null)
                return;
            if (slider.Minimum < slider.Value)
                slider.Value -= 1;
        }
    }
}
