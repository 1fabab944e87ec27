/*
 * Backs a view of one ASCOM focuser. It lists the focuser drivers registered in the ASCOM profile,
 * holds the chosen driver and mirrors that driver's state in change-notifying properties. Setting
 * IsConnected to true connects the driver, copies its fixed details once and starts a timer that
 * re-reads position, temperature, motion, link and compensation state every 500 ms. Setting it to
 * false stops the timer and clears those properties. The timer setup, the teardown and every tick
 * share one lock. Focuser must be assigned before IsConnected is set.
 */
using ASCOM;
using ASCOM.Utilities;
using ASCOM.DriverAccess;
using ASCOM.DeviceInterface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows;

namespace Dordetec.Abot.Focuser.Windows.ASCOM.ViewModels
{
    public class FocuserViewModel : ReactiveObject
    {
        private IFocuserV3 focuser;
        /// <summary>
        /// Filled by RefreshRegisterdFocusers from the profile's list of devices of type Focuser.
        /// </summary>
        private List<KeyValuePair> registeredFocusers;
        private KeyValuePair selectedFocuserKeyValuePair;
        private bool? isConnected;
        private int? position;
        private double? stepSize;
        private double? temperature;
        private bool? isAbsolute;
        private bool? isMoving;
        private int? maxIncrement;
        private int? stepsLimit;
        private string description;
        private string driverInfo;
        private string driverVersion;
        private string name;
        private short? interfaceVersion;
        private bool? hasLink;
        private bool? temperatureCompensation;
        private bool? temperatureCompensationAvailable;
        /// <summary>
        /// Holds the polling timer subscription while connected and is null when no polling runs.
        /// It is read and replaced only under pollingLock.
        /// </summary>
        private CompositeDisposable disposable;
        /// <summary>
        /// Serializes the connect and disconnect code with each tick, so a tick never reads the
        /// driver while the subscription is being set up or torn down.
        /// </summary>
        private readonly object pollingLock = new object();

        public FocuserViewModel()
        {
            // Fills RegisteredFocusers at construction, so a picker has entries before any manual
            // refresh.
            this.RefreshRegisterdFocusers();
        }
        public List<KeyValuePair> RegisteredFocusers { get => registeredFocusers; set => this.RaiseAndSetIfChanged(ref registeredFocusers, value); }
        public KeyValuePair SelectedFocuserKeyValuePair { get => selectedFocuserKeyValuePair; set => this.RaiseAndSetIfChanged(ref selectedFocuserKeyValuePair, value); }
        public int? Position { get => position; set => this.RaiseAndSetIfChanged(ref position, value); }
        public int? MaxIncrement { get => maxIncrement; set => this.RaiseAndSetIfChanged(ref maxIncrement, value); }
        public string Description { get => description; set => this.RaiseAndSetIfChanged(ref description, value); }
        public int? StepsLimit { get => stepsLimit; set => this.RaiseAndSetIfChanged(ref stepsLimit, value); }
        public string DriverInfo { get => driverInfo; set => this.RaiseAndSetIfChanged(ref driverInfo, value); }
        public string DriverVersion { get => driverVersion; set => this.RaiseAndSetIfChanged(ref driverVersion, value); }
        public string Name { get => name; set => this.RaiseAndSetIfChanged(ref name, value); }
        public double? StepSize { get => stepSize; set => this.RaiseAndSetIfChanged(ref stepSize, value); }
        public short? InterfaceVersion { get => interfaceVersion; set => this.RaiseAndSetIfChanged(ref interfaceVersion, value); }
        public double? Temperature { get => temperature; set => this.RaiseAndSetIfChanged(ref temperature, value); }
        public bool? TemperatureCompensation { get => temperatureCompensation; set => this.RaiseAndSetIfChanged(ref temperatureCompensation, value); }
        public bool? HasLink { get => hasLink; set => this.RaiseAndSetIfChanged(ref hasLink, value); }
        public bool? TemperatureCompensationAvailable { get => temperatureCompensationAvailable; set => this.RaiseAndSetIfChanged(ref temperatureCompensationAvailable, value); }
        /// <summary>
        /// The value must not be null, because Value throws before the driver is touched. The
        /// backing field is set last, so IsConnected changes only after the driver accepted the new
        /// state and the details were read or cleared. If setting Connected throws, nothing here
        /// changes.
        /// </summary>
        public bool? IsConnected
        {
            get => isConnected; set
            {
                // Done first so that every read below talks to a connected driver.
                focuser.Connected = value.Value;
                if (value.Value)
                {
                    // Each fixed detail is read in its own try, so a driver lacking one member
                    // leaves that property as it was while the rest still load. Other exception
                    // types pass through and end the connect before isConnected is set.
                    try
                    {
                        Name = focuser.Name;
                    }
                    catch (System.NotImplementedException)
                    {
                    }
                    try
                    {
                        IsAbsolute = focuser.Absolute;
                    }
                    catch (System.NotImplementedException)
                    {
                    }
                    try
                    {
                        Description = focuser.Description;
                    }
                    catch (System.NotImplementedException)
                    {
                    }
                    try
                    {
                        DriverInfo = focuser.DriverInfo;
                    }
                    catch (System.NotImplementedException)
                    {
                    }
                    try
                    {
                        DriverVersion = focuser.DriverVersion;
                    }
                    catch (System.NotImplementedException)
                    {
                    }
                    try
                    {
                        InterfaceVersion = focuser.InterfaceVersion;
                    }
                    catch (System.NotImplementedException)
                    {
                    }
                    try
                    {
                        TemperatureCompensationAvailable = focuser.TempCompAvailable;
                    }
                    catch (System.NotImplementedException)
                    {

                    }

                    // The first tick fires at once, then every 500 ms. Ticks run on the default Rx
                    // scheduler, not the UI thread. A read that throws, such as a member the driver
                    // does not implement or a lost link, leaves its property as it was until a
                    // later tick reads it.
                    lock (pollingLock)
                    {
                        // The timer starts inside the lock. A first tick that fires at once on
                        // another thread therefore waits until disposable has been assigned, and
                        // then finds it non-null.
                        disposable = new CompositeDisposable
                        (
                            Observable.Timer(DateTimeOffset.Now, TimeSpan.FromMilliseconds(500))
                            .Subscribe(x =>
                            {
                                lock (pollingLock)
                                {
                                    // A tick that waited for a disconnect leaves the cleared values.
                                    if (disposable == null) return;
                                    // Each read goes through Poll on its own, so one failing
                                    // member does not skip the later reads in the same tick.
                                    Poll(() => Position = focuser.Position);
                                    Poll(() => Temperature = focuser.Temperature);
                                    Poll(() => IsMoving = focuser.IsMoving);
                                    Poll(() => HasLink = focuser.Link);
                                    Poll(() => TemperatureCompensation = focuser.TempComp);
                                }
                            })
                        );
                    }
                }
                else
                {

                    // Polling is stopped before the values are cleared, and a tick still running
                    // is waited for, so no tick can fill them in again.
                    lock (pollingLock)
                    {
                        if (disposable is not null && !disposable.IsDisposed)
                        {
                            disposable.Dispose();
                            disposable = null;
                        }
                    }
                    // The details read once at connect are cleared first, then the polled values,
                    // so a view shows blanks rather than data from the last connection.
                    Name = null;
                    IsAbsolute = null;
                    Description = null;
                    DriverInfo = null;
                    DriverVersion = null;
                    InterfaceVersion = null;
                    MaxIncrement = null;
                    TemperatureCompensationAvailable = null;

                    Position = null;
                    Temperature = null;
                    IsMoving = null;
                    HasLink = null;
                    TemperatureCompensation = null;
                    StepSize = null;
                    StepsLimit = null;
                }
                this.RaiseAndSetIfChanged(ref isConnected, value);
            }
        }

        public bool? IsAbsolute { get => isAbsolute; set => this.RaiseAndSetIfChanged(ref isAbsolute, value); }
        public bool? IsMoving { get => isMoving; set => this.RaiseAndSetIfChanged(ref isMoving, value); }

        /// <summary>
        /// Disposes the previous driver before taking the new one. It then copies isConnected
        /// straight from the new driver's Connected flag without running the IsConnected setter, so
        /// no details load and no polling starts. A driver that is already connected shows as
        /// connected with empty fields until IsConnected is set again. The value must not be null,
        /// since its Connected flag is read.
        /// </summary>
        public IFocuserV3 Focuser { get => focuser; set { focuser?.Dispose(); this.RaiseAndSetIfChanged(ref focuser, value); this.RaiseAndSetIfChanged(ref isConnected, value.Connected, nameof(IsConnected)); } }
        /// <summary>
        /// A plain auto-property, so changes made in code raise no notification to bound views.
        /// </summary>
        public int TargetPosition { get; set; }
        public void RefreshRegisterdFocusers()
        {
            using (var profile = new Profile())
            {
                // RegisteredDevices returns an untyped list, so Cast turns its items into
                // KeyValuePair. The Profile is disposed once the list has been copied.
                RegisteredFocusers = profile.RegisteredDevices("Focuser").Cast<KeyValuePair>().ToList();
            }
        }

        /// <summary>
        /// Runs one driver read and drops any exception it throws, leaving that property at its
        /// previous value until a later tick succeeds.
        /// </summary>
        private static void Poll(Action read)
        {
            try
            {
                read();
            }
            catch (Exception)
            {
            }
        }
    }
}
