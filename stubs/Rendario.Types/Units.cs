// Stand-in for the outside Rendario.Types library (unit values), written for this build.
using System.Globalization;
using System.Runtime.Serialization;

namespace Rendario.Types
{
    /// <summary>
    /// A value with a unit. RawValue is kept in the base unit (seconds, metres, amperes, volts);
    /// the unit given at creation is the one the value prints in.
    /// </summary>
    [DataContract]
    public abstract class UnitBase<TUnit, TSelf> where TSelf : UnitBase<TUnit, TSelf>
    {
        protected UnitBase(double value, TUnit unit)
        {
            Unit = unit;
            RawValue = value * Factor(unit);
        }

        [DataMember]
        public double RawValue { get; set; }

        [DataMember]
        public TUnit Unit { get; private set; }

        protected abstract double Factor(TUnit unit);

        protected abstract string Symbol(TUnit unit);

        public override string ToString()
        {
            return (RawValue / Factor(Unit)).ToString(CultureInfo.InvariantCulture) + " " + Symbol(Unit);
        }
    }

    public enum TimeUnit
    {
        Seconds,
        NanoSeconds
    }

    [DataContract]
    public class Dwell : UnitBase<TimeUnit, Dwell>
    {
        public Dwell(double value, TimeUnit unit)
            : base(value, unit)
        {
        }

        protected override double Factor(TimeUnit unit) => unit == TimeUnit.NanoSeconds ? 1e-9 : 1.0;

        protected override string Symbol(TimeUnit unit) => unit == TimeUnit.NanoSeconds ? "ns" : "s";
    }

    public enum LinearUnit
    {
        Meters
    }

    [DataContract]
    public class Length : UnitBase<LinearUnit, Length>
    {
        public Length(double meters)
            : this(meters, LinearUnit.Meters)
        {
        }

        public Length(double value, LinearUnit unit)
            : base(value, unit)
        {
        }

        protected override double Factor(LinearUnit unit) => 1.0;

        protected override string Symbol(LinearUnit unit) => "m";
    }

    public enum AmpereUnit
    {
        Ampere
    }

    [DataContract]
    public class Ampere : UnitBase<AmpereUnit, Ampere>
    {
        public Ampere(double value, AmpereUnit unit)
            : base(value, unit)
        {
        }

        protected override double Factor(AmpereUnit unit) => 1.0;

        protected override string Symbol(AmpereUnit unit) => "A";
    }

    public enum VoltUnit
    {
        Volts
    }

    [DataContract]
    public class Volt : UnitBase<VoltUnit, Volt>
    {
        public Volt(double value, VoltUnit unit)
            : base(value, unit)
        {
        }

        protected override double Factor(VoltUnit unit) => 1.0;

        protected override string Symbol(VoltUnit unit) => "V";
    }

    /// <summary>
    /// An angle; the model only stores and copies it.
    /// </summary>
    [DataContract]
    public class Angle
    {
    }
}
