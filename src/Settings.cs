using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// Holds the parameters to control the precision of machine movements for milling.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class StageSettings : SerializableBase, IStageSettings
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public StageSettings()
        {
            Initialize();
        }

        /// <summary>
        /// Precision of linear movements in the X axis in unit 'meter'.
        /// </summary>
        public double XAxisPrecision_m
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Precision of linear movements in the Y axis in unit 'meter'.
        /// </summary>
        public double YAxisPrecision_m
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Precision of linear movements in the Z axis in unit 'meter'.
        /// </summary>
        public double ZAxisPrecision_m
        {
            get => Get();
            set => Set(value);
        }


        /// <summary>
        /// Precision of rotation in the R axis in unit 'deg'.
        /// </summary>
        public double RPrecision_deg
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Precision of rotation in the Sr axis in unit 'deg'.
        /// </summary>
        public double ScanRotationPrecision_deg
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Precision of rotation in the T (a-tilt) axis in unit 'deg'.
        /// </summary>
        public double ATPrecision_deg
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Precision of rotation in the T (b-tilt) axis in unit 'deg'.
        /// </summary>
        public double BTPrecision_deg
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Time in milliseconds to wait after a stage movement; defaults to 1000.
        /// </summary>
        public int SettlingTime_ms
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Data contract deserialization skips the constructor, so the defaults are set here before
        /// the stored values are read; any member missing from the stored data keeps its default
        /// instead of zero or null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
            ApplyDefaultValues();
        }

        private void Initialize()
        {
            // 1.5E-6 meter is 1.5 micrometer for each linear axis.
            XAxisPrecision_m = 1.5E-6;
            YAxisPrecision_m = 1.5E-6;
            ZAxisPrecision_m = 1.5E-6;
            RPrecision_deg = 1.0;
            ATPrecision_deg = 1.0;
            BTPrecision_deg = 1.0;
            // Zero by default, unlike the other rotation precisions, which default to 1 degree.
            ScanRotationPrecision_deg = 0.0;
            SettlingTime_ms = 1000;
        }
    }

    /// <summary>
    /// Represents template settings for milling.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType(typeof(VacuumMode))]
    [KnownType(typeof(Guid))]
    [KnownType(typeof(NotifyingDictionary<VacuumMode, Guid>))]
    public class TemplatesSettings : SerializableBase, ITemplatesSettings
    {
        /// <summary>
        /// Templates associated with a specified beam configuration in case allowed in Simple Milling mode.
        /// </summary>
        public NotifyingDictionary<VacuumMode, Guid> DefaultTemplates
        {
            // The setter is private, so callers edit the entries of this dictionary but cannot
            // replace the dictionary itself.
            get => Get();
            private set => Set(value);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TemplatesSettings()
        {
            Initialize();
            DefaultTemplates.PropertyChanged += DefaultTemplates_PropertyChanged;
        }

        /// <summary>
        /// Deserialization does not run the constructor, so the dictionary is created here; without
        /// it DefaultTemplates would be null when the handler is attached after loading.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
            ApplyDefaultValues();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The loaded dictionary replaces the one made in OnDeserializing, so the handler is
            // attached to it here; the constructor attaches it for a new instance.
            DefaultTemplates.PropertyChanged += DefaultTemplates_PropertyChanged;
        }

        /// <summary>
        /// Any change inside the dictionary is reported as a change of the DefaultTemplates
        /// property itself, so listeners on this object see edits to single entries.
        /// </summary>
        private void DefaultTemplates_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(DefaultTemplates));
        }

        private void Initialize()
        {
            // Starts empty, so no vacuum mode has a default template until one is added.
            DefaultTemplates = new NotifyingDictionary<VacuumMode, Guid>();
        }
    }


    /// <summary>
    /// Represents settings for XTUI approach settings.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class XtuiSettings : SerializableBase, IXtuiSettings
    {

        /// <summary>
        /// Name and page of the approach workflow started through the external service.
        /// </summary>
        public string ApproachWorkflowName
        {
            get => Get();
            set => Set(value);
        }
        public int ApproachWorkflowPage
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Host and port of the external approach service; the defaults point to the local machine
        /// on port 9091.
        /// </summary>
        public string ServiceAddress
        {
            get => Get();
            set => Set(value);
        }

        public int ServicePort
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public XtuiSettings()
        {
            Initialize();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
            ApplyDefaultValues();
        }

        private void Initialize()
        {
            ApproachWorkflowPage = 1;
            ApproachWorkflowName = "Sample approach";
            ServiceAddress = "localhost";
            ServicePort = 9091;
        }
    }


    /// <summary>
    /// Parameters for polishing slices, with optional imaging between slices.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class PolishingParameters : SerializableBase, IPolishingParameters
    {
        /// <summary>
        /// Polishing slices count.
        /// </summary>
        public int NumberOfSlices
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Thickness of one polishing slice.
        /// </summary>
        public double SliceThickness
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Cutting velocity.
        /// </summary>
        public double CuttingVelocity
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// In case an image should be acquired in between the slices.
        /// </summary>
        public bool TakeImage
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// Take image after every n polishing slices.
        /// </summary>
        public int TakeImageEveryNSlices
        {
            get => Get();
            set => Set(value);
        }

        public PolishingParameters()
        {
            Clear();
        }

        /// <summary>
        /// Restores the default polishing values; also used as the starting point before
        /// deserialization.
        /// </summary>
        public void Clear()
        {
            NumberOfSlices = 3;
            // Not the double nearest 1E-07 but the next one up, the result of 100 * 1e-9.
            SliceThickness = 1.0000000000000001E-07;
            CuttingVelocity = 0.0006;
            TakeImage = true;
            TakeImageEveryNSlices = 5;
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Clear();
            ApplyDefaultValues();
        }

        /// <summary>
        /// Overwrites every value with the one from the other instance; a null argument leaves all
        /// values unchanged.
        /// </summary>
        public void CopyFrom(IPolishingParameters other)
        {
            if (other == null)
            {
                return;
            }

            NumberOfSlices = other.NumberOfSlices;
            SliceThickness = other.SliceThickness;
            CuttingVelocity = other.CuttingVelocity;
            TakeImage = other.TakeImage;
            TakeImageEveryNSlices = other.TakeImageEveryNSlices;
        }
    }
}
