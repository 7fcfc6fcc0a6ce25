/*
 * Holds one quad's settings, namely an index fixed at construction, an enabled flag and a
 * detector, each stored through the base class's Get and Set under its property name. Clear resets
 * the flag and detector, and CopyFrom takes both from another definition while leaving QuadIndex
 * as it is.
 */
using System;
using Rendario.Applications.SAL;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// Quad Definition
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class QuadDefinition : SerializableBase, IQuadDefinition
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="index">The index of the quad</param>
        public QuadDefinition(int index)
        {
            // The setter is private, so the constructor is the only place QuadIndex is assigned.
            QuadIndex = index;
        }

        /// <summary>
        /// Gets or sets the Quad Index.
        /// </summary>
        public int QuadIndex
        {
            get => Get(nameof(QuadIndex));
            private set => Set(value, nameof(QuadIndex));
        }

        /// <inheritdoc />
        public bool Enabled
        {
            get => Get(nameof(Enabled));
            set => Set(value, nameof(Enabled));
        }

        /// <inheritdoc />
        public Detector Detector
        {
            get => Get(nameof(Detector));
            set => Set(value, nameof(Detector));
        }

        /// <inheritdoc />
        public void Clear()
        {
            Enabled = false;
            Detector = null;
        }

        /// <inheritdoc />
        public void CopyFrom(IQuadDefinition other)
        {
            // A null source is ignored and leaves this definition unchanged.
            if (other == null)
                return;
            Enabled = other.Enabled;
            Detector = other.Detector;
        }
    }
}
