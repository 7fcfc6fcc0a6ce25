/*
 * Keeps a collection of preview acquisition parameters per beam type and turns changes inside it
 * into property-change notifications on the settings object. After both construction and
 * deserialization, the collection exists, its handlers are hooked, and it is topped up to hold at
 * least one backscatter entry and one secondary-electron entry. AttachEvents subscribes to the
 * collection and to each item's PropertyChanged. Later adds, replacements and removals keep those
 * item subscriptions in step through the collection handler. Item changes are reported under a
 * fixed name looked up by the sender's type, so a change in a preview item arrives as
 * "PreviewSettings".
 */
using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    #region SEMAppSettings sub-class
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType(typeof(List<string>))]
    [KnownType(typeof(List<double>))]
    [KnownType(typeof(SemAcquisitionParameters))]
    public class SemAppSettings : SemAppSettingsNoExtDep, ISemAppSettings
    {
        /// <summary>
        /// The defaults are added before AttachEvents, so the collection handler sees no Add for
        /// them. AttachEvents instead hooks them while walking the existing items, and no
        /// PreviewSettings notification is raised during construction.
        /// </summary>
        public SemAppSettings()
        {
            SetDefaultValues();
            EnsurePreviewSettingsExist();
            AttachEvents();
        }

        #region Properties

        #region Collections
        /// <summary>
        /// DataContractSerializer can still replace this instance through the private setter with
        /// the deserialized collection, which is why handlers are attached only in OnDeserialized.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public ObservableCollection<ISemAcquisitionParameters> PreviewSettings { get; private set; }
        #endregion

        #endregion

        #region Serialization
        /// <summary>
        /// The constructor does not run under DataContractSerializer, so an empty collection is
        /// created here to make sure one exists even when the stream lacks this member.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            SetDefaultValues();
            ApplyDefaultValues();
        }

        /// <summary>
        /// The order is reversed from the constructor: events are attached first, so any default
        /// entry added afterwards passes through PreviewSettings_CollectionChanged, gets its
        /// handler there and raises a PreviewSettings change.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            AttachEvents();
            EnsurePreviewSettingsExist();
        }
        #endregion

        #region Helper methods

        private void SetDefaultValues()
        {
            PreviewSettings = new ObservableCollection<ISemAcquisitionParameters>();
        }

        /// <summary>
        /// Every item must be a SemAcquisitionParameters, because the foreach casts each one to
        /// that type. This runs once per instance on either path, and a second call would subscribe
        /// every handler again.
        /// </summary>
        private void AttachEvents()
        {
            PreviewSettings.CollectionChanged += PreviewSettings_CollectionChanged;

            foreach (SemAcquisitionParameters item in PreviewSettings)
            {
                item.PropertyChanged += Settings_PropertyChanged;
            }
        }

        private void EnsurePreviewSettingsExist()
        {
            // Only the presence of an entry per beam type is checked, and duplicates are left as
            // they are. For example, a stored list holding just a SECONDARYELECTRONS entry gains
            // one BACKSCATTER entry at 1024 by 884 with a 500 ns dwell, appended after it.
            var backscatterPreviewSettings = PreviewSettings.FirstOrDefault(x => x.BeamType == Rendario.Common.Metadata.BeamType.BACKSCATTER);
            if (backscatterPreviewSettings == null)
            {
                var item = new SemAcquisitionParameters
                {
                    BeamType = Rendario.Common.Metadata.BeamType.BACKSCATTER,
                    ScanResolution = new Rendario.Applications.SAL.ScanResolution(1024, 884),
                    DwellTime = new Rendario.Types.Dwell(500, Rendario.Types.TimeUnit.NanoSeconds)
                };

                PreviewSettings.Add(item);
            }

            // This is the same check for secondary electrons, with the same resolution and dwell
            // time as the backscatter default.
            var sedPreviewSettings = PreviewSettings.FirstOrDefault(x => x.BeamType == Rendario.Common.Metadata.BeamType.SECONDARYELECTRONS);
            if (sedPreviewSettings == null)
            {
                var item = new SemAcquisitionParameters
                {
                    BeamType = Rendario.Common.Metadata.BeamType.SECONDARYELECTRONS,
                    ScanResolution = new Rendario.Applications.SAL.ScanResolution(1024, 884),
                    DwellTime = new Rendario.Types.Dwell(500, Rendario.Types.TimeUnit.NanoSeconds)
                };

                PreviewSettings.Add(item);
            }
        }

        private void PreviewSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // This is raised for every action, including Move and Reset, before the item
            // subscriptions are adjusted.
            OnPropertyChanged("PreviewSettings");

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // A replaced item is unhooked like a removed one.
                    foreach (var item in e.OldItems ?? new object[0])
                        (item as SemAcquisitionParameters).PropertyChanged -= Settings_PropertyChanged;
                    // NewItems is set for both Add and Replace. Each new item is expected to be a
                    // SemAcquisitionParameters, since the as-cast result is used directly.
                    foreach (var item in e.NewItems)
                        (item as SemAcquisitionParameters).PropertyChanged += Settings_PropertyChanged;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                        (item as SemAcquisitionParameters).PropertyChanged -= Settings_PropertyChanged;
                    break;
                // Move keeps the same items, so their subscriptions need no change.
                default:
                    break;
            }
        }

        /// <summary>
        /// Lookup uses the sender's exact runtime type, so a subclass of a listed type finds no
        /// entry and falls back to the raw property name.
        /// </summary>
        private static readonly Dictionary<Type, string> nameOfProperty = new Dictionary<Type, string>
        {
            #region mappings
            {typeof (InstrumentSettings), "Instrument"},
            {typeof (StageSettings), "Stage"},
            {typeof (SlicerSettings), "Slicer"},
            {typeof (StabilizationSettings), "Stabilization"},
            {typeof (AcquisitionSettings), "Acquisition"},
            {typeof (ProcessingSettings), "Processing"},
            {typeof (EmailNotificationSettings), "EmailNotification"},
            {typeof(SemAcquisitionParameters), "PreviewSettings"},
            {typeof (DebrisAnalysisSettings), "DebrisAnalysis"},
            {typeof (ImageAnalysisSettings), "ImageAnalysis"},
            {typeof (XtuiSettings), "XtuiSettings"},
            {typeof (TemplatesSettings), "TemplatesSettings"}
            #endregion
        };

        /// <summary>
        /// A change in any mapped type is reported under its owning property name rather than the
        /// changed member. For example, DwellTime changing on a preview item raises
        /// "PreviewSettings". Senders of unlisted types pass their own PropertyName through
        /// unchanged.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var type = sender.GetType();
            if (nameOfProperty.ContainsKey(type))
            {
                OnPropertyChanged(nameOfProperty[type]);//Send concrete name
            }
            else
            {
                OnPropertyChanged(e.PropertyName);//Send changes on the concrete name
            }
        }
        #endregion
    }
    #endregion
}
