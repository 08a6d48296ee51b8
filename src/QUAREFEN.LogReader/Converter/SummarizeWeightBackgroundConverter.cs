/*
 * Maps a SummarizeWeight to a background brush for a WPF binding: Error, Warning, Success and Info
 * each get a new fixed-colour brush, and any other weight gets a transparent one.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using QUAREFEN.LogReader.Models;

namespace QUAREFEN.LogReader.Converter
{
    internal class SummarizeWeightBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws when value is null.
            switch((SummarizeWeight)value)
            {
                case SummarizeWeight.Error:
                    return new SolidColorBrush(Color.FromRgb(244, 42, 1));
                case SummarizeWeight.Warning:
                    return new SolidColorBrush(Color.FromRgb(254, 201, 60));
                case SummarizeWeight.Success:
                    return new SolidColorBrush(Color.FromRgb(27, 128, 92));
                case SummarizeWeight.Info:
                    return new SolidColorBrush(Color.FromRgb(255, 244, 204));
                // Weights without a case here draw no background.
                default:
                    return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back from a brush is unsupported and fails here.
            throw new InvalidOperationException();
        }
    }
}
