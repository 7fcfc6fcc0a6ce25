/*
 * Holds the application settings, both as plain values read and written by name through Get and
 * Set and as one sub-settings object per area, and re-raises changes inside those sub-objects as
 * changes of this object. Construction first runs SetDefaultValues, which fills every value and
 * creates fresh sub-objects, and then AttachEvents, which subscribes Settings_PropertyChanged to
 * them. Deserialization splits the same two steps: defaults come from OnDeserializing before the
 * stream's values are read, and subscriptions come from OnDeserialized after them.
 * Settings_PropertyChanged uses the nameOfProperty map to turn a sub-object's change into a change
 * of the property that holds it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;

using Plugin.SEM.Interfaces;
using Plugin.SEM.Infrastructure.Shared;
using System.Windows;
using Rendario.Types;


namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// The KnownType entries let the data contract serializer accept these runtime types where a
    /// member's declared type is more general.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType(typeof(List<string>))]
    [KnownType(typeof(List<double>))]
    [KnownType(typeof(SemAcquisitionParameters))]
    public class SemAppSettingsNoExtDep : SerializableBase, ISemAppSettingsNoExtDep, INotifyPropertyChanged
    {

        /// <summary>
        /// Defaults must come before AttachEvents, because the sub-objects it subscribes to are
        /// only created in SetDefaultValues.
        /// </summary>
        public SemAppSettingsNoExtDep()
        {
            SetDefaultValues();
            this.AttachEvents();
        }

        /// <summary>
        /// Maps each concrete sub-settings type to the name of the property that holds it here.
        /// VersionInfo has no entry.
        /// </summary>
        static readonly Dictionary<Type, String> nameOfProperty = new Dictionary<Type, string>()
        {
            {typeof(InstrumentSettings), "Instrument"},
            {typeof(StageSettings), "Stage"},
            {typeof(SlicerSettings), "Slicer"},
            {typeof(StabilizationSettings), "Stabilization"},
            {typeof(AcquisitionSettings), "Acquisition"},
            {typeof(ProcessingSettings), "Processing"},
            {typeof(EmailNotificationSettings), "EmailNotification"},
            {typeof(DebrisAnalysisSettings), "DebrisAnalysis"},
            {typeof(ImageAnalysisSettings), "ImageAnalysis"},
            {typeof(AligningSettings), "AligningSettings"},
            {typeof(XtuiSettings), "XtuiSettings"},
            {typeof(TemplatesSettings), "TemplatesSettings" }
        };



        public bool ShowAdvancedSettings {
            get { return Get("ShowAdvancedSettings"); }
            set { Set(value, "ShowAdvancedSettings"); }
        }

        /// <summary>
        /// The sub-settings setters are private, and inside this class only SetDefaultValues
        /// assigns them. An object assigned after AttachEvents has run is not subscribed unless the
        /// handler is added to it as well.
        /// </summary>
        public IInstrumentSettings Instrument {
            get { return Get("Instrument"); }
            private set { Set(value, "Instrument"); }
        }

        public IStageSettings Stage {
            get { return Get("Stage"); }
            private set { Set(value, "Stage"); }
        }

        public ISlicerSettings Slicer {
            get { return Get("Slicer"); }
            private set { Set(value, "Slicer"); }
        }

        public IStabilizationSettings Stabilization {
            get { return Get("Stabilization"); }
            private set { Set(value, "Stabilization"); }
        }

        public IAcquisitionSettings Acquisition {
            get { return Get("Acquisition"); }
            private set { Set(value, "Acquisition"); }
        }


        public IDebrisAnalysisSettings DebrisAnalysis {
            get { return Get("DebrisAnalysis"); }
            private set { Set(value, "DebrisAnalysis"); }
        }

        public IImageAnalysisSettings ImageAnalysis {
            get { return Get("ImageAnalysis"); }
            private set { Set(value, "ImageAnalysis"); }
        }

        public IAligningSettings AligningSettings {
            get { return Get("AligningSettings"); }
            private set { Set(value, "AligningSettings"); }
        }

        public IProcessingSettings Processing {
            get { return Get("Processing"); }
            private set { Set(value, "Processing"); }
        }

        public IEmailNotificationSettings EmailNotification {
            get { return Get("EmailNotification"); }
            private set { Set(value, "EmailNotification"); }
        }

        public ITemplatesSettings TemplatesSettings {
            get { return Get("TemplatesSettings"); }
            private set { Set(value, "TemplatesSettings"); }
        }



        public IXtuiSettings XtuiSettings {
            get { return Get("XtuiSettings"); }
            private set { Set(value, "XtuiSettings"); }
        }

        /// <summary>
        /// VersionInfo is created in SetDefaultValues but is neither subscribed in AttachEvents nor
        /// listed in nameOfProperty, so changes inside it are not re-raised here.
        /// </summary>
        public IVersionInfo VersionInfo {
            get { return Get("VersionInfo"); }
            private set { Set(value, "VersionInfo"); }
        }

        public bool CreateHtmlReport {
            get { return Get("CreateHtmlReport"); }
            set { Set(value, "CreateHtmlReport"); }
        }

        public double DefaultWhiteTailPercent
        {
            get { return Get("DefaultWhiteTailPercent"); }
            set { Set(value, "DefaultWhiteTailPercent"); }
        }

        public double DefaultBlackTailPercent
        {
            get { return Get("DefaultBlackTailPercent"); }
            set { Set(value, "DefaultBlackTailPercent"); }
        }

        // default scan rotation
        public bool PreferScanRotationForCreate
        {
            get { return Get("PreferScanRotationForCreate"); }
            set { Set(value, "PreferScanRotationForCreate"); }
        }

        public double DefaultScanRotation_deg
        {
            get { return Get("DefaultScanRotation_deg"); }
            set { Set(value, "DefaultScanRotation_deg"); }
        }

        // AFlib: save diagnostics images, default
        public bool AFLib_SaveDiagnosticsImages
        {
            get { return Get("AFLib_SaveDiagnosticsImages"); }
            set { Set(value, "AFLib_SaveDiagnosticsImages"); }
        }




        #region Deserialization and OnPropertyChanged listeners

        /// <summary>
        /// The serializer does not run the constructor, so the defaults are set here, before the
        /// stored values are read, and any value the stream does not carry keeps its default.
        /// ApplyDefaultValues runs after SetDefaultValues.
        /// </summary>
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            this.SetDefaultValues();

            ApplyDefaultValues();
        }

        /// <summary>
        /// Subscribing only after the stream has been read puts the handlers on the sub-objects the
        /// properties finally hold, not on the ones SetDefaultValues created if the stream replaced
        /// them.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            this.AttachEvents();
        }


        /// <summary>
        /// Each call creates new sub-objects and drops the earlier ones together with any
        /// subscriptions on them, so AttachEvents has to follow it.
        /// </summary>
        void SetDefaultValues()
        {
            this.ShowAdvancedSettings = false;

            this.CreateHtmlReport = true;

            this.DefaultWhiteTailPercent = 3.0;
            this.DefaultBlackTailPercent = 3.0;

            this.PreferScanRotationForCreate = true;
            this.DefaultScanRotation_deg = 137.0;

            this.AFLib_SaveDiagnosticsImages = false;


            Instrument = new InstrumentSettings();
            Stage = new StageSettings();
            Slicer = new SlicerSettings();
            Stabilization = new StabilizationSettings();
            Acquisition = new AcquisitionSettings();
            DebrisAnalysis = new DebrisAnalysisSettings();
            ImageAnalysis = new ImageAnalysisSettings();
            AligningSettings = new AligningSettings();
            XtuiSettings = new XtuiSettings();
            Processing = new ProcessingSettings();
            EmailNotification = new EmailNotificationSettings();
            TemplatesSettings = new TemplatesSettings();
            VersionInfo = new VersionInfo(1, 0, 0);
            
        }

        /// <summary>
        /// Each sub-object must implement INotifyPropertyChanged, or its cast throws
        /// InvalidCastException. Calling this twice on the same objects subscribes the handler
        /// twice, and each inner change is then re-raised twice.
        /// </summary>
        void AttachEvents()
        {
            ((INotifyPropertyChanged)Instrument).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)Stage).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)Slicer).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)Stabilization).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)Acquisition).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)DebrisAnalysis).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)ImageAnalysis).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)AligningSettings).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)Processing).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)EmailNotification).PropertyChanged += Settings_PropertyChanged;
            ((INotifyPropertyChanged)XtuiSettings).PropertyChanged += Settings_PropertyChanged;

            ((INotifyPropertyChanged)TemplatesSettings).PropertyChanged += Settings_PropertyChanged;
        }

        void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The lookup uses the exact runtime type, so an instance of a class derived from, say,
            // StageSettings is not found in the map and takes the else branch.
            var type = sender.GetType();
            if (nameOfProperty.ContainsKey(type))
            {
                // For example, a change in the StageSettings object held by Stage reaches
                // listeners as a change of "Stage", not as the inner property name.
                OnPropertyChanged(nameOfProperty[type]);
            }
            else
            {
                // Senders whose type is not in the map pass the inner property name through
                // unchanged. A listener can then get a name that is not a
                // property of this class.
                OnPropertyChanged(e.PropertyName);
            }
        }

        #endregion
    }
}
