using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace GnssSpectraControls.Converters
{
    /// <summary>
    /// The colour of a band's curve, by its system: GPS, GLONASS, Galileo, BeiDou, the wide bands;
    /// any other band is grey.
    /// </summary>
    public class BandToColorConverter : IValueConverter
    {
        public static Brush BandToColor(string band)
        {
            var b = band?.ToLowerInvariant() ?? string.Empty;
            if (b.StartsWith("gps")) return Brushes.RoyalBlue;
            if (b.StartsWith("gln")) return Brushes.Crimson;
            if (b.StartsWith("gal")) return Brushes.SeaGreen;
            if (b.StartsWith("bei")) return Brushes.DarkOrange;
            if (b.StartsWith("w")) return Brushes.DarkViolet;
            return Brushes.Gray;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BandToColor(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
