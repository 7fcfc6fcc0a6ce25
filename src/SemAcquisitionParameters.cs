/*
 * Holds the settings for one SEM acquisition job. Scalar values are stored through the base class
 * Get and Set calls, and the object owns several child parameter objects and two notifying lists.
 * The constructors and the OnDeserializing callback both run InitializeCollections and then Clear,
 * so every child exists before any reset touches it. AttachEvents then subscribes to the children
 * and to the list items, and their change notifications pass through Params_PropertyChanged, which
 * raises them again on this object. CopyFrom fills this instance from another one and rebuilds
 * both lists with fresh item copies, and Clone is built on CopyFrom.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using AutoFunctionLibrarySem.Infrastructure.Structures;
using Plugin.SEM.Autofunctions;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Model.Project.Material;
using Plugin.SEM.Model.Project.TilesetSettings;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The DataContract attributes let DataContractSerializer handle this type, and IsReference
    /// keeps shared object identity within the graph. KnownType points the serializer at
    /// GetKnownTypes, so it can resolve the concrete types behind the interface-typed members.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType("GetKnownTypes")]
    public class SemAcquisitionParameters : SerializableBase, ISemAcquisitionParameters, ISemAcquisitionParametersNoExtDep
    {
        #region Construction

        /// <summary>
        /// Parameterless construction uses FullTilesetAcquisition as the job type.
        /// </summary>
        public SemAcquisitionParameters()
            : this(JobType.FullTilesetAcquisition)
        {
        }

        public SemAcquisitionParameters(JobType jobType)
        {
            // CurrentJobType is set first, and Clear never resets it, so the job type passed in
            // survives the reset below.
            CurrentJobType = jobType;
            // The children must exist before Clear runs, because the TemplateVacuumMode setter
            // that Clear calls reaches into MeaSettings without a null check.
            InitializeCollections();
            Clear();
            // Events are attached last and only once per instance. A second AttachEvents call
            // would subscribe every handler again and double each forwarded notification.
            AttachEvents();
        }

        #endregion

        #region Static members and methods

        /// <summary>
        /// The KnownType attribute finds this static method by name. It returns the fixed list
        /// below plus the types SerializationHelpers reports for each listed name.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            List<Type> knownTypes = new List<Type>()
            {
                typeof(ImageResolution),
                typeof(AutoFunctionLibrarySem.AutoFunctions.AutoContrastBrightness_GainOffsetMaxContrast.Settings.AutoContrastBrightnessSettings),
                typeof(Detector),
                typeof(ProcessingParameters),
                typeof(Dictionary<AutoFunctionInfo, AutofunctionResult>),
                typeof(BeamType),
                typeof(AcquisitionOrder),
                typeof(RegistrationTransformations),
                typeof(ScanResolution),
                typeof(PositionAlignmentSettings),
                typeof(ReducedAreaLoc),
                typeof(PointD),
                typeof(DoublePair),
                typeof(VsAcquisitionParameters),
                typeof(EarlyTerminationParameters),
                typeof(BeamShiftXYCorrection),
                typeof(Dictionary<Pair<int>, BeamShiftXYCorrection>),
                typeof(SemPlaneInfo),
                typeof(bool[]),
                typeof(Point),
                typeof(Guid?),
                typeof(TileCoord),
                typeof(List<TileCoord>),
                typeof(SelectedTileList),
                typeof(Dictionary<Guid, ISelectedTileList>)
            };

            // Each call appends the types found for one name, and the result is not de-duplicated
            // against the explicit entries above.
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("AutoFunctionLibrarySem"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Common.Metadata.MetadataQuantified"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Rendario.Applications.Perseus.Plugin.SEM.Autofunctions"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Rendario.Applications.Perseus.Plugin.SEM.Model.Project"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Rendario.Applications.Perseus.Plugin.SEM.Interfaces"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Rendario.Applications.Perseus.Plugin.SEM.Infrastructure"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Plugin.SEM.Datastructures"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Common.SAL.Microscope"));
            knownTypes.AddRange(SerializationHelpers.GetAllSerializableTypes("Rendario.Types"));

            return knownTypes;
        }

        #endregion

        #region Properties
        /// <summary>
        /// The scalar properties below read and write through the base class Get and Set, passing
        /// their own property name as the key.
        /// </summary>
        public Dwell DwellTime { get => Get(nameof(DwellTime)); set => Set(value, nameof(DwellTime)); }

        

        public ScanResolution ScanResolution {get => Get(nameof(ScanResolution)); set => Set(value, nameof(ScanResolution));}
        public BeamType BeamType {get => Get(nameof(BeamType)); set => Set(value, nameof(BeamType));}
        public uint LineIntegration {get => Get(nameof(LineIntegration)); set => Set(value, nameof(LineIntegration));}
        public uint ScanInterlacing {get => Get(nameof(ScanInterlacing)); set => Set(value, nameof(ScanInterlacing));}
        public Length Hfw { get => Get(nameof(Hfw)); set => Set (value, nameof(Hfw)); }
        /// <summary>
        /// Clear leaves this value untouched; only the constructor and CopyFrom assign it.
        /// </summary>
        public JobType CurrentJobType {get => Get(nameof(CurrentJobType)); set => Set(value, nameof(CurrentJobType));}
        public AcquisitionType AcquisitionType {get => Get(nameof(AcquisitionType)); set => Set(value, nameof(AcquisitionType));}
        public PointD Tile00Center {get => Get(nameof(Tile00Center)); set => Set(value, nameof(Tile00Center)); }
        public Angle ScanRotationCorrectionOffset {get => Get(nameof(ScanRotationCorrectionOffset)); set => Set(value, nameof(ScanRotationCorrectionOffset));}
        /// <summary>
        /// Clear sets this to 1.0 and ScanRotationCorrectionOffset to null. CopyFrom copies
        /// neither, so a target keeps its own values for both.
        /// </summary>
        public double HfwCorrectionMultiplier {get => Get(nameof(HfwCorrectionMultiplier)); set => Set(value, nameof(HfwCorrectionMultiplier)); }

        double ISemAcquisitionParametersNoExtDep.DwellTime
        {
            // The raw value is taken as seconds, because the setter builds the Dwell in
            // TimeUnit.Seconds. A null DwellTime, which Clear sets, reads as 0.
            get => ((UnitBase<TimeUnit, Dwell>)DwellTime)?.RawValue ?? 0;
            set => DwellTime = new Dwell(value, TimeUnit.Seconds);
        }


        /// <summary>
        /// Assigned in InitializeCollections. AttachEvents subscribes to whichever list instance is
        /// present when it runs.
        /// </summary>
        [DataMember(Order = 2)] public NotifyingList<IAutofunctionDefinition> AutofunctionsDefinitions { get; private set; }
        public IReducedAreaParameters ReducedAreaParameters {get => Get(nameof(ReducedAreaParameters)); set => Set(value, nameof(ReducedAreaParameters));}
        public ISemMeaSettingsCheckable MeaSettings {get => Get(nameof(MeaSettings)); set => Set(value, nameof(MeaSettings));}

        [DataMember] public NotifyingList<ISelectedTileList> AutofunctionSelectedTilesLists { get; private set; }

        /// <summary>
        /// Reads through FocusSettings.FocusStackingData with no null checks, so FocusSettings must
        /// be non-null, as InitializeCollections leaves it.
        /// </summary>
        public bool IsFocusStackEnabled { get { return FocusSettings.FocusStackingData.IsFocusStackEnabled; } }

        /// <summary>
        /// VsAcquisitionParameters and ProcessingParameters are assigned only in
        /// InitializeCollections. Clear and CopyFrom change their contents in place, so the
        /// handlers added by AttachEvents stay attached.
        /// </summary>
        public IVsAcquisitionParameters VsAcquisitionParameters {get => Get(nameof(VsAcquisitionParameters)); private set => Set(value, nameof(VsAcquisitionParameters)); }
        public IProcessingParameters ProcessingParameters {get => Get(nameof(ProcessingParameters)); private set => Set(value, nameof(ProcessingParameters)); }
        public IVersionInfo VersionInfo {get => Get(nameof(VersionInfo)); private set => Set(value, nameof(VersionInfo)); }
        /// <summary>
        /// FocusSettings has a public setter, but AttachEvents hooks only the instance present when
        /// it runs. An object assigned later does not forward its changes.
        /// </summary>
        public IFocusSettings FocusSettings {get => Get(nameof(FocusSettings)); set => Set(value, nameof(FocusSettings)); }
        public bool IsUsedInDebrisAnalysis { get => Get(nameof(IsUsedInDebrisAnalysis)); set => Set(value, nameof(IsUsedInDebrisAnalysis)); }
        public bool IsSelectedForAcquisition { get => Get(nameof(IsSelectedForAcquisition)); set => Set(value, nameof(IsSelectedForAcquisition)); }
        public int OrderInAcquisition { get => Get(nameof(OrderInAcquisition)); set => Set(value, nameof(OrderInAcquisition)); }
        public Guid? MaskSelected { get => Get(nameof(MaskSelected)); set => Set(value, nameof(MaskSelected)); }
        public IEarlyTerminationParameters EarlyTerminationParameters { get => Get(nameof(EarlyTerminationParameters)); set => Set(value, nameof(EarlyTerminationParameters)); } 
        
        public VacuumMode TemplateVacuumMode
        {
            get => Get(nameof(TemplateVacuumMode));
            set
            {
                // The material is looked up from the new vacuum state only when Set returns true.
                // MeaSettings must be non-null at this point.
                if (Set(value, nameof(TemplateVacuumMode)))
                {
                    ((ISemMeaSettingsNoExtDep)MeaSettings).Material = MaterialManager.Get.TryGetMaterialBasedOnVacuumState(value);
                }
            }
        }

        /// <summary>
        /// True only for full tileset jobs with at most one energy level in use. With 0 or 1 levels
        /// it is true, with 2 it is false, and any other job type gives false.
        /// </summary>
        public bool IsMapsTileset => CurrentJobType == JobType.FullTilesetAcquisition && (this as ISemAcquisitionParametersNoExtDep).MeaSettings.NumberOfUsedEnergyLevels <= 1;

        /// <summary>
        /// These explicit implementations return the same child objects through the narrower
        /// NoExtDep interfaces.
        /// </summary>
        IProcessingParameters ISemAcquisitionParametersNoExtDep.ProcessingParameters => ProcessingParameters;
        IVsAcquisitionParametersNoExtDep ISemAcquisitionParametersNoExtDep.VsAcquisitionParameters => VsAcquisitionParameters;
        ISemMeaSettingsCheckableNoExtDep ISemAcquisitionParametersNoExtDep.MeaSettings => MeaSettings;
        INotifyingList<IAutofunctionDefinition> ISemAcquisitionParameters.AutofunctionsDefinitions => AutofunctionsDefinitions;
        INotifyingList<ISelectedTileList> ISemAcquisitionParameters.AutofunctionSelectedTilesLists => AutofunctionSelectedTilesLists;

        #endregion

        #region Methods
        /// <summary>
        /// Resets the scalars to their defaults and empties the children in place. The child
        /// instances, and the subscriptions held on them, are kept.
        /// </summary>
        public void Clear()
        {

            Hfw = null;
            BeamType = Rendario.Common.Metadata.BeamType.Electron;
            DwellTime = null;
            LineIntegration = 1;
            ScanInterlacing = 1;

            HfwCorrectionMultiplier = 1.0;
            ScanRotationCorrectionOffset = null;

            AcquisitionType = AcquisitionType.Straight;
            IsUsedInDebrisAnalysis = false;
            IsSelectedForAcquisition = true;
            OrderInAcquisition = int.MaxValue;
            MaskSelected = null;
            // Besides setting the mode, this assignment writes a material into MeaSettings, and
            // MeaSettings.Clear runs only afterwards, two lines down.
            TemplateVacuumMode = VacuumMode.SemHighVacuum;

            // The null-conditional calls let Clear run even when a child is missing; in the normal
            // flow InitializeCollections has already created all of them.
            FocusSettings?.Clear();
            ((ISemMeaSettingsNoExtDep)MeaSettings)?.Clear();
            (VsAcquisitionParameters as IVsAcquisitionParametersNoExtDep)?.Clear();
            UnregisterEvents(AutofunctionsDefinitions?.ToSafeList());
            AutofunctionsDefinitions?.Clear();
            ReducedAreaParameters?.Clear();
            ProcessingParameters?.Clear();
            UnregisterEvents(AutofunctionSelectedTilesLists?.ToSafeList());
            AutofunctionSelectedTilesLists?.Clear();
        }

        #endregion

        #region Private methods and classes

        /// <summary>
        /// Maps the exact runtime type of a child or list item to the property name under which
        /// Params_PropertyChanged raises its changes again. A sender whose type is not listed,
        /// including a subclass of a listed type, takes the plain forwarding branch.
        /// </summary>
        private static readonly Dictionary<Type, string> nameOfProperty = new Dictionary<Type, string>
             {
                {typeof(AutofunctionDefinition), nameof(AutofunctionsDefinitions)},
                {typeof(ReducedAreaParameters), nameof(ReducedAreaParameters)},
                {typeof(ProcessingParameters), nameof(ProcessingParameters)},
                {typeof(VsAcquisitionParameters), nameof(VsAcquisitionParameters)},
                {typeof(SemMeaSettingsCheckable), nameof(MeaSettings)},
                {typeof(FocusSettings), nameof(FocusSettings)},
                {typeof(SelectedTileList), nameof(AutofunctionSelectedTilesLists)},
                {typeof(EarlyTerminationParameters), nameof(EarlyTerminationParameters)}
             };

        /// <summary>
        /// Creates fresh children and lists without detaching anything. It is called only before
        /// AttachEvents, from the constructor and from OnDeserializing.
        /// </summary>
        private void InitializeCollections()
        {
            AutofunctionsDefinitions = new NotifyingList<IAutofunctionDefinition>();
            ReducedAreaParameters = new ReducedAreaParameters();
            ProcessingParameters = new ProcessingParameters();
            VsAcquisitionParameters = new VsAcquisitionParameters();
            EarlyTerminationParameters = new EarlyTerminationParameters();
            MeaSettings = new SemMeaSettingsCheckable();
            FocusSettings = new TilesetSettings.FocusSettings();
            AutofunctionSelectedTilesLists = new NotifyingList<ISelectedTileList>();

            // New instances start at version 1.1.0; CopyFrom replaces this with the source's
            // numbers.
            VersionInfo = new VersionInfo(1, 1, 0);

        }
           
        /// <summary>
        /// DataContractSerializer does not run constructors, so this callback does the
        /// constructor's setup before any members are read. ApplyDefaultValues runs after Clear, so
        /// its values are not reset by it.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            InitializeCollections();
            Clear();
            ApplyDefaultValues();
        }

        /// <summary>
        /// Events are attached only after all members have been read, so the handlers land on the
        /// final child and list instances.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            AttachEvents();
        }

        private void AttachEvents()
        {
            // There are a lot of events but you have to attach to: all collections, all the SemAcquisitionParameters
            // direct properties, and also all the properties from the SemAcquisitionParameters children that
            // have the same name as a property within this class.
            
            ((INotifyPropertyChanged)ReducedAreaParameters).PropertyChanged += Params_PropertyChanged;
            ((INotifyPropertyChanged)ProcessingParameters).PropertyChanged += Params_PropertyChanged;
            ((INotifyPropertyChanged)VsAcquisitionParameters).PropertyChanged += Params_PropertyChanged;
            ((INotifyPropertyChanged)EarlyTerminationParameters).PropertyChanged += Params_PropertyChanged; 
            ((INotifyPropertyChanged)MeaSettings).PropertyChanged += Params_PropertyChanged; 

            AutofunctionsDefinitions.CollectionChanged += AutofunctionsDefinitions_CollectionChanged;
            AutofunctionSelectedTilesLists.CollectionChanged += AutofunctionSelectedTilesLists_CollectionChanged;
            ((INotifyPropertyChanged)FocusSettings).PropertyChanged += Params_PropertyChanged;

            // Attach to all items in the collections
            RegisterEvents(AutofunctionsDefinitions.ToSafeList());
            RegisterEvents(AutofunctionSelectedTilesLists.ToSafeList());
        }

        /// <summary>
        /// Raises the list's property name first, then adds or removes item subscriptions to match
        /// the change.
        /// </summary>
        private void AutofunctionSelectedTilesLists_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AutofunctionSelectedTilesLists));       
            RegisterOrUnregisterEvents(e);
        }

        private void AutofunctionsDefinitions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(AutofunctionsDefinitions));
            RegisterOrUnregisterEvents(e);          
        }

        /// <summary>
        /// On Reset only NewItems is registered, and for a clear that is normally null, so the
        /// handlers on the items are removed before the lists are cleared.
        /// </summary>
        private void RegisterOrUnregisterEvents(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    RegisterEvents(e.NewItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    UnregisterEvents(e.OldItems);
                    RegisterEvents(e.NewItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    UnregisterEvents(e.OldItems);
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    RegisterEvents(e.NewItems);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Every item must implement INotifyPropertyChanged; otherwise the as cast yields null and
        /// the subscription throws. A null list is skipped.
        /// </summary>
        private void RegisterEvents(System.Collections.IList items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    (item as INotifyPropertyChanged).PropertyChanged += Params_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Removing a handler that was never added has no effect on a .NET event, so an item that
        /// was never watched can pass through here.
        /// </summary>
        private void UnregisterEvents(System.Collections.IList items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    (item as INotifyPropertyChanged).PropertyChanged -= Params_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// For example, a SemMeaSettingsCheckable raising Material produces MeaSettings.Material
        /// and then MeaSettings. An unlisted sender raising Hfw produces Hfw on this object.
        /// </summary>
        private void Params_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // GetType needs a non-null sender.
            var type = sender.GetType();
            if (SemAcquisitionParameters.nameOfProperty.ContainsKey(type))
            {
                // Fire an event for the property named after the subproperty (like a broadcast that goes "Can someone could rebuild Bindings.MeaSetttngs")
                OnPropertyChanged(SemAcquisitionParameters.nameOfProperty[type] + "." + e.PropertyName);
                // For this we just fire the same event as for the child property (to update the UI)
                OnPropertyChanged(SemAcquisitionParameters.nameOfProperty[type]); 
            }
            else
            {
                // Fire an event for the SemAcquisition properties sent by the sub properties.
                OnPropertyChanged(e.PropertyName); 
            } 

        }

        #endregion
        /// <summary>
        /// Returns a new instance with this one's values copied into it.
        /// </summary>
        public ISemAcquisitionParameters Clone()
        {
            // The new instance starts with constructor defaults. Values that CopyFrom does not
            // copy, such as MaskSelected or OrderInAcquisition, keep those defaults in the clone.
            SemAcquisitionParameters clone = new SemAcquisitionParameters();
            clone.CopyFrom(this);
            return clone;
        }
        public void CopyFrom(IAcquisitionParameters iAcquisitionParameters)
        {
            CopyFrom(iAcquisitionParameters, AcquisitionParameterCopyOptions.Default);
        }
        public void CopyFrom(IAcquisitionParameters iAcquisitionParameters, AcquisitionParameterCopyOptions options)
        {
            // Any source that is not a SemAcquisitionParameters is ignored and leaves this
            // instance unchanged.
            if (iAcquisitionParameters is SemAcquisitionParameters acquisitionParametersOther)
            {
                CurrentJobType = acquisitionParametersOther.CurrentJobType;
                BeamType = acquisitionParametersOther.BeamType;
                LineIntegration = acquisitionParametersOther.LineIntegration;
                ScanInterlacing = acquisitionParametersOther.ScanInterlacing;
                AcquisitionType = acquisitionParametersOther.AcquisitionType;
                // Setting TemplateVacuumMode can write a material into MeaSettings before
                // MeaSettings.CopyFrom runs further down.
                TemplateVacuumMode = acquisitionParametersOther.TemplateVacuumMode;
                IsUsedInDebrisAnalysis = acquisitionParametersOther.IsUsedInDebrisAnalysis;
                IsSelectedForAcquisition = acquisitionParametersOther.IsSelectedForAcquisition;
                // ScanResolution is copied only when neither dimension equals the matching
                // ScanResolution.NULL dimension. If either one matches, this instance keeps its
                // own value.
                if (acquisitionParametersOther.ScanResolution.Height != ScanResolution.NULL.Height
                    && acquisitionParametersOther.ScanResolution.Width != ScanResolution.NULL.Width)
                {
                    ScanResolution = acquisitionParametersOther.ScanResolution;
                }

                // A null Hfw or DwellTime in the source, as after Clear, does not erase the value
                // already set here.
                if (acquisitionParametersOther.Hfw != null)
                {
                    Hfw = acquisitionParametersOther.Hfw;
                }

                if (acquisitionParametersOther.DwellTime != null)
                {
                    DwellTime = acquisitionParametersOther.DwellTime;
                }

                // With IgnorePosition set, Tile00Center stays as it was.
                if (!options.IgnorePosition)
                    Tile00Center = acquisitionParametersOther.Tile00Center;
                // The children copy in place, so their subscriptions from AttachEvents stay valid.
                VsAcquisitionParameters?.CopyFrom(acquisitionParametersOther.VsAcquisitionParameters);
                EarlyTerminationParameters?.CopyFrom(acquisitionParametersOther.EarlyTerminationParameters);
                ProcessingParameters?.CopyFrom(acquisitionParametersOther.ProcessingParameters);
                MeaSettings?.CopyFrom(acquisitionParametersOther.MeaSettings);
                // A new VersionInfo is built from the source's numbers instead of sharing the
                // source's object.
                if (VersionInfo != null)
                {
                    VersionInfo = new VersionInfo(acquisitionParametersOther.VersionInfo.Major,
                                                        acquisitionParametersOther.VersionInfo.Minor,
                                                        acquisitionParametersOther.VersionInfo.Revision);
                }
                // The old items lose their handlers before the list is cleared. Each Add below
                // raises an Add notification, which registers the new item and raises
                // AutofunctionsDefinitions again.
                UnregisterEvents(AutofunctionsDefinitions.ToSafeList());
                AutofunctionsDefinitions.Clear();
                foreach (IAutofunctionDefinition autofunction in acquisitionParametersOther.AutofunctionsDefinitions)
                {
                    // Building fresh items means this list never shares definition objects with
                    // the source.
                    var autofunctionLocal = new AutofunctionDefinition();
                    // The selection flags, name and settings are copied; the reduced area is not,
                    // so each copied definition starts without a reduced area guid.
                    autofunctionLocal.CopyFrom(autofunction, alsoReducedAreas: false);
                    AutofunctionsDefinitions.Add(autofunctionLocal);
                }
                // ReducedAreaParameters and FocusSettings are copied in place, so the same child
                // instances are kept.
                ReducedAreaParameters.CopyFrom(acquisitionParametersOther.ReducedAreaParameters);
                FocusSettings.CopyFrom(acquisitionParametersOther.FocusSettings);
                // Cleared and refilled with new copies, like the definitions above.
                UnregisterEvents(AutofunctionSelectedTilesLists.ToSafeList());
                AutofunctionSelectedTilesLists.Clear();
                foreach (var old in acquisitionParametersOther.AutofunctionSelectedTilesLists)
                {
                    var newItem = new SelectedTileList();
                    newItem.CopyFrom(old);
                    AutofunctionSelectedTilesLists.Add(newItem);
                }

            }
        }

        /// <summary>
        /// Only VsAcquisitionParameters and ProcessingParameters take part in this reset; all other
        /// settings stay as they are.
        /// </summary>
        public void ResetAcquisition()
        {
            VsAcquisitionParameters.ResetAcquisition();
            ProcessingParameters.ResetAcquisition();
        }
    }
}
