/*
 * Keeps a series of energy levels derived from a material, a starting energy, a level count and an
 * optical spacing, and rebuilds that series through ResetTilesEnergyLevels whenever one of these
 * inputs is set to a new value. Each rebuild computes every level's depth and landing energy from
 * the material, reuses memorized levels that match, and then settles the reference index. The
 * class subscribes to each level's PropertyChanged so that edits re-raise notifications and update
 * the memorized list. It drops those subscriptions before replacing the list and adds them again
 * afterwards. Deserialization clears state before members are read, then subscribes and memorizes
 * afterwards.
 */
using System.Linq;
using System.Runtime.Serialization;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project.TilesetSettings;
using System;
using System.Collections.Generic;

namespace Plugin.SEM.Model.Project
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class SemMeaSettings : SerializableBase, ISemMeaSettings

    {
        /// <summary>
        /// Clear creates both lists and applies defaults, so the level list exists before any
        /// subscription is attempted.
        /// </summary>
        public SemMeaSettings()
        {
            Clear();
            RegisterAllLevelsPropertyChanges();
        }

        /// <summary>
        /// DataContract deserialization does not run the constructor, so the lists and defaults are
        /// set up here before the serialized members are filled in.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            Clear();
            ApplyDefaultValues();
        }

        /// <summary>
        /// Deserialized levels carry no event handlers, so they are subscribed again here, and any
        /// level with optical values is memorized once.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            RegisterAllLevelsPropertyChanges();

            bool anyMemorized = false;

            foreach (var level in EnergyLevels)
            {
                if (!ShouldMemorize(level))
                    continue;

                anyMemorized = true;
                MemorizedEnergyLevels.Add(level);
            }

            if (anyMemorized)
                OnPropertyChanged("MemorizedEnergyLevels");
        }

        /// <summary>
        /// True only for a level with optical values that no memorized level matches through
        /// IsSameLevel, so the memory never holds two equivalent levels.
        /// </summary>
        private bool ShouldMemorize(ISemMeaEnergyLevel level)
        {
            return level.OpticalSettingsHasValues() && !MemorizedEnergyLevels.Any(x => x.IsSameLevel(level));
        }

        /// <summary>
        /// An index of -1 means no reference level is chosen, which tells
        /// CheckReferenceEnergyIndexAndSetDefault to search for one.
        /// </summary>
        private const int NoEnergyIndex = -1;

        public int ReferenceEnergyIndex
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// A new starting energy shifts every level, so the index is set to -1 first and the
        /// rebuild picks the reference again from the new energies.
        /// </summary>
        public double StartingEnergy
        {
            get => Get();
            set
            {
                if (!Set(value))
                    return;

                ReferenceEnergyIndex = NoEnergyIndex;

                ResetTilesEnergyLevels();
            }
        }

        /// <summary>
        /// Unlike StartingEnergy, this keeps the index, and the rebuild only clamps it to the new
        /// count.
        /// </summary>
        public int NumberOfEnergyLevels
        {
            get => Get();
            set
            {
                if (!Set(value))
                    return;

                ResetTilesEnergyLevels();
            }
        }

        public double OpticalSpacing
        {
            get => Get();
            set
            {
                if (!Set(value))
                    return;

                ResetTilesEnergyLevels();
            }
        }

        public IMaterial Material
        {
            get => Get();
            set
            {
                if (Set(value))
                {
                    ResetTilesEnergyLevels();
                }
            }
        }

        public int ReferenceNumberOfFrames
        {
            get => Get();
            set => Set(value);
        }

        public bool UseNumberOfFrames
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Recomputed from the current levels on each read; level edits and rebuilds raise its
        /// change notification.
        /// </summary>
        public string NumberOfFramesString => TilesetHelpers.GenerateNumberOfFramesStringFromEnergyLevels(EnergyLevels);

        [DataMember]
        public IEnumerable<ISemMeaEnergyLevel> EnergyLevels { get; private set; }

        [DataMember]
        private List<ISemMeaEnergyLevel> MemorizedEnergyLevels { get; set; }

        /// <summary>
        /// Yields null when the list is empty or no index is set; otherwise it relies on the index
        /// having been clamped after the last rebuild.
        /// </summary>
        public ISemMeaEnergyLevel ReferenceEnergyLevel => EnergyLevels.Count() > 0 && ReferenceEnergyIndex != NoEnergyIndex ? EnergyLevels.ElementAt(ReferenceEnergyIndex) : null;

        /// <summary>
        /// Scaled by 1e-9; the rebuild multiplies depths back by 1e9 before asking the material for
        /// a landing energy.
        /// </summary>
        private double FirstOpticalDepth => Material.GetDepth(StartingEnergy) * 1e-9;

        /// <summary>
        /// Explicit interface members expose the same list and reference level under the
        /// interface's narrower element type.
        /// </summary>
        IEnumerable<ISemMeaEnergyLevelNoExtDep> ISemMeaSettingsNoExtDep.EnergyLevels => EnergyLevels.Cast<ISemMeaEnergyLevelNoExtDep>();
        ISemMeaEnergyLevelNoExtDep ISemMeaSettingsNoExtDep.ReferenceEnergyLevel => ReferenceEnergyLevel;

        private void RegisterAllLevelsPropertyChanges()
        {
            if (EnergyLevels != null)
            {
                foreach (var item in EnergyLevels)
                {
                    item.PropertyChanged += Level_PropertyChanged;
                }
            }
        }

        private void UnregisterAllLevelsPropertyChanges()
        {
            if (EnergyLevels != null)
            {
                foreach (var item in EnergyLevels)
                {
                    item.PropertyChanged -= Level_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any edit to a level is reported as a change to EnergyLevels as a whole.
        /// </summary>
        private void Level_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("EnergyLevels");
            if (e.PropertyName == nameof(ISemMeaEnergyLevel.NumberOfFrames))
            {
                OnPropertyChanged(nameof(NumberOfFramesString));
            }

            SemMeaEnergyLevel modifiedItem = (sender as SemMeaEnergyLevel);
            if (modifiedItem != null)
            {
                // Reference equality selects the memorized levels that are still in the current
                // list. The query is lazy and only runs when checked below.
                IEnumerable<ISemMeaEnergyLevel> memorizedItemsFromCurrentEnergyLevels = MemorizedEnergyLevels.Where(x => EnergyLevels.Any(y => y == x));

                // A level gaining optical values while nothing memorized belongs to the current
                // list means the memory is left over from earlier lists, so it is emptied.
                if (modifiedItem.OpticalSettingsHasValues() && !memorizedItemsFromCurrentEnergyLevels.Any())
                {
                    ClearMemory();
                }

                // Removing the edited level lets ShouldMemorize compare it against the other
                // memorized levels and add it back with its new values.
                if (modifiedItem.OpticalSettingsHasValues() && MemorizedEnergyLevels.Any(x => x == modifiedItem))
                {
                    MemorizedEnergyLevels.Remove(modifiedItem);
                }

                if (ShouldMemorize(modifiedItem))
                {
                    MemorizedEnergyLevels.Add(modifiedItem);
                    OnPropertyChanged(nameof(MemorizedEnergyLevels));
                }
            }
        }

        /// <summary>
        /// Each setter below may trigger a rebuild. The levels are then replaced anyway by copies
        /// made with CreateFrom.
        /// </summary>
        public void CopyFrom(ISemMeaSettings semMeaSettings)
            {
            if (semMeaSettings == null)
                return;

            StartingEnergy = semMeaSettings.StartingEnergy;
            NumberOfEnergyLevels = semMeaSettings.NumberOfEnergyLevels;
            OpticalSpacing = semMeaSettings.OpticalSpacing;
            Material = semMeaSettings.Material;
            // Set after the rebuilds that StartingEnergy and Material trigger, because a rebuild
            // can reset the index.
            ReferenceEnergyIndex = semMeaSettings.ReferenceEnergyIndex;
            ReferenceNumberOfFrames = semMeaSettings.ReferenceNumberOfFrames;
            UseNumberOfFrames = semMeaSettings.UseNumberOfFrames;

            if (semMeaSettings.EnergyLevels != null)
            {
                var copiedLevels = new List<ISemMeaEnergyLevel>();

                foreach (var energyLevel in semMeaSettings.EnergyLevels)
                    copiedLevels.Add(SemMeaEnergyLevel.CreateFrom(energyLevel));

                // The old levels are unsubscribed before the swap so that later edits to them no
                // longer reach this instance.
                UnregisterAllLevelsPropertyChanges();

                EnergyLevels = copiedLevels;

                RegisterAllLevelsPropertyChanges();
            }
        }

        public void Clear()
        {
            EnergyLevels = new List<ISemMeaEnergyLevel>();

            MemorizedEnergyLevels = new List<ISemMeaEnergyLevel>();

            // A count of zero makes the rebuild produce an empty list.
            NumberOfEnergyLevels = 0;

            // Defaults can come only from a material. The spacing is scaled by 1e-9 so it matches
            // the depth scale.
            if (Material != null)
            {
                StartingEnergy = Material.GetLandingEnergy(Material.DefaultFirstSliceDepth);
                OpticalSpacing = Material.DefaultSliceThickness * 1e-9;
            }

            ReferenceEnergyIndex = NoEnergyIndex;

            // Called directly because the setters above skip the rebuild when Set returns false.
            ResetTilesEnergyLevels();

            ReferenceNumberOfFrames = 1;
            UseNumberOfFrames = true;
        }

        public void ClearMemory()
        {
            MemorizedEnergyLevels.Clear();
        }

        /// <summary>
        /// Without a material, depths and energies cannot be computed, so the current list stays as
        /// it is.
        /// </summary>
        private void ResetTilesEnergyLevels()
        {
            if (Material == null)
                return;

            UnregisterAllLevelsPropertyChanges();

            // When the old list held a single level, its forced index of 0 is dropped so that a
            // reference is searched for again.
            if (EnergyLevels.Count() == 1)
            {
                ReferenceEnergyIndex = NoEnergyIndex;
            }

            var range = new List<ISemMeaEnergyLevel>();
            for (int energyLevelIndex = 0; energyLevelIndex < NumberOfEnergyLevels; energyLevelIndex++)
            {
                // With a first depth of 5e-8, a spacing of 1e-8 and an index of 2, the depth is
                // 7e-8, and 70 is passed to GetLandingEnergy.
                var opticalDepth = FirstOpticalDepth + energyLevelIndex * OpticalSpacing;

                var nanoOpticalDepth = opticalDepth * 1e9;
                var landingEnergy = Material.GetLandingEnergy(nanoOpticalDepth);

                // The beam current comes from the reference level of the old list, because
                // EnergyLevels has not been replaced yet; without one it falls back to 1e-10.
                ISemMeaEnergyLevel newEnergyLevel = new SemMeaEnergyLevel(opticalDepth, landingEnergy, ReferenceEnergyLevel?.BeamCurrent.RawValue ?? 1e-10);

                // A matching memorized level is reused as the same object, so its edited values
                // survive the rebuild. A new level instead takes ReferenceNumberOfFrames.
                var existingLevel = MemorizedEnergyLevels.FirstOrDefault(x => x.IsSameLevel(newEnergyLevel));

                if (existingLevel != null)
                {
                    newEnergyLevel = existingLevel;
                }
                else
                {
                    newEnergyLevel.NumberOfFrames = ReferenceNumberOfFrames;
                }

                range.Add(newEnergyLevel);
            }

            // The list must be assigned before the check, because the check reads its count.
            EnergyLevels = range;
            CheckReferenceEnergyIndexAndSetDefault();

            RegisterAllLevelsPropertyChanges();

            OnPropertyChanged("EnergyLevels");
            OnPropertyChanged(nameof(NumberOfFramesString));
        }

        /// <summary>
        /// A list with exactly one level always uses index 0.
        /// </summary>
        private void CheckReferenceEnergyIndexAndSetDefault()
        {
            if (EnergyLevels.Count() == 1 && ReferenceEnergyIndex != 0)
            {
                ReferenceEnergyIndex = 0;
                return;
            }

            // When no index is set, the first level with a landing energy of at least 1200 is
            // chosen. For energies 800, 1100 and 1300 that is index 2. If none reaches 1200, the
            // last level is chosen, or -1 when there are no levels.
            if (ReferenceEnergyIndex == NoEnergyIndex)
            {
                var foundIndex = NoEnergyIndex;
                for (int energyLevelIndex = 0; energyLevelIndex < NumberOfEnergyLevels; energyLevelIndex++)
                {
                    var opticalDepth = FirstOpticalDepth + energyLevelIndex * OpticalSpacing;

                    var nanoOpticalDepth = opticalDepth * 1e9;
                    var landingEnergy = Material.GetLandingEnergy(nanoOpticalDepth);

                    if (foundIndex == NoEnergyIndex && landingEnergy >= 1200)
                    {
                        ReferenceEnergyIndex = foundIndex = energyLevelIndex;
                        break;
                    }
                }

                if (foundIndex == NoEnergyIndex)
                {
                    ReferenceEnergyIndex = NumberOfEnergyLevels - 1;
                }
            }
            else
            {
                // Clamps an index left over from a longer list, so 5 becomes 2 with three levels.
                if (ReferenceEnergyIndex >= NumberOfEnergyLevels)
                {
                    ReferenceEnergyIndex = NumberOfEnergyLevels - 1;
                }
            }
        }
    }
}
