/*
 * Holds acquisition options as serializable properties whose values are read and written through
 * the base class's Get and Set. The constructor and the deserialization callback both call
 * Initialize, so a new object and one being read from a stream start from the same defaults.
 * During deserialization, ApplyDefaultValues runs after those defaults are set and before the
 * stored members are assigned.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// With IsReference set to true, the data contract serializer keeps object identity: an
    /// instance reached twice is written once and shared again on read.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    // ReSharper disable once UnusedType.Global
    public class AcquisitionSettings : SerializableBase, IAcquisitionSettings
    {
        public AcquisitionSettings()
        {
            Initialize();
        }

        public bool FocusUseDegauss
        {
            get => Get();
            set => Set(value);
        }

        public TimeSpan CriticalTileAcquisitionTime
        {
            get => Get();
            set => Set(value);
        }

        public bool DisplayCriticalAcquisitionTimeWarning
        {
            get => Get();
            set => Set(value);
        }

        public int DelayAfterOpticalSlicing_ms
        {
            get => Get();
            set => Set(value);
        }

        public bool FilterSquareResolutions
        {
            get => Get();
            set => Set(value);
        }

        public bool EnableOversizedResolutions
        {
            get => Get();
            set => Set(value);
        }

        public int SettlingTime_ms
        {
            get => Get();
            set => Set(value);
        }

        public bool KeepAcquiredImagesInPluginData
        {
            get => Get();
            set => Set(value);
        }

        [OnDeserializing]
        // ReSharper disable once UnusedParameter.Local
        private void OnDeserializing(StreamingContext context)
        {
            // Data contract deserialization does not run constructors, so the defaults must be set
            // here. This callback runs before stored members are assigned, so any member missing
            // from the stream keeps its Initialize value.
            Initialize();
            ApplyDefaultValues();
        }

        // NOTE: Initializing in [DefaultValue] attribute is not possible due to compile time restrictions.
        private void Initialize()
        {
            FocusUseDegauss = true;
            // This default is a TimeSpan of 15 minutes, while the delays below are plain integer
            // milliseconds.
            CriticalTileAcquisitionTime = TimeSpan.FromMinutes(15);
            DisplayCriticalAcquisitionTimeWarning = true;
            // The delay after optical slicing defaults to 500 ms and settling to 1000 ms. The
            // types accept any int, including negative values.
            DelayAfterOpticalSlicing_ms = 500;
            FilterSquareResolutions = false;
            EnableOversizedResolutions = false;
            SettlingTime_ms = 1000;
            KeepAcquiredImagesInPluginData = false;
        }
    }
}
