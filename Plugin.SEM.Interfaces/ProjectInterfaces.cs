/*
 * Declares project-level settings: the stage transform and sample tilt, a history of stage
 * settings with a change event, the job type and timing, and the VS job settings. The VS job
 * settings hold slicing counters, knife positions, polishing parameters and surface analysis area
 * parameters. ISemProjectSettings is itself an ISemStageSettings and also owns a history of them.
 */
using System;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Interfaces
{
    public interface ISemStageSettings
    {
        /// <summary>
        /// Matrix3D is the WPF 3D matrix struct, so modifying the value read from this property
        /// changes only a copy until it is assigned back.
        /// </summary>
        Matrix3D StageToMechanicalMatrix { get; set; }
        double SampleTiltDegrees { get; set; }
    }

    public interface ISemStageSettingsHistory
    {
        event EventHandler StageSettingsHistoryChanged;
        void Clear();
        void CopyFrom(ISemStageSettingsHistory other);
        /// <summary>
        /// Push, Pop and Peek are the only members that touch entries. StageSettingsHistoryChanged
        /// carries only EventArgs, so handlers must re-read through PeekStageSettings.
        /// </summary>
        void PushStageSettings(ISemStageSettings stageSettings);
        ISemStageSettings PopStageSettings();
        ISemStageSettings PeekStageSettings();
    }

    public interface ISemProjectSettings : ISemStageSettings
    {
        IVersionInfo VersionInfo { get; }
        IVsJobSettings VsJobSettings { get; }
        ISemStageSettingsHistory StageSettingsHistory { get; }
        JobType JobType { get; set; }
        /// <summary>
        /// JobTime and JobStartTime are read-only and nullable; JobStarted and JobEnded are the
        /// members named for the start and end of a job.
        /// </summary>
        TimeSpan? JobTime { get; }
        DateTime? JobStartTime { get; }
        void Clear();
        void JobStarted();
        void JobEnded();
        void CopyFrom(ISemProjectSettings other);
    }

    public interface IVsJobSettings
    {
        bool AlignAfterMSlices { get; set; }
        bool AlignAfterNMinutes { get; set; }
        int MSlices { get; set; }
        int NMinutes { get; set; }
        double SliceThickness { get; set; }
        double TotalDepthOfCuts { get; set; }
        double UserDepthOfCuts { get; set; }
        int CurrentSliceInSBFIJob { get; set; }
        /// <summary>
        /// Unlike the other counters, NumberOfSlicesToPerform is nullable. Slices performed and
        /// depth of cuts are each kept as a Total value and a User value.
        /// </summary>
        int? NumberOfSlicesToPerform { get; set; }
        int TotalNumberOfSlicesPerformed { get; set; }
        int UserNumberOfSlicesPerformed { get; set; }
        double CuttingVelocity { get; set; }
        double FeedLastCuttingPosition { get; set; }
        double KnifeBeforeSlice { get; set; }
        double KnifeAfterSlice { get; set; }
        double KnifeCameraCenter { get; set; }
        double KnifeParkPosition { get; set; }
        IPolishingParameters PolishingParameters { get; set; }
        ISurfaceAnalysisAreaParameters SurfaceAnalysisAreaParameters { get; set; }
        bool CheckDebrisAfterCut { get; set; }
        bool IsProcessingSuspended { get; set; }
        void Clear();
        void CopyFrom(IVsJobSettings other);
    }

    public interface ISurfaceAnalysisAreaParameters : INotifyPropertyChanged
    {
        int BitDepth { get; set; }
        int FrameCount { get; set; }
        int LineIntegration { get; set; }
        int ScanInterlacing { get; set; }
        bool DriftCorrected { get; set; }
        double DwellTime { get; set; }
        DoublePair LongTermDriftCorrection { get; set; }
        double? HighVoltage { get; set; }
        double? BeamCurrent { get; set; }
        ISemMeaEnergyLevelSettingParameters EnergySettings { get; set; }
        Guid AreaGuid { get; set; }
        double PixelSize_NM { get; set; }
        void Clear();
        void CopyFrom(ISurfaceAnalysisAreaParameters other);
    }
}
