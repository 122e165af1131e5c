/*
 * WPF converter that shows a zero-based number as one-based by adding 1, and subtracts 1 on the
 * way back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MIDIKeyboard
{
    public class NoteToOffBased : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // A null value stays null through the int? arithmetic.
            return (int?)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return (int?)value - 1;
        }
    }
}
