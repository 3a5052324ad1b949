using System;
using System.Globalization;
using System.Windows.Data;
using Launcher.ViewModels;

namespace Launcher.Utilities
{
    /// <summary>
    /// Wraps a Plugin, an Addon or a Profile in its view model for the window's bindings; anything
    /// else, null among it, passes through as it is.
    /// </summary>
    internal class ViewModelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var plugin = value as Plugin;
            if (plugin != null)
                return new PluginViewModel(plugin);
            var addon = value as Addon;
            if (addon != null)
                return new AddonViewModel(addon);
            var profile = value as Profile;
            if (profile != null)
                return new ProfileViewModel(profile);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
