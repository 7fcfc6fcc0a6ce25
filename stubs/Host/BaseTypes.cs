// Stand-in for the host application's base types (Rendario.Applications.Perseus.Base.Types) and
// the length conversions of Maps.Common.Extensions, written for this build.
using System;
using System.Runtime.Serialization;
using PerseusLength = Rendario.Applications.Perseus.Base.Types.Length;

namespace Rendario.Applications.Perseus.Base.Types
{
    /// <summary>
    /// A stage position.
    /// </summary>
    [DataContract]
    public struct Position : IEquatable<Position>
    {
        public Position(double x, double y)
        {
            X = x;
            Y = y;
        }

        [DataMember]
        public double X { get; private set; }

        [DataMember]
        public double Y { get; private set; }

        public bool Equals(Position other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);
    }

    /// <summary>
    /// A length as a value and its unit.
    /// </summary>
    [DataContract]
    public struct Length
    {
        public enum LengthUnit
        {
            MICRON
        }

        public static readonly Length Empty = default;

        public Length(double value, LengthUnit unit)
        {
            Value = value;
            Unit = unit;
        }

        [DataMember]
        public double Value { get; private set; }

        [DataMember]
        public LengthUnit Unit { get; private set; }
    }
}

namespace Maps.Common.Extensions
{
    /// <summary>
    /// Converts between the host's length and the Rendario.Types length, keeping the length.
    /// </summary>
    public static class LengthExtensions
    {
        private const double MetersPerMicron = 1e-6;

        public static Rendario.Types.Length ToRendarioType(this PerseusLength length)
        {
            return new Rendario.Types.Length(length.Value * MetersPerMicron, Rendario.Types.LinearUnit.Meters);
        }

        public static PerseusLength ToBaseType(this Rendario.Types.Length length)
        {
            return length == null ? PerseusLength.Empty : new PerseusLength(length.RawValue / MetersPerMicron, PerseusLength.LengthUnit.MICRON);
        }
    }
}
