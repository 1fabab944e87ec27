using System;
using System.Collections.Generic;
using System.Windows.Media;
using FirstFloor.ModernUI.Presentation;
using ReactiveUI;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    /// <summary>
    /// Theme and accent choices. A choice is applied through AppearanceManager and kept in the
    /// current Settings.UISettings.
    /// </summary>
    public class AppearanceSettingsViewModel : ReactiveObject
    {
        private readonly FocuserViewModel focuserViewModel;

        public AppearanceSettingsViewModel(FocuserViewModel focuserViewModel)
        {
            this.focuserViewModel = focuserViewModel;
        }

        /// <summary>
        /// The keys are display labels; the Uri is the value SelectedTheme compares and stores.
        /// </summary>
        public IReadOnlyList<KeyValuePair<string, Uri>> Themes { get; } = new[]
        {
            new KeyValuePair<string, Uri>("light", AppearanceManager.LightThemeSource),
            new KeyValuePair<string, Uri>("dark", AppearanceManager.DarkThemeSource),
        };

        public IReadOnlyList<Color> AccentColors { get; } = new[]
        {
            Color.FromRgb(0xF0, 0xA3, 0x0A), Color.FromRgb(0x00, 0x50, 0xEF), Color.FromRgb(0x1B, 0xA1, 0xE2),
            Color.FromRgb(0x60, 0xA9, 0x17), Color.FromRgb(0xE5, 0x14, 0x00), Color.FromRgb(0x76, 0x60, 0x8A),
        };

        public Uri SelectedTheme
        {
            // Reads AppearanceManager directly, so a change made elsewhere shows on the next read
            // but raises no notification here.
            get => AppearanceManager.Current.ThemeSource;
            set
            {
                // Null and the current theme are ignored, so neither causes a notification or a
                // settings write.
                if (value == null || value == AppearanceManager.Current.ThemeSource) return;
                AppearanceManager.Current.ThemeSource = value;
                // Without loaded settings the theme still changes, but the choice is not kept.
                if (focuserViewModel.Settings != null) focuserViewModel.Settings.UISettings.ThemeSource = value;
                this.RaisePropertyChanged();
            }
        }

        public Color SelectedAccentColor
        {
            get => AppearanceManager.Current.AccentColor;
            set
            {
                // Re-selecting the current color writes nothing and raises no notification.
                if (value == AppearanceManager.Current.AccentColor) return;
                AppearanceManager.Current.AccentColor = value;
                if (focuserViewModel.Settings != null) focuserViewModel.Settings.UISettings.Accent = value;
                this.RaisePropertyChanged();
            }
        }
    }
}
