using System.Runtime.Serialization;

namespace Plugin.SEM.Datastructures
{
    public enum RegistrationTransformations
    {
        Basic
    }

    /// <summary>
    /// Identifies an autofunction run whose result an energy level keeps.
    /// </summary>
    [DataContract]
    public class AutoFunctionInfo
    {
    }

    /// <summary>
    /// The result of an autofunction run kept for an energy level.
    /// </summary>
    [DataContract]
    public class AutofunctionResult
    {
    }
}

namespace Plugin.SEM.Datastructures.Enums
{
    public enum VacuumMode
    {
        SemHighVacuum,
        High
    }
}
