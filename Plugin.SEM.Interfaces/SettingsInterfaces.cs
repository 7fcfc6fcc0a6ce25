/*
 * Declares the settings groups that ISemAppSettingsNoExtDep hands out. Each interface is a flat
 * set of get-and-set properties with no methods or events, so these contracts neither announce
 * changes nor check values. Units are carried in the name suffixes, and related values share a
 * prefix such as Stigmator_, LD_ or ShiftCorrection_.
 */
using System;
using System.Collections.Generic;

namespace Plugin.SEM.Interfaces
{
    public interface IStageSettings
    {
        double XAxisPrecision_m { get; set; }
        double YAxisPrecision_m { get; set; }
        double ZAxisPrecision_m { get; set; }
        double RPrecision_deg { get; set; }
        double ScanRotationPrecision_deg { get; set; }
        double ATPrecision_deg { get; set; }
        double BTPrecision_deg { get; set; }
        /// <summary>
        /// IAcquisitionSettings has its own SettlingTime_ms; the two are independent properties.
        /// </summary>
        int SettlingTime_ms { get; set; }
    }

    public interface IXtuiSettings
    {
        string ApproachWorkflowName { get; set; }
        int ApproachWorkflowPage { get; set; }
        /// <summary>
        /// Address and port are separate values, and the int port type admits any value, including
        /// ones outside the TCP port range.
        /// </summary>
        string ServiceAddress { get; set; }
        int ServicePort { get; set; }
    }

    public interface IAligningSettings
    {
        bool Stigmator_SuppressOutZooming { get; set; }
        double Stigmator_PercentualToleranceToAvoidOutZooming { get; set; }
        double Stigmator_PercentualImprovementToNextRunTry { get; set; }
        bool Stigmator_DoSampling { get; set; }
        int Stigmator_SamplingResolution { get; set; }
    }

    public interface IAcquisitionSettings
    {
        bool FocusUseDegauss { get; set; }
        /// <summary>
        /// A TimeSpan, unlike this interface's other durations, which are ints with a suffix;
        /// DisplayCriticalAcquisitionTimeWarning is the flag that goes with it.
        /// </summary>
        TimeSpan CriticalTileAcquisitionTime { get; set; }
        bool DisplayCriticalAcquisitionTimeWarning { get; set; }
        int DelayAfterOpticalSlicing_ms { get; set; }
        bool FilterSquareResolutions { get; set; }
        bool EnableOversizedResolutions { get; set; }
        int SettlingTime_ms { get; set; }
        bool KeepAcquiredImagesInPluginData { get; set; }
    }

    public interface IImageAnalysisSettings
    {
        bool DoLateralDisplacementAnalysis { get; set; }
        double LD_threshold { get; set; }
        int LD_NumberOfTries { get; set; }
        int LD_spacialKernelRadius { get; set; }
        double LD_spacialFilterWidth { get; set; }
        double LD_rangeFilterWidth { get; set; }
        double LD_MaxHFV_um { get; set; }
        bool LD_simulation { get; set; }
    }

    public interface IInstrumentSettings
    {
        bool CanChangeBeamMode { get; set; }
        bool TurnOffBeamsWhenDone { get; set; }
        bool MicroscopeSleepWhenDone { get; set; }
        bool RetractDetectorsWhenDone { get; set; }
        bool PumpWhenDone { get; set; }
        /// <summary>
        /// Nullable, so a consumer must handle null besides true and false.
        /// </summary>
        bool? NavCamIsExternal { get; set; }
        bool UnpauseCamWhenSlicerIsMoving { get; set; }
        bool IsEdtAvailableInSbfi { get; set; }
        int ElectronBeamWakeUpTime_s { get; set; }
    }

    public interface IStabilizationSettings
    {
        bool SaveTestingImages { get; set; }
        bool SendMapsDisplayCorrections { get; set; }
        int MaxNumberOfBadlyRegisteredInRow { get; set; }
        bool StopAfterFailedRegistration { get; set; }
        /// <summary>
        /// The ShiftCorrection_ values mix the suffixes _um and _nm, so each must be read with its
        /// own unit.
        /// </summary>
        double ShiftCorrection_StageMinMove_um { get; set; }
        double ShiftCorrection_StagePrecision_nm { get; set; }
        bool ShiftCorrection_UseOnlyStage { get; set; }
        double ShiftCorrection_UsableBeamShiftRadius_um { get; set; }
        double RegistrationMethodDifferenceThreshold { get; set; }
        double MaxInterRegistrationDifference { get; set; }
        double ElasticTransformationMaxThreshold { get; set; }
        int ImagesToTryRegisterBackwards { get; set; }
        double MinConfidenceThreshold { get; set; }
        bool StabilizeToSem { get; set; }
        bool ShowPositionResetWarning { get; set; }
    }

    public interface IProcessingSettings
    {
        bool TolerateMissingSlices { get; set; }
        int LiveTrackerMaxResultWidth { get; set; }
        double LiveTrackerMedianRadius { get; set; }
        double LiveTrackerGaussStDev { get; set; }
        bool CreateThumbnails { get; set; }
        int ThumbnailsWidth { get; set; }
        string FileExtension { get; set; }
        bool BackgroundCorrectionOn { get; set; }
        bool RegistrationOnIfDeconvolutionOff { get; set; }
        /// <summary>
        /// DeconvolutionInputStackSize and DeconvolutionInputStackMargin are separate ints; the
        /// interface keeps no relation between them.
        /// </summary>
        int DeconvolutionInputStackSize { get; set; }
        int DeconvolutionInputStackMargin { get; set; }
        int IterationMaximum { get; set; }
        int IterationInGpu { get; set; }
        double CanvasBorderSizePercent { get; set; }
        bool AmiraPrecomputeEnabled { get; set; }
        bool DebugHybridWriter { get; set; }
        bool SuspendProcessingWhenManualStop { get; set; }
        bool GenerateAmiraInfoFiles { get; set; }
        bool LiveTrackerEnabled { get; set; }
        int DenoisingMedianRadius { get; set; }
    }

    public interface IDebrisAnalysisSettings
    {
        double ImagesAreSameThreshold { get; set; }
        double Threshold1 { get; set; }
        double Threshold2 { get; set; }
        double SignificantDebrisSizeInProcent { get; set; }
        int NumberOfKnifeMovesToRemoveDebris { get; set; }
        int NumberOfTriesToGetRidOfDebris { get; set; }
        /// <summary>
        /// Settable List properties: callers can replace a list or edit it in place, and neither
        /// raises any change event.
        /// </summary>
        List<double> FeedDownByNM_plusDirection { get; set; }
        List<double> FeedDownByNM_minusDirection { get; set; }
        double KnifeBeforeCutPlusOffsetInMM { get; set; }
        double KnifeAfterCutMinusOffsetInMM { get; set; }
        /// <summary>
        /// A plain int rather than an enum, so any int value can be stored.
        /// </summary>
        int DebrisDecisionStrategy { get; set; }
        int LastClearImageUsableForNextNCuts { get; set; }
        /// <summary>
        /// Min, max and current pixel size have independent setters; nothing here keeps
        /// PixelSize_NMPX between the other two.
        /// </summary>
        double MinPixelSize_NMPX { get; set; }
        double MaxPixelSize_NMPX { get; set; }
        double PixelSize_NMPX { get; set; }
        /// <summary>
        /// BitDepth, FrameCount, LineIntegration, ScanInterlacing, DriftCorrected and DwellTime
        /// repeat names found on ISurfaceAnalysisAreaParameters but are separate values here.
        /// </summary>
        int BitDepth { get; set; }
        int FrameCount { get; set; }
        int LineIntegration { get; set; }
        int ScanInterlacing { get; set; }
        bool DriftCorrected { get; set; }
        double DwellTime { get; set; }
        bool CreateDebrisAreaOnCurrentScanrotation { get; set; }
    }

    public interface ISlicerSettings
    {
        double SampleBackStep_nm { get; set; }
        /// <summary>
        /// Max and min slice thickness have separate setters; this interface does not require the
        /// minimum to stay below the maximum.
        /// </summary>
        double MaxSliceThickness_nm { get; set; }
        double MinSliceThickness_nm { get; set; }
        int DelayBeforeKnifeStartsCut_ms { get; set; }
    }

    public interface IEmailNotificationSettings
    {
        /// <summary>
        /// A settable List, so recipients can be edited in place or the whole list replaced,
        /// without any notification.
        /// </summary>
        List<string> Recipients { get; set; }
        bool Enabled { get; set; }
        string ConfigFileFullPath { get; set; }
    }
}
