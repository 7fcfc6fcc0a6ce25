/*
 * Holds the settings for image registration and shift correction: registration thresholds, how
 * many badly registered images in a row are counted, stage and beam shift limits, and flags for
 * test images, display corrections and a position reset warning. Values are kept through the Get
 * and Set inherited from SerializableBase, with the property name as key. The class is
 * data-contract serialisable with IsReference set, so shared references are written once. The
 * constructor and the deserialisation callback both load the defaults from Initialize, so an
 * object created fresh and one read from a stream that lacks some members start from the same
 * values.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public class StabilizationSettings : SerializableBase, IStabilizationSettings, System.ComponentModel.INotifyPropertyChanged
    {
        public StabilizationSettings()
        {
            Initialize();
        }

        /// <summary>
        /// Every getter and setter passes its own property name as a literal string, so the string
        /// and the property name have to change together.
        /// </summary>
        public bool SaveTestingImages
        {
            get { return Get("SaveTestingImages"); }
            set { Set(value, "SaveTestingImages"); }
        }

        public bool SendMapsDisplayCorrections
        {
            get { return Get("SendMapsDisplayCorrections"); }
            set { Set(value, "SendMapsDisplayCorrections"); }
        }

        public int MaxNumberOfBadlyRegisteredInRow
        {
            get { return Get("MaxNumberOfBadlyRegisteredInRow"); }
            set { Set(value, "MaxNumberOfBadlyRegisteredInRow"); }
        }

        public bool StopAfterFailedRegistration
        {
            get { return Get("StopAfterFailedRegistration"); }
            set { Set(value, "StopAfterFailedRegistration"); }
        }

        /// <summary>
        /// The units are mixed: this minimum stage move is in micrometres (default 5, that is 5000
        /// nm), while the stage precision below is in nanometres (default 400).
        /// </summary>
        public double ShiftCorrection_StageMinMove_um
        {
            get { return Get("ShiftCorrection_StageMinMove_um"); }
            set { Set(value, "ShiftCorrection_StageMinMove_um"); }
        }

        public double ShiftCorrection_StagePrecision_nm
        {
            get { return Get("ShiftCorrection_StagePrecision_nm"); }
            set { Set(value, "ShiftCorrection_StagePrecision_nm"); }
        }

        public bool ShiftCorrection_UseOnlyStage
        {
            get { return Get("ShiftCorrection_UseOnlyStage"); }
            set { Set(value, "ShiftCorrection_UseOnlyStage"); }
        }

        /// <summary>
        /// This radius is in micrometres, like the minimum stage move. With the defaults, a 10 µm
        /// radius and a 5 µm minimum move are compared on the same scale.
        /// </summary>
        public double ShiftCorrection_UsableBeamShiftRadius_um
        {
            get { return Get("ShiftCorrection_UsableBeamShiftRadius_um"); }
            set { Set(value, "ShiftCorrection_UsableBeamShiftRadius_um"); }
        }

        public double RegistrationMethodDifferenceThreshold
        {
            get { return Get("RegistrationMethodDifferenceThreshold"); }
            set { Set(value, "RegistrationMethodDifferenceThreshold"); }
        }

        public double MaxInterRegistrationDifference
        {
            get { return Get("MaxInterRegistrationDifference"); }
            set { Set(value, "MaxInterRegistrationDifference"); }
        }

        public double ElasticTransformationMaxThreshold
        {
            get { return Get("ElasticTransformationMaxThreshold"); }
            set { Set(value, "ElasticTransformationMaxThreshold"); }
        }

        public int ImagesToTryRegisterBackwards
        {
            get { return Get("ImagesToTryRegisterBackwards"); }
            set { Set(value, "ImagesToTryRegisterBackwards"); }
        }

        public double MinConfidenceThreshold
        {
            get { return Get("MinConfidenceThreshold"); }
            set { Set(value, "MinConfidenceThreshold"); }
        }

        public bool StabilizeToSem
        {
            get { return Get("StabilizeToSem"); }
            set { Set(value, "StabilizeToSem"); }
        }

        public bool ShowPositionResetWarning
        {
            get { return Get("ShowPositionResetWarning"); }
            set { Set(value, "ShowPositionResetWarning"); }
        }

        /// <summary>
        /// Declared internal rather than private, but the serializer finds it by the
        /// OnDeserializing attribute either way. The order is the same as in the slicer settings:
        /// defaults from Initialize, then ApplyDefaultValues, then the values read from the stream.
        /// </summary>
        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            Initialize();
            this.ApplyDefaultValues();
        }

        // Initialization, used in settings initialization and deserialization
        private void Initialize()
        {
            SaveTestingImages = true;
            SendMapsDisplayCorrections = true;
            // Both counts default to three. The four thresholds that follow carry no unit suffix
            // and range from 0.003 to 0.8 by default, with MinConfidenceThreshold the largest.
            ImagesToTryRegisterBackwards = 3;
            MaxNumberOfBadlyRegisteredInRow = 3;
            StopAfterFailedRegistration = false;
            RegistrationMethodDifferenceThreshold = 0.02;
            ElasticTransformationMaxThreshold = 0.04;
            MaxInterRegistrationDifference = 0.003;
            MinConfidenceThreshold = 0.8;

            // The shift correction defaults leave ShiftCorrection_UseOnlyStage false, alongside a
            // 5 µm minimum stage move, a 400 nm stage precision and a 10 µm usable beam shift
            // radius.
            StabilizeToSem = true;
            ShiftCorrection_StageMinMove_um = 5;
            ShiftCorrection_StagePrecision_nm = 400;
            ShiftCorrection_UseOnlyStage = false;
            ShiftCorrection_UsableBeamShiftRadius_um = 10;

            // Defaults to true, as do SaveTestingImages, SendMapsDisplayCorrections and
            // StabilizeToSem. StopAfterFailedRegistration and ShiftCorrection_UseOnlyStage are the
            // only flags that start false.
            ShowPositionResetWarning = true;
        }
    }
}
