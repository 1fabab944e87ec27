/*
 * Holds the state of a wizard that derives a focuser's step size. The user records a lower and an
 * upper step position, then enters the travel length between them. Setting Length computes the
 * millimeters per step, exposes it in microns and enables finishing only when the result is finite
 * and positive. Changing the step positions later does not recompute anything until Length is set
 * again.
 */
using System.Reactive.Linq;
using Dranetra.Data;
using ReactiveUI;
using System.Windows;
using System.Windows.Input;

namespace Dordetec.Abot.Focuser.Windows.Modern.ViewModels
{
    public class GearRatioWizardViewModel : ReactiveObject
    {
        public GearRatioWizardViewModel(FocuserViewModel focuserViewModel)
        {
            this.FocuserViewModel = focuserViewModel;
        }

        private FocuserViewModel focuserViewModel;
        public FocuserViewModel FocuserViewModel
        {
            get { return this.focuserViewModel; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.focuserViewModel, value);
            }
        }

        private int lowerSteps;

        private int upperSteps;

        private double stepSizeInMillimeters;

        private double length;

        private bool canFinish;

        private ICommand saveLowerBoundsCommand;

        public ICommand SaveLowerBoundsCommand
        {
            get
            {
                return this.saveLowerBoundsCommand;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.saveLowerBoundsCommand, value);
            }
        }

        public int LowerSteps
        {
            get
            {
                return this.lowerSteps;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.lowerSteps, value);
            }
        }

        public int UpperSteps
        {
            get
            {
                return this.upperSteps;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.upperSteps, value);
            }
        }

        /// <summary>
        /// Has no setter and converts the stored millimeter value on each read, so the Length
        /// setter raises the change for it.
        /// </summary>
        public double StepSizeInMicrons
        {
            get
            {
                return global::Dranetra.Data.Length.FromMillimeters(this.stepSizeInMillimeters).Microns;
            }
        }

        public double Length
        {
            get
            {
                return this.length;
            }
            set
            {
                // The step difference is an integer, and dividing the double value by it gives a
                // double. For example, a length of 2.5 with steps 100 and 600 gives 0.005 mm per
                // step, which is 5 microns. Equal steps divide by zero and yield infinity or NaN
                // instead of throwing.
                var millimetersPerStep = value / (this.UpperSteps - this.LowerSteps);


                // Property names are passed explicitly because these fields are raised outside
                // their own properties. Reversed steps give a negative value, which leaves
                // CanFinish false.
                this.RaiseAndSetIfChanged(ref this.canFinish, !double.IsNaN(millimetersPerStep) && !double.IsInfinity(millimetersPerStep) && millimetersPerStep > 0, nameof(this.CanFinish));
                this.RaiseAndSetIfChanged(ref this.stepSizeInMillimeters, millimetersPerStep, nameof(this.StepSizeInMicrons));
                this.RaiseAndSetIfChanged(ref this.length, value);
            }
        }

        public bool CanFinish
        {
            get
            {
                return this.canFinish;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.canFinish, value);
            }
        }
    }
}
