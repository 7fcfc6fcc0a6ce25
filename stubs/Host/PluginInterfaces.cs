// Stand-in for the host application's plug-in interfaces (Maps.Plugins.Interfaces and
// Maps.Plugins.Interfaces.Services), written for this build.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Maps.Plugins.Interfaces
{
    /// <summary>
    /// The acquisition parameters of a tile layer, as the host sees them.
    /// </summary>
    public interface IAcquisitionParameters
    {
        void Clear();
        void CopyFrom(IAcquisitionParameters iAcquisitionParameters);
    }

    public class AcquisitionParameterCopyOptions
    {
        public static AcquisitionParameterCopyOptions Default => new AcquisitionParameterCopyOptions();

        /// <summary>
        /// Leaves the position of the target as it is.
        /// </summary>
        public bool IgnorePosition { get; set; }
    }

    [DataContract]
    public class TileCoord
    {
        [DataMember]
        public int Column { get; set; }

        [DataMember]
        public int Row { get; set; }
    }

    public interface ITile
    {
        int Column { get; }
        int Row { get; }
    }

    public interface ISelectedTileList
    {
        Guid Guid { get; }
        string Name { get; }
        IEnumerable<TileCoord> SelectedTiles { get; }
    }
}

namespace Maps.Plugins.Interfaces.Services
{
    public enum PlaneStatus
    {
        None,
        Acquired,
        Processing,
        Processed,
        Deleted
    }

    /// <summary>
    /// The host's service that tells whether the project has a focal reference plane.
    /// </summary>
    public interface IFocalReferencePlaneService
    {
        bool IsReferencePlaneSet { get; }
        event EventHandler IsReferencePlaneSetChanged;
    }
}
