namespace Dordetec.Abot.Focuser.Windows.Modern.Views
{
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;

    using Microsoft.Extensions.DependencyInjection;

    using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;

    using ReactiveUI;

    /// <summary>
    /// AppearanceSettingsView
    /// </summary>
    public partial class AppearanceSettingsView : UserControl, IViewFor<AppearanceSettingsViewModel>, IActivatableView
    {
        /// <summary>
        /// The ViewModelProperty
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(AppearanceSettingsViewModel), typeof(AppearanceSettingsView));

        /// <summary>
        /// Initializes a new instance of the <see cref="AppearanceSettingsView" /> class.
        /// </summary>
        public AppearanceSettingsView()
        {
            // InitializeComponent must run first so the named Panel exists before the view model
            // and data context are set.
            InitializeComponent();
            // The view model comes from the service provider rather than being built here, so the
            // registered lifetime decides whether views share one instance.
            ViewModel = Locator.Provider.GetService<AppearanceSettingsViewModel>();
            // Keeps DataContext in step with ViewModel, so XAML bindings follow any later
            // assignment made through IViewFor.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext);
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        public AppearanceSettingsViewModel ViewModel
        {
            get
            {
                // Dependency properties may only be read on the dispatcher thread; reads from
                // other threads are marshalled through a blocking Invoke.
                if (Dispatcher.CheckAccess())
                    return (AppearanceSettingsViewModel)GetValue(ViewModelProperty);
                return Dispatcher.Invoke(() =>
                {
                    return (AppearanceSettingsViewModel)GetValue(ViewModelProperty);
                });
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Throws InvalidCastException if an object of another type is assigned through the
            // interface.
            set => ViewModel = (AppearanceSettingsViewModel)value;
        }
    }
}
