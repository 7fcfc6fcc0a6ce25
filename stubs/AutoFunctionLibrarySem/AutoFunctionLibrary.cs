// Stand-in for the outside AutoFunctionLibrarySem library (autofunction settings), written for this build.
using System.Runtime.Serialization;
using AutoFunctionLibrarySem.Interfaces.Settings;

namespace AutoFunctionLibrarySem.Interfaces.Settings
{
    /// <summary>
    /// The settings of one autofunction.
    /// </summary>
    public interface ISettings
    {
        void CopyFrom(ISettings other);
    }
}

namespace AutoFunctionLibrarySem.Infrastructure.Structures
{
    /// <summary>
    /// A point in double coordinates; the model only stores and copies it.
    /// </summary>
    [DataContract]
    public class PointD
    {
    }
}

namespace AutoFunctionLibrarySem.AutoFunctions.AutoContrastBrightness_GainOffsetMaxContrast.Settings
{
    /// <summary>
    /// Settings of the contrast and brightness autofunction. It holds no value the model uses, so
    /// copying has nothing to take over.
    /// </summary>
    [DataContract]
    public class AutoContrastBrightnessSettings : ISettings
    {
        public void CopyFrom(ISettings other)
        {
        }
    }
}
