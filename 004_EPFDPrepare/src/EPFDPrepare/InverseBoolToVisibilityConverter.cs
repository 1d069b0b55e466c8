/*
 * Maps a bound bool to Visibility the inverse way: true gives Collapsed, while false, null or any
 * non-bool value gives Visible. Converting back returns Binding.DoNothing, so the source value is
 * never written.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace EPFDPrepare
{
    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type t, object p, CultureInfo c) =>
            value is bool b && b ? Visibility.Collapsed : Visibility.Visible;
        public object ConvertBack(object value, Type t, object p, CultureInfo c) => Binding.DoNothing;
    }
}
