using CommonSemAPI;
using Rendario.Types;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Implementation;
using Plugin.SEM.Infrastructure;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project.TilesetSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Plugin.SEM.Model.Project
{
    #region SemMeaSettingsCheckable

    /// <summary>
    /// MeaSettings is a collection of parameters used to setup and execute an acquisition.
    /// Created by the user, they can be saved for reuse with similar projects.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SemMeaSettingsCheckable : SerializableBase, ISemMeaSettingsCheckable
    {
        /// <summary>
        /// Collections must exist before Clear and AttachEvents, since both read localMeaSettings;
        /// AttachEvents subscribes to the instance created here.
        /// </summary>
        public SemMeaSettingsCheckable()
        {
            InitializeCollections();
            Clear();
            AttachEvents();
        }

        ISemMeaSettings localMeaSettings
        {
            get { return Get(); }
            set { Set(value); }
        }

        /// <summary>
        /// This is the proxy that accesses either the localMeaSettings or the
        /// MeaSettings for the Tileset to which we point.
        /// </summary>
        ISemMeaSettings MeaSettings
        {
            get
            {
                // Custom means ReferencedTileLayerGuid is Guid.Empty. Otherwise the referenced
                // layer's settings are used, falling back to the local ones when that layer or its
                // MeaSettings cannot be found.
                if (IsCustom)
                {
                    return localMeaSettings;
                }
                else
                {
                    // Use the settings from the other TileLayer.
                    ISemAcquisitionParameters semParameters = GetOtherTilesetParameters(ReferencedTileLayerGuid);
                    if (semParameters?.MeaSettings != null) return semParameters.MeaSettings;
                    else return localMeaSettings;
                }
            }
            set
            {
                // Assignment is ignored while following another layer, so a referenced layer's
                // settings are never replaced from here.
                if (IsCustom)
                {
                    localMeaSettings = value;
                    OnPropertyChanged("MeaSettings");
                }
            }
        }
        public string NumberOfFramesString { get { return TilesetHelpers.GenerateNumberOfFramesStringFromEnergyLevels(this.UsedEnergyLevels); } }

        public int ReferenceNumberOfFrames
        {
            get
            {
                return MeaSettings.ReferenceNumberOfFrames;
            }
            set
            {
                // Setters guarded by IsCustom write nothing while referencing another layer,
                // because MeaSettings would then be the other layer's object.
                if (IsCustom) MeaSettings.ReferenceNumberOfFrames = value;
            }
        }

        public bool UseNumberOfFrames
        {
            get { return MeaSettings.UseNumberOfFrames; }
            set { if (IsCustom) MeaSettings.UseNumberOfFrames = value; }
        }

        /// <summary>
        /// This is the index of used energies that tells which energies the tiling acquisition should actually use.
        /// </summary>
        bool[] LocalUsedEnergies { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// This is the list of energies that come from the other TileDataLayer.
        /// When we use some other tile dataLayer, we will keep the used
        /// energy information there.
        /// </summary>
        bool[] OtherUsedEnergies { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// Regardless which source we are using to get the used Energies from, 
        /// we can use this property to return the energy list in an 
        /// abstracted way.
        /// </summary>
        public ReadOnlyCollection<bool> UsedEnergyPositions
        {
            get { return new ReadOnlyCollection<bool>(GetCorrectUsedEnergiesArray()); }
        }

        /// <summary>
        /// The ReferencedGuid can point reference either the settings in another
        /// tileDataLayer or it can be 0 and reference a local SemMeaSettings.
        /// </summary>
        public Guid ReferencedTileLayerGuid
        {
            get
            {
                return Get();
            }
            private set
            {
                // Notifications fire only when Set reports a change, so assigning the same Guid
                // raises nothing.
                if (Set(value))
                {
                    OnPropertyChanged("IsCustom");
                    // We need to notify when the used energies have changed as well
                    // the numberom of selected energies is different and the 
                    // reference level might have changed.
                    NotifyChangesOfUsedEnergies();
                }
            }
        }

        public bool IsCustom
        {
            get
            {
                return this.ReferencedTileLayerGuid == Guid.Empty;
            }
        }

        public bool ApplyAlignments
        {
            get
            {
                return Get();
            }
            set
            {
                Set(value);
            }
        }

        System.Collections.Generic.IEnumerable<ISemMeaEnergyLevelNoExtDep> ISemMeaSettingsCheckableNoExtDep.UsedEnergyLevels { get { return UsedEnergyLevels.Cast<ISemMeaEnergyLevelNoExtDep>(); } }

        System.Collections.Generic.IEnumerable<ISemMeaEnergyLevelNoExtDep> ISemMeaSettingsNoExtDep.EnergyLevels { get { return EnergyLevels.Cast<ISemMeaEnergyLevelNoExtDep>(); } }

        /// <summary>
        /// Compares the given semMeasettings and makes and exact copy.
        /// </summary>
        /// <param name="semMeasettings"></param>
        /// <remarks>Should be used only from the GUI of the alignment manager where we know
        /// that we are copying complete MeaSettings.</remarks>
        public void CopyFrom(ISemMeaSettingsCheckable semMeasettings)
        {
            var converted = semMeasettings as SemMeaSettingsCheckable;

            if (converted != null)
            {
                // The local settings receive the source's resolved MeaSettings, which may be the
                // ones of the layer the source references.
                if (localMeaSettings != null)
                {
                    localMeaSettings.CopyFrom(converted.MeaSettings);
                }

                // Arrays are copied element by element, so later flag changes on either object do
                // not affect the other. A null source array leaves the current one in place.
                if (converted.LocalUsedEnergies != null)
                    LocalUsedEnergies = CreateAndCopyFromArray(converted.LocalUsedEnergies);

                if (converted.OtherUsedEnergies != null)
                {
                    OtherUsedEnergies = CreateAndCopyFromArray(converted.OtherUsedEnergies);
                }

                // Assigned last so the change notifications see the copied flags.
                ReferencedTileLayerGuid = converted.ReferencedTileLayerGuid;
            }
        }

        public void CopyFrom(ISemMeaSettings semMeaSettings)
        {
            // A checkable source takes the full copy path. A plain settings source goes into
            // whichever settings MeaSettings resolves to.
            var converted = semMeaSettings as ISemMeaSettingsCheckable;
            if (converted != null)
            {
                CopyFrom(converted);
            }
            else
            {
                this.MeaSettings.CopyFrom(semMeaSettings);
            }
        }

        #region IMeaSettings

        public IEnumerable<ISemMeaEnergyLevel> EnergyLevels { get { return MeaSettings.EnergyLevels; } }

        public IEnumerable<ISemMeaEnergyLevel> UsedEnergyLevels
        {
            get
            {
                // Zip stops at the shorter sequence, so levels without a flag are dropped.
                // GetCorrectUsedEnergiesArray normally resizes the flags to the level count first.
                // A new list is returned so callers cannot alter the flag arrays through it.
                // We must be sure not to sent this backwards to the Settings.
                return MeaSettings.EnergyLevels.Zip(UsedEnergyPositions, (level, flag) => new { level, flag }).Where(x => x.flag).Select(x => x.level).ToList();
            }
        }

        /// <summary>
        /// Returns the reference energy level for the
        /// </summary>
        public ISemMeaEnergyLevel ReferenceEnergyLevel
        {
            get { return MeaSettings.ReferenceEnergyLevel; }
        }

        public int ReferenceEnergyIndex
        {
            get { return MeaSettings.ReferenceEnergyIndex; }
            set { if (IsCustom) MeaSettings.ReferenceEnergyIndex = value; }
        }
        public double StartingEnergy
        {
            get
            {
                return MeaSettings.StartingEnergy;
            }
            set
            {
                if (IsCustom) MeaSettings.StartingEnergy = value;
            }
        }

        public int NumberOfEnergyLevels
        {
            get
            {
                return MeaSettings.NumberOfEnergyLevels;
            }
            set
            {
                if (IsCustom) MeaSettings.NumberOfEnergyLevels = value;
            }
        }

        public int NumberOfUsedEnergyLevels
        {
            get { return this.UsedEnergyPositions.Where(x => x == true).Count(); }
        }

        public int UsedEnergiesReferenceEnergyIndex
        {
            get
            {
                // Returns -1 when the reference level is not among the used levels.
                return this.UsedEnergyLevels.ToList().IndexOf(this.ReferenceEnergyLevel);
            }
        }

        public double OpticalSpacing
        {
            get
            {
                return MeaSettings.OpticalSpacing;
            }
            set
            {
                if (IsCustom) MeaSettings.OpticalSpacing = value;
            }
        }

        public IMaterial Material
        {
            get
            {
                return MeaSettings.Material;
            }
            set
            {
                // Always writes the local settings, even while another layer is referenced.
                localMeaSettings.Material = value;
            }
        }

        ISemMeaEnergyLevelNoExtDep ISemMeaSettingsNoExtDep.ReferenceEnergyLevel => ReferenceEnergyLevel;

        #endregion

        bool[] GetCorrectUsedEnergiesArray()
        {
            // Getting the used energies can switch this object back to custom when the referenced
            // layer no longer resolves. That raises property changes as a side effect of a read.
            if (!IsCustom || ReferencedTileLayerGuid != Guid.Empty) // Indication that MeaSettings came from a Micro Acquisition tool.
            {
                // If a reference to another tileset exists, make sure it exists.
                // Otherwise, switch MeaSettings to local custom ones.
                if (GetOtherTilesetParameters(ReferencedTileLayerGuid) == null)
                {
                    SwitchMeaSettingsToCustom();
                }
            }

            if (IsCustom)
            {
                // Use the local ones.
                // Correct the number of used energies.
                EventuallyFixSizeOfLocalUsedEnergies();

                // Use the local ones.
                return LocalUsedEnergies;
            }
            else
            {
                EventuallyFixSizeOfOtherUsedEnergies();

                // Use the one from the other TileLayer
                return OtherUsedEnergies;
            }
        }

        private void EventuallyFixSizeOfLocalUsedEnergies()
        {
            // When the length differs from the level count, the array is recreated with every
            // level switched on, and earlier selections are lost. Example: 3 flags against 5
            // levels gives 5 true flags.
            if (this.LocalUsedEnergies == null || localMeaSettings.NumberOfEnergyLevels != LocalUsedEnergies.Length)
            {
                LocalUsedEnergies = CreateAndInitializeArray(localMeaSettings.NumberOfEnergyLevels, true);
            }
        }

        private void EventuallyFixSizeOfOtherUsedEnergies()
        {
            var otherSettings = GetOtherTilesetParameters(this.ReferencedTileLayerGuid)?.MeaSettings;

            // When the referenced layer cannot be resolved, the existing array is kept unchanged.
            if (otherSettings != null && otherSettings.NumberOfEnergyLevels != this.OtherUsedEnergies.Length)
            {
                OtherUsedEnergies = CreateAndInitializeArray(otherSettings.NumberOfEnergyLevels, true);
            }
        }

        public void SetMeaEnergyUseFlag(int index, bool value)
        {
            // The returned array is the stored one, so writing into it changes the selection
            // directly. The index must be within its length or the write throws.
            var usedEnergies = GetCorrectUsedEnergiesArray();

            // Last energy must never be deactivated. 
            // Tiling does not work with selected energies at all
            if (value == false && !usedEnergies.Where((used, i) => used && i != index).Any()) return;

            usedEnergies[index] = value;

            NotifyChangesOfUsedEnergies();
        }

        private void NotifyChangesOfUsedEnergies()
        {
            OnPropertyChanged("NumberOfUsedEnergyLevels");
            OnPropertyChanged("UsedEnergyPositions");
            OnPropertyChanged("UsedEnergyLevels");
            OnPropertyChanged("OtherUsedEnergies");
            OnPropertyChanged("LocalUsedEnergies");
        }

        /// <summary>
        /// One can only switch to our own or to other TileData Layers in the acquisition sequence.
        /// </summary>
        /// <param name="other"></param>
        public void SwitchMeaSettingsToUseOtherTileLayer(Guid other)
        {
            // Load the settings of the other tile layer and copy them to the other. 
            var otherSettings = GetOtherTilesetParameters(other);
            // Following another layer starts with all of its levels selected. Its own selection is
            // not copied. otherSettings must resolve, otherwise this line throws.
            OtherUsedEnergies = CreateAndInitializeArray(otherSettings.MeaSettings.NumberOfEnergyLevels, true);

            // This is the last thing we should do. It changes the behavior of the UI. 
            ReferencedTileLayerGuid = other;
            // This repeats the notification that the Guid setter raises on a change. It is still
            // needed when the Guid is unchanged, because the flags were replaced anyway.
            NotifyChangesOfUsedEnergies();
        }

        private bool[] CreateAndInitializeArray(int numElements, bool value)
        {
            bool[] result = new bool[numElements];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = value;
            }
            return result;
        }

        private bool[] CreateAndCopyFromArray(bool[] otherarray)
        {
            bool[] result = new bool[otherarray.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = otherarray[i];
            }
            return result;
        }

        public void SwitchMeaSettingsToCustom()
        {
            ReferencedTileLayerGuid = Guid.Empty;
        }

        ISemAcquisitionParameters GetOtherTilesetParameters(Guid guid)
        {
            // Lookups go through the project helper on every call, so the result follows the
            // project's current state.
            var helper = SemProjectHelperAccess.Get();
            var layer = helper.FindTilelayer(guid);
            return helper.GetTilesetParameters(layer);
        }

        #region IEditableObjectSupport

        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            // The data contract serializer skips constructors. Rebuilding the defaults here gives
            // members missing from the stream a sane value.
            InitializeCollections();
            Clear();
            ApplyDefaultValues();
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Subscribes to the local settings as they were after deserialization. If
            // localMeaSettings is replaced later, the new instance is not subscribed.
            AttachEvents();
        }

        private void AttachEvents()
        {
            localMeaSettings.PropertyChanged += Params_PropertyChanged;
        }

        private void Params_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names from the inner settings are forwarded unchanged.
            OnPropertyChanged(e.PropertyName);
        }

        #endregion IEditableObjectSupport

        /// <summary>
        /// Clears the object to its default values.
        /// </summary>
        public void Clear()
        {
            if (localMeaSettings != null)
            {
                localMeaSettings.Clear();
            }

            // Switches back to custom, which raises change notifications. Both flag arrays then
            // start empty and are resized on first use.
            ReferencedTileLayerGuid = Guid.Empty;
            ApplyAlignments = true;
            LocalUsedEnergies = CreateAndInitializeArray(0, true);
            OtherUsedEnergies = CreateAndInitializeArray(0, true);
        }

        private void InitializeCollections()
        {
            localMeaSettings = new SemMeaSettings();
            ReferencedTileLayerGuid = Guid.Empty;
            // Local flags start sized to the default level count with every level selected.
            LocalUsedEnergies = CreateAndInitializeArray(localMeaSettings.NumberOfEnergyLevels, true);
            OtherUsedEnergies = CreateAndInitializeArray(0, true);
        }

        public void PropagateBeamCurrentToEnergyStack(double beamCurrent)
        {
            // Beam current is applied only to the local stack. A referenced layer's levels are
            // left untouched.
            if (!this.IsCustom)
            {
                // We should never get there
                return;
            }

            foreach (var energy in localMeaSettings.EnergyLevels)
            {
                energy.BeamCurrent.RawValue = beamCurrent;
            }

            OnPropertyChanged("BeamCurrent");
        }

        public bool SomeOpticalSettingHasValues()
        {
            // Only local levels are inspected, whatever IsCustom is.
            bool someHasValue = false;

            foreach (var energy in localMeaSettings.EnergyLevels)
            {
                if (energy.OpticalSettingsHasValues())
                {
                    someHasValue = true;
                    break;
                }
            }

            return someHasValue;
        }

        public void ClearMemory()
        {
            // Clears whichever settings MeaSettings currently resolves to, possibly those of
            // another layer.
            MeaSettings.ClearMemory();
        }
    }

    #endregion SemMeaSettingsCheckable
}
