/*
 * Holds three stage positions, each paired with a working distance, that define a focus
 * interpolation, and stores them through the Get and Set accessors inherited from
 * SerializableBase. AreValid decides whether the positions are usable, and CopyFrom overwrites all
 * six values from another instance. Data written in the older format kept positions as
 * Pair<double> under the names StageLocation1 to StageLocation3. Those values land in private
 * legacy properties, and the OnDeserialized callback turns them into Position values once
 * deserialization finishes.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Rendario.Applications.Perseus.Base.Types;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class FocusInterpolationData : SerializableBase, IFocusInterpolationData
    {
        /// <summary>
        /// Each of the three stage locations is nullable, and a null location makes AreValid false.
        /// </summary>
        public Position? StageLocation1
        {
            get => Get();
            set => Set(value);
        }

        public Position? StageLocation2
        {
            get => Get();
            set => Set(value);
        }

        public Position? StageLocation3
        {
            get => Get();
            set => Set(value);
        }

        /// <summary>
        /// The working distance for the first location; the three distances take no part in
        /// AreValid.
        /// </summary>
        public double WorkingDistance1
        {
            get => Get();
            set => Set(value);
        }

        public double WorkingDistance2
        {
            get => Get();
            set => Set(value);
        }

        public double WorkingDistance3
        {
            get => Get();
            set => Set(value);
        }

        // === LEGACY PROPERTIES (for compatibility only during deserialization) ===
        [DataMember(Name = "StageLocation1", EmitDefaultValue = false)]
        private Pair<double> StageLocation1Legacy { get; set; }

        /// <summary>
        /// Like the first legacy property, this reads the old-format value stored under the public
        /// property's name. Because EmitDefaultValue is false, it is left out of new output once
        /// migration has set it to null.
        /// </summary>
        [DataMember(Name = "StageLocation2", EmitDefaultValue = false)]
        private Pair<double> StageLocation2Legacy { get; set; }

        [DataMember(Name = "StageLocation3", EmitDefaultValue = false)]
        private Pair<double> StageLocation3Legacy { get; set; }

        // === NON-SERIALIZED PROPERTIES ===
        public bool AreValid
        {
            // True only when all three locations are set and no two compare equal. For example,
            // (0,0), (1,1) and (0,0) fail because the first and third match.
            get => !(StageLocation1 is null || StageLocation2 is null || StageLocation3 is null ||
                     StageLocation1 == StageLocation2 || StageLocation2 == StageLocation3 || StageLocation1 == StageLocation3);
        }

        // === METHODS ===
        public void CopyFrom(IFocusInterpolationData other)
        {
            // Copies all six values as they are, nulls included, so an unset location in the
            // source clears the matching location here.
            StageLocation1 = other.StageLocation1;
            StageLocation2 = other.StageLocation2;
            StageLocation3 = other.StageLocation3;
            WorkingDistance1 = other.WorkingDistance1;
            WorkingDistance2 = other.WorkingDistance2;
            WorkingDistance3 = other.WorkingDistance3;
        }

        // === IMPORTANT INTERNAL METHODS ===
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Handle MIGRATION from old format
            if (this.StageLocation1Legacy != null)
            {
                // Builds a Position from the legacy pair's X and Y, replacing any value already
                // set for this location during deserialization.
                this.StageLocation1 = new Position(this.StageLocation1Legacy.X, this.StageLocation1Legacy.Y);
                this.StageLocation1Legacy = null; // Clear legacy after migration
            }
            if (this.StageLocation2Legacy != null)
            {
                this.StageLocation2 = new Position(this.StageLocation2Legacy.X, this.StageLocation2Legacy.Y);
                this.StageLocation2Legacy = null; // Clear legacy after migration
            }
            if (this.StageLocation3Legacy != null)
            {
                this.StageLocation3 = new Position(this.StageLocation3Legacy.X, this.StageLocation3Legacy.Y);
                this.StageLocation3Legacy = null; // Clear legacy after migration
            }
        }
    }
}
