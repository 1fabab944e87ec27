/*
 * Registers managers, the event aggregator, the plugin selection and the view models in the
 * dependency-injection container. Both methods return the collection they were given, so calls can
 * be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.Notifications;
using Dordetec.Abot.Focuser.Windows.Modern.Managers;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;

namespace Dordetec.Abot.Focuser.Windows.Modern
{
    public static class Extensions
    {
        public static ServiceCollection ConfigureServices(this ServiceCollection services)
        {
            services.AddSingleton<PluginManager>();
            services.AddSingleton<EventAggregator>();
            services.AddSingleton<SelectedPlugin>();
            return services;
        }

        public static ServiceCollection ConfigureViewModels(this ServiceCollection services)
        {
            // BookmarksViewModel is transient, so each resolution creates a new instance. Every
            // other type registered here is a singleton that all consumers of the provider share.
            services.AddTransient<BookmarksViewModel>();
            services.AddSingleton<StringConsoleViewModel>();
            services.AddSingleton<FocuserViewModel>();
            services.AddSingleton<GearRatioWizardViewModel>();
            services.AddSingleton<ManualHomingWizardViewModel>();
            services.AddSingleton<StartWindowViewModel>();
            services.AddSingleton<ErrorReportViewModel>();
            services.AddSingleton<OverrideLimitsWizardViewModel>();
            services.AddSingleton<AppearanceSettingsViewModel>();
            services.AddSingleton<WizardSettingsViewModel>();

            return services;
        }
    }
}
