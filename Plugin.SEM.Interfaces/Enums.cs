/*
 * Each enum has a single member, which is therefore also its zero default value.
 */
namespace Plugin.SEM.Interfaces.Enums
{
    public enum JobType
    {
        FullTilesetAcquisition
    }

    public enum AcquisitionType
    {
        Straight
    }

    public enum AutofunctionType
    {
        None
    }

    public enum MaterialType
    {
        AZDensityCurve
    }

    public enum AcquisitionOrder
    {
        None
    }
}
