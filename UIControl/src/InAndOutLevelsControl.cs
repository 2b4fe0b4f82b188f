/*
 * A lookless control that exposes one Status property, holding an IInAndOutLevels object for its
 * default style to display.
 */
using System.Windows;
using System.Windows.Controls;
using UIControl.Interfaces;

namespace UIControl
{
    public class InAndOutLevelsControl : Control
    {
        /// <summary>
        /// Registered without metadata, so Status is null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty StatusProperty =
              DependencyProperty.Register("Status", typeof(IInAndOutLevels), typeof(InAndOutLevelsControl));

        public IInAndOutLevels Status
        {
            get { return (IInAndOutLevels)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        static InAndOutLevelsControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InAndOutLevelsControl), new FrameworkPropertyMetadata(typeof(InAndOutLevelsControl)));
        }

    }
}
