/*
 * Compact view of the focuser that shares the FocuserViewModel service with the other windows. It
 * binds that view model as its DataContext and shows or hides itself as IsCompactView changes.
 * Closing it disposes the view model and plugin manager and ends the whole process.
 */
using System;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public partial class CompactWindow : ModernWindow, IViewFor<FocuserViewModel>, IActivatableView
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(FocuserViewModel), typeof(CompactWindow));

        public FocuserViewModel ViewModel
        {
            // Dependency properties are thread-affine, so reads from another thread are marshalled
            // to the UI thread through Dispatcher.Invoke.
            get => Dispatcher.CheckAccess() ? (FocuserViewModel)GetValue(ViewModelProperty) : Dispatcher.Invoke(() => (FocuserViewModel)GetValue(ViewModelProperty));
            set => SetValue(ViewModelProperty, value);
        }

        private void ModernWindow_Closed(object sender, EventArgs e)
        {
            // Shared services are disposed before Shutdown and Environment.Exit, so closing this
            // window ends the application, not just this view.
            Locator.Provider.GetService<FocuserViewModel>()?.Dispose();
            Locator.Provider.GetService<PluginManager>()?.Dispose();

            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (FocuserViewModel)value;
        }

        public CompactWindow(IServiceProvider provider)
        {
            InitializeComponent();

            // Resolved through Locator.Provider, which the App constructor sets before any window
            // exists.
            ViewModel = Locator.Provider.GetService<FocuserViewModel>();

            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext);
            // skipInitial is true, so only later changes of IsCompactView toggle the window; a
            // null value leaves visibility as it is.
            this.ObservableForProperty(x => x.ViewModel.IsCompactView, false, true)
                 .Value()
                 .Subscribe(isCompactView =>
                 {
                     if (!isCompactView.HasValue) return;
                     if (isCompactView.Value)
                     {
                         Show();
                     }
                     else
                     {
                         Hide();
                     }
                 });
        }
    }
}
