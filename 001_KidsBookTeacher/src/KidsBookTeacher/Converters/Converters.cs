/*
 * Value converters that XAML bindings use to turn view-model values into flags, texts, colours and
 * icon names, and in a few cases back again. Most of them treat a value of the wrong type as a
 * default (false, 0, None, Normal) instead of failing. The one-way converters throw
 * NotSupportedException from ConvertBack. Colours and menu names are read from ReportViewModel and
 * MasterViewModel.Instance at the moment of conversion.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;

namespace KidsBook.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Anything that is not true becomes true, including null or a non-bool value. ConvertBack
        /// applies the same negation, so a two-way binding round-trips.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>True when there is a value.</summary>
    public class NullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Picks between the two texts of the parameter "whenTrue|whenFalse".</summary>
    public class ConditionalStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a string containing a '|'. With "A|B", true gives "A", and
            // false, null or a non-bool gives "B".
            var options = ((string)parameter).Split('|');
            return value is bool b && b ? options[0] : options[1];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Minutes since midnight as "HH:mm"; 0, meaning none, gives an empty text. Back, a typed "HH:mm" (else 0).</summary>
    public class MinutesToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var minutes = value is int m ? m : 0;
            // Example: 545 gives "09:05". The hh format drops whole days, so 1500 minutes gives
            // "01:00". Zero or negative minutes give "".
            return minutes > 0 ? TimeSpan.FromMinutes(minutes).ToString(@"hh\:mm") : "";
        }

        /// <summary>
        /// "9:05" parses to 545. Null, empty or malformed text gives 0, which Convert shows as
        /// empty.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            TimeSpan.TryParseExact(value as string ?? "", @"h\:mm", CultureInfo.InvariantCulture, out var time) ? (int)time.TotalMinutes : 0;
    }

    /// <summary>True when the number is above the parameter (0 when none); back, 1 or 0.</summary>
    public class IntBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Convert.ToInt32 accepts a string parameter such as "2" from XAML. With no parameter the
        /// threshold is 0, so 3 is true and 0 or any negative number is false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int i && i > System.Convert.ToInt32(parameter ?? 0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is bool b && b ? 1 : 0;
    }

    /// <summary>Short month name of an event's date, e.g. "DIC".</summary>
    public class CalendarMonthConverter : IValueConverter
    {
        /// <summary>
        /// Built once and shared by every conversion, so the month names do not depend on the
        /// device culture.
        /// </summary>
        static readonly CultureInfo spanish = new CultureInfo("es-ES");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Strips the trailing period that some Spanish abbreviations carry, then uppercases
            // the result. A non-date value gives "".
            return value is DateTime date ? date.ToString("MMM", spanish).TrimEnd('.').ToUpperInvariant() : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Background of an event by its type: the colour of its day in the report's week.</summary>
    public class CalendarColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // getDayColor takes an event, so the type is wrapped in a temporary CalendarEvent. A
            // value that is not a CalendarEventType counts as Normal.
            return ReportViewModel.getDayColor(new CalendarEvent { EventType = value is CalendarEventType type ? type : CalendarEventType.Normal });
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Icon of what a tap on the event does.</summary>
    public class CalendarActionImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an EventActionEnum is treated as None. None, like any action not
            // listed here, yields an empty image name.
            switch (value is EventActionEnum action ? action : EventActionEnum.None)
            {
                case EventActionEnum.OpenPopup:
                    return "ic_info";
                case EventActionEnum.OpenBrowser:
                    return "ic_web2";
                case EventActionEnum.Call:
                    return "ic_phone";
                default:
                    return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Name of a food menu type: its index in the school's list.</summary>
    public class FoodMenuTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is cast directly, so null or a non-int value throws. The int must also be
            // a valid index into FoodMenuTypes.
            return KidsBookTeacher.ViewModels.MasterViewModel.Instance.FoodMenuTypes[(int)value];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
