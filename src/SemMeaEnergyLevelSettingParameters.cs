/*
 * Keeps the optional optical settings of one energy level: three nullable doubles and six
 * DoublePair values, where null means no value is set. Clear, IsDefault and CopyFrom each walk the
 * same nine properties. A new setting therefore belongs in all three and in
 * OpticalSettingsHasValues of SemMeaEnergyLevel.
 */
using Plugin.SEM.Interfaces;
using Plugin.SEM.Infrastructure.Shared;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    [System.Serializable]
    [DataContract(IsReference = true)]
    public class SemMeaEnergyLevelSettingParameters : Plugin.SEM.Infrastructure.Shared.SerializableBase,
        ISemMeaEnergyLevelSettingParameters,
        INotifyPropertyChanged
    {
        public double? Gain
        {
            get => Get(); set => Set(value);
        }

        public double? Offset
        {
            get => Get(); set => Set(value);
        }

        public double? WorkingDistance
        {
            get => Get(); set => Set(value);
        }

        public DoublePair Stigmator
        {
            get => Get(); set => Set(value);
        }

        public DoublePair StigmatorCenteringX
        {
            get => Get(); set => Set(value);
        }

        public DoublePair StigmatorCenteringY
        {
            get => Get(); set => Set(value);
        }

        public DoublePair LensAlignment
        {
            get => Get(); set => Set(value);
        }

        public DoublePair SourceTilt
        {
            get => Get(); set => Set(value);
        }

        public DoublePair PositionShift
        {
            get => Get(); set => Set(value);
        }

        /// <summary>
        /// Afterwards IsDefault is true and the owning level's OpticalSettingsHasValues returns
        /// false.
        /// </summary>
        public void Clear()
        {
            Gain = null;
            Offset = null;
            WorkingDistance = null;
            Stigmator = null;
            StigmatorCenteringX = null;
            StigmatorCenteringY = null;
            LensAlignment = null;
            SourceTilt = null;
            PositionShift = null;
        }

        /// <summary>
        /// True only when all nine settings are null, the state Clear produces.
        /// </summary>
        public bool IsDefault =>
            Gain == null &&
            Offset == null &&
            WorkingDistance == null &&
            Stigmator == null &&
            StigmatorCenteringX == null &&
            StigmatorCenteringY == null &&
            LensAlignment == null &&
            SourceTilt == null &&
            PositionShift == null;

        /// <summary>
        /// A null argument returns without touching anything, so existing values survive rather
        /// than being cleared. Otherwise every property is overwritten, nulls from other included.
        /// </summary>
        public void CopyFrom(ISemMeaEnergyLevelSettingParameters other)
        {
            if (other == null)
            {
                return;
            }

            Gain = other.Gain;
            Offset = other.Offset;
            WorkingDistance = other.WorkingDistance;
            // Pairs pass through DoublePair.CreateFrom instead of plain assignment; the nullable
            // doubles are value copies and need no such step.
            Stigmator = DoublePair.CreateFrom(other.Stigmator);
            StigmatorCenteringX = DoublePair.CreateFrom(other.StigmatorCenteringX);
            StigmatorCenteringY = DoublePair.CreateFrom(other.StigmatorCenteringY);
            LensAlignment = DoublePair.CreateFrom(other.LensAlignment);
            SourceTilt = DoublePair.CreateFrom(other.SourceTilt);
            PositionShift = DoublePair.CreateFrom(other.PositionShift);
        }
    }
}
