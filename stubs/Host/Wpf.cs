// Stand-in for the WPF types System.Windows.Point and System.Windows.Media.Media3D.Matrix3D;
// WPF is not rebuilt here, these are plain values that load and save.
using System.Linq;
using System.Runtime.Serialization;

namespace System.Windows
{
    /// <summary>
    /// A point; the model only names it as a known type.
    /// </summary>
    [DataContract]
    public struct Point
    {
    }
}

namespace System.Windows.Media.Media3D
{
    /// <summary>
    /// A 4 x 4 matrix held as its 16 values, row by row.
    /// </summary>
    [DataContract]
    public struct Matrix3D : IEquatable<Matrix3D>
    {
        [DataMember]
        private double[] values;

        public Matrix3D(double m11, double m12, double m13, double m14,
            double m21, double m22, double m23, double m24,
            double m31, double m32, double m33, double m34,
            double offsetX, double offsetY, double offsetZ, double m44)
        {
            values = new[] { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, offsetX, offsetY, offsetZ, m44 };
        }

        public static Matrix3D Identity => new Matrix3D(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        public bool Equals(Matrix3D other) => (values ?? new double[16]).SequenceEqual(other.values ?? new double[16]);

        public override bool Equals(object obj) => obj is Matrix3D other && Equals(other);

        public override int GetHashCode() => values == null ? 0 : values.Aggregate(17, (hash, value) => hash * 31 + value.GetHashCode());
    }
}
