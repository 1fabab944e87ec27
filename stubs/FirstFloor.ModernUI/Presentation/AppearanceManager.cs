// Stand-in for FirstFloor.ModernUI.Presentation.AppearanceManager: swaps the theme resource dictionary
// in the application resources and publishes the accent colour as the "AccentColor"/"Accent" resources.
using System;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    /// <summary>
    /// This stub raises no PropertyChanged when the theme or accent changes, unlike ModernUI's
    /// AppearanceManager, which derives from NotifyPropertyChanged.
    /// </summary>
    public class AppearanceManager
    {
        public static readonly Uri LightThemeSource = new Uri("/FirstFloor.ModernUI;component/Assets/ModernUI.Light.xaml", UriKind.Relative);
        public static readonly Uri DarkThemeSource = new Uri("/FirstFloor.ModernUI;component/Assets/ModernUI.Dark.xaml", UriKind.Relative);

        public static AppearanceManager Current { get; } = new AppearanceManager();

        private ResourceDictionary theme;
        private Uri themeSource;
        private Color accentColor;

        public Uri ThemeSource
        {
            get => themeSource;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                var resources = Application.Current.Resources.MergedDictionaries;
                var next = new ResourceDictionary { Source = value };
                if (theme != null) resources.Remove(theme);
                resources.Add(next);
                theme = next;
                themeSource = value;
            }
        }

        public Color AccentColor
        {
            get => accentColor;
            set
            {
                accentColor = value;
                Application.Current.Resources["AccentColor"] = value;
                Application.Current.Resources["Accent"] = new SolidColorBrush(value);
            }
        }
    }
}
