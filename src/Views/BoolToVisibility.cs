/*
 * One-way WPF converter from a bound value to Visibility. It is usable only through its two static
 * instances because the constructor is private.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace taldario.PDFCreator.Setup.GUI.Views
{
    /// <summary>
    /// true (or any non-bool value other than null) -> Visible, false/null -> Collapsed; Inverted swaps them. Used via x:Static.
    /// </summary>
    public class BoolToVisibility : IValueConverter
    {
        public static readonly BoolToVisibility Normal = new BoolToVisibility(false);
        public static readonly BoolToVisibility Inverted = new BoolToVisibility(true);

        private readonly bool _invert;

        private BoolToVisibility(bool invert)
        {
            _invert = invert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, Inverted with a non-null string gives on = true, and true != true is
            // false, so the result is Collapsed. Inverted with false gives Visible.
            var on = value is bool b ? b : value != null;
            return on != _invert ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so bindings must be one-way.
            throw new NotSupportedException();
        }
    }
}
