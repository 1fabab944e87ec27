using System;
using System.Collections.Generic;

using JetBrains.Annotations;

namespace Dranetra.Devices.CameraOld
{
    /// <summary>
    /// Narrows Info and Sensor to concrete types so callers need no casts. Both are annotated
    /// NotNull.
    /// </summary>
    public interface ICamera<TCameraInfo, TCameraSensor> : ICamera
        where TCameraInfo : ICameraInfo
        where TCameraSensor : IPhotosensor
    {
        [NotNull]
        TCameraInfo Info { get; }

        [NotNull]
        TCameraSensor Sensor { get; }
    }

    public interface ICcdCamera : ICamera, ITemperatureSensorsArrayEquipped
    {
        #region Events

        /// <summary>
        /// The handler receives ProgressChangedEventArgs, whose ProgressPercentage is an int.
        /// </summary>
        event System.ComponentModel.ProgressChangedEventHandler AcquisitionProgressChanged;

        #endregion

        #region Data members

        /// <summary>
        /// Represents whether device allows attempting to close driver connection.
        /// </summary>
        bool CanDisconnect { get; }

        /// <summary>
        /// Unlike the typed redeclaration in the generic interface, this member carries no NotNull
        /// annotation.
        /// </summary>
        ICcdTemperatureControl CcdTemperatureControl { get; }

        /// <summary>
        /// Represents camera's shutters if any.
        /// </summary>
        [NotNull]
        ICameraShutter[] Shutters { get; }

        /// <summary>
        /// Maps shutter description and its index in <see cref="Shutters"/>.
        /// </summary>
        [NotNull]
        Dictionary<string, int> ShuttersDescriptions { get; }

        /// <summary>
        /// Returns <value>true</value> if camera is in the middle of data acquisition.
        /// </summary>
        bool IsBusy { get; }

        #endregion

        #region Methods

        /// <exception cref="NotSupportedException"> Exposure mode is not supported. </exception>
        [NotNull]
        System.Threading.Tasks.Task<TResult> AcquireDataAsync<TResult, TData>([NotNull] IExposureContract<TResult, TData> contract)
            where TResult : IExposureResult<TData>;

        [NotNull]
        System.Threading.Tasks.Task StopExposureAsync();

        /// <summary>
        /// Returns exposure modes allowed to use with this device.
        /// </summary>
        [NotNull, ItemNotNull]
        IEnumerable<Type> SupportedContracts { get; }

        #endregion
    }

    /// <summary>
    /// Each flag reports whether the hardware supports the corresponding acquisition, read or
    /// trigger mode.
    /// </summary>
    public interface ICcdCameraInfo : ICameraInfo
    {
        [NotNull]
        string ControllerCardModel { get; }

        [NotNull]
        string Model { get; }

        bool IsSingleScanEnabled { get; }

        bool IsRunTillAbortEnabled { get; }

        bool IsAccumulationEnabled { get; }

        bool IsKineticSeriesEnabled { get; }

        bool IsFrameTransferEnabled { get; }

        bool IsFastKineticsEnabled { get; }

        bool IsOverlapEnabled { get; }

        bool IsFullImageReadEnabled { get; }

        bool IsSubImageReadEnabled { get; }

        bool IsSingleTrackReadEnabled { get; }

        bool IsFVBReadEnabled { get; }

        bool IsMultiTrackReadEnabled { get; }

        bool IsRandomTrackReadEnabled { get; }

        bool IsInternalTriggerEnabled { get; }

        bool IsExternalTriggerEnabled { get; }

        bool IsExternalFvbEmTriggerEnabled { get; }

        bool IsContinuousTriggerEnabled { get; }

        bool IsExternalStartTriggerEnabled { get; }

        bool IsBulbTriggerEnabled { get; }

        bool IsExternalExposureTriggerEnabled { get; }

        bool IsInvertedTriggerEnabled { get; }

        bool IsExternalChargeShiftingTriggerEnabled { get; }

        bool HasInternalShutter { get; }
    }

    /// <summary>
    /// The constraints tie the info, sensor and temperature control types to their CCD-specific
    /// interfaces.
    /// </summary>
    public interface ICcdCamera<TCcdCameraInfo, TCcdCameraSensor, TTemperatureControl> : ICcdCamera, ICamera, ITemperatureSensorsArrayEquipped
        where TCcdCameraInfo : ICcdCameraInfo
        where TCcdCameraSensor : ICcdSensor
        where TTemperatureControl : ICcdTemperatureControl
    {
        /// <summary>
        /// Redeclares the base property with the concrete controller type and a NotNull contract.
        /// Because it hides ICcdCamera.CcdTemperatureControl, an implementation must satisfy both
        /// members, usually by implementing the base one explicitly and returning the same object.
        /// </summary>
        [NotNull]
        TTemperatureControl CcdTemperatureControl { get; }
    }

    /// <summary>
    /// Multiplying Size by PixelSize gives the physical chip extent. For example, 1024 pixels at 13
    /// μm is 13312 μm, or about 13.3 mm.
    /// </summary>
    public interface ICcdSensor : IPhotosensor
    {
        /// <summary>
        /// Returns size of whole sensor in pixels.
        /// </summary>
        Data.Size<int> Size { get; }

        /// <summary>
        /// Returns size of one pixel in μm.
        /// </summary>
        Data.Size<float> PixelSize { get; }
    }

    /// <summary>
    /// Describes clearable sensor. For example, CCD sensors have clearing signal usually used to clear accumulated charges.
    /// </summary>
    public interface IClearableSensor : IPhotosensor
    {
        [NotNull]
        System.Threading.Tasks.Task ClearAsync();
    }

    /// <summary>
    /// Contains details about data acquisition such as exposure time. Derived types must describe data type to be collected.
    /// </summary>
    public interface IExposureContract<out TResult, out TData> where TResult : IExposureResult<TData>
    {
        TimeSpan ExposureTime { get; }
    }

    /// <summary>
    /// Contains collected data and experemental details. Derived types must describe <see cref="IExposureResult{TData}.Data"/> type like("AccumulatedImage", "SummedStack").
    /// </summary>
    public interface IExposureResult<out TData>
    {
        [NotNull]
        TData Data { get; }

        DateTimeOffset ExposureStarted { get; }

        DateTimeOffset ExposureEnded { get; }
    }

    public interface IFan
    {
        bool IsOn { get; }
    }

    /// <summary>
    /// Represents a acquisition frame type. "Light" frames are captured through an illumination system and show the subject as it would appear to be visually perceived.
    /// It is usually contrasted to the "dark" frame.
    /// </summary>
    public interface ILightFrameContract
    {
        /// <summary>
        /// Returns <value>true</value> whether the image collected is a "light" frame, with illumination shutter opened, or <value>false</value> whether it is a "dark" frame with corresponding shutter closed.
        /// </summary>
        bool IsLightFrame { get; }
    }

    /// <summary>
    /// Allows to control shutters that need to be driven manually during data acquisition, for example a vacuum shutter.
    /// </summary>
    public interface IManualShutter
    {
        [NotNull]
        System.Threading.Tasks.Task OpenAsync();

        [NotNull]
        System.Threading.Tasks.Task CloseAsync();
    }

    /// <summary>
    /// Describes a cropped contract used in EM CCDs. The chip only reads through a defined width and height called the sub image.
    /// </summary>
    public interface IMatrixPartContract<T> where T : struct, IComparable, IComparable<T>, IEquatable<T>, IFormattable
    {
        /// <summary>
        /// X and Y give the origin of the region that is read, and Size gives its extent from that
        /// origin.
        /// </summary>
        T X { get; }

        T Y { get; }

        Data.Size<T> Size { get; }
    }

    /// <summary>
    /// Describes contract that obeys scan using overscan pixels before and after run.
    /// Removal of the influence of the shutter opening and closing on accumulation. 
    /// </summary>
    public interface IOverscanContract
    {
        bool DoesUseOverscan { get; }
    }
    
    /// <summary>
    /// Describes preflash options. It is usually to highlight top of CCD to make charges transfer easier.
    /// </summary>
    public interface IPreflashContract
    {
        /// <summary>
        /// Returns blinking duration needed to highlight sensor.
        /// </summary>
        TimeSpan PreflashDuration { get; }

        /// <summary>
        /// Returns number of blinks to highlight sensor.
        /// </summary>
        int PreflashesNumber { get; }
    }

    /// <summary>
    /// Represents a feedback from shutter. The feedback may be wired and synchronous or can be obtained through a driver call.
    /// </summary>
    public interface IShutterWithFeedback
    {
        bool IsOpen { get; }
    }

    public interface ISpeedControllableFan : IFan
    {
        [NotNull]
        System.Threading.Tasks.Task SetSpeedAsync(float rpm);

        float Speed { get; }
    }

    public interface ITemperatureControlled
    {
        /// <summary>
        /// Represents an wrapper that extends control over temperature controller.
        /// </summary>
        [CanBeNull]
        ITemperatureController TemperatureController { get; }
    }

    public interface ITemperatureControlled<TController> : ITemperatureControlled where TController : ITemperatureController
    {
        /// <summary>
        /// Hides the non-generic TemperatureController. Implementers must also satisfy
        /// ITemperatureControlled.TemperatureController, and either may return null.
        /// </summary>
        [CanBeNull]
        new TController TemperatureController { get; }
    }

    /// <summary>
    /// Extends control over temperature controller (ex. thermoelectric TEC cooler).
    /// </summary>
    public interface ITemperatureController
    {
        [NotNull]
        System.Threading.Tasks.Task SetTemperatureAsync(float temperature);

        /// <summary>
        /// Returns target temperature of controller in K.
        /// </summary>
        float TargetTemperature { get; }
    }

    public interface ITemperatureControllerWithRampControl : ITemperatureController
    {
        [NotNull]
        System.Threading.Tasks.Task SetRampAsync(float degreesPerMinute);

        float Ramp { get; }
    }

    /// <summary>
    /// Allows to obtain temperature value in K.
    /// </summary>
    public interface ITemperatureSensor
    {
       [NotNull]
        System.Threading.Tasks.Task<float> GetTemperatureAsync();
    }

    public interface ITemperatureSensorEquipped
    {
       [CanBeNull]
        ITemperatureSensor TemperatureSensor { get; }
    }

    public interface ITemperatureSensorEquipped<TSensor> : ITemperatureSensorEquipped
        where TSensor : ITemperatureSensor
    {
        /// <summary>
        /// Hides the non-generic TemperatureSensor. Implementers must also satisfy the base member,
        /// and both may return null.
        /// </summary>
        [CanBeNull]
        new TSensor TemperatureSensor { get; }
    }

    public interface ITemperatureSensorsArrayEquipped
    {
        /// <summary>
        /// Represents sensors collection some of that may be used to monitor CCD temperature.
        /// </summary>
        [NotNull, ItemNotNull]
        IReadOnlyCollection<ITemperatureSensor> TemperatureSensors { get; }

        /// <summary>
        /// Maps <see cref="ITemperatureSensor"/> description and its index in <see cref="TemperatureSensors"/>.
        /// </summary>
        [NotNull]
        Dictionary<string, int> TemperatureSensorsDescirptions { get; }
    }

    /// <summary>
    /// Represents a shutter with time description. Use this to compute delay order for optimal exposure acquisition.
    /// </summary>
    public interface ITimeDescribedShutter
    {
        /// <summary>
        /// Returns the shutter closing time.
        /// </summary>
        TimeSpan ClosingTime { get; }

        /// <summary>
        /// Returns the shutter opening time.
        /// </summary>
        TimeSpan OpeningTime { get; }
    }

    public interface ITurnableFan : IFan
    {
        [NotNull]
        System.Threading.Tasks.Task SetFanAsync(bool on);
    }
    
    public interface ITurnableTemperatureController : ITemperatureController
    {
        /// <summary>
        /// Returns a Task even though the name has no Async suffix.
        /// </summary>
        [NotNull]
        System.Threading.Tasks.Task SetController(bool on);
    }
}
