/*
 * Declares the application-wide settings: a root that hands out one get-only group per area, a
 * version record, polishing parameters, and the default template per vacuum mode. The root comes
 * as a NoExtDep interface plus an extension that adds PropertyChanged and the PreviewSettings
 * collection of acquisition parameters.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure.Shared;

namespace Plugin.SEM.Interfaces
{
    public interface ITemplatesSettings
    {
        /// <summary>
        /// Maps each vacuum mode to one template Guid. The indexer getter throws for a mode with no
        /// entry, so lookups that may miss should use TryGetValue. Every write raises
        /// PropertyChanged.
        /// </summary>
        NotifyingDictionary<VacuumMode, Guid> DefaultTemplates { get; }
    }

    public interface IPolishingParameters : INotifyPropertyChanged
    {
        int NumberOfSlices { get; set; }
        double SliceThickness { get; set; }
        double CuttingVelocity { get; set; }
        bool TakeImage { get; set; }
        int TakeImageEveryNSlices { get; set; }
        void Clear();
        void CopyFrom(IPolishingParameters other);
    }

    public interface IVersionInfo
    {
        int Major { get; }
        int Minor { get; }
        int Revision { get; }
        string Version { get; }
    }

    public interface ISemAppSettingsNoExtDep
    {
        bool ShowAdvancedSettings { get; set; }
        IInstrumentSettings Instrument { get; }
        IStageSettings Stage { get; }
        ISlicerSettings Slicer { get; }
        IStabilizationSettings Stabilization { get; }
        IAcquisitionSettings Acquisition { get; }
        IDebrisAnalysisSettings DebrisAnalysis { get; }
        IImageAnalysisSettings ImageAnalysis { get; }
        IAligningSettings AligningSettings { get; }
        IProcessingSettings Processing { get; }
        IEmailNotificationSettings EmailNotification { get; }
        ITemplatesSettings TemplatesSettings { get; }
        IXtuiSettings XtuiSettings { get; }
        IVersionInfo VersionInfo { get; }
        bool CreateHtmlReport { get; }
        double DefaultWhiteTailPercent { get; }
        double DefaultBlackTailPercent { get; }
        bool PreferScanRotationForCreate { get; set; }
        double DefaultScanRotation_deg { get; }
        bool AFLib_SaveDiagnosticsImages { get; }
    }

    public interface ISemAppSettings : ISemAppSettingsNoExtDep, INotifyPropertyChanged
    {
        /// <summary>
        /// ObservableCollection raises CollectionChanged on add, remove, replace and move. The
        /// property is get-only, so the collection object itself stays the same.
        /// </summary>
        ObservableCollection<ISemAcquisitionParameters> PreviewSettings { get; }
    }
}
