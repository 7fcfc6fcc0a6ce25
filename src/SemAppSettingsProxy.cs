/*
 * A single shared proxy stands in front of a replaceable ISemAppSettings object. Every getter
 * reads straight from whichever backing object is current, and the two settable booleans write
 * through to it. The static constructor creates the one instance, and its private constructor
 * installs a new SemAppSettings as the first backing object. Assigning BackingObject moves the
 * PropertyChanged subscription from the old object to the new one and then raises a notification
 * for every interface property. The backing object's own change events are raised again with the
 * proxy as sender, so listeners bound to the proxy keep working across swaps.
 */
using Plugin.SEM.Datastructures;
using Plugin.SEM.Interfaces;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Plugin.SEM.Model.Project
{
    public class SemAppSettingsProxy : ISemAppSettings, ISemAppSettingsNoExtDep, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created once by the static constructor and readonly, so Instance returns the same proxy
        /// for the life of the application domain.
        /// </summary>
        private static readonly SemAppSettingsProxy instance;
        /// <summary>
        /// The object that every member forwards to. It is written only through the BackingObject
        /// setter, so subscribing and unsubscribing stay paired.
        /// </summary>
        private ISemAppSettings backingObject;

        /// <summary>
        /// The static constructor runs before the first access to Instance, so Instance never
        /// returns null.
        /// </summary>
        static SemAppSettingsProxy()
        {
            instance = new SemAppSettingsProxy();
        }

        public static SemAppSettingsProxy Instance { get { return instance; } }

        /// <summary>
        /// Private, so Instance is the only way to reach a proxy.
        /// </summary>
        private SemAppSettingsProxy()
        {
            // Assigned through the BackingObject setter, so the first object's changes are
            // forwarded as well.
            this.BackingObject = new SemAppSettings();
        }

        public ISemAppSettings BackingObject
        {
            get { return this.backingObject; }
            set
            {
                // Detaching first means a replaced object's later changes are no longer relayed as
                // if they came from the current settings.
                if (backingObject != null)
                {
                    backingObject.PropertyChanged -= BackingObject_PropertyChanged;
                }

                this.backingObject = value;

                // A null value is stored without a subscription, and the forwarding members below
                // would then throw NullReferenceException when read.
                if (backingObject != null)
                {
                    backingObject.PropertyChanged += BackingObject_PropertyChanged;
                }

                // After the swap every value may differ, so the proxy announces the property
                // itself and then each property of ISemAppSettings and of its base interfaces by
                // name, letting bindings re-read all of them.
                OnPropertyChanged("BackingObject");

                // On an interface type, GetInterfaces returns only the interfaces it inherits, not
                // the type itself, hence the Prepend. GetProperties on an interface lists only the
                // members it declares, so each level is walked separately.
                foreach (var type in typeof(ISemAppSettings).GetInterfaces().Prepend(typeof(ISemAppSettings)))
                {
                    foreach (var pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    {
                        OnPropertyChanged(pi.Name);
                    }
                }
            }
        }

        /// <summary>
        /// The sender is replaced by the proxy, but the property name passes through unchanged, so
        /// a binding to proxy.Stage sees a change that the backing object reports for "Stage".
        /// </summary>
        private void BackingObject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Getters cache nothing, so each read goes to the object current at that moment. A
        /// sub-settings object fetched before a swap still belongs to the old backing object.
        /// </summary>
        public IAcquisitionSettings Acquisition
        {
            get
            {
                return this.BackingObject.Acquisition;
            }
        }

        public bool CreateHtmlReport
        {
            get
            {
                return this.BackingObject.CreateHtmlReport;
            }
        }

        public IDebrisAnalysisSettings DebrisAnalysis
        {
            get
            {
                return this.BackingObject.DebrisAnalysis;
            }
        }

        public IImageAnalysisSettings ImageAnalysis
        {
            get
            {
                return this.BackingObject.ImageAnalysis;
            }
        }

        public IAligningSettings AligningSettings
        {
            get
            {
                return this.BackingObject.AligningSettings;
            }
        }

        public double DefaultBlackTailPercent
        {
            get
            {
                return this.BackingObject.DefaultBlackTailPercent;
            }
        }

        public double DefaultWhiteTailPercent
        {
            get
            {
                return this.BackingObject.DefaultWhiteTailPercent;
            }
        }

        public bool AFLib_SaveDiagnosticsImages
        {
            get
            {
                return this.BackingObject.AFLib_SaveDiagnosticsImages;
            }
        }

        public IEmailNotificationSettings EmailNotification
        {
            get
            {
                return this.BackingObject.EmailNotification;
            }
        }

        public IInstrumentSettings Instrument
        {
            get
            {
                return this.BackingObject.Instrument;
            }
        }

        public ObservableCollection<ISemAcquisitionParameters> PreviewSettings
        {
            get
            {
                return this.BackingObject.PreviewSettings;
            }
        }

        public IProcessingSettings Processing
        {
            get
            {
                return this.BackingObject.Processing;
            }
        }

        public ISlicerSettings Slicer
        {
            get
            {
                return this.BackingObject.Slicer;
            }
        }

        public IStabilizationSettings Stabilization
        {
            get
            {
                return this.BackingObject.Stabilization;
            }
        }

        public IStageSettings Stage
        {
            get
            {
                return this.BackingObject.Stage;
            }
        }

        public IXtuiSettings XtuiSettings
        {
            get
            {
                return this.BackingObject.XtuiSettings;
            }
        }

        public ITemplatesSettings TemplatesSettings
        {
            get
            {
                return this.BackingObject.TemplatesSettings;
            }
        }

        public double DefaultScanRotation_deg
        {
            get
            {
                return this.BackingObject.DefaultScanRotation_deg;
            }
        }

        public IVersionInfo VersionInfo
        {
            get
            {
                return this.BackingObject.VersionInfo;
            }
        }

        /// <summary>
        /// This setter raises nothing itself. Any notification comes only from the backing object
        /// raising PropertyChanged, which BackingObject_PropertyChanged relays.
        /// </summary>
        public bool ShowAdvancedSettings
        {
            get
            {
                return this.BackingObject.ShowAdvancedSettings;
            }
            set
            {
                this.BackingObject.ShowAdvancedSettings = value;
            }
        }

        public bool PreferScanRotationForCreate
        {
            get
            {
                return this.BackingObject.PreferScanRotationForCreate;
            }
            set
            {
                this.BackingObject.PreferScanRotationForCreate = value;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional call does nothing. That is the case during the
        /// constructor's first assignment, before anyone can hold the instance.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
