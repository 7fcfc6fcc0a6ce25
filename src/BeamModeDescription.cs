/*
 * Pairs a display text with a BeamMode value; the constructor sets both, and both stay writable
 * afterwards.
 */
using Rendario.Applications.SAL;

namespace Plugin.SEM.Model.Project
{
    public class BeamModeDescription : Plugin.SEM.Interfaces.IBeamModeDescription
    {
        public string Description { get; set; }
        public BeamMode Mode { get; set; }

        public BeamModeDescription(string description, BeamMode mode)
        {
            Description = description;
            Mode = mode;
        }
    }
}
