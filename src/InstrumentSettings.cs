/*
 * Stores the instrument's capability flags, its end-of-run flags and a wake-up time as keyed
 * values in the base class, with each property reading and writing the slot named after itself.
 * Defaults come from Initialize, which both the constructor and the deserialization hook call. As
 * a result, a serialized stream that lacks a member leaves that member at its default, while
 * members it does contain overwrite theirs.
 */
using System;
using Plugin.SEM.Infrastructure.Shared;
using System.Runtime.Serialization;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// Stores microscope hardware characteristics and end-of-run behaviour.
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class InstrumentSettings : SerializableBase, IInstrumentSettings
    {
        #region Ctor
        /// <summary>
        /// Code that builds the object directly gets its defaults here; the deserialization path
        /// reaches Initialize through OnDeserializing instead.
        /// </summary>
        public InstrumentSettings()
        {
            // default values
            this.Initialize();
        }
        #endregion

        #region Properties
        public bool CanChangeBeamMode
        {
            get { return Get("CanChangeBeamMode"); }
            set { Set(value, "CanChangeBeamMode"); }
        }
        public bool TurnOffBeamsWhenDone
        {
            get { return Get("TurnOffBeamsWhenDone"); }
            set { Set(value, "TurnOffBeamsWhenDone"); }
        }
        public bool MicroscopeSleepWhenDone
        {
            get { return Get("MicroscopeSleepWhenDone"); }
            set { Set(value, "MicroscopeSleepWhenDone"); }
        }

        public bool RetractDetectorsWhenDone
        {
            get { return Get("RetractDetectorsWhenDone"); }
            set { Set(value, "RetractDetectorsWhenDone"); }
        }
        public bool PumpWhenDone
        {
            get { return Get("PumpWhenDone"); }
            set { Set(value, "PumpWhenDone"); }
        }
        /// <summary>
        /// This property is nullable, so the setter accepts null even though Initialize sets it to
        /// false.
        /// </summary>
        public bool? NavCamIsExternal
        {
            get { return Get("NavCamIsExternal"); }
            set { Set(value, "NavCamIsExternal"); }
        }
        public bool UnpauseCamWhenSlicerIsMoving
        {
            get { return Get("UnpauseCamWhenSlicerIsMoving"); }
            set { Set(value, "UnpauseCamWhenSlicerIsMoving"); }
        }
        public bool IsEdtAvailableInSbfi
        {
            get { return Get("IsEdtAvailableInSbfi"); }
            set { Set(value, "IsEdtAvailableInSbfi"); }
        }
        /// <summary>
        /// This is the only integer setting in the class, and Initialize gives it a default of 10.
        /// </summary>
        public int ElectronBeamWakeUpTime_s
        {
            get { return Get("ElectronBeamWakeUpTime_s"); }
            set { Set(value, "ElectronBeamWakeUpTime_s"); }
        }
        #endregion

        #region Serialization helpers
        /// <summary>
        /// The constructor does not run when the data contract serializer creates the object, so
        /// this hook supplies the defaults before the stored members are read in and overwrite
        /// them.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.Initialize();
            // Runs after Initialize, so anything it assigns to the same keys overrides the values
            // set there.
            base.ApplyDefaultValues();
        }
        #endregion

        #region Default values
        private void Initialize()
        {
            // Every flag is set to false except CanChangeBeamMode and
            // UnpauseCamWhenSlicerIsMoving, which default to true.
            this.CanChangeBeamMode = true;
            this.TurnOffBeamsWhenDone = false;
            this.MicroscopeSleepWhenDone = false;
            this.RetractDetectorsWhenDone = false;
            this.PumpWhenDone = false;
            this.UnpauseCamWhenSlicerIsMoving = true;
            this.IsEdtAvailableInSbfi = false;
            this.NavCamIsExternal = false;
            this.ElectronBeamWakeUpTime_s = 10;
        }
        #endregion

    }
}
