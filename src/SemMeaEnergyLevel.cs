/*
 * Holds one SEM measurement energy level: landing voltage, beam current, depth, frame count, a
 * nested set of optical settings and a dictionary of alignment results, all stored through the
 * base class's Get/Set. Every public constructor chains into the private one. The private
 * constructor creates the defaults and subscribes to the optics object's PropertyChanged, so edits
 * inside the optics surface as a change of this object. Deserialization repeats that setup in its
 * two callbacks, and CreateFrom builds a detached copy.
 */
using Rendario.Types;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Infrastructure;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    [System.Serializable]
    [DataContract(IsReference = true)]
    public class SemMeaEnergyLevel : Plugin.SEM.Infrastructure.Shared.SerializableBase,
        ISemMeaEnergyLevel,
        ISemMeaEnergyLevelNoExtDep,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Chains to the two-argument constructor first, so Depth is assigned after voltage,
        /// current and defaults exist; the two-argument form never assigns Depth.
        /// </summary>
        public SemMeaEnergyLevel(double depth, double landingEnergy, double beamCurrent)
            : this(landingEnergy, beamCurrent)
        {
            Depth = new Length(depth);
        }

        public SemMeaEnergyLevel(double landingEnergy, double beamCurrent)
            : this()
        {
            BeamCurrent = new Ampere(beamCurrent, AmpereUnit.Ampere);
            // landingEnergy is stored as BeamHighVoltage in volts.
            BeamHighVoltage = new Volt(landingEnergy, VoltUnit.Volts);
        }

        private SemMeaEnergyLevel()
        {
            // Init must run before RegisterForChanges, because the subscription dereferences the
            // optics object that Init creates.
            Init();
            RegisterForChanges();
        }

        private void Init()
        {
            NumberOfFrames = 1;
            SemMeaEnergyLevelOptics = new SemMeaEnergyLevelSettingParameters();
            SemMeaAligningResults = new Dictionary<AutoFunctionInfo, AutofunctionResult>();
        }

        /// <summary>
        /// DataContract deserialization skips constructors, so defaults are laid down here before
        /// the stream's members are applied; members absent from the stream keep these values.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            Init();
            ApplyDefaultValues();
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Restores the subscription the skipped constructor would have made, guarded because
            // the stream may carry a null optics object.
            if (SemMeaEnergyLevelOptics != null)
            {
                RegisterForChanges();
            }
        }

        private void SemMeaEnergyLevelOptics_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(SemMeaEnergyLevelOptics));
        }

        /// <summary>
        /// All three of voltage, depth and current must match under the Utils tolerance helpers;
        /// one mismatch makes the result false. Both levels need non-null BeamHighVoltage, Depth
        /// and BeamCurrent.
        /// </summary>
        public bool IsSameLevel(ISemMeaEnergyLevel other)
        {
            var same = true;
            same &= Utils.AreVoltagesTheSame(this.BeamHighVoltage.RawValue, other.BeamHighVoltage.RawValue);
            same &= Utils.DoublesAreCloseEnough(this.Depth.RawValue, other.Depth.RawValue);
            same &= Utils.AreBeamCurrentsTheSame(this.BeamCurrent.RawValue, other.BeamCurrent.RawValue);

            return same;
        }

        public int NumberOfFrames
        {
            get => Get(); set => Set(value);
        }

        public Ampere BeamCurrent
        {
            get => Get(); set => Set(value);
        }

        public Volt BeamHighVoltage
        {
            get => Get(); set => Set(value);
        }

        public Length Depth
        {
            get => Get(); set => Set(value);
        }

        public ISemMeaEnergyLevelSettingParameters SemMeaEnergyLevelOptics
        {
            get => Get();
            set => Set(value);
        }

        public Dictionary<AutoFunctionInfo, AutofunctionResult> SemMeaAligningResults
        {
            get => Get();
            set => Set(value);
        }

        public override string ToString()
        {
            return $"{BeamHighVoltage} ({Depth})";
        }

        /// <summary>
        /// Null input or any other ISemMeaEnergyLevel implementation yields null, since the copy
        /// reads concrete state.
        /// </summary>
        public static SemMeaEnergyLevel CreateFrom(ISemMeaEnergyLevel semEnergyLevel)
        {
            var source = semEnergyLevel as SemMeaEnergyLevel;
            if (source == null)
            {
                return null;
            }

            // Each quantity is rebuilt from RawValue with a fixed unit, so no Ampere, Volt or
            // Length instance is shared with the source; null quantities stay null.
            var newEnergyLevel = new SemMeaEnergyLevel()
            {
                BeamCurrent = source.BeamCurrent == null
                    ? null
                    : new Ampere(source.BeamCurrent.RawValue, AmpereUnit.Ampere),
                BeamHighVoltage = source.BeamHighVoltage == null
                    ? null
                    : new Volt(source.BeamHighVoltage.RawValue, VoltUnit.Volts),
                Depth = source.Depth == null
                    ? null
                    : new Length(source.Depth.RawValue, LinearUnit.Meters)
            };

            // Copies into the copy's own already-subscribed optics object instead of sharing the
            // source's; a null source optics leaves it empty.
            newEnergyLevel.SemMeaEnergyLevelOptics.CopyFrom(source.SemMeaEnergyLevelOptics);
            // A new dictionary with the same entries, so adding or removing results on one level
            // leaves the other untouched; the source dictionary must not be null.
            newEnergyLevel.SemMeaAligningResults = new Dictionary<AutoFunctionInfo, AutofunctionResult>(source.SemMeaAligningResults);
            newEnergyLevel.NumberOfFrames = source.NumberOfFrames;
            return newEnergyLevel;
        }

        private void RegisterForChanges()
        {
            SemMeaEnergyLevelOptics.PropertyChanged += SemMeaEnergyLevelOptics_PropertyChanged;
        }

        /// <summary>
        /// True once any of the nine optics values is non-null; false when the optics object is
        /// missing or every value is null, which mirrors IsDefault negated.
        /// </summary>
        public bool OpticalSettingsHasValues()
        {
            if (SemMeaEnergyLevelOptics == null)
            {
                return false;
            }

            if (SemMeaEnergyLevelOptics.SourceTilt != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.LensAlignment != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.Gain != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.Offset != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.StigmatorCenteringX != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.StigmatorCenteringY != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.Stigmator != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.WorkingDistance != null)
            {
                return true;
            }

            if (SemMeaEnergyLevelOptics.PositionShift != null)
            {
                return true;
            }

            return false;
        }
    }
}
