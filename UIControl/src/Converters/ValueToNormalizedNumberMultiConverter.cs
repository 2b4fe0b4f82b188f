using System;
using System.Globalization;
using System.Windows.Data;

namespace UIControl.Converters
{
    public class ValueToNormalizedNumberMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With no bindings at all, the meter shows zero.
            if (values == null || values.Length == 0) return 0.0;

            // Expects six bindings in this order: value, max, min, segment count, gap count,
            // invert flag. A wrong type or a shorter array throws here. Both settings of the
            // flag scale the value the same way.
            var value = (double)values[0];
            var max = (double)values[1];
            var min = (double)values[2];
            var sectorNumb = (double)values[3];
            var gapCount = (double)values[4];
            var blockBarsInvertAxis = (bool)values[5];

            if (value > max)
                value = max;

            if (value < min)
                value = min;

            double result;
            // Position in the range scaled to the segment count. Example: value 5, min 0, max 10,
            // 20 segments gives 10.
            result = ((value - min) / (max - min)) * sectorNumb;

            // Near the top, gapCount + 1 is subtracted. Example: value 10 gives 20, and with
            // gapCount 2 the result is 17.
            if (result + gapCount >= sectorNumb)
            {
                result = result - (gapCount + 1);
            }
            else if (result == 0)
            {
                result = result + gapCount + 1;
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; meter levels are never written back.
            throw new NotSupportedException();
        }
    }
}
