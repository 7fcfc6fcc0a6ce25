/*
 * Holds the options for lateral displacement detection and correction as keyed values stored by
 * the base class, with each property reading and writing the slot that carries its own name. Both
 * the constructor and the deserialization hook call Initialize, so a new instance and one being
 * read from a stream start from the same defaults. Any values stored in the stream then replace
 * those defaults.
 */
using System;
using System.Runtime.Serialization;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// Stores settings for lateral displacement (drift/shift) detection and correction.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class ImageAnalysisSettings : SerializableBase, IImageAnalysisSettings
    {
        #region Ctor
        /// <summary>
        /// Code that constructs the object directly gets its defaults here; deserialization skips
        /// the constructor and uses OnDeserializing instead.
        /// </summary>
        public ImageAnalysisSettings()
        {
            // default values
            this.Initialize();
        }
        #endregion

        #region Properties

        #region Drifts/Shifts detection and correction
        public bool DoLateralDisplacementAnalysis
        {
            // The getter and setter must use the same key string. If they differ, reads return a
            // slot that the setter never writes.
            get { return Get("DoLateralDisplacementAnalysis"); }
            set { Set(value, "DoLateralDisplacementAnalysis"); }
        }
        public double LD_threshold
        {
            get { return Get("LD_threshold"); }
            set { Set(value, "LD_threshold"); }
        }
        public int LD_NumberOfTries
        {
            get { return Get("LD_NumberOfTries"); }
            set { Set(value, "LD_NumberOfTries"); }
        }
        public int LD_spacialKernelRadius
        {
            get { return Get("LD_spacialKernelRadius"); }
            set { Set(value, "LD_spacialKernelRadius"); }
        }
        public double LD_spacialFilterWidth
        {
            get { return Get("LD_spacialFilterWidth"); }
            set { Set(value, "LD_spacialFilterWidth"); }
        }
        public double LD_rangeFilterWidth
        {
            get { return Get("LD_rangeFilterWidth"); }
            set { Set(value, "LD_rangeFilterWidth"); }
        }
        public double LD_MaxHFV_um
        {
            get { return Get("LD_MaxHFV_um"); }
            set { Set(value, "LD_MaxHFV_um"); }
        }
        public bool LD_simulation
        {
            get { return Get("LD_simulation"); }
            set { Set(value, "LD_simulation"); }
        }
        #endregion

        #endregion

        #region Serialization helpers
        /// <summary>
        /// The data contract serializer creates the object without running its constructor, so on
        /// that path this hook is the only place defaults get set, before the serialized members
        /// are read in.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
            // Runs after Initialize, so any value it assigns to the same key replaces the default
            // set there.
            base.ApplyDefaultValues();
        }
        #endregion

        #region Default values
        private void Initialize()
        {
            this.DoLateralDisplacementAnalysis = false;
            // Only LD_threshold, LD_spacialFilterWidth, LD_rangeFilterWidth and LD_MaxHFV_um hold
            // doubles. The integer literal 300 below is widened to 300.0 when assigned.
            this.LD_threshold = 0.125;
            this.LD_NumberOfTries = 2;
            this.LD_spacialKernelRadius = 5;
            this.LD_spacialFilterWidth = 1.0;
            this.LD_rangeFilterWidth = 0.1;
            this.LD_simulation = false;
            this.LD_MaxHFV_um = 300;
        }
        #endregion

    }
}
