/*
 * Pairs acquisition parameters with an optional gain offset, both marked for data-contract
 * serialization. CreateEmpty builds an instance with cleared acquisition parameters and no offset,
 * and CreateCopy fills such an empty instance from this one through CopyFrom.
 */
using System;
using System.Runtime.Serialization;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType(typeof(SemAcquisitionParameters))]
    public class SemFiducialParameters
    {
        [DataMember]
        public ISemAcquisitionParameters AcquisitionParameters { get; set; }
        [DataMember]
        public double? GainOffset { get; set; }
        public SemFiducialParameters()
        {
            AcquisitionParameters = new SemAcquisitionParameters();
        }


        public void CopyFrom(SemFiducialParameters other)
        {
            if (other == null)
                return;

            // A null offset in the source leaves this instance's offset unchanged, so copying
            // never clears an offset; CreateCopy starts from null, so a null source offset stays
            // null there.
            if (other.GainOffset != null)
                GainOffset = other.GainOffset;

            ((IAcquisitionParameters)AcquisitionParameters).CopyFrom(other.AcquisitionParameters);
        }

        public static SemFiducialParameters CreateEmpty()
        {
            var result = new SemFiducialParameters();
            ((IAcquisitionParameters)result.AcquisitionParameters).Clear();
            // The auto-property is already null after construction, so this only spells out the
            // empty state.
            result.GainOffset = null;
            return result;
        }

        public SemFiducialParameters CreateCopy()
        {
            var result = CreateEmpty();
            result.CopyFrom(this);
            return result;
        }
    }
}
