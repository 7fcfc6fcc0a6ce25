/*
 * Holds stigmator alignment options as serializable properties that go through the base class's
 * Get and Set. Initialize sets the defaults and is called from both the constructor and the
 * deserialization callback. Because of this, members absent from a stored stream keep those
 * defaults instead of being left at type defaults.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    [Serializable]
    [DataContract(IsReference = true)]
    // ReSharper disable once UnusedType.Global
    public class AligningSettings : SerializableBase, IAligningSettings
    {
        public AligningSettings()
        {
            Initialize();
        }

        public bool Stigmator_SuppressOutZooming
        {
            get => Get();
            set => Set(value);
        }

        public double Stigmator_PercentualToleranceToAvoidOutZooming
        {
            get => Get();
            set => Set(value);
        }

        public double Stigmator_PercentualImprovementToNextRunTry
        {
            get => Get();
            set => Set(value);
        }

        public bool Stigmator_DoSampling
        {
            get => Get();
            set => Set(value);
        }

        public int Stigmator_SamplingResolution
        {
            get => Get();
            set => Set(value);
        }

        [OnDeserializing]
        // ReSharper disable once UnusedParameter.Local
        private void OnDeserializing(StreamingContext context)
        {
            // Constructors are skipped when a data contract is read, so this sets the defaults
            // before the stream's members overwrite them.
            Initialize();
            ApplyDefaultValues();
        }

        // NOTE: Initializing in [DefaultValue] attribute is not possible due to compile time restrictions.
        private void Initialize()
        {
            Stigmator_SuppressOutZooming = false;
            // The tolerance and improvement defaults, 5 and 10, are doubles, so fractional
            // percentages can also be stored.
            Stigmator_PercentualToleranceToAvoidOutZooming = 5;
            Stigmator_PercentualImprovementToNextRunTry = 10;
            Stigmator_DoSampling = false;
            // Sampling is off by default; its resolution still defaults to 1.
            Stigmator_SamplingResolution = 1;
        }
    }
}
