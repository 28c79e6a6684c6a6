/*
 * Turns a browser name into a solid brush colour for WPF bindings, one way only, so the colour can
 * follow the bound name.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace IxteVan.Installer.Utilities
{
    /// <summary>
    /// Value converter for browser icon rendering
    /// </summary>
    public class BrowserIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes an empty string, and lowercasing lets names such as "Chrome"
            // match the cases below.
            string? browserName = value?.ToString()?.ToLowerInvariant() ?? "";

            // Each call builds a new brush; any other name, including an empty one, gets gray.
            return browserName switch
            {
                "chrome" => new SolidColorBrush(Color.FromRgb(66, 133, 244)),   // Chrome Blue #4285F4
                "edge" => new SolidColorBrush(Color.FromRgb(0, 120, 212)),       // Edge Blue #0078D4
                "firefox" => new SolidColorBrush(Color.FromRgb(255, 149, 0)),    // Firefox Orange #FF9500
                _ => new SolidColorBrush(Color.FromRgb(128, 128, 128))          // Default gray
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throwing here means two-way bindings through this converter fail when writing back.
            throw new NotSupportedException();
        }
    }
}
