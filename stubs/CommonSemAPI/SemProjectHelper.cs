// Stand-in for the host application's CommonSemAPI (the open project and its tile layers) and
// its tile layer type (TileLayer in Maps.Plugins.Interfaces.Implementation), written for this build.
using System;
using System.Collections.Concurrent;
using Maps.Plugins.Interfaces.Implementation;
using Plugin.SEM.Interfaces;

namespace CommonSemAPI
{
    /// <summary>
    /// Hands out the helper of the host's open project.
    /// </summary>
    public static class SemProjectHelperAccess
    {
        private static readonly SemProjectHelper helper = new SemProjectHelper();

        public static SemProjectHelper Get()
        {
            return helper;
        }
    }

    /// <summary>
    /// The tile layers of the open project; the host's side adds and removes them.
    /// </summary>
    public class SemProjectHelper
    {
        private readonly ConcurrentDictionary<Guid, TileLayer> layers = new ConcurrentDictionary<Guid, TileLayer>();

        public void AddTileLayer(TileLayer layer)
        {
            layers[layer.Guid] = layer;
        }

        public bool RemoveTileLayer(Guid guid)
        {
            return layers.TryRemove(guid, out _);
        }

        /// <summary>
        /// The layer with this Guid, or null when the project has none.
        /// </summary>
        public TileLayer FindTilelayer(Guid guid)
        {
            return layers.TryGetValue(guid, out TileLayer layer) ? layer : null;
        }

        public ISemAcquisitionParameters GetTilesetParameters(TileLayer layer)
        {
            return layer?.AcquisitionParameters;
        }
    }
}

namespace Maps.Plugins.Interfaces.Implementation
{
    /// <summary>
    /// A tile layer of the project with its acquisition parameters.
    /// </summary>
    public class TileLayer
    {
        public TileLayer(Guid guid, ISemAcquisitionParameters acquisitionParameters)
        {
            Guid = guid;
            AcquisitionParameters = acquisitionParameters;
        }

        public Guid Guid { get; }

        public ISemAcquisitionParameters AcquisitionParameters { get; }
    }
}
