using System;

namespace Plugin.SEM.Infrastructure
{
    /// <summary>
    /// Compares recomputed values, each within a tolerance that fits its quantity.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Voltages in volts are the same within a millivolt.
        /// </summary>
        public static bool AreVoltagesTheSame(double voltage1, double voltage2)
        {
            return Math.Abs(voltage1 - voltage2) < 1e-3;
        }

        /// <summary>
        /// Beam currents in amperes are the same within a femtoampere.
        /// </summary>
        public static bool AreBeamCurrentsTheSame(double current1, double current2)
        {
            return Math.Abs(current1 - current2) < 1e-15;
        }

        /// <summary>
        /// Equal within a relative tolerance of 1e-9, whatever the scale of the values.
        /// </summary>
        public static bool DoublesAreCloseEnough(double value1, double value2)
        {
            return value1 == value2 || Math.Abs(value1 - value2) <= 1e-9 * Math.Max(Math.Abs(value1), Math.Abs(value2));
        }
    }
}
