/*
 * Holds four slicer values: a back step and the maximum and minimum slice thickness in nanometres,
 * plus a delay before the knife starts a cut in milliseconds. They are kept through the Get and
 * Set inherited from SerializableBase. Construction and deserialisation both start from the
 * defaults in Initialize.
 */
using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public class SlicerSettings : SerializableBase, ISlicerSettings, System.ComponentModel.INotifyPropertyChanged
    {
        public SlicerSettings()
        {
            Initialize();
        }

        /// <summary>
        /// The key passed to Get and Set is a literal copy of the property name, so renaming the
        /// property means changing the string too.
        /// </summary>
        public double SampleBackStep_nm
        {
            get
            {
                return Get("SampleBackStep_nm");
            }
            set
            {
                Set(value, "SampleBackStep_nm");
            }
        }

        public double MaxSliceThickness_nm
        {
            get
            {
                return Get("MaxSliceThickness_nm");
            }
            set
            {
                Set(value, "MaxSliceThickness_nm");
            }
        }

        public double MinSliceThickness_nm
        {
            get
            {
                return Get("MinSliceThickness_nm");
            }
            set
            {
                Set(value, "MinSliceThickness_nm");
            }
        }

        public int DelayBeforeKnifeStartsCut_ms
        {
            get
            {
                return Get("DelayBeforeKnifeStartsCut_ms");
            }
            set
            {
                Set(value, "DelayBeforeKnifeStartsCut_ms");
            }
        }

        /// <summary>
        /// Data contract deserialisation does not run constructors. This callback fires before
        /// members are read, so defaults are set first and values present in the stream then
        /// overwrite them.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
            this.ApplyDefaultValues();
        }

        private void Initialize()
        {
            // Defaults are a 200 nm back step, no delay, and a thickness range of 0 to 250 nm.
            // Nothing in this class checks that the minimum stays at or below the maximum.
            this.SampleBackStep_nm = 200.0;
            this.DelayBeforeKnifeStartsCut_ms = 0;
            this.MaxSliceThickness_nm = 250;
            this.MinSliceThickness_nm = 0;
        }
    }
}
