/*
 * Code-behind for the focuser command bar. Toggle buttons write their checked state into the UI
 * settings of the FocuserViewModel held in DataContext. Return in the MoveTo input runs the MoveTo
 * command. A bookmarks dialog that closes with true triggers a settings save through
 * SettingsManager.
 */
using System;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    /// <summary>
    /// Interaction logic for FocuserCommandsView.xaml
    /// </summary>
    public partial class FocuserCommandsView : UserControl
    {
        public FocuserCommandsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These handlers need DataContext to be a FocuserViewModel. Otherwise the as-cast yields
        /// null and the assignment throws.
        /// </summary>
        private void ToggleConsoleBtn_Checked(object sender, RoutedEventArgs e)
        {
            (DataContext as FocuserViewModel).Settings.UISettings.ShowConsole = true;
        }

        private void ToggleConsoleBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as FocuserViewModel).Settings.UISettings.ShowConsole = false;
        }

        private void Toggle3DBtn_Checked(object sender, RoutedEventArgs e)
        {
            (DataContext as FocuserViewModel).Settings.UISettings.Show3D = true;
        }

        private void Toggle3DBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            (DataContext as FocuserViewModel).Settings.UISettings.Show3D = false;
        }

        private void MoveTo_KeyDown(object sender, KeyEventArgs e)
        {
            FocuserViewModel vm = DataContext as FocuserViewModel;
            if (e.Key == Key.Return)
            {
                // Execute returns an observable that does nothing until it is subscribed.
                // Subscribe starts the command, and its result is ignored.
                vm.MoveTo.Execute().Subscribe();
            }
        }

        /// <summary>
        /// The bookmarks window's Save closes it with true; the settings holding the bookmarks are
        /// then saved.
        /// </summary>
        private void OpenBookmarks_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns a nullable bool, so a dialog closed with false, or with no
            // result, skips the save.
            if (new Windows.BookmarksWindow().ShowDialog() == true)
            {
                SettingsManager.SaveConfig(((FocuserViewModel)DataContext).Settings, false, Locator.Provider.GetService<EventAggregator>());
            }
        }
    }
}
