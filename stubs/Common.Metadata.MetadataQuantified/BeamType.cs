// Stand-in for the host application's metadata type BeamType (Rendario.Common.Metadata), written
// for this build.
namespace Rendario.Common.Metadata
{
    public enum BeamType
    {
        Electron,
        BACKSCATTER,
        SECONDARYELECTRONS
    }
}
