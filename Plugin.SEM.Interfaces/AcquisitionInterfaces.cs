/*
 * Declares the contracts for one acquisition's parameters and their parts: reduced area,
 * processing with per-plane state, VS acquisition with quads and beam shift corrections, early
 * termination, and focus with interpolation and stacking data. Several contracts come in pairs: a
 * NoExtDep interface with plain types, and an extended one that adds members or redeclares them
 * with richer types from the referenced libraries. Most parts share the members CopyFrom, to take
 * over another instance's state, and Clear, so a whole parameter set can be copied part by part.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using AutoFunctionLibrarySem.Infrastructure.Structures;
using AutoFunctionLibrarySem.Interfaces.Settings;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces.Autofunctions;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Interfaces.Enums;
using Rendario.Applications.Perseus.Base.Types;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Length = Rendario.Types.Length;
using PerseusLength = Rendario.Applications.Perseus.Base.Types.Length;

namespace Plugin.SEM.Interfaces
{
    /// <summary>
    /// Finefocus is the only member and therefore also the zero default, which is what an unset
    /// CurrentFocusStrategy reads as.
    /// </summary>
    public enum FocusStrategy
    {
        Finefocus
    }

    /// <summary>
    /// ISemAcquisitionParameters hides DwellTime, MeaSettings and VsAcquisitionParameters with
    /// richer types, so a caller holding only this interface sees the plain versions.
    /// </summary>
    public interface ISemAcquisitionParametersNoExtDep
    {
        double DwellTime { get; set; }
        uint LineIntegration { get; set; }
        uint ScanInterlacing { get; set; }
        JobType CurrentJobType { get; set; }
        AcquisitionType AcquisitionType { get; set; }
        double HfwCorrectionMultiplier { get; set; }
        IReducedAreaParameters ReducedAreaParameters { get; set; }
        /// <summary>
        /// Get-only here; the extended interface redeclares it with a setter.
        /// </summary>
        ISemMeaSettingsCheckableNoExtDep MeaSettings { get; }
        bool IsFocusStackEnabled { get; }
        IVsAcquisitionParametersNoExtDep VsAcquisitionParameters { get; }
        IProcessingParameters ProcessingParameters { get; }
        IVersionInfo VersionInfo { get; }
        bool IsUsedInDebrisAnalysis { get; set; }
        bool IsSelectedForAcquisition { get; set; }
        int OrderInAcquisition { get; set; }
        Guid? MaskSelected { get; set; }
        IEarlyTerminationParameters EarlyTerminationParameters { get; set; }
        VacuumMode TemplateVacuumMode { get; set; }
        bool IsMapsTileset { get; }
        void Clear();
        void ResetAcquisition();
    }

    /// <summary>
    /// Three members are redeclared with new and a different type. An implementing class must
    /// therefore supply both the base member and the derived member, at least one of them
    /// explicitly, and keep the two in agreement.
    /// </summary>
    public interface ISemAcquisitionParameters : ISemAcquisitionParametersNoExtDep, IAcquisitionParameters
    {
        new Dwell DwellTime { get; set; }
        ScanResolution ScanResolution { get; set; }
        BeamType BeamType { get; set; }
        Length Hfw { get; set; }
        PointD Tile00Center { get; set; }
        Angle ScanRotationCorrectionOffset { get; set; }
        /// <summary>
        /// Get-only: callers edit the contents but cannot replace the list object.
        /// </summary>
        INotifyingList<IAutofunctionDefinition> AutofunctionsDefinitions { get; }
        INotifyingList<ISelectedTileList> AutofunctionSelectedTilesLists { get; }
        new ISemMeaSettingsCheckable MeaSettings { get; set; }
        new IVsAcquisitionParameters VsAcquisitionParameters { get; }
        IFocusSettings FocusSettings { get; set; }
        /// <summary>
        /// Clone returns a new instance, while CopyFrom overwrites this one from any
        /// IAcquisitionParameters, with AcquisitionParameterCopyOptions passed along.
        /// </summary>
        ISemAcquisitionParameters Clone();
        void CopyFrom(IAcquisitionParameters iAcquisitionParameters, AcquisitionParameterCopyOptions options);
    }

    /// <summary>
    /// A call to IsTheSame with an IAutofunctionDefinition argument binds to this overload rather
    /// than to the inherited NoExtDep one, because overload resolution prefers the more specific
    /// parameter type.
    /// </summary>
    public interface IAutofunctionDefinition : IAutofunctionDefinitionNoExtDep
    {
        ISettings Settings { get; set; }
        void CopyFrom(IAutofunctionDefinition otherAfDefinition, bool alsoReducedAreas);
        ISettings GetNewInstance(Type type);
        bool IsTheSame(IAutofunctionDefinition otherAfDefinition);
    }

    public interface IReducedAreaParameters
    {
        bool IsUsed { get; set; }
        IReducedAreaLoc Location { get; set; }
        Guid? ReducedAreaGuid { get; set; }
        bool ResizeOnHFWChange { get; set; }
        bool MoveOnHFWChange { get; set; }
        void CopyFrom(IReducedAreaParameters other);
        void Clear();
    }

    /// <summary>
    /// Width and Height have no setters, so size changes go through the edges. Set takes all four
    /// edges at once, while the single-edge setters each return a bool.
    /// </summary>
    public interface IReducedAreaLoc : INotifyPropertyChanged
    {
        double Left { get; }
        double Top { get; }
        double Right { get; }
        double Bottom { get; }
        double Width { get; }
        double Height { get; }
        void Set(double left, double top, double right, double bottom);
        bool SetLeft(double left);
        bool SetTop(double top);
        bool SetRight(double right);
        bool SetBottom(double bottom);
        void CopyFrom(IReducedAreaLoc source);
        void Clear();
    }

    public interface IProcessingParameters
    {
        bool ProcessAfterAcquisition { get; set; }
        bool Deconvolution { get; set; }
        bool KeepIntermediateFolders { get; set; }
        bool PerformImageNormalization { get; set; }
        double ImageNormalizationClipping { get; set; }
        RegistrationTransformations RegistrationTransformType { get; set; }
        bool Blending { get; set; }
        bool PreferLessExposedPixels { get; set; }
        bool AmiraPrecomputeSuspended { get; set; }
        /// <summary>
        /// Typed as the concrete ValueNotifyingConcurrentDictionary keyed by int. Listeners receive
        /// each added or removed ISemPlaneInfo in the event, and several threads may write it.
        /// </summary>
        ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo> PlaneInfos { get; }
        bool Registration { get; set; }
        bool Denoising { get; set; }
        double DenoisingMedianStrength { get; set; }
        double DenoisingGaussianBlurStDev { get; set; }
        /// <summary>
        /// IsProcessed, HasProcessedPlanes and IsBeingProcessed are read-only and come from the
        /// implementation, not from callers.
        /// </summary>
        bool IsProcessed { get; }
        bool HasProcessedPlanes { get; }
        bool IsBeingProcessed { get; }
        void ResetProcessing(bool alsoDeleted);
        void ConsolidateProcessing();
        void ResetAcquisition();
        void Clear();
        void CopyFrom(IProcessingParameters other);
    }

    /// <summary>
    /// PlaneInfos raises events only when a plane object is added, replaced or removed. Flag
    /// changes on a stored plane surface through this interface's PropertyChanged instead, and
    /// Status has no setter.
    /// </summary>
    public interface ISemPlaneInfo : INotifyPropertyChanged
    {
        int PlaneIndex { get; set; }
        bool IsBeingProcessed { get; set; }
        bool IsProcessed { get; set; }
        bool IsDeleted { get; set; }
        bool IsAcquired { get; set; }
        bool IsBoundToNext { get; set; }
        PlaneStatus Status { get; }
    }

    public interface IVsAcquisitionParametersNoExtDep
    {
        AcquisitionOrder AcquisitionOrder { get; set; }
        bool AcquisitionOrderIsUpgraded { get; set; }
        bool UseCustomBeamCurrent { get; set; }
        bool UseBeamMode { get; set; }
        bool DriftCorrected { get; set; }
        DoublePair LongTermDriftCorrection { get; set; }
        BeamShiftXYCorrection LastOverviewCorrection { get; set; }
        int AcquireEveryNthCut { get; set; }
        /// <summary>
        /// A plain Dictionary, unlike PlaneInfos: it has no change events and no thread safety. It
        /// is get-only, so callers edit entries but cannot replace the map.
        /// </summary>
        Dictionary<Pair<int>, BeamShiftXYCorrection> LastCorrections { get; }
        void Clear();
        void ResetAcquisition();
    }

    public interface IVsAcquisitionParameters : IVsAcquisitionParametersNoExtDep
    {
        BeamMode? BeamMode { get; set; }
        IQuadDefinition ReferenceQuad { get; set; }
        /// <summary>
        /// Read-only: quads cannot be added or removed through it, only their Enabled and Detector
        /// changed. CopyQuadsFrom is a separate member from CopyFrom.
        /// </summary>
        ReadOnlyCollection<IQuadDefinition> Quads { get; }
        void CopyFrom(IVsAcquisitionParameters other);
        void CopyQuadsFrom(IVsAcquisitionParameters other);
    }

    public interface IQuadDefinition
    {
        /// <summary>
        /// QuadIndex has no setter, so a quad's index stays fixed.
        /// </summary>
        int QuadIndex { get; }
        bool Enabled { get; set; }
        Detector Detector { get; set; }
        void Clear();
        void CopyFrom(IQuadDefinition other);
    }

    public interface IEarlyTerminationParameters
    {
        bool TerminateBasedOnTime { get; set; }
        bool MakeRectangularTileSet { get; set; }
        TimeSpan MaximumRunTime { get; set; }
        void CopyFrom(IEarlyTerminationParameters otherParameters);
        void Clear();
    }

    public interface IFocusSettings
    {
        FocusStrategy CurrentFocusStrategy { get; set; }
        bool UseFocalPlane { get; set; }
        PerseusLength FixedFocusValue { get; set; }
        IFocusInterpolationData FocusInterpolationData { get; set; }
        Position FixedFocusPosition { get; set; }
        IFocusStackingData FocusStackingData { get; set; }
        bool FocalPlaneAvailable { get; }
        void CopyFrom(IFocusSettings focusSettings);
        void Clear();
    }

    /// <summary>
    /// Each StageLocationN goes with WorkingDistanceN by number. The locations are nullable and the
    /// distances are not, and AreValid is a read-only summary over the set.
    /// </summary>
    public interface IFocusInterpolationData
    {
        Position? StageLocation1 { get; set; }
        Position? StageLocation2 { get; set; }
        Position? StageLocation3 { get; set; }
        double WorkingDistance1 { get; set; }
        double WorkingDistance2 { get; set; }
        double WorkingDistance3 { get; set; }
        bool AreValid { get; }
        void CopyFrom(IFocusInterpolationData other);
    }

    public interface IFocusStackingData
    {
        /// <summary>
        /// TotalStackDepth is settable on its own beside the top and bottom planes; the interface
        /// does not tie it to them or to NumberOfPlanes.
        /// </summary>
        PerseusLength TopFocusPlane { get; set; }
        PerseusLength BottomFocusPlane { get; set; }
        PerseusLength TotalStackDepth { get; set; }
        int NumberOfPlanes { get; set; }
        /// <summary>
        /// ISemAcquisitionParametersNoExtDep has an IsFocusStackEnabled of its own, which is
        /// read-only there.
        /// </summary>
        bool IsFocusStackEnabled { get; set; }
        bool IsFocusStrategyOrAutoFocusSelected { get; set; }
        void CopyFrom(IFocusStackingData other);
    }

    public interface IBeamModeDescription
    {
        string Description { get; set; }
        BeamMode Mode { get; set; }
    }
}
