namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Shows a DateTime as month and day in the culture given, e.g. "12/14"; other values as
    /// their text.
    /// </summary>
    public class ShortDateValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("M/d", culture);
            }

            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
