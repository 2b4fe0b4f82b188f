/*
 * Draws axis labels straight into the element's drawing in OnRender: frequencies from 20 Hz to 20
 * kHz along the bottom on a logarithmic scale, and gains from -12 to +12 dB in steps of 4 down the
 * left side. Both axes turn a value into a pixel position through map, scaled by the current
 * ActualWidth and ActualHeight, so the labels follow the element's size on each render. The
 * visual-child overrides report the visuals collection, which holds none of this text.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace UIControl
{    
    internal class AxisName : FrameworkElement
    {
        /// <summary>
        /// Frequency span in Hz; Minimum is the log-scale reference, so it lands at x = 0.
        /// </summary>
        private const int Maximum = 20000;
        private const int Minimum = 20;

        public VisualCollection Visuals { get => visuals; set => visuals = value; }

        private VisualCollection visuals;

        /// <summary>
        /// Gain span in dB; MAX_BOOST maps to the top edge and MIN_BOOST to the bottom edge.
        /// </summary>
        private const double MAX_BOOST = 12;
        private const double MIN_BOOST = -12;

        public AxisName()
        {
            visuals = new VisualCollection(this);
            Loaded += AxisName_Loaded;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Width of the log scale: 20 * log10(20000 / 20) = 60, the value that maps to the
            // right edge.
            var i = 60;
            int frequncyStep = 1;
            int f = Minimum;

            while (f <= Maximum)
            {
                // The step depends on the band f is in, so the loop visits 20, 50, 100, 200, 500,
                // 1000, 2000, 5000, 10000 and 20000, then jumps to 30000 and stops.
                if (f >= 10 && f < 50) { frequncyStep = 30; }
                else if (f >= 50 && f < 100) frequncyStep = 50;
                else if (f >= 100 && f < 200) frequncyStep = 100;
                else if (f >= 200 && f < 500) frequncyStep = 300;
                else if (f >= 500 && f < 1000) frequncyStep = 500;
                else if (f >= 1000 && f < 2000) frequncyStep = 1000;
                else if (f >= 2000 && f < 5000) frequncyStep = 3000;
                else if (f >= 5000 && f < 10000) frequncyStep = 5000;
                else if (f >= 10000 && f < 100000) frequncyStep = 10000;

                // The combined result is x = 20 * log10(f / 20) * ActualWidth / 60; for f = 1000
                // on a 600-pixel-wide element that is about 339.8.
                double FreqToXvalue = Math.Log10(f / 20d) * 20;
                double value = map(i, 0, ActualWidth, 0, FreqToXvalue);

                // The first label sits flush at x = 0 and the rest are pulled a few pixels left;
                // every label's top is at ActualHeight, just below the element's bounds.
                if (f == Minimum)
                {
                    var txt = new FormattedText(f.ToString() + "Hz", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(value, ActualHeight));
                }

                if (f > Minimum && f < 1000)
                {
                    var txt = new FormattedText(f.ToString() + "Hz", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(value - 7, ActualHeight));
                }
                else if (f >= 1000 && f < Maximum)
                {
                    // Whole kHz, a dot, then tens of Hz; the remainder is 0 at each visited value,
                    // giving 1.0kHz through 10.0kHz.
                    var txt = new FormattedText((f / 1000).ToString() + "." + ((f % 1000) / 10).ToString() + "kHz", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(value - 5, ActualHeight));
                }
                else if (f >= Maximum)
                {
                    // Only 20000 reaches this branch, drawn as 20.0k.
                    var txt = new FormattedText((f / 1000).ToString() + "." + ((f % 1000) / 10).ToString() + "k", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(value - 15, ActualHeight));
                }

                f += frequncyStep;
            }


            for (int dB = -12; dB <= MAX_BOOST; dB += 4)
            {
                if (dB == MAX_BOOST)
                {
                    // map gives y = ActualHeight * (12 - dB) / 24: 0 at +12, half the height at 0
                    // and the full height at -12.
                    double YdBToYvalue = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, dB);
                    var txt = new FormattedText(" " + dB.ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(3, YdBToYvalue));

                }
                else if (dB == 8)
                {
                    double YdBToYvalue = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, dB);
                    var txt = new FormattedText(" " + dB.ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(3, YdBToYvalue - 5));
                }
                else if (dB == 0 || dB == 4)
                {
                    double YdBToYvalue = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, dB);
                    var txt = new FormattedText("  " + dB.ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(3, YdBToYvalue - 5));
                }
                else if (dB == -4)
                {
                    double YdBToYvalue = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, dB);

                    var txt = new FormattedText(" " + dB.ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(3, YdBToYvalue - 5));
                }
                else if (dB == -8)
                {
                    double YdBToYvalue = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, dB);
                    var txt = new FormattedText(dB.ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    dc.DrawText(txt, new Point(3, YdBToYvalue - 5));
                }
                else if (dB == MIN_BOOST)
                {
                    double YdBToYvalue = map(MAX_BOOST, MIN_BOOST, 0, ActualHeight, dB);
                    var txt = new FormattedText(dB.ToString(), System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 7, Brushes.White);
                    // Raised by 15 rather than 5, since the computed y for this label is the very
                    // bottom edge.
                    dc.DrawText(txt, new Point(3, YdBToYvalue - 15));
                }
            }
        }

        private void AxisName_Loaded(object sender, RoutedEventArgs e)
        {
        }

        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        /// <summary>
        /// Linear interpolation from rifMin..rifMax onto Min..Max: rifX = rifMin gives Min and rifX
        /// = rifMax gives Max. The dB axis passes Max = 0 and Min = ActualHeight, flipping y so
        /// that higher gains sit higher.
        /// </summary>
        private static double map(double rifMax, double rifMin, double Max, double Min, double rifX)
        {
            return (rifX - rifMin) * (Max - Min) / (rifMax - rifMin) + Min;
        }
    }
}
