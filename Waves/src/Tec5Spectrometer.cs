/*
 * Drives a spectrometer through the SDACQMP driver DLL, which is loaded at run time and bound to
 * StdCall delegates instead of being linked statically. SearchDevices probes interface IDs 1 to 15
 * with its own temporary library handle and returns one unopened instance for each ID that opens
 * and initializes. Open loads the DLL again for the instance, brings the device up in a fixed
 * order and reads sensor length, limits and the wavelength polynomial; Close tears it down in
 * reverse. Acquisition runs on the base class's worker thread: threadReadStatusAndData takes one
 * scan, converts it and enqueues it, and GetSpectrumData dequeues it and applies the corrections.
 * Driver calls store their result in the shared field res, and CheckRetCode reads that field, so a
 * call must be assigned to res before CheckRetCode runs.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;

using RgbDriverKit;

namespace Waves
{
    /// <summary>
    /// tec5 spectrometer device driver for WAVES
    /// </summary>
    public class Tec5Spectrometer : ThreadedCalibratedSpectrometer
    {
        #region constants from tec5 driver implementation
        // manual sweep
        const int StartNewScanWithCleaning = 1;
        const int StartNewScanWithoutCleaning = 2;
        const int SyncToContScan = 3; // synchronise to continuous sweep
        const int ExternalTriggerSlope = 4;
        const int ExternalTriggerPulse = 5;
        const int GetLastScan = 6;
        const int GetBufferedScan = 7; // requires SEU_CGS interface card, other FEE and sensor type, buffer size >1
        const int ExternalTriggerSlopeWithCleaning = 8;
        const int ExternalTriggerPulseWithCleaning = 9;
        const int ExternalTriggerScanSlope = 10;
        const int ExternalTriggerScanPulse = 11;
        const int ExternalTriggerCycleSlope_WithCleaningSync = 12;
        const int ExternalTriggerCyclePulse_WithCleaningSync = 13;
        // SEU_CGS specific extended modes
        const int ExternalTriggerScanSlope_Buffered = 48;
        const int ExternalTriggerScanPulse_Buffered = 49;
        const int ExternalTriggerCycleSlope_Buffered = 50;
        const int ExternalTriggerCyclePulse_Buffered = 51;

        //----- interface cards -----
        const int PD_PCI01V1 = 4;
        /// <summary>
        /// Interface card codes; the same numbers appear as literals in the IFType switch of
        /// AdditionalInformation, which turns the driver's sIFType back into these names.
        /// </summary>
        const int PD_USB01 = 6;
        const int PD_ETH01 = 7;
        const int COE_USB11 = 9;
        const int PD_PCIE01 = 11;
        const int SEU_CGS = 12;
        //----- [ default ] -----
        const int DEFAULT_INTERFACECARD = 6; // should work with all current hardware
        //----- [ default ] -----
        const int DEFAULT_TIMEOUTTIME = 60000; // msec
        //----- DIN Type -----
        const int DIN_FEE = 0;
        const int DIN_DSUB = 1;
        const int DIN_AUX = 3;
        //----- FEE -----
        //values for parameter "sFEEType" (HWSETTINGS), configuration of the frontend electronic 
        const int FEE_HS = 3;
        /// <summary>
        /// Frontend electronics codes, matched against HWSETTINGS_X.sFEEType in
        /// AdditionalInformation; FEE_HS is also the default below.
        /// </summary>
        const int FEE_HSMO = 6;
        const int FEE_1M_NMOS = 9;
        const int FEE_1M_NIR = 10;
        const int FEE_1M_CCD = 11;
        //----- [ default ] -----
        const int DEFAULT_FEETYPE = FEE_HS;
        //----- MUX -----
        //values for parameter "sMUXType" (HWSETTINGS), configuration of the used multiplexer 
        const int NO_MUX = 0;
        /// <summary>
        /// Multiplexer codes, matched against HWSETTINGS_X.sMUXType in AdditionalInformation, where
        /// NO_MUX prints as (none).
        /// </summary>
        const int MUX_4P = 4;
        const int MUX_8A = 5;
        const int MUX_2OPT = 6;
        const int MUX_FSM = 7;
        //----- [ default ] -----
        const int DEFAULT_MUXTYPE = NO_MUX;
        //----- SensorType -----
        //values for sensor type (sensorType), configuration of a connected sensor
        const int SEN_PDA_HA_S390X = 0; // PDA NMOS Hamamatsu S390x
        /// <summary>
        /// The sensor type codes are not listed in ascending order; SensorTypeString is indexed by
        /// their numeric values, so entry k of that array must describe code k regardless of the
        /// order here.
        /// </summary>
        const int SEN_CCD_HA_S7030_4 = 7; // CCD Hamamatsu S-7030-4
        const int SEN_CCD_HA_S7010_1 = 8; // CCD Hamamatsu S-7010-1
        const int SEN_CCD_HA_S9840 = 23; // CCD Hamamatsu S-9840
        const int SEN_CCD_HA_S11071 = 24; // CCD Hamamatsu S11071
        const int SEN_CCD_HA_S1115X = 25; // CCD Hamamatsu S1115x
        const int SEN_PDA_SU_LX_LD = 5; // PDA InGaAs SU LX / LD series
        const int SEN_PDA_HA_G92XX = 13; // PDA InGaAs Hamamatsu G92xx
        const int SEN_PDA_HA_G9212_14 = 21; // PDA InGaAs Hamamatsu G9212/14
        const int SEN_PDA_JU_MB = 3; // PDA InGaAs Judson MB series
        const int SEN_SS_CZ_MMS = 16; // Carl Zeiss MMS
        /// <summary>
        /// Four codes in this list, SEN_SS_CZ_MMS_UV, SEN_SS_CZ_CGS, SEN_SS_CZ_PGS_NIR_17_SUI and
        /// SEN_SS_CZ_PGS_NIR_22_HPK, make Open set reversedOrientation, which mirrors the
        /// wavelength polynomial in LoadUserCalibration.
        /// </summary>
        const int SEN_SS_CZ_MMS_UV = 1;
        const int SEN_SS_CZ_MCS = 2;
        const int SEN_SS_CZ_MCS_CCD = 17;
        const int SEN_SS_CZ_CGS = 26;
        const int SEN_SS_CZ_PGS_NIR_17_SUI = 14; // Carl Zeiss PGS-NIR 1.7 512SUI
        const int SEN_SS_CZ_PGS_NIR_22_HPK = 15; // Carl Zeiss PGS-NIR 2.2 HPK
        const int SEN_SS_CZ_MMS_NIR_17 = 18; // Carl Zeiss MMS-NIR 1.7
        const int SEN_SS_CZ_MMS_NIR_17_HR = 19;
        const int SEN_SS_CZ_MMS_NIR_17_JU = 20;
        const int SEN_HEAD_HA_C806X = 10; // Hamamatsu Head C806x (InGaAs)
        const int SEN_HEAD_HA_C7221 = 4; // Hamamatsu Head C7221 (InGaAs)
        const int SEN_HEAD_HA_C702X = 9; // Hamamatsu Head C702x (CCD)
        const int SEN_HEAD_HA_C704X = 6; // Hamamatsu Head C704x (CCD)
        const int SEN_HEAD_HA_C5964 = 11; // Hamamatsu Head C5964 (NMOS)

        //special sensor type for manual configuration
        const int SEN_GEN_XX_CFGFILE = 128; // defined by configuration file

        //----- shutter polarity -----
        //values for shutter polarity (lShutterPolarity) parameter
        const int SHUTTER_POL_POSITIV = 0;
        const int SHUTTER_POL_NEGATIV = 1;
        //----- [ default ] -----
        const int DEFAULT_SHUTTER_POL = SHUTTER_POL_POSITIV;

        //----- SensorWorkModus -----
        const int SWM_SUPPRESS_ERROR_MESSAGES = 1;
        /// <summary>
        /// Work-mode values are single bits combined with OR; the default of 3 below equals
        /// SWM_SUPPRESS_ERROR_MESSAGES | SWM_SUPPRESS_FIFO_OVERFLOW_PROT, and Open passes it to
        /// SDACQMP_ParaSetSensorWorkMode.
        /// </summary>
        const int SWM_SUPPRESS_FIFO_OVERFLOW_PROT = 2;
        const int SWM_ENABLE_EXTTRIG_READY_SIGNAL = 4;
        const int SWM_ENABLE_EXTTRIG_RISING_EDGE = 16;
        //----- [ default ] -----
        const int DEFAULT_SENSOR_WORK_MODE = 3;

        //----- warnings -----
        // values for SDACQMP_WarningMessagesEx property
        const int WNG_DISABLE_ALL = 0;
        /// <summary>
        /// Warning flags are bits as well; Open ORs the three non-zero ones, 1 | 2 | 4 = 7, into
        /// SDACQMP_WarningMessagesEx, while WNG_DISABLE_ALL would pass 0.
        /// </summary>
        const int WNG_ADC_OVERFLOW = 1;
        const int WNG_SPEC_BUFFER_OVERFLOW = 2;
        const int WNG_FIFO_OVERFLOW = 4;

        //----- Shutter Control Mode -----
        const int SCM_DEFAULT_OPEN = 0; // default, close for dark currents
        const int SCM_DEFAULT_CLOSED = 1; // default closed, open shutter for scans
        const int SCM_DEFAULT_OPEN_V1 = 2; // default (V1 interface board): closed, open shutter for dark currents
        //----- [ default ] -----
        const int SCM_DEFAULT_MODE = SCM_DEFAULT_OPEN;

        //----- [ channels ] -----
        const int MAX_CHANNEL_NUMBER = 8; // maximum of 8 sensor channels possible
        /// <summary>
        /// Channel 1 is the only sensor channel this class uses: channelID is mapped to it, and its
        /// sensor parameters and wavelength coefficients are the ones read.
        /// </summary>
        const int DEFAULT_CHANNEL_NUMBER = 1;  // the sensor is set to channel 1

        //----- Electronic Levels -----
        const int ELC_INTERFACE = 1;
        const int ELC_FRONTEND = 2;
        const int ELC_MUX = 3;
        #endregion constants from tec5 driver implementation

        #region struct from tec5 driver implementation
        /// <summary>
        /// Return value of the driver functions: OK lets CheckRetCode return 0, Warning makes it
        /// return the driver's error code, and Error makes it throw.
        /// </summary>
        enum RetCode : int
        {
            Warning = -2,
            Error = -1,
            OK = 0
        };
        /// <summary>
        /// Filled by SDACQMP_GetErrorCode after a non-OK result; str_func_name is a fixed
        /// 50-character ANSI buffer that CheckRetCode turns into a string and trims of trailing NUL
        /// characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct LLErrorCodeInternal
        {
            public int l_errorlevel;
            public int l_errorcode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)] public char[] str_func_name;
            public int l_errorinfo;
            public int l_interfacenumber;
        };
        /// <summary>
        /// Configuration of one sensor; sSensorType indexes SensorTypeString and sSensorLength
        /// becomes the pixel count in Open.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct SENSORCONFIG_X
        {
            public short sSensorType;
            public short sSensorLength;
            public short sSensorBinAreas;
            public short sSensorPhysRows;
        };
        /// <summary>
        /// Five coefficients that LoadUserCalibration treats as a fourth-order polynomial in pixel
        /// index, copied as they are or re-expressed for reversed orientation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct SENSORCOEFFS_X
        {
            public double dC0;
            public double dC1;
            public double dC2;
            public double dC3;
            public double dC4;
        };
        /// <summary>
        /// lSize must be set to Marshal.SizeOf of the struct before each call, as Open,
        /// AdditionalInformation and LoadUserCalibration do, so the driver receives the size of the
        /// layout it is handed by ref.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct SENSORPARAMS_X
        {
            //----- [ general information ] -----
            public int lSize;  // size of this structure in bytes
            //----- [ configuration information ] -----
            public SENSORCONFIG_X scfConfig;
            //----- [ reserved ] -----
            public int lReserved;
            //----- [ wavelength calibration ] -----
            public SENSORCOEFFS_X scoCoeffs;
        };
        /// <summary>
        /// Hardware summary; scSensor is marshalled inline as MAX_CHANNEL_NUMBER + 8 = 16
        /// SENSORCONFIG_X entries, so the array size must stay in step with the native layout. Only
        /// AdditionalInformation reads this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct HWSETTINGS_X
        {
            //----- [ general information ] -----
            public int lSize;  // size of this structure in bytes
            //----- [ configuration information ] -----
            public short sIFType;
            public short sFEEType;
            public short sMUXType;
            public short sNumSensorChannels;
            //----- [ reserved ] -----
            public int lReserved;
            //----- [ sensor parameters ] -----
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL_NUMBER + 8)]
            public SENSORCONFIG_X[] scSensor;
        };
        /// <summary>
        /// Absolute acquisition time split into fields down to microseconds;
        /// threadReadStatusAndData assembles it into a DateTime.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct TIMEDATE_EXT
        {
            //----- [ structure information ] -----
            public ushort usec;
            public ushort msec;
            public ushort sec;
            public ushort min;
            public ushort hour;
            public ushort day;
            public ushort month;
            public ushort year;
        };
        /// <summary>
        /// Up to eight readings; sNumVal says how many leading entries of sAddress and fTemperature
        /// are valid, and AdditionalInformation reads only that many.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        struct TEMPERATURE_RESULTS
        {
            //----- [ general information ] -----
            public int lSize;  // size of this structure in bytes
            //----- [ local Temperature Sensors measurement results ] -----
            public short sNumVal;  // number of results
            public short sReserrved;
            //----- [ fields of the found local temp sensors ] -----
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public short[] sAddress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public float[] fTemperature;
        } ;
        #endregion struct from tec5 driver implementation

        #region dynamically loaded driver
        /// <summary>
        /// With run-time loading, an absent DLL shows up as IntPtr.Zero from OpenLibrary rather
        /// than as an exception at the first driver call.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpFileName);
        [DllImport("kernel32", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hModule);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);
        /// <summary>
        /// Each delegate type mirrors one driver export with the StdCall convention;
        /// GetDelegateForFunctionPointer does not check the native signature, so parameter types
        /// and ref or [In, Out] markings must match it exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_InitLibrary(int lFlags, int lDeviceType, int lRes);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_UnInitLibrary(int lRes);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetErrorCode(ref LLErrorCodeInternal p_errors);
        /// <summary>
        /// Takes a single flag; both Open and SearchDevices pass 0 before calling InitLibrary.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ErrorMessages(int l_errMessages);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_WarningMessagesEx(int l_warnings, int l_dialog, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_OpenOperationElectronicsDeviceEx(int l_initflags, int l_cardtype, int l_ID, uint ulAddress, uint ulPIN);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_InitializeOperationElectronics(int l_initflags, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_DeInitializeOperationElectronics(int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_CloseOperationElectronics(int l_ID);
        /// <summary>
        /// Writes the handle of the driver's raw-data store into channel_ID; later calls take it by
        /// ref, and Close releases it through FreeRawData.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_AllocRawData(ref int channel_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_FreeRawData(ref int channel_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetMapping(ref int channel_ID, int l_channel, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetSpectra(int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetSpectraEx(int lWithShutterCtrl, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetDarkCurrent(int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetDarkCurrentWithShutter(int l_delaytime, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetBufferedSpectra(ref int pl_AcquiredSpectra, ref int pl_LostSpectra, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_HWConfig_ParaGetHWConfigurationEx2(int l_Reserved, ref HWSETTINGS_X phwsdata, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetSensorWorkMode(int l_workflags, int l_sensorworkmode, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaGetIntegrationTimeLimits(ref double pd_low, ref double pd_high, int l_ID);
        /// <summary>
        /// Integration time is passed by ref in milliseconds, which is why the ExposureTime setter
        /// multiplies seconds by 1000.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetIntegrationTime(ref double pd_inttime, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetIntegrationTimeForDeleting(ref double pd_inttime, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetIntegrationTime2(ref int pl_inttime, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetIntegrationTime3(ref int pl_inttime, int l_ID);
        /// <summary>
        /// Intensity limits in counts, read once in Open into minCcdValue and maxCcdValue.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaGetIntensityLimits(ref int pl_low, ref int pl_high, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetAverageNumber(ref long pl_average, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaGetAverageNumberLimit(ref long pl_MaxAverage, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetBurstNumber(ref long pl_burst, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaGetBurstNumberLimit(ref long pl_MaxBurst, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetHardwareFlashMode2(int l_active, int l_mode, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaGetHardwareFlashMode(ref long pl_active, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetExtTriggTimeout(ref long pl_timeouttime, int l_ID);
        /// <summary>
        /// Takes the raw-data handle rather than the interface ID.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetDarkCurrentCorrectionMode(ref int channel_ID, int l_darkcorr);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetInputSource(int l_InSource, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetInputLatchMode(int l_flags, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetShutterPolarity(int l_shutterpolarity, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetSpecBuffer(int l_SpecBufferSize, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetShutterControlMode(int l_shutter_ctrl_mode, int l_delaytime);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_ParaSetFlashPolarity(int l_flashpolarity, int l_ID);
        /// <summary>
        /// pd_data must be allocated by the caller with one element per pixel; [In, Out] copies the
        /// driver's writes back into the managed array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredRawData(ref int channel_ID, [In, Out] double[] pd_data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredRawDataBurst(ref int channel_ID, int l_index, [In, Out] double[] pd_data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredPixelnumber(ref int channel_ID, [In, Out] double[] pd_data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredDarkcurrentData(ref int channel_ID, [In, Out] double[] pd_data);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_DeleteDarkcurrentData(ref int channel_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredDarkModeSettings(ref int channel_ID, ref int pl_darkcorr_done);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredAverageNumber(ref int channel_ID, ref int pl_average);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredBurstNumber(ref int channel_ID, ref int pl_burst);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredIntegrationtime(ref int channel_ID, ref double pd_integrationtime);
        /// <summary>
        /// lIndex selects the stored scan whose time stamp is read; threadReadStatusAndData passes
        /// 1.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredTimeStamp(ref int channel_ID, int lIndex, ref int plCounter, ref TIMEDATE_EXT pTimeDateExt, ref ulong pllTimeStampRelative_us);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_GetStoredIntensity(ref int channel_ID, ref double pd_MinCounts, ref double pd_MaxCounts, ref double pd_MinPercent, ref double pd_MaxPercent);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_HWConfig_ChangeSensorParamsEx2(int l_Reserved, ref SENSORPARAMS_X pspdata, int l_channel, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_HWConfig_GetSensorParamsEx2(int l_Reserved, ref SENSORPARAMS_X pspdata, int l_channel, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_I2C_GetAllTemperatures(int l_reserved, ref TEMPERATURE_RESULTS p_temperature_results, int l_ID);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate RetCode dSDACQMP_I2C_GetTemperature(int l_reserved, int l_index, ref float pf_temperature, int l_ID);

        /// <summary>
        /// Delegate fields bound by LoadLib from the current library handle; after FreeLib they
        /// still point into the unloaded DLL, so they may only be called between LoadLib and
        /// FreeLib.
        /// </summary>
        dSDACQMP_InitLibrary SDACQMP_InitLibrary;
        dSDACQMP_UnInitLibrary SDACQMP_UnInitLibrary;
        dSDACQMP_GetErrorCode SDACQMP_GetErrorCode;
        dSDACQMP_ErrorMessages SDACQMP_ErrorMessages;
        dSDACQMP_WarningMessagesEx SDACQMP_WarningMessagesEx;
        dSDACQMP_OpenOperationElectronicsDeviceEx SDACQMP_OpenOperationElectronicsDeviceEx;
        dSDACQMP_InitializeOperationElectronics SDACQMP_InitializeOperationElectronics;
        dSDACQMP_DeInitializeOperationElectronics SDACQMP_DeInitializeOperationElectronics;
        dSDACQMP_CloseOperationElectronics SDACQMP_CloseOperationElectronics;
        dSDACQMP_AllocRawData SDACQMP_AllocRawData;
        dSDACQMP_FreeRawData SDACQMP_FreeRawData;
        dSDACQMP_ParaSetMapping SDACQMP_ParaSetMapping;
        dSDACQMP_GetSpectra SDACQMP_GetSpectra;
        dSDACQMP_GetSpectraEx SDACQMP_GetSpectraEx;
        dSDACQMP_GetDarkCurrent SDACQMP_GetDarkCurrent;
        dSDACQMP_GetDarkCurrentWithShutter SDACQMP_GetDarkCurrentWithShutter;
        dSDACQMP_GetBufferedSpectra SDACQMP_GetBufferedSpectra;
        dSDACQMP_HWConfig_ParaGetHWConfigurationEx2 SDACQMP_HWConfig_ParaGetHWConfigurationEx2;
        dSDACQMP_ParaSetSensorWorkMode SDACQMP_ParaSetSensorWorkMode;
        dSDACQMP_ParaGetIntegrationTimeLimits SDACQMP_ParaGetIntegrationTimeLimits;
        dSDACQMP_ParaSetIntegrationTime SDACQMP_ParaSetIntegrationTime;
        dSDACQMP_ParaSetIntegrationTimeForDeleting SDACQMP_ParaSetIntegrationTimeForDeleting;
        dSDACQMP_ParaSetIntegrationTime2 SDACQMP_ParaSetIntegrationTime2;
        dSDACQMP_ParaSetIntegrationTime3 SDACQMP_ParaSetIntegrationTime3;
        dSDACQMP_ParaGetIntensityLimits SDACQMP_ParaGetIntensityLimits;
        dSDACQMP_ParaSetAverageNumber SDACQMP_ParaSetAverageNumber;
        dSDACQMP_ParaGetAverageNumberLimit SDACQMP_ParaGetAverageNumberLimit;
        dSDACQMP_ParaSetBurstNumber SDACQMP_ParaSetBurstNumber;
        dSDACQMP_ParaGetBurstNumberLimit SDACQMP_ParaGetBurstNumberLimit;
        dSDACQMP_ParaSetHardwareFlashMode2 SDACQMP_ParaSetHardwareFlashMode2;
        dSDACQMP_ParaGetHardwareFlashMode SDACQMP_ParaGetHardwareFlashMode;
        dSDACQMP_ParaSetExtTriggTimeout SDACQMP_ParaSetExtTriggTimeout;
        dSDACQMP_ParaSetDarkCurrentCorrectionMode SDACQMP_ParaSetDarkCurrentCorrectionMode;
        dSDACQMP_ParaSetInputSource SDACQMP_ParaSetInputSource;
        dSDACQMP_ParaSetInputLatchMode SDACQMP_ParaSetInputLatchMode;
        dSDACQMP_ParaSetShutterPolarity SDACQMP_ParaSetShutterPolarity;
        dSDACQMP_ParaSetSpecBuffer SDACQMP_ParaSetSpecBuffer;
        dSDACQMP_ParaSetShutterControlMode SDACQMP_ParaSetShutterControlMode;
        dSDACQMP_ParaSetFlashPolarity SDACQMP_ParaSetFlashPolarity;
        dSDACQMP_GetStoredRawData SDACQMP_GetStoredRawData;
        dSDACQMP_GetStoredRawDataBurst SDACQMP_GetStoredRawDataBurst;
        dSDACQMP_GetStoredPixelnumber SDACQMP_GetStoredPixelnumber;
        dSDACQMP_GetStoredDarkcurrentData SDACQMP_GetStoredDarkcurrentData;
        dSDACQMP_DeleteDarkcurrentData SDACQMP_DeleteDarkcurrentData;
        dSDACQMP_GetStoredDarkModeSettings SDACQMP_GetStoredDarkModeSettings;
        dSDACQMP_GetStoredAverageNumber SDACQMP_GetStoredAverageNumber;
        dSDACQMP_GetStoredBurstNumber SDACQMP_GetStoredBurstNumber;
        dSDACQMP_GetStoredIntegrationtime SDACQMP_GetStoredIntegrationtime;
        dSDACQMP_GetStoredTimeStamp SDACQMP_GetStoredTimeStamp;
        dSDACQMP_GetStoredIntensity SDACQMP_GetStoredIntensity;
        dSDACQMP_HWConfig_ChangeSensorParamsEx2 SDACQMP_HWConfig_ChangeSensorParamsEx2;
        dSDACQMP_HWConfig_GetSensorParamsEx2 SDACQMP_HWConfig_GetSensorParamsEx2;
        dSDACQMP_I2C_GetAllTemperatures SDACQMP_I2C_GetAllTemperatures;
        dSDACQMP_I2C_GetTemperature SDACQMP_I2C_GetTemperature;

        /// <summary>
        /// Handle of this instance's driver DLL, IntPtr.Zero when none is loaded; LoadLib sets it
        /// and FreeLib clears it.
        /// </summary>
        IntPtr lib = IntPtr.Zero;

        /// <summary>
        /// Finds and loads the driver DLL matching the process bitness, returning IntPtr.Zero when
        /// no candidate file exists or LoadLibrary fails.
        /// </summary>
        static IntPtr OpenLibrary()
        {
            // On 64-bit Windows PROGRAMFILES(X86) names the 32-bit Program Files folder, under
            // which both the x64 and x86 paths are looked up; when the variable is absent the
            // ordinary Program Files folder is used.
            string pf_x86 = Environment.GetEnvironmentVariable("PROGRAMFILES(X86)");
            if (pf_x86 == null)
                pf_x86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // IntPtr.Size is 8 in a 64-bit process, selecting Redist\x64\SDACQ64MP.dll, and 4
            // otherwise, selecting Redist\x86\SDACQ32MP.dll.
            string sharedPath = IntPtr.Size == 8 ? Path.Combine(pf_x86, "tec5\\SDACQ32MP SDK\\Redist\\x64\\SDACQ64MP.dll") : Path.Combine(pf_x86, "tec5\\SDACQ32MP SDK\\Redist\\x86\\SDACQ32MP.dll");
            IntPtr lib = IntPtr.Zero;
            if (File.Exists(sharedPath))
            {
                // The current directory is switched to the DLL's folder only for the LoadLibrary
                // call; the Windows DLL search order includes the current directory, so libraries
                // the driver depends on can be found beside it. It is restored right after.
                string bckCurDir = Environment.CurrentDirectory;
                Environment.CurrentDirectory = Path.GetDirectoryName(sharedPath);
                lib = LoadLibrary(sharedPath);
                Environment.CurrentDirectory = bckCurDir;
            }
            else
            {
                // Fallback to a bare file name, which both File.Exists and LoadLibrary resolve
                // relative to the current directory.
                sharedPath = IntPtr.Size == 8 ? "sdacq64mp.dll" : "sdacq32mp.dll";
                if (File.Exists(sharedPath))
                    lib = LoadLibrary(sharedPath);
            }
            return lib;
        }

        /// <summary>
        /// Returns a new, unopened instance for each interface ID from 1 to 15 that opens and
        /// initializes; the array is empty when the DLL is not found, InitLibrary fails or no ID
        /// answers.
        /// </summary>
        public static Tec5Spectrometer[] SearchDevices()
        {
            List<Tec5Spectrometer> spectroList = new List<Tec5Spectrometer>();
            // This handle is separate from any instance's lib field and is freed at the end of the
            // search.
            IntPtr lib = OpenLibrary();
            if (lib != IntPtr.Zero)
            {
                try
                {
                    // Only the seven exports needed for probing are bound, into locals; an export
                    // that is not found makes GetDelegateForFunctionPointer throw, and the catch
                    // below swallows that so the library is still freed.
                    dSDACQMP_InitLibrary SDACQMP_InitLibrary = (dSDACQMP_InitLibrary)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_InitLibrary"), typeof(dSDACQMP_InitLibrary));
                    dSDACQMP_UnInitLibrary SDACQMP_UnInitLibrary = (dSDACQMP_UnInitLibrary)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_UnInitLibrary"), typeof(dSDACQMP_UnInitLibrary));
                    dSDACQMP_OpenOperationElectronicsDeviceEx SDACQMP_OpenOperationElectronicsDeviceEx = (dSDACQMP_OpenOperationElectronicsDeviceEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_OpenOperationElectronicsDeviceEx"), typeof(dSDACQMP_OpenOperationElectronicsDeviceEx));
                    dSDACQMP_InitializeOperationElectronics SDACQMP_InitializeOperationElectronics = (dSDACQMP_InitializeOperationElectronics)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_InitializeOperationElectronics"), typeof(dSDACQMP_InitializeOperationElectronics));
                    dSDACQMP_DeInitializeOperationElectronics SDACQMP_DeInitializeOperationElectronics = (dSDACQMP_DeInitializeOperationElectronics)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_DeInitializeOperationElectronics"), typeof(dSDACQMP_DeInitializeOperationElectronics));
                    dSDACQMP_CloseOperationElectronics SDACQMP_CloseOperationElectronics = (dSDACQMP_CloseOperationElectronics)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_CloseOperationElectronics"), typeof(dSDACQMP_CloseOperationElectronics));
                    dSDACQMP_ErrorMessages SDACQMP_ErrorMessages = (dSDACQMP_ErrorMessages)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ErrorMessages"), typeof(dSDACQMP_ErrorMessages));
                    SDACQMP_ErrorMessages(0);
                    // DEFAULT_INTERFACECARD selects card type 6 for the library and for each
                    // probed ID, as Open also does.
                    RetCode res = SDACQMP_InitLibrary(0, DEFAULT_INTERFACECARD, 0);
                    if(res == RetCode.OK)
                    {
                        // Each ID is deinitialized after a successful open and closed on every
                        // pass, whether or not open and initialization succeeded, before the next
                        // ID is tried.
                        for(int i=1; i<16; ++i)
                        {
                            res = SDACQMP_OpenOperationElectronicsDeviceEx(0, DEFAULT_INTERFACECARD, i, 0, 0);
                            if (res == RetCode.OK)
                            {
                                res = SDACQMP_InitializeOperationElectronics(0, i);
                                if (res == RetCode.OK)
                                {
                                    // The constructor only stores the ID; the driver session used
                                    // for probing is torn down below, and Open starts a new one.
                                    spectroList.Add(new Tec5Spectrometer(i));
                                }
                                res = SDACQMP_DeInitializeOperationElectronics(i);
                            }
                            res = SDACQMP_CloseOperationElectronics(i);
                        }
                    }
                    // UnInitLibrary runs whether or not InitLibrary returned OK.
                    res = SDACQMP_UnInitLibrary(0);
                }
                catch(Exception)
                {
                }
                // Sits after the try/catch, so the handle from OpenLibrary is released whether
                // probing finished or threw.
                FreeLibrary(lib);
            }
            return spectroList.ToArray();
        }

        #endregion dynamically loaded driver

        /// <summary>
        /// Driver interface ID of this device, set by the constructor; it is the l_ID argument of
        /// most driver calls.
        /// </summary>
        int interfaceID = 1;
        /// <summary>
        /// Raw-data handle written by SDACQMP_AllocRawData in Open, mapped to
        /// DEFAULT_CHANNEL_NUMBER and passed by ref to the GetStored calls.
        /// </summary>
        int channelID = 0;

        /// <summary>
        /// Result of the last driver call, read by CheckRetCode; the worker thread and getters such
        /// as Temperature both write it, so any later call overwrites it.
        /// </summary>
        RetCode res;
        /// <summary>
        /// True for the four sensor types tested in Open; makes LoadUserCalibration mirror the
        /// wavelength polynomial.
        /// </summary>
        bool reversedOrientation = false;

        /// <summary>
        /// Intensity limits in counts from SDACQMP_ParaGetIntensityLimits; maxCcdValue is each
        /// spectrum's saturation value and part of the load-level denominator.
        /// </summary>
        int minCcdValue = 0;
        int maxCcdValue = 0;
        /// <summary>
        /// Exposure time in seconds as last accepted by the driver; the driver itself works in
        /// milliseconds.
        /// </summary>
        float exposureTime = 0;

        /// <summary>
        /// Pixel count copied from numDataValues in Open; the worker thread sizes its buffers from
        /// it.
        /// </summary>
        int threadNumValues = 0;

        /// <summary>
        /// Set in Open by one trial temperature read; when false, spectra get no temperature and
        /// CanReadTemperature reports false.
        /// </summary>
        bool canReadTemperature = true;

        /// <summary>
        /// Indexed directly by sensor type code, so entry k names code k; the empty strings hold
        /// the places of codes 12 and 22, and codes from 27 up, other than SEN_GEN_XX_CFGFILE,
        /// print as (unknown).
        /// </summary>
        string[] SensorTypeString =
        {
            "PDA NMOS Hamamatsu S390x",      //SEN_PDA_HA_S390X = 0
            "Carl Zeiss MMS-UV",             //SEN_SS_CZ_MMS_UV = 1
            "Carl Zeiss MCS",                //SEN_SS_CZ_MCS = 2
            "PDA InGaAs Judson MB series",  //SEN_PDA_JU_MB = 3
            "Hamamatsu Head C7221 (InGaAs)", //SEN_HEAD_HA_C7221 = 4
            "PDA InGaAs SU LX / LD series",  //SEN_PDA_SU_LX_LD = 5
            "Hamamatsu Head C704x (CCD)",    //SEN_HEAD_HA_C704X = 6
            "CCD Hamamatsu S-7030-4",        //SEN_CCD_HA_S7030_4 = 7
            "CCD Hamamatsu S-7010-1",        //SEN_CCD_HA_S7010_1 = 8
            "Hamamatsu Head C702x (CCD)",    //SEN_HEAD_HA_C702X = 9
            "Hamamatsu Head C806x (InGaAs)", //SEN_HEAD_HA_C806X = 10
            "Hamamatsu Head C5964 (NMOS)",   //SEN_HEAD_HA_C5964 = 11
            "",                              //12
            "PDA InGaAs Hamamatsu G92xx",    //SEN_PDA_HA_G92XX = 13
            "Carl Zeiss PGS-NIR 1.7 512SUI", //SEN_SS_CZ_PGS_NIR_17_SUI = 14
            "Carl Zeiss PGS-NIR 2.2 HPK",    //SEN_SS_CZ_PGS_NIR_22_HPK = 15
            "Carl Zeiss MMS",                //SEN_SS_CZ_MMS = 16
            "Carl Zeiss MCS-CCD",            //SEN_SS_CZ_MCS_CCD = 17
            "Carl Zeiss MMS-NIR 1.7",        //SEN_SS_CZ_MMS_NIR_17 = 18
            "Carl Zeiss MMS-NIR 1.7 HR",     //SEN_SS_CZ_MMS_NIR_17_HR = 19
            "Carl Zeiss MMS-NIR 1.7 (Judson)",//SEN_SS_CZ_MMS_NIR_17_JU = 20
            "PDA InGaAs Hamamatsu G9212/14", //SEN_PDA_HA_G9212_14 = 21
            "",                              //22
            "CCD Hamamatsu S-9840",          //SEN_CCD_HA_S9840 = 23
            " CCD Hamamatsu S11071",         //SEN_CCD_HA_S11071 = 24
            "CCD Hamamatsu S1115x",          //SEN_CCD_HA_S1115X = 25
            "Carl Zeiss CGS",                //SEN_SS_CZ_CGS = 26
            };

        /// <summary>
        /// Stores the interface ID and sets defaults; the exposure range of 0.0002 to 6.5 s and the
        /// averaging limit of 100 hold until Open replaces them with driver values.
        /// </summary>
        public Tec5Spectrometer(int InterfaceID)
        {
            interfaceID = InterfaceID;
            manufacturer = "tec5";
            modelName = "tec5 USB spectrometer";
            minExposureTime = 0.0002f;
            maxExposureTime = 6.5f;
            maxAveraging = 100;
        }

        /// <summary>
        /// Brings the device up in a fixed order: InitLibrary, OpenOperationElectronicsDeviceEx,
        /// InitializeOperationElectronics and AllocRawData, then warnings, channel mapping, sensor
        /// parameters and limits, then base.Open, the initial settings and calibration.
        /// </summary>
        public override void Open()
        {
            // Close runs first, so calling Open on an already open instance releases the old
            // driver state before the DLL is loaded again.
            Close();
            LoadLib();
            try
            {
                SDACQMP_ErrorMessages(0);
                res = SDACQMP_InitLibrary(0, DEFAULT_INTERFACECARD, 0);
                CheckRetCode();
                // interfaceID is the ID given to the constructor, such as one found by
                // SearchDevices.
                res = SDACQMP_OpenOperationElectronicsDeviceEx(0, DEFAULT_INTERFACECARD, interfaceID, 0, 0);
                CheckRetCode();
                res = SDACQMP_InitializeOperationElectronics(0, interfaceID);
                CheckRetCode();
                // channelID receives the raw-data handle that Close later passes to FreeRawData.
                res = SDACQMP_AllocRawData(ref channelID);
                CheckRetCode();
            }
            catch
            {
                // isOpen is still false here, so Close would do nothing; the teardown is done by
                // hand in reverse order, and the exception is rethrown unchanged.
                SDACQMP_DeInitializeOperationElectronics(interfaceID);
                SDACQMP_CloseOperationElectronics(interfaceID);
                SDACQMP_UnInitLibrary(0);
                FreeLib();
                throw;
            }
            // From here on isOpen is true, so the second catch can leave all cleanup to Close.
            isOpen = true;
            try
            {
                // Enables the ADC overflow, spectrum buffer overflow and FIFO overflow warnings
                // for this interface.
                SDACQMP_WarningMessagesEx(WNG_ADC_OVERFLOW | WNG_SPEC_BUFFER_OVERFLOW | WNG_FIFO_OVERFLOW, 0, interfaceID);
                CheckRetCode();
                // Binds channelID to sensor channel 1 of this interface before any sensor data is
                // read.
                res = SDACQMP_ParaSetMapping(ref channelID, DEFAULT_CHANNEL_NUMBER, interfaceID);
                CheckRetCode();
                SENSORPARAMS_X spx = new SENSORPARAMS_X();
                spx.lSize = Marshal.SizeOf(spx);
                // Channel 1's configuration supplies the sensor type and length used below.
                res = SDACQMP_HWConfig_GetSensorParamsEx2(0, ref spx, DEFAULT_CHANNEL_NUMBER, interfaceID);
                CheckRetCode();
                short st = spx.scfConfig.sSensorType;
                // For these four sensor types LoadUserCalibration re-expresses the wavelength
                // polynomial in reversed pixel order.
                reversedOrientation = st == SEN_SS_CZ_MMS_UV || st == SEN_SS_CZ_CGS || st == SEN_SS_CZ_PGS_NIR_17_SUI || st == SEN_SS_CZ_PGS_NIR_22_HPK;
                // Both counts are the sensor length, so every pixel is treated as a real pixel; a
                // sensor length of 256 gives 256-element spectra.
                numDataValues = spx.scfConfig.sSensorLength;
                numRealPixels = spx.scfConfig.sSensorLength;
                // Work mode 3 sets both suppress flags, 1 | 2.
                res = SDACQMP_ParaSetSensorWorkMode(0, DEFAULT_SENSOR_WORK_MODE, interfaceID);
                CheckRetCode();
                // Dark-current correction mode 0 is passed to the driver; dark correction of
                // delivered spectra is done by DoCorrectDark in GetSpectrumData.
                res = SDACQMP_ParaSetDarkCurrentCorrectionMode(ref channelID, 0);
                CheckRetCode();
                long maxaverage = 0;
                // The limit arrives as a long and replaces the constructor's default of 100 after
                // a cast to int.
                res = SDACQMP_ParaGetAverageNumberLimit(ref maxaverage, interfaceID);
                CheckRetCode();
                maxAveraging = (int)maxaverage;
                // Read by ref straight into the fields; maxCcdValue later becomes the saturation
                // value of each spectrum.
                res = SDACQMP_ParaGetIntensityLimits(ref minCcdValue, ref maxCcdValue, interfaceID);
                CheckRetCode();
                float temp = 0;
                // A trial read of sensor index 0 whose result only decides canReadTemperature and
                // never reaches CheckRetCode, so a device without a temperature sensor still
                // opens.
                res = SDACQMP_I2C_GetTemperature(0, 0, ref temp, interfaceID);
                canReadTemperature = res == RetCode.OK;
                availableProcessingSteps = SpectrometerProcessing.All;
                // Every processing step is offered, and nonlinearity, dark and intensity
                // correction are on by default.
                defaultProcessingSteps = SpectrometerProcessing.CorrectNonlinearity | SpectrometerProcessing.CorrectDark | SpectrometerProcessing.CorrectIntensity;
                processingSteps = defaultProcessingSteps;
                // The field is set first, then the same value is assigned through the
                // ProcessingSteps property.
                ProcessingSteps = processingSteps;
                // Set before base.Open() and the exposure setters run, from the sensor length read
                // above.
                threadNumValues = numDataValues;
                base.Open();
                // These setters throw unless Status is Idle, and they still check against the
                // constructor's limits because the driver's integration time limits are read only
                // afterwards; 0.1 s goes to the driver as 100 ms.
                ExposureTime = 0.1f;
                Averaging = 1;
                double dmin = 0;
                double dmax = 0;
                // Read after the initial ExposureTime assignment, so only later setter calls are
                // checked against the driver's range.
                res = SDACQMP_ParaGetIntegrationTimeLimits(ref dmin, ref dmax, interfaceID);
                CheckRetCode();
                // The driver reports limits in milliseconds; multiplying by 0.001 stores them in
                // seconds, so 0.2 ms becomes 0.0002 s.
                minExposureTime = (float)dmin * 0.001f;
                maxExposureTime = (float)dmax * 0.001f;
                // Relies on numDataValues and reversedOrientation, both set above.
                LoadUserCalibration();
                // Sensitivity smoothing is computed only when the base class reports sensitivity
                // calibration as usable.
                if (CanUseSensitivityCalibration)
                    CalculateSensitivitySmoothing();
            }
            catch
            {
                // isOpen is true here, so Close frees the raw data, deinitializes, closes,
                // uninitializes and unloads the DLL before the exception is rethrown.
                Close();
                throw;
            }
        }

        /// <summary>
        /// Driver resources are released only while isOpen is set, so a second call just clears
        /// currentSpectrum and the status again.
        /// </summary>
        public override void Close()
        {
            currentSpectrum = null;
            // Status becomes NotInitialized before any driver teardown call is made.
            SetStatus(SpectrometerStatus.NotInitialized);
            if (isOpen)
            {
                // Teardown mirrors Open in reverse: raw data, electronics deinitialization, close,
                // library uninit, DLL unload.
                SDACQMP_FreeRawData(ref channelID);
                SDACQMP_DeInitializeOperationElectronics(interfaceID);
                SDACQMP_CloseOperationElectronics(interfaceID);
                SDACQMP_UnInitLibrary(0);
                FreeLib();
                isOpen = false;
            }
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool CheckDeviceRemoved()
        {
            return false;
        }

        /// <summary>
        /// Builds a multi-line description of interface, frontend, multiplexer, sensor and
        /// temperature details from three driver queries.
        /// </summary>
        string AdditionalInformation
        {
            get
            {
                // Fresh struct with only lSize set; the driver fills the rest.
                HWSETTINGS_X hwsx = new HWSETTINGS_X();
                hwsx.lSize = Marshal.SizeOf(hwsx);
                // Known codes map back to the constant names above, and any other code prints as
                // its number followed by (unknown).
                res = SDACQMP_HWConfig_ParaGetHWConfigurationEx2(0, ref hwsx, interfaceID);
                string IFType;
                switch (hwsx.sIFType)
                {
                    case 4: IFType = "PD_PCI01V1"; break;
                    case 6: IFType = "PD_USB01"; break;
                    case 7: IFType = "PD_ETH01"; break;
                    case 9: IFType = "COE_USB11"; break;
                    case 11: IFType = "PD_PCIE01"; break;
                    case 12: IFType = "SEU_CGS"; break;
                    default: IFType = hwsx.sIFType.ToString() + " (unknown)"; break;
                }
                string FEEType;
                switch (hwsx.sFEEType)
                {
                    case FEE_HS: FEEType = "HS"; break;
                    case FEE_HSMO: FEEType = "HSMO"; break;
                    case FEE_1M_NMOS: FEEType = "1M_NMOS"; break;
                    case FEE_1M_NIR: FEEType = "1M_NIR"; break;
                    case FEE_1M_CCD: FEEType = "1M_CCD"; break;
                    default: FEEType = hwsx.sFEEType.ToString() + " (unknown)"; break;
                }
                string MUXType;
                switch (hwsx.sMUXType)
                {
                    case NO_MUX: MUXType = "(none)"; break;
                    case MUX_4P: MUXType = "4P"; break;
                    case MUX_8A: MUXType = "8A"; break;
                    case MUX_2OPT: MUXType = "2OPT"; break;
                    case MUX_FSM: MUXType = "FSM"; break;
                    default: MUXType = hwsx.sMUXType.ToString() + " (unknown)"; break;
                }
                SENSORPARAMS_X spx = new SENSORPARAMS_X();
                spx.lSize = Marshal.SizeOf(spx);
                res = SDACQMP_HWConfig_GetSensorParamsEx2(0, ref spx, DEFAULT_CHANNEL_NUMBER, interfaceID);
                CheckRetCode();
                string senStr;
                // Codes below the array length index SensorTypeString, 128 is the
                // configuration-file type, and anything else is unknown.
                if (spx.scfConfig.sSensorType < SensorTypeString.Length)
                    senStr = SensorTypeString[spx.scfConfig.sSensorType];
                else if (spx.scfConfig.sSensorType == SEN_GEN_XX_CFGFILE)
                    senStr = "Generic, defined by configuration file";
                else
                    senStr = "(unknown)";
                TEMPERATURE_RESULTS results = new TEMPERATURE_RESULTS();
                results.lSize = Marshal.SizeOf(results);
                // A failed temperature query is not thrown; it only yields the "No temperature
                // sensors." line.
                res = SDACQMP_I2C_GetAllTemperatures(0, ref results, interfaceID);
                string temperature;
                if (res == RetCode.OK)
                {
                    // Two readings of 24.5 and 30.1 give "2 temperature sensors: 24.5 °C, 30.1 °C"
                    // once the trailing comma is trimmed; exactly one reading uses the singular
                    // wording.
                    temperature = results.sNumVal == 1 ? "One temperature sensor:" : results.sNumVal.ToString() + " temperature sensors:";
                    for (int i = 0; i < results.sNumVal; ++i)
                        temperature += ' ' + results.fTemperature[i].ToString("0.0") + " °C,";
                    temperature = temperature.TrimEnd(new char[] { ',' });
                }
                else
                    temperature = "No temperature sensors.";
                return
                    "Interface type: " + IFType + Environment.NewLine +
                    "Frontend electronic type: " + FEEType + Environment.NewLine +
                    "Multiplexer type: " + MUXType + Environment.NewLine +
                    "Number of sensors: " + hwsx.sNumSensorChannels + Environment.NewLine +
                    "Sensor type: " + senStr + Environment.NewLine +
                    "Sensor Length: " + spx.scfConfig.sSensorLength + Environment.NewLine +
                    "Sensor bin areas: " + spx.scfConfig.sSensorBinAreas + Environment.NewLine +
                    "Sensor phys. rows: " + spx.scfConfig.sSensorPhysRows + Environment.NewLine +
                    temperature;
            }
        }

        /// <summary>
        /// Combines the model name and the interface ID, for example "tec5 USB spectrometer at
        /// interface 2".
        /// </summary>
        public override string DetailedDeviceName
        {
            get
            {
                return modelName + " at interface " + interfaceID;
            }
        }

        /// <summary>
        /// Reflects the trial read made in Open.
        /// </summary>
        public override bool CanReadTemperature
        {
            get
            {
                return canReadTemperature;
            }
        }

        /// <summary>
        /// Reads sensor index 0, throws through CheckRetCode on a driver error, and overwrites the
        /// shared res.
        /// </summary>
        public override float Temperature
        {
            get
            {
                float temp = 0;
                res = SDACQMP_I2C_GetTemperature(0, 0, ref temp, interfaceID);
                CheckRetCode();
                return temp;
            }
        }

        /// <summary>
        /// Sets all four flags to true and so always returns true.
        /// </summary>
        public override bool CheckTemperature(out bool wavelengths, out bool nonlinearity, out bool darkSpectra, out bool sensitivity)
        {
            wavelengths = true;
            nonlinearity = true;
            darkSpectra = true;
            sensitivity = true;
            return wavelengths && nonlinearity && darkSpectra && sensitivity;
        }

        public override float ExposureTime
        {
            get
            {
                return exposureTime;
            }

            // Status and range are checked before the driver is called, and exposureTime is stored
            // only after CheckRetCode did not throw, so it never holds a value the driver refused
            // with an error.
            set
            {
                // Any status other than Idle, such as Exposing, rejects the change.
                if (Status != SpectrometerStatus.Idle)
                    throw new InvalidOperationException("Spectrometer is not idle");
                // The range is in seconds; with the limits 0.0002 to 6.5 s, both 7 s and 0.0001 s
                // throw.
                if (value > maxExposureTime)
                    throw new ArgumentOutOfRangeException("New exposure time is too large");
                if (value < minExposureTime)
                    throw new ArgumentOutOfRangeException("New exposure time is too small");
                // Seconds to milliseconds: 0.5 s becomes 500 ms.
                double ms = value * 1000f;
                res = SDACQMP_ParaSetIntegrationTime(ref ms, interfaceID);
                CheckRetCode();
                exposureTime = value;
                OnExposureTimeChanged();
            }
        }

        public override int Averaging
        {
            get
            {
                return averaging;
            }

            // Accepts 1 to maxAveraging; with a limit of 100, both 0 and 101 throw before the
            // driver is called.
            set
            {
                if (Status != SpectrometerStatus.Idle)
                    throw new InvalidOperationException("Spectrometer is not idle");
                if (value > maxAveraging)
                    throw new ArgumentOutOfRangeException("Averaging is too large");
                if (value < 1)
                    throw new ArgumentOutOfRangeException("Averaging must be positive");
                // The driver takes the count by ref as a long.
                long av = (long)value;
                res = SDACQMP_ParaSetAverageNumber(ref av, interfaceID);
                CheckRetCode();
                averaging = value;
                OnAveragingChanged();
            }
        }

        /// <summary>
        /// Captures averaging and exposure time at the start, so each spectrum carries the settings
        /// it was taken with even if they change later.
        /// </summary>
        protected override void threadStartExposure(bool UseTrigger)
        {
            // A new buffer for each start, sized from threadNumValues.
            threadSpecBuffer = new float[threadNumValues];
            threadAveraging = averaging;
            threadExposureTime = exposureTime;
        }

        /// <summary>
        /// Empty; this class keeps no running scan state to cancel.
        /// </summary>
        protected override void threadCancelExposure()
        {
        }

        /// <summary>
        /// Called by the worker loop: Idle lets it sleep, Exposing runs one scan, enqueues it and
        /// reports Idle, and any other status throws.
        /// </summary>
        protected override SpectrometerStatus threadReadStatusAndData(out bool NewSpectrumAvailable, out bool CanSleep)
        {
            NewSpectrumAvailable = false;
            CanSleep = false;

            // Nothing to acquire; CanSleep tells the worker loop it may wait.
            if (Status == SpectrometerStatus.Idle)
            {
                CanSleep = true;
                return SpectrometerStatus.Idle;
            }
            if (Status == SpectrometerStatus.Exposing)
            {
                // Starts the scan on this interface; CheckRetCode throws on Error and returns the
                // driver's code on Warning.
                res = SDACQMP_GetSpectra(interfaceID);
                // The warning code is kept in err before later calls overwrite res, and it drives
                // the load level and spectrumDropped below.
                int err = CheckRetCode();

                //----- [ read data from interface ] -----
                double[] pd_data = new double[threadNumValues];
                // Copies the stored raw counts of the mapped channel into a buffer of
                // threadNumValues doubles.
                res = SDACQMP_GetStoredRawData(ref channelID, pd_data);
                CheckRetCode();

                float[] intensity = new float[threadNumValues];
                // These start values make the first pixel set both extremes.
                float maxVal = float.MinValue;
                float minVal = float.MaxValue;
                for (int i = 0; i < threadNumValues; ++i)
                {
                    // Each count is narrowed from double to float while min and max are tracked in
                    // the same pass.
                    intensity[i] = (float)pd_data[i];
                    if (intensity[i] > maxVal)
                        maxVal = intensity[i];
                    if (intensity[i] < minVal)
                        minVal = intensity[i];
                }

                // The spectrum carries the settings captured in threadStartExposure, not the
                // current ones.
                SpectrumData data = new SpectrumData();
                data.Spectrum = intensity;
                data.ExposureTime = threadExposureTime;
                data.Averaging = threadAveraging;
                data.SaturationValue = maxCcdValue;
                // Warning code 199 forces a load level of 1.01, above the 1.0 the formula gives
                // when the maximum reaches maxCcdValue; otherwise max 40000, min 1000 and
                // saturation 65535 give 39000 / 64535 ≈ 0.60.
                if (err == 199)
                    data.LoadLevel = 1.01f;
                else data.LoadLevel = (float)(maxVal - minVal) / (float)(maxCcdValue - minVal);
                // Temperature writes the shared res, which is why err was captured earlier.
                if (canReadTemperature)
                    data.Temperature = Temperature;
                // Warning codes 194 to 196 mark the spectrum as dropped; any other code, including
                // 0, clears the flag.
                spectrumDropped = err >= 194 && err <= 196;

                //----- [ read timestamp ] -----
                TIMEDATE_EXT td = new TIMEDATE_EXT();
                ulong rel = 0;
                int cnt = 0;
                // Index 1 is requested; cnt and rel are filled by the driver, but only td is used.
                res = SDACQMP_GetStoredTimeStamp(ref channelID, 1, ref cnt, ref td, ref rel);
                CheckRetCode();
                // The driver's fields are taken as UTC and converted to local time, and
                // microseconds become fractional milliseconds: msec 250 and usec 500 add 250.5 ms.
                // DateTime throws if a field is out of range, such as a month of 0.
                DateTime utc = new DateTime(td.year, td.month, td.day, td.hour, td.min, td.sec, DateTimeKind.Utc);
                utc += TimeSpan.FromMilliseconds((double)td.msec + (double)td.usec * 0.001);
                data.TimeStamp = utc.ToLocalTime();

                //----- [ add result to queue ] -----
                lock (spectraQueue)
                {
                    // The queue is shared with GetSpectrumData, so both sides lock it.
                    spectraQueue.Enqueue(data);
                }
                NewSpectrumAvailable = true;

                CanSleep = true;
                // One scan per start: status returns to Idle after each spectrum.
                return SpectrometerStatus.Idle;
            }
            // Reached for any status other than Idle or Exposing.
            throw new System.Exception("Unexpected status value.");
        }

        /// <summary>
        /// Hands out the oldest queued spectrum after correction, or throws when the worker failed
        /// or nothing is queued.
        /// </summary>
        public override SpectrumData GetSpectrumData()
        {
            // An Error status rethrows the exception kept from the worker thread.
            if (Status == SpectrometerStatus.Error)
                throw exposureThreadException;
            lock (spectraQueue)
            {
                // Checked under the lock so Count and Dequeue see the same queue state.
                if (spectraQueue.Count == 0)
                    throw new InvalidOperationException("No data to read.");
                currentSpectrum = spectraQueue.Dequeue();
            }
            // An entry that is null or has no intensity data is rejected as well.
            if (currentSpectrum == null || currentSpectrum.Spectrum == null)
                throw new InvalidOperationException("No data to read.");
            // The three corrections run in this fixed order on the dequeued spectrum.
            DoCorrectNonlinearity(currentSpectrum);
            DoCorrectDark(currentSpectrum);
            DoIntensityCalculation(currentSpectrum);
            SpectrumData retData = currentSpectrum;
            // Cleared after use; Close clears it as well.
            currentSpectrum = null;
            // The returned spectrum's load level and time stamp become the instance's current
            // values.
            loadLevel = retData.LoadLevel;
            timeStamp = retData.TimeStamp;
            return retData;
        }

        /// <summary>
        /// Loads the base calibration, then replaces the wavelength coefficients with the five the
        /// driver reports for channel 1, and finally clears calibrationLoadError.
        /// </summary>
        public override void LoadUserCalibration()
        {
            base.LoadUserCalibration();
            // A new five-element array replaces whatever base.LoadUserCalibration left in
            // wavelengthCoefficients.
            wavelengthCoefficients = new double[5];
            SENSORPARAMS_X spx = new SENSORPARAMS_X();
            spx.lSize = Marshal.SizeOf(spx);
            // Channel 1 provides the coefficients, matching the channel mapped in Open.
            res = SDACQMP_HWConfig_GetSensorParamsEx2(0, ref spx, DEFAULT_CHANNEL_NUMBER, interfaceID);
            CheckRetCode();

            // Substituting p = N − q into C0 + C1·p + … + C4·p⁴ and expanding in q gives these
            // five terms, so the new polynomial at index q equals the old one at N − q. With N =
            // 255, C0 = 300, C1 = 2 and the rest 0, the terms become 810 and −2, so index 0 yields
            // 810, the old value at 255.
            if (reversedOrientation)
            {
                double C0 = spx.scoCoeffs.dC0;
                double C1 = spx.scoCoeffs.dC1;
                double C2 = spx.scoCoeffs.dC2;
                double C3 = spx.scoCoeffs.dC3;
                double C4 = spx.scoCoeffs.dC4;
                // N is the last pixel index, so the mapping swaps index 0 with index N.
                int N = numDataValues - 1;

                // Constant term: the old polynomial evaluated at N.
                wavelengthCoefficients[0] = C0 + C1 * N + C2 * N * N + C3 * N * N * N + C4 * N * N * N * N;
                // Linear term: minus the old polynomial's derivative at N.
                wavelengthCoefficients[1] = -C1 - 2 * C2 * N - 3 * C3 * N * N - 4 * C4 * N * N * N;
                wavelengthCoefficients[2] = C2 + 3 * C3 * N + 6 * C4 * N * N;
                wavelengthCoefficients[3] = -C3 - 4 * C4 * N;
                wavelengthCoefficients[4] = C4;
            }
            else
            {
                // Normal orientation: the driver's coefficients are used as they are.
                wavelengthCoefficients[0] = spx.scoCoeffs.dC0;
                wavelengthCoefficients[1] = spx.scoCoeffs.dC1;
                wavelengthCoefficients[2] = spx.scoCoeffs.dC2;
                wavelengthCoefficients[3] = spx.scoCoeffs.dC3;
                wavelengthCoefficients[4] = spx.scoCoeffs.dC4;
            }
            // Cleared once the driver coefficients are in place, whatever base.LoadUserCalibration
            // set.
            calibrationLoadError = "";
        }

        /// <summary>
        /// Loads the DLL into lib and binds every delegate field; it returns false, with lib reset
        /// to IntPtr.Zero, when the DLL is not found or any export cannot be bound.
        /// </summary>
        bool LoadLib()
        {
            // Overwrites lib without freeing a previous handle; Open calls Close first, which
            // frees it.
            lib = OpenLibrary();
            if (lib == IntPtr.Zero)
                return false;
            try
            {
                // GetProcAddress returns IntPtr.Zero for an export it cannot find, and
                // GetDelegateForFunctionPointer throws on that, which lands in the catch.
                SDACQMP_InitLibrary = (dSDACQMP_InitLibrary)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_InitLibrary"), typeof(dSDACQMP_InitLibrary));
                SDACQMP_UnInitLibrary = (dSDACQMP_UnInitLibrary)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_UnInitLibrary"), typeof(dSDACQMP_UnInitLibrary));
                SDACQMP_GetErrorCode = (dSDACQMP_GetErrorCode)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetErrorCode"), typeof(dSDACQMP_GetErrorCode));
                SDACQMP_ErrorMessages = (dSDACQMP_ErrorMessages)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ErrorMessages"), typeof(dSDACQMP_ErrorMessages));
                SDACQMP_WarningMessagesEx = (dSDACQMP_WarningMessagesEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_WarningMessagesEx"), typeof(dSDACQMP_WarningMessagesEx));
                SDACQMP_OpenOperationElectronicsDeviceEx = (dSDACQMP_OpenOperationElectronicsDeviceEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_OpenOperationElectronicsDeviceEx"), typeof(dSDACQMP_OpenOperationElectronicsDeviceEx));
                SDACQMP_InitializeOperationElectronics = (dSDACQMP_InitializeOperationElectronics)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_InitializeOperationElectronics"), typeof(dSDACQMP_InitializeOperationElectronics));
                SDACQMP_DeInitializeOperationElectronics = (dSDACQMP_DeInitializeOperationElectronics)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_DeInitializeOperationElectronics"), typeof(dSDACQMP_DeInitializeOperationElectronics));
                SDACQMP_CloseOperationElectronics = (dSDACQMP_CloseOperationElectronics)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_CloseOperationElectronics"), typeof(dSDACQMP_CloseOperationElectronics));
                SDACQMP_AllocRawData = (dSDACQMP_AllocRawData)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_AllocRawData"), typeof(dSDACQMP_AllocRawData));
                SDACQMP_FreeRawData = (dSDACQMP_FreeRawData)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_FreeRawData"), typeof(dSDACQMP_FreeRawData));
                SDACQMP_ParaSetMapping = (dSDACQMP_ParaSetMapping)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetMapping"), typeof(dSDACQMP_ParaSetMapping));
                SDACQMP_GetSpectra = (dSDACQMP_GetSpectra)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetSpectra"), typeof(dSDACQMP_GetSpectra));
                SDACQMP_GetSpectraEx = (dSDACQMP_GetSpectraEx)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetSpectraEx"), typeof(dSDACQMP_GetSpectraEx));
                SDACQMP_GetDarkCurrent = (dSDACQMP_GetDarkCurrent)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetDarkCurrent"), typeof(dSDACQMP_GetDarkCurrent));
                SDACQMP_GetDarkCurrentWithShutter = (dSDACQMP_GetDarkCurrentWithShutter)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetDarkCurrentWithShutter"), typeof(dSDACQMP_GetDarkCurrentWithShutter));
                SDACQMP_GetBufferedSpectra = (dSDACQMP_GetBufferedSpectra)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetBufferedSpectra"), typeof(dSDACQMP_GetBufferedSpectra));
                SDACQMP_HWConfig_ParaGetHWConfigurationEx2 = (dSDACQMP_HWConfig_ParaGetHWConfigurationEx2)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_HWConfig_ParaGetHWConfigurationEx2"), typeof(dSDACQMP_HWConfig_ParaGetHWConfigurationEx2));
                SDACQMP_ParaSetSensorWorkMode = (dSDACQMP_ParaSetSensorWorkMode)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetSensorWorkMode"), typeof(dSDACQMP_ParaSetSensorWorkMode));
                SDACQMP_ParaGetIntegrationTimeLimits = (dSDACQMP_ParaGetIntegrationTimeLimits)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaGetIntegrationTimeLimits"), typeof(dSDACQMP_ParaGetIntegrationTimeLimits));
                SDACQMP_ParaSetIntegrationTime = (dSDACQMP_ParaSetIntegrationTime)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetIntegrationTime"), typeof(dSDACQMP_ParaSetIntegrationTime));
                SDACQMP_ParaSetIntegrationTimeForDeleting = (dSDACQMP_ParaSetIntegrationTimeForDeleting)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetIntegrationTimeForDeleting"), typeof(dSDACQMP_ParaSetIntegrationTimeForDeleting));
                SDACQMP_ParaSetIntegrationTime2 = (dSDACQMP_ParaSetIntegrationTime2)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetIntegrationTime2"), typeof(dSDACQMP_ParaSetIntegrationTime2));
                SDACQMP_ParaSetIntegrationTime3 = (dSDACQMP_ParaSetIntegrationTime3)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetIntegrationTime3"), typeof(dSDACQMP_ParaSetIntegrationTime3));
                SDACQMP_ParaGetIntensityLimits = (dSDACQMP_ParaGetIntensityLimits)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaGetIntensityLimits"), typeof(dSDACQMP_ParaGetIntensityLimits));
                SDACQMP_ParaSetAverageNumber = (dSDACQMP_ParaSetAverageNumber)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetAverageNumber"), typeof(dSDACQMP_ParaSetAverageNumber));
                SDACQMP_ParaGetAverageNumberLimit = (dSDACQMP_ParaGetAverageNumberLimit)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaGetAverageNumberLimit"), typeof(dSDACQMP_ParaGetAverageNumberLimit));
                SDACQMP_ParaSetBurstNumber = (dSDACQMP_ParaSetBurstNumber)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetBurstNumber"), typeof(dSDACQMP_ParaSetBurstNumber));
                SDACQMP_ParaGetBurstNumberLimit = (dSDACQMP_ParaGetBurstNumberLimit)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaGetBurstNumberLimit"), typeof(dSDACQMP_ParaGetBurstNumberLimit));
                SDACQMP_ParaSetHardwareFlashMode2 = (dSDACQMP_ParaSetHardwareFlashMode2)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetHardwareFlashMode2"), typeof(dSDACQMP_ParaSetHardwareFlashMode2));
                SDACQMP_ParaGetHardwareFlashMode = (dSDACQMP_ParaGetHardwareFlashMode)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaGetHardwareFlashMode"), typeof(dSDACQMP_ParaGetHardwareFlashMode));
                SDACQMP_ParaSetExtTriggTimeout = (dSDACQMP_ParaSetExtTriggTimeout)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetExtTriggTimeout"), typeof(dSDACQMP_ParaSetExtTriggTimeout));
                SDACQMP_ParaSetDarkCurrentCorrectionMode = (dSDACQMP_ParaSetDarkCurrentCorrectionMode)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetDarkCurrentCorrectionMode"), typeof(dSDACQMP_ParaSetDarkCurrentCorrectionMode));
                SDACQMP_ParaSetInputSource = (dSDACQMP_ParaSetInputSource)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetInputSource"), typeof(dSDACQMP_ParaSetInputSource));
                SDACQMP_ParaSetInputLatchMode = (dSDACQMP_ParaSetInputLatchMode)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetInputLatchMode"), typeof(dSDACQMP_ParaSetInputLatchMode));
                SDACQMP_ParaSetShutterPolarity = (dSDACQMP_ParaSetShutterPolarity)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetShutterPolarity"), typeof(dSDACQMP_ParaSetShutterPolarity));
                SDACQMP_ParaSetSpecBuffer = (dSDACQMP_ParaSetSpecBuffer)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetSpecBuffer"), typeof(dSDACQMP_ParaSetSpecBuffer));
                SDACQMP_ParaSetShutterControlMode = (dSDACQMP_ParaSetShutterControlMode)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetShutterControlMode"), typeof(dSDACQMP_ParaSetShutterControlMode));
                SDACQMP_ParaSetFlashPolarity = (dSDACQMP_ParaSetFlashPolarity)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_ParaSetFlashPolarity"), typeof(dSDACQMP_ParaSetFlashPolarity));
                SDACQMP_GetStoredRawData = (dSDACQMP_GetStoredRawData)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredRawData"), typeof(dSDACQMP_GetStoredRawData));
                SDACQMP_GetStoredRawDataBurst = (dSDACQMP_GetStoredRawDataBurst)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredRawDataBurst"), typeof(dSDACQMP_GetStoredRawDataBurst));
                SDACQMP_GetStoredPixelnumber = (dSDACQMP_GetStoredPixelnumber)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredPixelnumber"), typeof(dSDACQMP_GetStoredPixelnumber));
                SDACQMP_GetStoredDarkcurrentData = (dSDACQMP_GetStoredDarkcurrentData)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredDarkcurrentData"), typeof(dSDACQMP_GetStoredDarkcurrentData));
                SDACQMP_DeleteDarkcurrentData = (dSDACQMP_DeleteDarkcurrentData)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_DeleteDarkcurrentData"), typeof(dSDACQMP_DeleteDarkcurrentData));
                SDACQMP_GetStoredDarkModeSettings = (dSDACQMP_GetStoredDarkModeSettings)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredDarkModeSettings"), typeof(dSDACQMP_GetStoredDarkModeSettings));
                SDACQMP_GetStoredAverageNumber = (dSDACQMP_GetStoredAverageNumber)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredAverageNumber"), typeof(dSDACQMP_GetStoredAverageNumber));
                SDACQMP_GetStoredBurstNumber = (dSDACQMP_GetStoredBurstNumber)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredBurstNumber"), typeof(dSDACQMP_GetStoredBurstNumber));
                SDACQMP_GetStoredIntegrationtime = (dSDACQMP_GetStoredIntegrationtime)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredIntegrationtime"), typeof(dSDACQMP_GetStoredIntegrationtime));
                SDACQMP_GetStoredTimeStamp = (dSDACQMP_GetStoredTimeStamp)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredTimeStamp"), typeof(dSDACQMP_GetStoredTimeStamp));
                SDACQMP_GetStoredIntensity = (dSDACQMP_GetStoredIntensity)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_GetStoredIntensity"), typeof(dSDACQMP_GetStoredIntensity));
                SDACQMP_HWConfig_ChangeSensorParamsEx2 = (dSDACQMP_HWConfig_ChangeSensorParamsEx2)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_HWConfig_ChangeSensorParamsEx2"), typeof(dSDACQMP_HWConfig_ChangeSensorParamsEx2));
                SDACQMP_HWConfig_GetSensorParamsEx2 = (dSDACQMP_HWConfig_GetSensorParamsEx2)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_HWConfig_GetSensorParamsEx2"), typeof(dSDACQMP_HWConfig_GetSensorParamsEx2));
                SDACQMP_I2C_GetAllTemperatures = (dSDACQMP_I2C_GetAllTemperatures)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_I2C_GetAllTemperatures"), typeof(dSDACQMP_I2C_GetAllTemperatures));
                SDACQMP_I2C_GetTemperature = (dSDACQMP_I2C_GetTemperature)Marshal.GetDelegateForFunctionPointer(GetProcAddress(lib, "SDACQMP_I2C_GetTemperature"), typeof(dSDACQMP_I2C_GetTemperature));
            }
            catch
            {
                // Delegate fields bound before the failure still point into the DLL unloaded here,
                // so none may be called afterwards.
                FreeLibrary(lib);
                lib = IntPtr.Zero;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unloads the DLL at most once; the zero check and the reset make repeated calls do
        /// nothing.
        /// </summary>
        void FreeLib()
        {
            if (lib != IntPtr.Zero)
            {
                FreeLibrary(lib);
                lib = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Interprets res from the last driver call: 0 for OK, the driver's error code without
        /// throwing for Warning, and an Exception naming function, code, level, info and interface
        /// for Error.
        /// </summary>
        int CheckRetCode()
        {
            // OK returns at once, without querying the driver.
            if (res == RetCode.OK)
                return 0;
            LLErrorCodeInternal err = new LLErrorCodeInternal();
            SDACQMP_GetErrorCode(ref err);
            // The code goes back to the caller, who may inspect it, as threadReadStatusAndData
            // does for codes 194 to 196 and 199.
            if (res == RetCode.Warning)
                return err.l_errorcode;
            // The 50-character buffer becomes a string, and any trailing NUL characters are
            // removed.
            string func = new string(err.str_func_name);
            func = func.TrimEnd('\0');
            string error;
            switch(err.l_errorcode)
            {
                // Code 511 gets a readable text; every other code is reported by number, for
                // example "Code:123".
                case 511:
                    error = "Device not available.";
                    break;
                default:
                    error = "Code:" + err.l_errorcode;
                    break;
            }
            // The message has the form "SDACQMP_GetSpectra (Code:123 Level:2 Info:0 Interface:1)".
            throw new Exception(func + " (" + error + " Level:" + err.l_errorlevel + " Info:" + err.l_errorinfo + " Interface:" + err.l_interfacenumber + ")");
        }
    }
}
