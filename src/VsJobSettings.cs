/*
 * Holds the settings and progress counters of a slicing job (alignment triggers, slice thickness
 * and depths, slice counts, knife positions and cutting velocity) plus two nested parameter
 * objects, all stored through the base class's Get and Set by property name. The constructor, and
 * deserialization, start from Clear's values. AttachEvents then hooks the nested objects, so a
 * change inside either is reported through OnPropertyChanged as a change of the owning property.
 * The two nested-object setters move that hook from the outgoing instance to the stored one.
 * CopyFrom copies scalar values and copies the nested objects' contents into the existing
 * instances.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// Vs Job Settings
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable]
    public class VsJobSettings : SerializableBase, IVsJobSettings
    {
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public VsJobSettings()
        {
            // AttachEvents dereferences both nested objects without a null check, so Clear must
            // have assigned them first.
            Clear();
            AttachEvents();
        }

        /// <inheritdoc />
        public bool AlignAfterMSlices
        {
            // The key given to Get and Set comes from nameof, so renaming a property also changes
            // the key used for it.
            get { return Get(nameof(AlignAfterMSlices)); }
            set { Set(value, nameof(AlignAfterMSlices)); }
        }

        /// <inheritdoc />
        public bool AlignAfterNMinutes
        {
            get { return Get(nameof(AlignAfterNMinutes)); }
            set { Set(value, nameof(AlignAfterNMinutes)); }
        }

        /// <inheritdoc />
        public int MSlices
        {
            get { return Get(nameof(MSlices)); }
            set { Set(value, nameof(MSlices)); }
        }

        /// <inheritdoc />
        public int NMinutes
        {
            get { return Get(nameof(NMinutes)); }
            set { Set(value, nameof(NMinutes)); }
        }

        /// <inheritdoc />
        public double SliceThickness
        {
            get { return Get(nameof(SliceThickness)); }
            set { Set(value, nameof(SliceThickness)); }
        }

        /// <inheritdoc />
        public double TotalDepthOfCuts
        {
            get { return Get(nameof(TotalDepthOfCuts)); }
            set { Set(value, nameof(TotalDepthOfCuts)); }
        }

        /// <inheritdoc />
        public double UserDepthOfCuts
        {
            get { return Get(nameof(UserDepthOfCuts)); }
            set { Set(value, nameof(UserDepthOfCuts)); }
        }

        /// <inheritdoc />
        public int CurrentSliceInSBFIJob
        {
            get { return Get(nameof(CurrentSliceInSBFIJob)); }
            set { Set(value, nameof(CurrentSliceInSBFIJob)); }
        }

        /// <inheritdoc />
        public int? NumberOfSlicesToPerform
        {
            get { return Get(nameof(NumberOfSlicesToPerform)); }
            set { Set(value, nameof(NumberOfSlicesToPerform)); }
        }

        /// <inheritdoc />
        public int TotalNumberOfSlicesPerformed
        {
            get { return Get(nameof(TotalNumberOfSlicesPerformed)); }
            set { Set(value, nameof(TotalNumberOfSlicesPerformed)); }
        }

        /// <inheritdoc />
        public int UserNumberOfSlicesPerformed
        {
            get { return Get(nameof(UserNumberOfSlicesPerformed)); }
            set { Set(value, nameof(UserNumberOfSlicesPerformed)); }
        }

        /// <inheritdoc />
        public double CuttingVelocity
        {
            get { return Get(nameof(CuttingVelocity)); }
            set { Set(value, nameof(CuttingVelocity)); }
        }

        /// <inheritdoc />
        public double FeedLastCuttingPosition
        {
            get { return Get(nameof(FeedLastCuttingPosition)); }
            set { Set(value, nameof(FeedLastCuttingPosition)); }
        }

        /// <inheritdoc />
        public double KnifeBeforeSlice
        {
            get { return Get(nameof(KnifeBeforeSlice)); }
            set { Set(value, nameof(KnifeBeforeSlice)); }
        }

        /// <inheritdoc />
        public double KnifeAfterSlice
        {
            get { return Get(nameof(KnifeAfterSlice)); }
            set { Set(value, nameof(KnifeAfterSlice)); }
        }

        /// <inheritdoc />
        public double KnifeCameraCenter
        {
            get { return Get(nameof(KnifeCameraCenter)); }
            set { Set(value, nameof(KnifeCameraCenter)); }
        }

        /// <inheritdoc />
        public double KnifeParkPosition
        {
            get { return Get(nameof(KnifeParkPosition)); }
            set { Set(value, nameof(KnifeParkPosition)); }
        }

        /// <inheritdoc />
        public IPolishingParameters PolishingParameters
        {
            get { return Get(nameof(PolishingParameters)); }
            set
            {
                // Like SurfaceAnalysisAreaParameters: the outgoing instance is unhooked and the
                // stored one hooked.
                var old = PolishingParameters;
                // Assigning the instance already stored unhooks and then rehooks it, so its
                // handler still runs once per change.
                if (old != null)
                {
                    old.PropertyChanged -= PolishingParameters_PropertyChanged;
                }
                Set(value, nameof(PolishingParameters));
                old = PolishingParameters;
                if (old != null)
                {
                    old.PropertyChanged += PolishingParameters_PropertyChanged;
                }
            }
        }
        
        /// <inheritdoc />
        public ISurfaceAnalysisAreaParameters SurfaceAnalysisAreaParameters
        {
            get { return Get(nameof(SurfaceAnalysisAreaParameters)); }
            set
            {
                var old = SurfaceAnalysisAreaParameters;
                if (old != null)
                {
                    old.PropertyChanged -= SurfaceAnalysisAreaParameters_PropertyChanged;
                }
                Set(value, nameof(SurfaceAnalysisAreaParameters));
                old = SurfaceAnalysisAreaParameters;
                if (old != null)
                {
                    old.PropertyChanged += SurfaceAnalysisAreaParameters_PropertyChanged;
                }
            }
        }

        /// <inheritdoc />
        public bool CheckDebrisAfterCut
        {
            get { return Get(nameof(CheckDebrisAfterCut)); }
            set { Set(value, nameof(CheckDebrisAfterCut)); }
        }

        /// <inheritdoc />
        public bool IsProcessingSuspended
        {
            get { return Get(nameof(IsProcessingSuspended)); }
            set { Set(value, nameof(IsProcessingSuspended)); }
        }

        /// <summary>
        /// Is called right after deserialization begins but prior to setting any properties.
        /// </summary>
        /// <param name="context">The serialization context.</param>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            // Serialization does not run the constructor, so Clear and then ApplyDefaultValues
            // supply the starting value of any member the stream does not set; Clear also creates
            // and hooks fresh nested objects.
            Clear();
            ApplyDefaultValues();
        }

        /// <summary>
        /// Is called right after deserialization.
        /// </summary>
        /// <param name="context">The serialization context.</param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // The nested objects present after deserialization may not be the ones Clear hooked,
            // so both are hooked again here.
            AttachEvents();
        }

        /// <summary>
        /// Attaches property changed events of sub-objects when an instance of this class is created.
        /// </summary>
        private void AttachEvents()
        {
            // The setters may have hooked these instances already, so each is unhooked first and
            // is never hooked twice.
            PolishingParameters.PropertyChanged -= PolishingParameters_PropertyChanged;
            PolishingParameters.PropertyChanged += PolishingParameters_PropertyChanged;
            SurfaceAnalysisAreaParameters.PropertyChanged -= SurfaceAnalysisAreaParameters_PropertyChanged;
            SurfaceAnalysisAreaParameters.PropertyChanged += SurfaceAnalysisAreaParameters_PropertyChanged;
        }

        /// <summary>
        /// Called when a property of the SurfaceAnalysisAreaParameters changes.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The Event Args.</param>
        private void SurfaceAnalysisAreaParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Whatever property e names, the change is reported as a change of the whole
            // SurfaceAnalysisAreaParameters property; the sender and the inner property name are
            // dropped.
            OnPropertyChanged(nameof(SurfaceAnalysisAreaParameters));
        }

        /// <summary>
        /// called when a property of the PolishingParameters changes.
        /// </summary>
        /// <param name="sender">Sender Object.</param>
        /// <param name="e">Event Args.</param>
        private void PolishingParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Same forwarding as for SurfaceAnalysisAreaParameters: any inner change surfaces as a
            // change of PolishingParameters.
            OnPropertyChanged(nameof(PolishingParameters));
        }

        /// <inheritdoc />
        public void Clear()
         {
             // Unlike CopyFrom, Clear replaces both nested objects with new instances; assigning
             // them through the setters moves the change hooks onto the new ones.
             AlignAfterNMinutes       = false;
             AlignAfterMSlices        = false;
             // The alignment triggers are off, but their thresholds still get values, 30 slices
             // and 300 minutes, which are kept until changed.
             MSlices                  = 30;
             NMinutes                 = 300;
             // Not the double nearest 50e-9 but the next one up, the result of 50 * 1e-9.
             SliceThickness           = 5.0000000000000004e-08;
             TotalDepthOfCuts         = 0;
             UserDepthOfCuts          = 0;
             TotalNumberOfSlicesPerformed = 0;
             UserNumberOfSlicesPerformed = 0;
             // Null leaves the number of slices to perform unset, unlike the counters above, which
             // start at zero.
             NumberOfSlicesToPerform = null;
             CuttingVelocity          = 0.0002;
             FeedLastCuttingPosition  = 0.0;
             CurrentSliceInSBFIJob    = 0;
             KnifeBeforeSlice         = 0.019;
             KnifeAfterSlice          = 0.017;
             // Not the double nearest 0.018 but the next one up, the result of 18 * 1e-3; it lies
             // between KnifeAfterSlice at 0.017 and KnifeBeforeSlice at 0.019.
             KnifeCameraCenter        = 0.018000000000000002;
             KnifeParkPosition        = 0.0;
             PolishingParameters      = new PolishingParameters();
             SurfaceAnalysisAreaParameters = new SurfaceAnalysisAreaParameters();
             CheckDebrisAfterCut      = false;
             IsProcessingSuspended    = false;
         }
 
         /// <inheritdoc />
         public void CopyFrom(IVsJobSettings other)
         {
             // other is dereferenced at once, so a null source throws a NullReferenceException;
             // QuadDefinition.CopyFrom and SemFiducialParameters.CopyFrom ignore a null source
             // instead.
             AlignAfterMSlices      = other.AlignAfterMSlices;
             AlignAfterNMinutes     = other.AlignAfterNMinutes;
             CheckDebrisAfterCut    = other.CheckDebrisAfterCut;
             CurrentSliceInSBFIJob  = other.CurrentSliceInSBFIJob;
             CuttingVelocity        = other.CuttingVelocity;
             FeedLastCuttingPosition= other.FeedLastCuttingPosition;
             KnifeAfterSlice        = other.KnifeAfterSlice;
             KnifeBeforeSlice       = other.KnifeBeforeSlice;
             KnifeCameraCenter      = other.KnifeCameraCenter;
             KnifeParkPosition      = other.KnifeParkPosition;
             MSlices                = other.MSlices;
             NMinutes               = other.NMinutes;
             // Progress counters, the current slice and the suspended flag are copied along with
             // the settings, so the target takes over the source's progress values too.
             TotalNumberOfSlicesPerformed = other.TotalNumberOfSlicesPerformed;
             UserNumberOfSlicesPerformed = other.UserNumberOfSlicesPerformed;
             NumberOfSlicesToPerform = other.NumberOfSlicesToPerform;
             // The nested objects are filled in place through their own CopyFrom, so the instances
             // hooked by AttachEvents stay the same and need no rehooking; any change events they
             // raise are forwarded as changes of the owning property.
             PolishingParameters.CopyFrom(other.PolishingParameters);
             SurfaceAnalysisAreaParameters.CopyFrom(other.SurfaceAnalysisAreaParameters);
             SliceThickness         = other.SliceThickness;
             TotalDepthOfCuts       = other.TotalDepthOfCuts;
             UserDepthOfCuts        = other.UserDepthOfCuts;
            IsProcessingSuspended  = other.IsProcessingSuspended;
        }
    }
}
