/*
 * Keeps the settings for a focus stack, each stored through the Get and Set accessors inherited
 * from SerializableBase: top and bottom focus planes, total stack depth, plane count and two
 * on/off flags. The total depth is stored under the TotalStackDepth key as a
 * Rendario.Types.Length. It is converted to and from the Perseus length type whenever the public
 * property is read or written. The constructor sets the defaults, and CopyFrom overwrites every
 * setting from another instance.
 */
using System;
using System.Runtime.Serialization;
using Rendario.Applications.Perseus.Base.Types;
using Maps.Common.Extensions;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Length = Rendario.Types.Length;
using PerseusLength = Rendario.Applications.Perseus.Base.Types.Length;

namespace Plugin.SEM.Model.Project
{
    [Serializable]
    [DataContract(IsReference = true)]
    public class FocusStackingData : SerializableBase, IFocusStackingData
    {
        [Obsolete("Rendario.Types is deprecated. Keep this for compatibility.  Use TotalStackDepth.")]
        private Length TotalStackDepthRendarioType
        {
            // Passing nameof(TotalStackDepth) keeps the value under the public property's key, so
            // the stored value stays of the Rendario length type.
            get => Get(nameof(TotalStackDepth));
            set => Set(value, nameof(TotalStackDepth));
        }

        public PerseusLength TopFocusPlane
        {
            get => Get();
            set => Set(value);
        }

        public PerseusLength BottomFocusPlane
        {
            get => Get();
            set => Set(value);
        }

        public PerseusLength TotalStackDepth
        {
            // Each read converts the stored Rendario length into a Perseus length, and each write
            // converts the other way, so this property keeps no value of its own.
            get => TotalStackDepthRendarioType.ToBaseType();
            set => TotalStackDepthRendarioType = value.ToRendarioType();
        }

        public int NumberOfPlanes
        {
            get => Get();
            set => Set(value);
        }

        public bool IsFocusStackEnabled
        {
            get => Get();
            set => Set(value);
        }

        public bool IsFocusStrategyOrAutoFocusSelected
        {
            get => Get();
            set => Set(value);
        }

        public FocusStackingData()
        {
            TopFocusPlane = default;
            BottomFocusPlane = default;
            // The default depth is 100 microns spread over 2 planes, and both focus planes start
            // at their type's default value.
            TotalStackDepth = new PerseusLength(100, PerseusLength.LengthUnit.MICRON);
            NumberOfPlanes = 2;
            IsFocusStackEnabled = false;
            IsFocusStrategyOrAutoFocusSelected = false;
        }

        public void CopyFrom(IFocusStackingData other)
        {
            // A null source leaves every setting unchanged.
            if (other != null)
            {
                TopFocusPlane = other.TopFocusPlane;
                BottomFocusPlane = other.BottomFocusPlane;
                TotalStackDepth = other.TotalStackDepth;
                IsFocusStrategyOrAutoFocusSelected = other.IsFocusStrategyOrAutoFocusSelected;
                NumberOfPlanes = other.NumberOfPlanes;
                IsFocusStackEnabled = other.IsFocusStackEnabled;
            }
        }
    }
}
