/*
 * Keeps three early-termination settings: a time-based stop switch, a maximum run time and a
 * rectangular-tile-set switch. They start at fixed defaults, Clear resets them to those defaults,
 * and CopyFrom takes them from another instance.
 */
namespace Plugin.SEM.Model.Project
{
    using System;
    using System.Runtime.Serialization;

    using Plugin.SEM.Infrastructure.Shared;

    using Plugin.SEM.Interfaces;

    /// <summary>
    /// Parameters used to control early termination.
    /// </summary>
    [DataContract(IsReference = true)]
    public class EarlyTerminationParameters : SerializableBase, IEarlyTerminationParameters
    {
        public bool TerminateBasedOnTime { get => Get(); set => Set(value); }

        public bool MakeRectangularTileSet { get => Get(); set => Set(value); }

        public TimeSpan MaximumRunTime { get => Get(); set => Set(value); }

        public EarlyTerminationParameters()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// A null argument throws, because each of the three values is read from it.
        /// </summary>
        public void CopyFrom(IEarlyTerminationParameters otherParameters)
        {
            this.TerminateBasedOnTime = otherParameters.TerminateBasedOnTime;
            this.MaximumRunTime = otherParameters.MaximumRunTime;
            this.MakeRectangularTileSet = otherParameters.MakeRectangularTileSet;
        }

        public void Clear()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Both switches start off and the limit is 1.5 hours, that is 90 minutes; the constructor
        /// and Clear share these values, so a cleared instance matches a new one.
        /// </summary>
        private void SetDefaultValues()
        {
            TerminateBasedOnTime = false;
            MakeRectangularTileSet = false;
            this.MaximumRunTime = TimeSpan.FromHours(1.5);
        }
    }
}
