using System.Runtime.Serialization;

namespace Plugin.SEM.Autofunctions
{
    /// <summary>
    /// Settings of the position alignment autofunction, saved with the acquisition parameters.
    /// </summary>
    [DataContract]
    public class PositionAlignmentSettings
    {
    }
}
