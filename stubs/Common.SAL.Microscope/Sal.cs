// Stand-in for the host application's scanning layer types (Rendario.Applications.SAL), written
// for this build.
using System.Runtime.Serialization;

namespace Rendario.Applications.SAL
{
    /// <summary>
    /// A scan resolution in pixels; NULL (0 x 0) means none is set.
    /// </summary>
    [DataContract]
    public struct ScanResolution
    {
        public static readonly ScanResolution NULL = new ScanResolution(0, 0);

        public ScanResolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        [DataMember]
        public int Width { get; private set; }

        [DataMember]
        public int Height { get; private set; }
    }

    public enum BeamMode
    {
        None
    }

    /// <summary>
    /// A detector of the microscope; the model only stores and copies it.
    /// </summary>
    [DataContract]
    public class Detector
    {
    }

    /// <summary>
    /// An image resolution; the model only names it as a known type.
    /// </summary>
    [DataContract]
    public class ImageResolution
    {
    }
}
