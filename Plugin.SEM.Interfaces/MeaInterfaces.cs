/*
 * Declares the Mea settings: a stack of energy levels, each with a frame count, optical setting
 * parameters and aligning results, plus a reference level, starting energy, level count and
 * spacing. A Checkable layer adds per-position use flags, a link to another tile layer or a custom
 * state, and beam current propagation. NoExtDep interfaces use plain types, and the extended ones
 * redeclare members with new to return richer types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure.Shared;
using Rendario.Types;

namespace Plugin.SEM.Interfaces
{
    public interface ISemMeaEnergyLevelNoExtDep
    {
        int NumberOfFrames { get; set; }
        ISemMeaEnergyLevelSettingParameters SemMeaEnergyLevelOptics { get; set; }
        Dictionary<AutoFunctionInfo, AutofunctionResult> SemMeaAligningResults { get; set; }
        bool OpticalSettingsHasValues();
    }

    public interface ISemMeaEnergyLevel : ISemMeaEnergyLevelNoExtDep, INotifyPropertyChanged
    {
        Ampere BeamCurrent { get; set; }
        Volt BeamHighVoltage { get; set; }
        Length Depth { get; set; }
        bool IsSameLevel(ISemMeaEnergyLevel other);
    }

    /// <summary>
    /// The optical values are nullable doubles, so null stays distinct from zero. IsDefault is
    /// read-only.
    /// </summary>
    public interface ISemMeaEnergyLevelSettingParameters : INotifyPropertyChanged
    {
        double? Gain { get; set; }
        double? Offset { get; set; }
        double? WorkingDistance { get; set; }
        DoublePair Stigmator { get; set; }
        DoublePair StigmatorCenteringX { get; set; }
        DoublePair StigmatorCenteringY { get; set; }
        DoublePair LensAlignment { get; set; }
        DoublePair SourceTilt { get; set; }
        DoublePair PositionShift { get; set; }
        bool IsDefault { get; }
        void Clear();
        void CopyFrom(ISemMeaEnergyLevelSettingParameters other);
    }

    public interface ISemMeaSettingsNoExtDep
    {
        int ReferenceEnergyIndex { get; set; }
        double StartingEnergy { get; set; }
        int NumberOfEnergyLevels { get; set; }
        double OpticalSpacing { get; set; }
        IMaterial Material { get; set; }
        int ReferenceNumberOfFrames { get; set; }
        bool UseNumberOfFrames { get; set; }
        string NumberOfFramesString { get; }
        IEnumerable<ISemMeaEnergyLevelNoExtDep> EnergyLevels { get; }
        ISemMeaEnergyLevelNoExtDep ReferenceEnergyLevel { get; }
        void Clear();
        void ClearMemory();
    }

    public interface ISemMeaSettings : ISemMeaSettingsNoExtDep, INotifyPropertyChanged
    {
        new IEnumerable<ISemMeaEnergyLevel> EnergyLevels { get; }
        new ISemMeaEnergyLevel ReferenceEnergyLevel { get; }
        void CopyFrom(ISemMeaSettings semMeaSettings);
    }

    public interface ISemMeaSettingsCheckableNoExtDep : ISemMeaSettingsNoExtDep
    {
        IEnumerable<ISemMeaEnergyLevelNoExtDep> UsedEnergyLevels { get; }
        int NumberOfUsedEnergyLevels { get; }
        /// <summary>
        /// Read-only: a position's use flag changes only through SetMeaEnergyUseFlag.
        /// UsedEnergyLevels and NumberOfUsedEnergyLevels are read-only as well.
        /// </summary>
        ReadOnlyCollection<bool> UsedEnergyPositions { get; }
        /// <summary>
        /// ReferencedTileLayerGuid and IsCustom have no setters;
        /// SwitchMeaSettingsToUseOtherTileLayer and SwitchMeaSettingsToCustom are the members that
        /// change this state.
        /// </summary>
        Guid ReferencedTileLayerGuid { get; }
        bool IsCustom { get; }
        bool ApplyAlignments { get; set; }
        int UsedEnergiesReferenceEnergyIndex { get; }
        void SetMeaEnergyUseFlag(int index, bool value);
        void SwitchMeaSettingsToUseOtherTileLayer(Guid other);
        void SwitchMeaSettingsToCustom();
        void PropagateBeamCurrentToEnergyStack(double beamCurrent);
        bool SomeOpticalSettingHasValues();
    }

    /// <summary>
    /// Inherits ISemMeaSettingsNoExtDep along two paths, which C# merges into one. Passing an
    /// ISemMeaSettingsCheckable to CopyFrom picks this overload over the ISemMeaSettings one.
    /// </summary>
    public interface ISemMeaSettingsCheckable : ISemMeaSettings, ISemMeaSettingsCheckableNoExtDep
    {
        new IEnumerable<ISemMeaEnergyLevel> UsedEnergyLevels { get; }
        void CopyFrom(ISemMeaSettingsCheckable semMeasettings);
    }
}
