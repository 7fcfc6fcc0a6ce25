/*
 * Describes sample materials. Each IMaterial has an ID, a name, slice depth and thickness limits,
 * and two conversions between landing energy and depth. IMaterialManager loads and lists
 * materials, looks one up by ID, reads and writes materials as XML, and picks one for a vacuum
 * mode. IMaterialAZDensityCurve is the variant that carries A, Z, Density and A1 to A3.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Interfaces
{
    public interface IMaterial
    {
        string ID { get; }
        string Name { get; }
        MaterialType Type { get; }
        double DefaultFirstSliceDepth { get; }
        double DefaultLastSliceDepth { get; }
        double DefaultSliceThickness { get; }
        double MinimumSliceDepth { get; }
        double MaximumSliceDepth { get; }
        double MinimumSliceThickness { get; }
        /// <summary>
        /// GetDepth and GetLandingEnergy convert in opposite directions between the same two
        /// quantities.
        /// </summary>
        double GetDepth(double landingEnergy);
        double GetLandingEnergy(double depth);
    }

    /// <summary>
    /// A material whose depth follows an A-Z-density curve of the landing energy.
    /// </summary>
    public interface IMaterialAZDensityCurve : IMaterial
    {
        double A { get; }
        double Z { get; }
        double Density { get; }
        double A1 { get; }
        double A2 { get; }
        double A3 { get; }
    }

    public interface IMaterialManager
    {
        void RealodMaterials();
        IList<IMaterial> GetAvailableMaterials();
        IMaterial GetMaterial(string materialID);
        XElement WriteMaterialToXML(string elementName, IMaterial material);
        IMaterial ReadMaterialFromXML(XElement xElement);
        IMaterial ReadAZDensityCurveMaterial(XElement xElement);
        /// <summary>
        /// Returns through out parameters every IMaterial field except Type, in the same order as
        /// the IMaterial members.
        /// </summary>
        void ReadGeneralMaterialFromXML(XElement xElement, out string iD, out string name, out double defaultFirstSliceDepth, out double defaultLastSliceDepth, out double defaultSliceThickness, out double minimumSliceDepth, out double maximumSliceDepth, out double minimumSliceThickness);
        IMaterial TryGetMaterialBasedOnVacuumState(VacuumMode vacuumMode);
    }
}
