/*
 * Runs a bookmarks dialog whose view model comes from the service locator and is mirrored into
 * DataContext. Selecting a grid row turns a saved focuser bookmark into a target position on the
 * shared FocuserViewModel. That position is shifted by a temperature compensation counted in
 * steps, converted between steps and millimetres to match the focuser's mode, and clamped to the
 * focuser's range. Buttons delete the selected bookmarks or accept the dialog, and a static helper
 * fits a straight line to points by least squares.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using PluginContracts;
using ReactiveUI;
using Dordetec.Abot.Focuser.Windows.Modern.ViewModels;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.ControlPatterns;

namespace Dordetec.Abot.Focuser.Windows.Modern.Windows
{
    /// <summary>
    /// Interaction logic for BookmarksWindow.xaml
    /// </summary>
    public partial class BookmarksWindow : IViewFor<BookmarksViewModel>, IActivatableView
    {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel", typeof(BookmarksViewModel), typeof(BookmarksWindow));

        public BookmarksViewModel ViewModel
        {
            get
            {
                // Dependency property values may only be read on the dispatcher's thread, so calls
                // from other threads are marshalled with Dispatcher.Invoke.
                if (Dispatcher.CheckAccess())
                    return (BookmarksViewModel)GetValue(ViewModelProperty);
                else
                {
                    return Dispatcher.Invoke(() => (BookmarksViewModel)GetValue(ViewModelProperty));
                }
            }
            set
            {
                SetValue(ViewModelProperty, value);
            }
        }

        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (BookmarksViewModel)value; }
        }

        public BookmarksWindow()
        {
            InitializeComponent();
            // Setting ViewModel emits through WhenAnyValue, and BindTo copies each value into
            // DataContext, so XAML bindings follow any later reassignment too.
            ViewModel = Locator.Provider.GetService<BookmarksViewModel>();
            this
                .WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext);
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog closes it and makes
            // ShowDialog return true.
            this.DialogResult = true;
        }

        // Returns the coefficients a and b of f(x) = a*x + b such that the difference
        // between f(xi) and yi is minimized . The sums must be taken from i = 1 to n.
        // n = number of points.
        public static Tuple<double, double> LinearLeastSquaresFit(List<Point> points)
        {
            // Example: for (0,1), (1,3) and (2,5), n=3, sumx=3, sumy=9, sumx2=5 and sumxy=13, so
            // a=(39-27)/(15-9)=2 and b=(39-45)/(9-15)=1, giving f(x)=2x+1.
            var n = points.Count;
            var sumx = points.Sum(p => p.X);
            var sumy = points.Sum(p => p.Y);

            // Supporting sums.
            var sumx2 = points.Sum(p => Math.Pow(p.X, 2));
            var sumxy = points.Sum(p => p.X * p.Y);

            // Both denominators are zero when every x is equal or the list is empty, so the double
            // division then gives NaN or infinity instead of throwing.
            var a = ((sumxy * n) - (sumx * sumy)) / ((sumx2 * n) - (sumx * sumx));
            var b = ((sumxy * sumx) - (sumy * sumx2)) / ((sumx * sumx) - (n * sumx2));
            return new Tuple<double, double>(a, b);
        }

        private void DatagridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The full multi-selection is stored for the view model, but only the first newly
            // added item is applied as a focuser target.
            ViewModel.SelectedBookmarks = datagrid.SelectedItems.Cast<object>().ToList();
            if (e.AddedItems.Count == 0) return;

            // Items that are not FocuserBookmark become null here, and BookmarkSelected then
            // returns without doing anything.
            var selectedBookmark = e.AddedItems[0] as FocuserBookmark;
            BookmarkSelected(selectedBookmark);
        }

        private void BookmarkSelected(FocuserBookmark bookmark)
        {
            // Returns for a null bookmark too, because both null-conditional reads then yield
            // null.
            if (bookmark?.StepsCount == null && bookmark?.PositionMillimeters == null) return;

            var focuserViewModel = Locator.Provider.GetService<FocuserViewModel>();
            var currentTemperature = 0d;
            // If the source matches none of these cases, the current temperature stays 0.
            switch (focuserViewModel.TemperatureCompensationSource)
            {
                case TemperatureSource.FirstSensor:
                    currentTemperature = focuserViewModel.FirstSensorTemperature;
                    break;
                case TemperatureSource.SecondSensor:
                    currentTemperature = focuserViewModel.SecondSensorTemperature;
                    break;
                case TemperatureSource.AverageSensor:
                    currentTemperature = focuserViewModel.AverageSensorTemperature;
                    break;
            }

            // dt is null when the bookmark has no temperature, and compensation is then zero.
            var dt = bookmark.Temperature - currentTemperature;
            var compensationPositionSteps =
                ViewModel.FocuserViewModel.Settings.IsTemperatureCompensationEnabled && dt != null
                    ? (int)((-ViewModel.FocuserViewModel.Settings.TemperatureCoefficientA) * dt)
                    : 0;
            if (focuserViewModel.IsMillimeteters)
            {
                if (bookmark.PositionMillimeters != null)
                {
                    // The step shift is turned into millimetres by multiplying it by the step
                    // length.
                    focuserViewModel.SelectedPosition = bookmark.PositionMillimeters.Value + compensationPositionSteps * focuserViewModel.StepLength.Millimeters;
                }
                else if (bookmark.StepsCount != null)
                {
                    // In millimetre mode a bookmark with only a step count is converted to
                    // millimetres by the step length, shift included.
                    focuserViewModel.SelectedPosition = (bookmark.StepsCount.Value + compensationPositionSteps) * focuserViewModel.StepLength.Millimeters;
                }
            }
            else
            {
                if (bookmark.StepsCount != null)
                {
                    focuserViewModel.SelectedPosition = bookmark.StepsCount.Value + compensationPositionSteps;
                }
                else if (bookmark.PositionMillimeters != null)
                {
                    // In step mode a millimetre bookmark is divided by the step length, then the
                    // shift is added and the result rounded to a whole step.
                    focuserViewModel.SelectedPosition =
                            (int)Math.Round(bookmark.PositionMillimeters.Value / focuserViewModel.StepLength.Millimeters + compensationPositionSteps);
                }
            }
            // Clamps below at zero, then above at MaximumPosition, which is used directly in
            // millimetre mode. In step mode it is divided by the step length; e.g. 50 with a step
            // length of 0.01 gives 5000 steps.
            focuserViewModel.SelectedPosition = Math.Max(0, focuserViewModel.SelectedPosition);
            var maxPosition = focuserViewModel.IsMillimeteters
                ? focuserViewModel.MaximumPosition
                : focuserViewModel.MaximumPosition / focuserViewModel.StepLength.Millimeters;
            focuserViewModel.SelectedPosition = Math.Min(maxPosition, focuserViewModel.SelectedPosition);

        }

        private void DatagridAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Turns on sorting for columns the grid left unsortable when their type is a generic
            // value type, such as a nullable number, whose first type argument implements
            // IComparable.
            if (!e.Column.CanUserSort)
            {
                var type = e.PropertyType;
                if (type.IsGenericType && type.IsValueType)
                {
                    var ga = type.GetGenericArguments();
                    if (typeof(IComparable).IsAssignableFrom(ga[0]))
                        e.Column.CanUserSort = true;
                }
            }
        }

        private void DeleteSelected(object sender, RoutedEventArgs e)
        {
            // ToList copies the selection first, because removing bookmarks can change
            // SelectedItems while it is being enumerated.
            foreach (var bookmark in
                datagrid.SelectedItems
                    .Cast<object>()
                    .Select(x => x as FocuserBookmark)
                    .Where(x => x != null)
                    .ToList())
            {
                ViewModel.FocuserViewModel.Settings.FocuserBookmarks.Remove(bookmark);
            }
        }

        private void DatagridLoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Rows whose item is not a bookmark get a " * " header to set them apart.
            if (!(e.Row.Item is FocuserBookmark))
            {
                e.Row.Header = " * ";
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Wait blocks the UI thread until the command that turns off temperature compensation
            // on the device completes.
            ViewModel.FocuserViewModel.ExecuteFocuserCommandAsync(f => f.TemperatureCompensationEnabled.SetAsync(false), "Disabling temperature compensation", true)
                .Wait();
            
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
