namespace Microsoft.Xbox.Samples.Video.Controls.QuickJump
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Shows a DateTime as its abbreviated weekday in the culture given, e.g. "Mon"; other values
    /// as their text.
    /// </summary>
    public class AbbreviatedDayOfWeekValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                return (culture ?? CultureInfo.CurrentCulture).DateTimeFormat.GetAbbreviatedDayName(((DateTime)value).DayOfWeek);
            }

            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
