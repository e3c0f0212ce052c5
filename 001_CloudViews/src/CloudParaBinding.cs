/*
 * Value converters for XAML bindings. Five of them turn a bound width into an item width. Each
 * parses the value as an int, subtracts a fixed offset and raises the result to a minimum, using a
 * fallback width when parsing fails. Their ConvertBack methods only parse the value again and do
 * not add the offset back. OperationToVisibility shows an element only for the value "4" and
 * supports one-way bindings only.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;

namespace Cloud.Views
{
    [ValueConversion(typeof(int), typeof(int))]
    public class NewMusicWidthConverter : IValueConverter
    {
        /// <summary>
        /// 往页面绑定时
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            // Example: a width of 1000 gives 1000 - 538 = 462; a width of 700 gives 162, which is
            // raised to 210.
            int newWidth = 0;
            // A fractional width such as "1000.5" is read as a number and truncated; an unparsable
            // value falls back to 210 and ends at the 210 minimum.
            if (!int.TryParse(value.ToString(), out newWidth))
            {
                double fractionalWidth;
                newWidth = double.TryParse(value.ToString(), out fractionalWidth) ? (int)fractionalWidth : 210;
            }
            int itemWidth = newWidth - 538;
            if (210 > itemWidth)
            {
                itemWidth = 210;
            }
            return itemWidth;
        }
        /// <summary>
        /// 从页面绑到ViewModel时
        /// </summary>
        public object ConvertBack(object value, Type targetType,object parameter,CultureInfo culture)
        {
            int tempValue=0;
            // NumberStyles.Any with the binding culture accepts group separators, so "1,000"
            // parses as 1000 under an English culture; failure returns 210 rather than the
            // original value.
            if (int.TryParse(value.ToString(), NumberStyles.Any,culture, out tempValue))
            {
                return tempValue;
            }
            return 210;
        }
    }

    [ValueConversion(typeof(int), typeof(int))]
    public class ReplaceMusicWidthConverter : IValueConverter
    {
        /// <summary>
        /// 往页面绑定时
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int newWidth = 0;
            // Unlike NewMusicWidthConverter, a fractional text such as "1000.5" fails here, falls
            // back to 210 and ends at the 210 minimum.
            if (!int.TryParse(value.ToString(), out newWidth))
            {
                newWidth = 210;
            }
            // Example: 800 - 498 = 302; any width below 708 yields 210.
            int itemWidth = newWidth - 498;
            if (210 > itemWidth)
            {
                itemWidth = 210;
            }
            return itemWidth;
        }
        /// <summary>
        /// 从页面绑到ViewModel时
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int tempValue = 0;
            if (int.TryParse(value.ToString(), NumberStyles.Any, culture, out tempValue))
            {
                return tempValue;
            }
            // An unparsable value is handed back unchanged rather than replaced by a default.
            return value;
        }
    }



    [ValueConversion(typeof(int), typeof(int))]
    public class TextBlockWidthConverter : IValueConverter
    {
        /// <summary>
        /// 往页面绑定时
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int newWidth = 0;
            if (!int.TryParse(value.ToString(), out newWidth))
            {
                newWidth = 350;
            }
            // Example: 1000 - 300 = 700; the fallback 350 gives 50, raised to 350, so any width
            // below 650 yields 350.
            int itemWidth = newWidth - 300;
            if (350 > itemWidth)
            {
                itemWidth = 350;
            }
            return itemWidth;
        }

        /// <summary>
        /// 从页面绑到ViewModel时
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int tempValue = 0;
            if (int.TryParse(value.ToString(), NumberStyles.Any, culture, out tempValue))
            {
                return tempValue;
            }
            return value;
        }
    }

    [ValueConversion(typeof(int), typeof(int))]
    public class ChongzhiWidthConverter : IValueConverter
    {
        /// <summary>
        /// 往页面绑定时
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int newWidth = 0;
            if (!int.TryParse(value.ToString(), out newWidth))
            {
                newWidth = 210;
            }
            // Example: 900 - 440 = 460; the fallback 210 gives -230, raised to 300, as does any
            // width below 740.
            int itemWidth = newWidth - 440;
            if (300 > itemWidth)
            {
                itemWidth = 300;
            }
            return itemWidth;
        }

        /// <summary>
        /// 从页面绑到ViewModel时
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int tempValue = 0;
            if (int.TryParse(value.ToString(), NumberStyles.Any, culture, out tempValue))
            {
                return tempValue;
            }
            return value;
        }
    }

    [ValueConversion(typeof(int), typeof(int))]
    public class TransactionDetailConverter : IValueConverter
    {
        /// <summary>
        /// 往页面绑定时
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int newWidth = 0;
            if (!int.TryParse(value.ToString(), out newWidth))
            {
                newWidth = 440;
            }
            // Example: 1000 - 330 = 670; the fallback 440 gives 110, raised to 375, as does any
            // width below 705.
            int itemWidth = newWidth - 330;
            if (375 > itemWidth)
            {
                itemWidth = 375;
            }
            return itemWidth;
        }

        /// <summary>
        /// 从页面绑到ViewModel时
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int tempValue = 0;
            if (int.TryParse(value.ToString(), NumberStyles.Any, culture, out tempValue))
            {
                return tempValue;
            }
            return value;
        }
    }


    [ValueConversion(typeof(Visibility), typeof(String))]
    public class OperationToVisibility : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Compares the string form produced by ValidHelper.ToStr with "4"; every other value
            // collapses the element.
            if (Common.com.ValidHelper.ToStr(value)=="4")
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A two-way binding that pushes a Visibility back through this converter throws, so
            // bind it one way only.
            throw new NotSupportedException();
        }

        #endregion
    }

}
