/*
 * Holds one beam shift offset pair, settable only through the constructors and serializable
 * through DataContract.
 */
using System.Runtime.Serialization;

namespace Plugin.SEM.Interfaces.DataStructures
{
    /// <summary>
    /// A beam shift correction in X and Y.
    /// </summary>
    [DataContract]
    public class BeamShiftXYCorrection
    {
        public BeamShiftXYCorrection(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Copies the two values; passing null throws NullReferenceException when other.X is read.
        /// </summary>
        public BeamShiftXYCorrection(BeamShiftXYCorrection other)
            : this(other.X, other.Y)
        {
        }

        [DataMember]
        public double X { get; private set; }

        [DataMember]
        public double Y { get; private set; }
    }
}
