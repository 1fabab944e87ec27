namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    using Microsoft.Extensions.DependencyInjection;

    using ReactiveUI;

    /// <summary>
    /// OverrideLimitsWizardViewModel
    /// </summary>
    public class OverrideLimitsWizardViewModel : ReactiveObject
    {
        /// <summary>
        /// The FocuserViewModel
        /// </summary>
        private FocuserViewModel focuserViewModel;

        /// <summary>
        /// The CurrentPosition
        /// </summary>
        private double currentPosition;

        /// <summary>
        /// The MaxPosition
        /// </summary>
        private double maxPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="OverrideLimitsWizardViewModel" /> class.
        /// </summary>
        /// <param name="focuserViewModel">The focuser view model.</param>
        public OverrideLimitsWizardViewModel(FocuserViewModel focuserViewModel)
        {
            // Routed through the property so a change notification is raised.
            this.FocuserViewModel = focuserViewModel;
        }

        /// <summary>
        /// Gets or sets the FocuserViewModel.
        /// </summary>
        /// <value>
        /// The FocuserViewModel.
        /// </value>
        public FocuserViewModel FocuserViewModel
        {
            get
            {
                return focuserViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref focuserViewModel, value);
            }
        }

        /// <summary>
        /// Gets or sets the CurrentPosition.
        /// </summary>
        /// <value>
        /// The CurrentPosition.
        /// </value>
        public double CurrentPosition
        {
            get
            {
                return currentPosition;
            }
            set
            {
                // Values are doubles with no range check here; nothing ties CurrentPosition to
                // MaxPosition.
                this.RaiseAndSetIfChanged(ref currentPosition, value);
            }
        }

        /// <summary>
        /// Gets or sets the MaxPosition.
        /// </summary>
        /// <value>
        /// The MaxPosition.
        /// </value>
        public double MaxPosition
        {
            get
            {
                return maxPosition;
            }
            set
            {
                // Any value is accepted, including zero or negative, with no clamping.
                this.RaiseAndSetIfChanged(ref maxPosition, value);
            }
        }
    }
}
