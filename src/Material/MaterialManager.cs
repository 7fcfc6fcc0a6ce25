/*
 * Keeps a process-wide catalogue of sample materials, loaded from XML files in a Materials folder
 * beside the assembly, and converts materials to and from XML. RealodMaterials reads each file
 * through ReadMaterialFromXML, which dispatches on the Type element to the A-Z density curve
 * reader, and that reader takes the shared fields from ReadGeneralMaterialFromXML. Writing mirrors
 * this through WriteMaterialToXML and WriteGeneralMaterialToXML. Lookup by ID, the full list and
 * the vacuum-based choice all read one list, which each reload rebuilds from scratch and which
 * falls back to a single hardcoded material when nothing loads.
 */
using Maps.Common.Utils;
using Maps.LoggingService;
using Plugin.SEM.Autofunctions;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Plugin.SEM.Model.Project.Material
{
    /// <summary>
    /// Process-wide singleton reached through Get. The constructor loads the catalogue, so the
    /// first access does file I/O; files that share an ID are logged there, not thrown.
    /// </summary>
    public sealed class MaterialManager : IMaterialManager
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so the constructor, and with it the first disk load,
        /// runs once even when several threads reach Get at the same time.
        /// </summary>
        private static readonly Lazy<MaterialManager> lazy = new Lazy<MaterialManager>(() => new MaterialManager());
        /// <summary>
        /// Guard checked by GetAvailableMaterials and GetMaterial; it turns true at the start of
        /// RealodMaterials, before any file is read.
        /// </summary>
        private bool availableMaterialsInitialized = false;
        private List<IMaterial> availableMaterials;

        public static IMaterialManager Get { get { return lazy.Value; } }

        /// <summary>
        /// This class is a singleton.
        /// </summary>
        private MaterialManager()
        {
            // A throw here would stay cached by the Lazy and leave the catalogue unreachable.
            try
            {
                // Only InvalidOperationException is caught here, which is the duplicate-ID case;
                // XML or number-parsing errors from a material file still escape and fail the
                // Lazy.
                RealodMaterials();
            }
            catch (InvalidOperationException ex)
            {
                Log.Error(this, ex.Message);
            }
        }

        public void RealodMaterials()
        {
            // A fresh list is assigned rather than the old one cleared, so a list already handed
            // out by GetAvailableMaterials keeps its old contents.
            availableMaterials = new List<IMaterial>();
            this.availableMaterialsInitialized = true;

            //try to load materials from the xml files
            string materialFolderPath = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), "Materials");
            if (Directory.Exists(materialFolderPath))
            {
                string[] materialFiles = Directory.GetFiles(materialFolderPath, "*.xml");
                // Sorts file names, without extension, in descending order, and the first file
                // with a given ID wins. For steel.xml and carbon.xml sharing an ID, steel is kept
                // and carbon is logged.
                Array.Sort(materialFiles, (x, y) => Path.GetFileNameWithoutExtension(y).CompareTo(Path.GetFileNameWithoutExtension(x)));

                string collisionLog = "";
                foreach (string materialFile in materialFiles)
                {
                    using (var reader = File.OpenText(materialFile))
                    {
                        IMaterial material = ReadMaterialFromXML((XDocument.Load(reader)).Root);

                        // IDs are compared with ordinal string equality, so IDs that differ only
                        // in letter case count as distinct materials.
                        if (availableMaterials.Find((x) => x.ID == material.ID) != null)
                        {
                            collisionLog += $"Material file \"{materialFile}\" contains material with the same id as some other previously loaded material (loading in reverse alphabetical order).\n";
                            continue;
                        }

                        availableMaterials.Add(material);
                    }
                }

                // The throw comes after the loop, so every non-colliding material is already in
                // the list and the flag is set; the constructor then logs the message and the
                // catalogue stays usable.
                if (collisionLog != "")
                    throw new InvalidOperationException(collisionLog.TrimEnd());
            }

            // The list is empty here when the folder is missing or has no XML files; the hardcoded
            // material then keeps lookups from returning an empty catalogue.
            if (availableMaterials.Count == 0)
            {
                Log.Error(this, "No material found in Materials folder, please add some! Hardcoded material will be used");

                //add some default material
                AZDensityCurveMaterial material = new AZDensityCurveMaterial(
                    iD: "F9A6BD12-986B-42AA-B570-F651BE1E78F9",
                    name: "Biological Sample (default)",
                    defaultFirstSliceDepth: 10,
                    defaultLastSliceDepth: 50,
                    defaultSliceThickness: 10,
                    minimumSliceDepth: 10,
                    maximumSliceDepth: 250,
                    minimumSliceThickness: 1,
                    a: 6.668, z: 3.5949, density: 1.29, a1: 4.6, a2: 1.67, a3: 0.89
                    );

                availableMaterials.Add(material);
            }
        }

        /// <summary>
        /// Method which returns available materials.
        /// </summary>
        public IList<IMaterial> GetAvailableMaterials()
        {
            if (!this.availableMaterialsInitialized)
            {
                throw new InvalidOperationException("Materials were not loaded yet.");
            }

            // Returns the internal list itself, so a caller's changes are seen by GetMaterial
            // until the next reload replaces the list.
            return availableMaterials;
        }

        /// <summary>
        /// Method which returns material identified by material ID
        /// </summary>
        public IMaterial GetMaterial(string materialID)
        {
            if (!this.availableMaterialsInitialized)
            {
                throw new InvalidOperationException("Materials were not loaded yet.");
            }

            // Returns null when no material has exactly this ID.
            return availableMaterials.FirstOrDefault(x => x.ID == materialID);
        }

        /// <summary>
        /// Dispatch to WriteXXXMaterialToXML methods
        /// </summary>
        public XElement WriteMaterialToXML(string elementName, IMaterial material)
        {
            // Only the A-Z density curve type has a writer; any other type throws
            // ArgumentException.
            switch (material.Type)
            {
                case MaterialType.AZDensityCurve:
                    return WriteAZDensityCurveMaterialToXML(elementName, (IMaterialAZDensityCurve)material);
            }

            throw new ArgumentException("Unknown material type");
        }

        /// <summary>
        /// Dispatch to ReadXXXMaterialFromXML methods
        /// </summary>
        public IMaterial ReadMaterialFromXML(XElement xElement)
        {
            MaterialType materialType;
            // The Type text is matched case-insensitively against MaterialType names, so
            // azdensitycurve also matches; text that names no member makes Enum.Parse throw
            // ArgumentException.
            if (xElement.Element("Type") != null)
                materialType = (MaterialType)Enum.Parse(typeof(MaterialType), xElement.Element("Type").Value, ignoreCase: true);
            else
                throw new ArgumentException("Material type not present in the XML");

            switch (materialType)
            {
                case MaterialType.AZDensityCurve:
                    return ReadAZDensityCurveMaterial(xElement);
            }

            throw new ArgumentException("Unknown material type");
        }

        /// <summary>
        /// Write A-Z density curve material to XML
        /// </summary>
        private XElement WriteAZDensityCurveMaterialToXML(string elementName, IMaterialAZDensityCurve material)
        {
            // An empty element name falls back to AZDensityCurveMaterial. The version attribute
            // written here is not checked by ReadMaterialFromXML.
            XElement output = WriteGeneralMaterialToXML(
                                    elementName == "" ? "AZDensityCurveMaterial" : elementName,
                                    "1",
                                    material
                                    );

            output.Add(new XElement("A", material.A),
                new XElement("Z", material.Z),
                new XElement("Density", material.Density),
                new XElement("A1", material.A1),
                new XElement("A2", material.A2),
                new XElement("A3", material.A3));

            return output;
        }

        /// <summary>
        /// Writes a version of generic material to XML
        /// </summary>
        /// <returns>
        /// The XML root element with the given version number.
        /// </returns>
        private XElement WriteGeneralMaterialToXML(string elementName, string version, IMaterial material)
        {
            // Type is written as the enum member name, which is the text ReadMaterialFromXML
            // parses back.
            return new XElement(elementName,
                new XAttribute("Version", version),
                new XElement("Type", material.Type),
                new XElement("ID", material.ID),
                new XElement("Name", material.Name),
                new XElement("DefaultFirstSliceDepth", material.DefaultFirstSliceDepth),
                new XElement("DefaultLastSliceDepth", material.DefaultLastSliceDepth),
                new XElement("DefaultSliceThickness", material.DefaultSliceThickness),
                new XElement("MinimumSliceDepth", material.MinimumSliceDepth),
                new XElement("MaximumSliceDepth", material.MaximumSliceDepth),
                new XElement("MinimumSliceThickness", material.MinimumSliceThickness)
                );
        }

        /// <summary>
        /// Read A-Z density curve material from XML
        /// </summary>
        public IMaterial ReadAZDensityCurveMaterial(XElement xElement)
        {
            // XElement writes doubles in XmlConvert's culture-independent format, so parsing
            // inside this invariant-culture scope reads back what WriteAZDensityCurveMaterialToXML
            // produced. A missing element makes .Value throw NullReferenceException and a
            // malformed number throws FormatException, and the constructor catches neither.
            using (CultureBlock.UseInvariantCulture())
            {
                ReadGeneralMaterialFromXML(xElement, out string id, out string name, out double defaultFirstSliceDepth, out double defaultLastSliceDepth, out double defaultSliceThickness, out double minimumSliceDepth, out double maximumSliceDepth, out double minimumSliceThickness);
                double A = double.Parse(xElement.Element("A").Value);
                double Z = double.Parse(xElement.Element("Z").Value);
                double Density = double.Parse(xElement.Element("Density").Value);
                double A1 = double.Parse(xElement.Element("A1").Value);
                double A2 = double.Parse(xElement.Element("A2").Value);
                double A3 = double.Parse(xElement.Element("A3").Value);

                return new AZDensityCurveMaterial(id, name, defaultFirstSliceDepth, defaultLastSliceDepth, defaultSliceThickness, minimumSliceDepth, maximumSliceDepth, minimumSliceThickness, A, Z, Density, A1, A2, A3);
            }
        }

        public void ReadGeneralMaterialFromXML(XElement xElement, out string iD, out string name, out double defaultFirstSliceDepth, out double defaultLastSliceDepth, out double defaultSliceThickness, out double minimumSliceDepth, out double maximumSliceDepth, out double minimumSliceThickness)
        {
            // ID and Name are taken as raw element text without trimming, and a missing element
            // throws NullReferenceException.
            iD = xElement.Element("ID").Value;
            name = xElement.Element("Name").Value;

            using (CultureBlock.UseInvariantCulture())
            {
                defaultFirstSliceDepth = double.Parse(xElement.Element("DefaultFirstSliceDepth").Value);
                defaultLastSliceDepth = double.Parse(xElement.Element("DefaultLastSliceDepth").Value);
                defaultSliceThickness = double.Parse(xElement.Element("DefaultSliceThickness").Value);

                minimumSliceDepth = double.Parse(xElement.Element("MinimumSliceDepth").Value);
                maximumSliceDepth = double.Parse(xElement.Element("MaximumSliceDepth").Value);
                minimumSliceThickness = double.Parse(xElement.Element("MinimumSliceThickness").Value);
            }
        }

        /// <summary>
        /// Should try to GET material based on sample state. Mostly it's high or low vacuum
        /// </summary>
        public IMaterial TryGetMaterialBasedOnVacuumState(VacuumMode vacuumMode)
        {
            IMaterial material = null;
            try
            {
                // Each vacuum mode maps to one fixed material ID. The catch only logs, so any
                // failure falls through to the fallback below.
                if (vacuumMode == VacuumMode.High)
                    material = GetMaterial("f61c96d7-b3f3-4559-a58c-fc446743d26e");
                else
                    material = GetMaterial("498E6495-46A8-4AFF-A3C3-2B8A0B34014E");
            }
            catch (Exception e)
            {
                Log.Error(this, "unable to load approriate material", e);
            }

            if (material == null)
            {
                Log.Warning(this, "TryGetMaterialBasedOnVacuumState didn't found convenient material. Lets' take first available.");
                // Takes the first material in load order, which is the loaded file whose name
                // sorts last alphabetically, or the hardcoded default.
                material = availableMaterials.FirstOrDefault();
            }

            return material;
        }
    }
}
