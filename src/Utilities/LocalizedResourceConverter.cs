using System;
using System.Globalization;
using System.Resources;

namespace Launcher.Utilities
{
    /// <summary>
    /// Formats the string resource named by the parameter with the values, in the given culture.
    /// </summary>
    internal class LocalizedResourceConverter
    {
        private static readonly ResourceManager resources =
            new ResourceManager("Launcher.Utilities.Strings", typeof(LocalizedResourceConverter).Assembly);

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(culture, resources.GetString((string)parameter, culture), values);
        }
    }
}
