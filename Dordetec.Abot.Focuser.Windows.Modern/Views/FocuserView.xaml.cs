/*
 * Code-behind for the main focuser page: it resolves a FocuserViewModel from Locator.Provider and
 * keeps it in a dependency property that is mirrored into DataContext. A double-click on a status
 * bar item shows or hides the console by flipping UISettings.ShowConsole.
 */
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    /// <summary>
    /// Interaction logic for FocuserView.xaml
    /// </summary>
    public partial class FocuserView : Page, IViewFor<FocuserViewModel>
    {
        public FocuserView()
        {
            InitializeComponent();

            ViewModel = Locator.Provider.GetService<FocuserViewModel>();

            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
        }

        #region Properties
                
        public FocuserViewModel ViewModel
        {
            get
            {
                // A read from a non-UI thread goes through Dispatcher.Invoke, which blocks the
                // caller until the UI thread returns the value.
                if (Dispatcher.CheckAccess())
                    return (FocuserViewModel)GetValue(ViewModelProperty);
                else
                    return Dispatcher.Invoke(() =>
                    {
                        return (FocuserViewModel)GetValue(ViewModelProperty);
                    });

            }
            set { SetValue(ViewModelProperty, value); }
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(FocuserViewModel), typeof(FocuserView));

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // A value that is not a FocuserViewModel throws InvalidCastException here, while null
            // passes through.
            set { ViewModel = (FocuserViewModel)value; }
        }
        #endregion



        private void StatusBarItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This inverts the current flag, so one double-click turns false into true and a
            // second turns it back to false.
            ViewModel.Settings.UISettings.ShowConsole = !ViewModel.Settings.UISettings.ShowConsole;
        }
    }
}
