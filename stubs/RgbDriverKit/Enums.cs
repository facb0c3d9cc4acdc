// Stands in for the missing driver library RgbDriverKit: the enumerations its callers use.
// Names of the same meaning share one value.
using System;

namespace RgbDriverKit
{
    /// <summary>
    /// Spectrometer state. Negative: closed or failed, 0: idle (data can be read), positive: exposing.
    /// </summary>
    public enum SpectrometerStatus
    {
        Closed = -4, ClosedException = -4, Disconnected = -4, IsClosed = -4, noConnection = -4,
        NotInitialized = -3, notInitialized = -3,
        Error = -1, Exception = -1, ExceptionInExposureThread = -1, Failed = -1, failed = -1,
        Interrupted = -1, unknownError = -1,
        Idle = 0, Idling = 0, initialized = 0, ready = 0, dataReady = 0, Complete = 0,
        WaitingForTrigger = 1, waitingForTrigger = 1, Armed = 1, Preparing = 1,
        TakingSpectrum = 2, takingSpectrum = 2, busy = 2, ExposeInProgress = 2, Exposing = 2, Exposure = 2,
        Integrating = 2, Recording = 2, Running = 2, scanning = 2, Working = 2, AcquiringSpectrum = 2, Waiting = 2,
        Processing = 3,
        allReceived = 4
    }

    /// <summary>
    /// Processing steps applied to a spectrum, in the order of the pipeline.
    /// </summary>
    [Flags]
    public enum SpectrometerProcessing
    {
        None = 0,
        CorrectNonlinearity = 0x1, CorectNonlinearity = 0x1, CorrectNonlin = 0x1, AdcNonlinCorrect = 0x1,
        SubtractDark = 0x2, CorrectDark = 0x2, DarkCorrection = 0x2, DarkCurrentCorrect = 0x2,
        RemovePermanentBadPixels = 0x4, RemoveBadPixels = 0x4,
        AdjustOffset = 0x8, OffsetCorrect = 0x8, FriendlyFormat = 0x8,
        RemoveTemporaryBadPixels = 0x10, Despike = 0x10, RemoveSpikes = 0x10,
        CompensateStraylight = 0x20, ApplyStraylightCorrection = 0x20,
        NormalizeExposureTime = 0x40, Normalization = 0x40, NormalizedValues = 0x40, ForegroundSubVarExpTime = 0x40,
        SensitivityCalibrationSpectrum = 0x80, ApplyCalibration = 0x80,
        CorrectIntensity = 0x80, CorrectSensitivity = 0x80, IntensityCalibration = 0x80, Sensitivity = 0x80,
        SensitivityCalibrationSpectrmSmoothing = 0x100, SensitivitySmoothing = 0x100,
        TrimmingBinning = 0x200,
        Smoothing = 0x400, SpectralSmoothing = 0x400, Denoise = 0x400,
        Scale16Bit = 0x800,
        /// <summary>The steps that turn counts into a calibrated spectrum: exposure time and sensitivity.</summary>
        ApplySpectralCalibration = NormalizeExposureTime | SensitivityCalibrationSpectrum,
        All = 0xFFF,
        WavelengthCalibration = 0x1000,
        Resampling = 0x2000, Interpolation = 0x2000,
        NormalizeToMax = 0x4000,
        AutoExposure = 0x8000,
        AutoWhiteBalance = 0x10000,
        SamplNoDarktiming = 0x20000,
        Correction = 0x40000,
        ForegroundSubtraction = 0x80000,
        /// <summary>Offset from a stored offset calibration, not from the dark pixels (AdjustOffset).</summary>
        UseOffsetCalib = 0x100000,
        LinearScaling = 0x200000,
        ZeroScaling = 0x400000
    }

    /// <summary>
    /// Configuration of an I/O pin. Values 0 to 4 are in the order of the device configuration dialog.
    /// </summary>
    public enum SpectrometerIOConfiguration
    {
        writeLow = 0, Low = 0, OutputOff = 0, GeneralPurposeOutput = 0,
        writeHigh = 1, High = 1, Output = 1, DigitalOutput = 1,
        trigoutLow = 2, writeEndHigh = 2,
        ActiveHighOutput = 3, trigoutRisingEdge = 3,
        Input = 4, GeneralPurposeInput = 4,
        ActiveHighInput = 5,
        ADC = 6,
        PWM = 7,
        HardwareTrigger = 8,
        ICG = 9,
        ICGInverted = 10,
        WriteAlwaysLowPulsed = 11, UseAsOutputWithPulse = 11,
        WriteExposurePulsed = 12
    }

    /// <summary>
    /// When an external trigger starts or ends the exposure.
    /// </summary>
    public enum SpectrometerTriggerOptions
    {
        TriggerStart = 0,
        TriggerEnd = 1, trigger_out = 1,
        Hardware = 2
    }

    /// <summary>
    /// Kind of auxiliary interface of a device.
    /// </summary>
    public enum AuxInterfaces
    {
        None = 0,
        NodAuxInterface = 1
    }

    /// <summary>
    /// Waveforms of a frequency generator.
    /// </summary>
    public enum Waveforms
    {
        Sinusoidal = 0,
        Rectangular = 1,
        Triangle = 2,
        RampUp = 3,
        RampDown = 4
    }

    /// <summary>
    /// Modulation of a light source.
    /// </summary>
    public enum ModulationModes
    {
        ConstantPowerMode = 0
    }

    /// <summary>
    /// Type of a light source.
    /// </summary>
    public enum LightSourceType
    {
        Unknown = 0,
        QuasarQS4RN50S1A = 1
    }

    /// <summary>
    /// Status flags of a light source.
    /// </summary>
    [Flags]
    public enum LightSourceStatusFlags
    {
        NoError = 0
    }
}
