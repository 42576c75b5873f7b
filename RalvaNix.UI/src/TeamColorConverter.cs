/*
 * Gives binding targets a brush for a team: red, royal blue and gold for the three named teams,
 * and lime green for any other. Values that are not a team get transparent, and there is no
 * conversion back. ColorExtensions copies a WPF colour's alpha, red, green and blue into a
 * System.Drawing colour.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using RalvaNix.Core;

namespace RalvaNix.UI
{
    /// <summary>
    /// Цвет команды: кисть для представлений
    /// </summary>
    public class TeamColorConverter : IValueConverter
    {
        public static SolidColorBrush ConvertToBrush(TeamEnum team)
        {
            switch (team)
            {
                case TeamEnum.Red: return Brushes.Red;
                case TeamEnum.Blue: return Brushes.RoyalBlue;
                case TeamEnum.Yellow: return Brushes.Gold;
                default: return Brushes.LimeGreen;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is TeamEnum team ? ConvertToBrush(team) : Brushes.Transparent;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    public static class ColorExtensions
    {
        public static System.Drawing.Color ToDrawingColor(this Color color) =>
            System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
