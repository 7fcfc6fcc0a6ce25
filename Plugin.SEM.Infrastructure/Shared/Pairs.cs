using System.Runtime.Serialization;

namespace Plugin.SEM.Infrastructure.Shared
{
    [DataContract]
    public class DoublePair
    {
        public DoublePair()
        {
        }

        public DoublePair(double x, double y)
        {
            X = x;
            Y = y;
        }

        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }

        /// <summary>
        /// A separate copy of the pair, or null for null.
        /// </summary>
        public static DoublePair CreateFrom(DoublePair other)
        {
            return other == null ? null : new DoublePair(other.X, other.Y);
        }
    }

    /// <summary>
    /// Two values of one type; equal pairs hash alike, so a pair serves as a dictionary key.
    /// </summary>
    [DataContract]
    public class Pair<T>
    {
        public Pair(T x, T y)
        {
            X = x;
            Y = y;
        }

        public Pair(Pair<T> other)
            : this(other.X, other.Y)
        {
        }

        [DataMember]
        public T X { get; set; }

        [DataMember]
        public T Y { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Pair<T> other && Equals(X, other.X) && Equals(Y, other.Y);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(X, Y);
        }
    }
}
