/*
 * Holds processing options as named values that are read and written through Get and Set, keyed by
 * the property name, and gives each one a default. The constructor and the OnDeserializing hook
 * both run Initialize, so an instance starts from the same defaults whether it is constructed or
 * deserialized. On the deserialization path ApplyDefaultValues runs after those defaults.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    #region Processing Settings sub-class
    [Serializable]
    [DataContract(IsReference = true)]
    public class ProcessingSettings : SerializableBase, IProcessingSettings
    {
        public ProcessingSettings()
        {
            Initialize();
        }

        /// <summary>
        /// No property declares a field of its own. The string passed to Get and Set is the storage
        /// key, so both strings must match exactly, or the getter and setter would use different
        /// keys.
        /// </summary>
        public bool TolerateMissingSlices { get { return Get("TolerateMissingSlices"); } set { Set(value, "TolerateMissingSlices"); } }

        public int LiveTrackerMaxResultWidth { get { return Get("LiveTrackerMaxResultWidth"); } set { Set(value, "LiveTrackerMaxResultWidth"); } }
        public double LiveTrackerMedianRadius { get { return Get("LiveTrackerMedianRadius"); } set { Set(value, "LiveTrackerMedianRadius"); } }
        public double LiveTrackerGaussStDev { get { return Get("LiveTrackerGaussStDev"); } set { Set(value, "LiveTrackerGaussStDev"); } }
        public bool CreateThumbnails { get { return Get("CreateThumbnails"); } set { Set(value, "CreateThumbnails"); } }
        public int ThumbnailsWidth { get { return Get("ThumbnailsWidth"); } set { Set(value, "ThumbnailsWidth"); } }

        public string FileExtension { get { return Get("FileExtension"); } set { Set(value, "FileExtension"); } }
        public bool BackgroundCorrectionOn { get { return Get("BackgroundCorrectionOn"); } set { Set(value, "BackgroundCorrectionOn"); } }

        /// <summary>
        /// Although marked obsolete, this property is still set to true in Initialize, so its key
        /// keeps a value on both creation paths.
        /// </summary>
        [Obsolete("Use Registration property instead.")]
        public bool RegistrationOnIfDeconvolutionOff { get { return Get("RegistrationOnIfDeconvolutionOff"); } set { Set(value, "RegistrationOnIfDeconvolutionOff"); } }
        public int DeconvolutionInputStackSize { get { return Get("DeconvolutionInputStackSize"); } set { Set(value, "DeconvolutionInputStackSize"); } }
        public int DeconvolutionInputStackMargin { get { return Get("DeconvolutionInputStackMargin"); } set { Set(value, "DeconvolutionInputStackMargin"); } }
        public int IterationMaximum { get { return Get("IterationMaximum"); } set { Set(value, "IterationMaximum"); } }
        public int IterationInGpu { get { return Get("IterationInGpu"); } set { Set(value, "IterationInGpu"); } }

        public double CanvasBorderSizePercent { get { return Get("CanvasBorderSizePercent"); } set { Set(value, "CanvasBorderSizePercent"); } }

        public bool AmiraPrecomputeEnabled { get { return Get("AmiraPrecomputeEnabled"); } set { Set(value, "AmiraPrecomputeEnabled"); } }

        public bool DebugHybridWriter { get { return Get("DebugHybridWriter"); } set { Set(value, "DebugHybridWriter"); } }

        public bool SuspendProcessingWhenManualStop { get { return Get("SuspendProcessingWhenManualStop"); } set { Set(value, "SuspendProcessingWhenManualStop"); } }
        public bool GenerateAmiraInfoFiles { get { return Get("GenerateAmiraInfoFiles"); } set { Set(value, "GenerateAmiraInfoFiles"); } }

        public bool LiveTrackerEnabled { get { return Get("LiveTrackerEnabled"); } set { Set(value, "LiveTrackerEnabled"); } }

        /// <summary>
        /// Only this property in the class carries DataMember. Because the class has DataContract,
        /// DataContractSerializer writes and reads only marked members, so the other properties
        /// here are not serialized as members of this class.
        /// </summary>
        [DataMember(Order = 2)]
        public int DenoisingMedianRadius { get { return Get("DenoisingMedianRadius"); } set { Set(value, "DenoisingMedianRadius"); } }

        /// <summary>
        /// DataContractSerializer creates the object without running its constructor. This hook
        /// runs before member values are read and supplies the defaults the constructor would have
        /// set, and any member present in the stream then overwrites its default.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
            // This is called after Initialize, so anything it assigns takes precedence over the
            // defaults below.
            ApplyDefaultValues();
        }

        /// <summary>
        /// Each property declared above gets its default here. A new property needs its own line
        /// here so that it gets a default on both the constructor path and the deserialization
        /// path.
        /// </summary>
        private void Initialize()
        {
            this.TolerateMissingSlices = true;
            this.LiveTrackerMaxResultWidth = 8192;
            this.LiveTrackerMedianRadius = 1.0;
            this.LiveTrackerGaussStDev = 1.2;
            this.CreateThumbnails = true;
            this.ThumbnailsWidth = 1024;
            this.FileExtension = ".tif";
            this.BackgroundCorrectionOn = true;
            this.RegistrationOnIfDeconvolutionOff = true;
            this.DeconvolutionInputStackSize = 1;
            this.DeconvolutionInputStackMargin = 1;
            this.IterationInGpu = 20;
            this.IterationMaximum = 100;
            this.CanvasBorderSizePercent = 0.05;
            this.DebugHybridWriter = false;
            this.AmiraPrecomputeEnabled = true;
            this.LiveTrackerEnabled = true;
            this.SuspendProcessingWhenManualStop = false;
            this.GenerateAmiraInfoFiles = true;
            this.DenoisingMedianRadius = 1;
        }
    }
    #endregion
}
