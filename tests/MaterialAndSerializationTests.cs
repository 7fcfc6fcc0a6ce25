/*
 * Tests MaterialManager, the singleton reached through Get that loads material XML files from a
 * Materials folder beside its assembly. Also covers reading and writing material XML, the AZ
 * density curve, type discovery in SerializationHelpers and the old-name handling of
 * SemDataContractResolver. Tests that create the folder write files through WriteMaterialToXML,
 * reload, and delete the folder in finally, so the singleton returns to holding only the default
 * material. The resolver tests save an object, rewrite a namespace in the XML text, and check that
 * loading still gives the right type or value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AutoFunctionLibrarySem.AutoFunctions.AutoContrastBrightness_GainOffsetMaxContrast.Settings;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project.DataContractResolvers;
using Plugin.SEM.Model.Project.Material;
using Rendario.Common.Metadata;
using Xunit;

namespace Plugin.SEM.Model.Project.Tests
{
    public class MaterialAndSerializationTests
    {
        private const string DefaultId = "F9A6BD12-986B-42AA-B570-F651BE1E78F9";
        /// <summary>
        /// The IDs the vacuum-state lookup is expected to choose: the first for VacuumMode.High,
        /// the second for VacuumMode.SemHighVacuum.
        /// </summary>
        private const string HighVacuumId = "f61c96d7-b3f3-4559-a58c-fc446743d26e";
        private const string OtherVacuumId = "498E6495-46A8-4AFF-A3C3-2B8A0B34014E";

        /// <summary>
        /// Folder beside the assembly that holds MaterialManager. Whether it exists decides if only
        /// the default material is available.
        /// </summary>
        private static readonly string MaterialsFolder =
            Path.Combine(Path.GetDirectoryName(typeof(MaterialManager).Assembly.Location), "Materials");

        /// <summary>
        /// Every numeric field gets a distinct value, so a swapped field shows up in the round-trip
        /// comparison.
        /// </summary>
        private static AZDensityCurveMaterial NewMaterial(string id, string name)
        {
            return new AZDensityCurveMaterial(id, name, 12.5, 47.25, 8.75, 2.5, 300.5, 0.75,
                a: 7.125, z: 4.0625, density: 1.29, a1: 3.3, a2: 1.55, a3: 0.91);
        }

        private static void WriteMaterialFile(string fileName, IMaterial material)
        {
            // Get is touched before the folder exists, so the singleton's first load cannot throw.
            XElement xml = MaterialManager.Get.WriteMaterialToXML("", material);
            // The folder is created only after the manager exists. Each material is then saved as
            // its own file.
            Directory.CreateDirectory(MaterialsFolder);
            xml.Save(Path.Combine(MaterialsFolder, fileName));
        }

        private static void RemoveMaterialsFolder()
        {
            if (Directory.Exists(MaterialsFolder))
            {
                Directory.Delete(MaterialsFolder, true);
            }
            // Reloads after deleting, so the shared manager drops this test's materials and holds
            // the default again.
            MaterialManager.Get.RealodMaterials();
        }

        [Fact]
        public void RealodMaterials_WithoutMaterialsFolderHoldsOnlyDefaultAndVacuumLookupFallsBackToIt()
        {
            // Relies on every other test deleting the folder it made.
            Assert.False(Directory.Exists(MaterialsFolder));
            MaterialManager.Get.RealodMaterials();

            IMaterial material = Assert.Single(MaterialManager.Get.GetAvailableMaterials());
            Assert.Equal(DefaultId, material.ID);
            Assert.Equal("Biological Sample (default)", material.Name);
            Assert.Same(material, MaterialManager.Get.GetMaterial(DefaultId));
            // With only the default loaded, both vacuum lookups fall back to that same instance.
            Assert.Same(material, MaterialManager.Get.TryGetMaterialBasedOnVacuumState(VacuumMode.High));
            Assert.Same(material, MaterialManager.Get.TryGetMaterialBasedOnVacuumState(VacuumMode.SemHighVacuum));
        }

        [Fact]
        public void RealodMaterials_LoadsEveryFileAndVacuumStatePicksByFixedIds()
        {
            try
            {
                WriteMaterialFile("High.xml", NewMaterial(HighVacuumId, "High vacuum resin"));
                WriteMaterialFile("Low.xml", NewMaterial(OtherVacuumId, "Low vacuum tissue"));
                MaterialManager.Get.RealodMaterials();

                // Descending file-name order puts Low.xml before High.xml.
                Assert.Equal(new[] { "Low vacuum tissue", "High vacuum resin" },
                    MaterialManager.Get.GetAvailableMaterials().Select(m => m.Name));
                Assert.Equal("High vacuum resin", MaterialManager.Get.GetMaterial(HighVacuumId).Name);
                Assert.Null(MaterialManager.Get.GetMaterial("no-such-id"));
                // Once files supply materials, the default is not added.
                Assert.Null(MaterialManager.Get.GetMaterial(DefaultId));
                Assert.Equal(HighVacuumId, MaterialManager.Get.TryGetMaterialBasedOnVacuumState(VacuumMode.High).ID);
                Assert.Equal(OtherVacuumId, MaterialManager.Get.TryGetMaterialBasedOnVacuumState(VacuumMode.SemHighVacuum).ID);
            }
            finally
            {
                RemoveMaterialsFolder();
            }
        }

        [Fact]
        public void RealodMaterials_RepeatedIdThrowsNamingEarlierSortedFileAndKeepsTheOthers()
        {
            try
            {
                WriteMaterialFile("A.xml", NewMaterial("dup", "from A"));
                WriteMaterialFile("B.xml", NewMaterial("dup", "from B"));
                WriteMaterialFile("C.xml", NewMaterial("unique", "from C"));

                // B.xml loads first in descending order, so A.xml is the file whose ID collides
                // and the one the message names.
                var error = Assert.Throws<InvalidOperationException>(() => MaterialManager.Get.RealodMaterials());
                Assert.Contains(Path.Combine(MaterialsFolder, "A.xml"), error.Message);
                Assert.DoesNotContain("B.xml", error.Message);
                // Files load in descending name order, so B wins the ID and no default is added.
                Assert.Equal(new[] { "from C", "from B" },
                    MaterialManager.Get.GetAvailableMaterials().Select(m => m.Name));

                // The first access, as Get makes it, logs the collision and keeps the materials.
                var first = (MaterialManager)Activator.CreateInstance(typeof(MaterialManager), nonPublic: true);
                Assert.Equal(new[] { "from C", "from B" }, first.GetAvailableMaterials().Select(m => m.Name));
            }
            finally
            {
                RemoveMaterialsFolder();
            }
        }

        [Fact]
        public void WriteThenReadMaterialFromXML_RoundTripsUnderCommaDecimalCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // German culture writes decimals with a comma, and the name itself contains a
                // comma. Any culture-dependent formatting or parsing would therefore change a
                // value.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var written = NewMaterial("round-trip", "Resin 1,5");

                var read = (AZDensityCurveMaterial)MaterialManager.Get.ReadMaterialFromXML(
                    MaterialManager.Get.WriteMaterialToXML("", written));

                // All fourteen values are compared as one array, so a failure shows every mismatch
                // at once.
                Assert.Equal(
                    new object[] { written.ID, written.Name, written.DefaultFirstSliceDepth, written.DefaultLastSliceDepth,
                        written.DefaultSliceThickness, written.MinimumSliceDepth, written.MaximumSliceDepth,
                        written.MinimumSliceThickness, written.A, written.Z, written.Density, written.A1, written.A2, written.A3 },
                    new object[] { read.ID, read.Name, read.DefaultFirstSliceDepth, read.DefaultLastSliceDepth,
                        read.DefaultSliceThickness, read.MinimumSliceDepth, read.MaximumSliceDepth,
                        read.MinimumSliceThickness, read.A, read.Z, read.Density, read.A1, read.A2, read.A3 });
            }
            finally
            {
                // Restores the thread's culture so later tests parse numbers as before.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReadMaterialFromXML_RefusesMissingOrUnknownType()
        {
            // Builds a fresh valid element for each case, then applies one damaging edit to its
            // Type child.
            XElement Xml(Action<XElement> change)
            {
                XElement element = MaterialManager.Get.WriteMaterialToXML("", NewMaterial("t", "t"));
                change(element);
                return element;
            }

            // Each case throws ArgumentException: no Type element, an unknown name, and a numeric
            // value.
            Assert.Throws<ArgumentException>(() => MaterialManager.Get.ReadMaterialFromXML(Xml(e => e.Element("Type").Remove())));
            Assert.Throws<ArgumentException>(() => MaterialManager.Get.ReadMaterialFromXML(Xml(e => e.Element("Type").Value = "Glass")));
            // A number parses as an undefined MaterialType and reaches the dispatch's fallback.
            Assert.Throws<ArgumentException>(() => MaterialManager.Get.ReadMaterialFromXML(Xml(e => e.Element("Type").Value = "7")));
        }

        [Fact]
        public void AZDensityCurveMaterial_GetLandingEnergyInvertsGetDepth()
        {
            // Reloads so the default material is present even if an earlier test left other
            // materials behind.
            MaterialManager.Get.RealodMaterials();
            var material = (IMaterialAZDensityCurve)MaterialManager.Get.GetMaterial(DefaultId);

            // 4.6 * 6.668 * 2^1.67 / (3.5949^0.89 * 1.29) = 24.228
            double depth = material.GetDepth(2000);
            // The depth for 2000 is checked to three decimals, then fed back in. GetLandingEnergy
            // must return 2000 to six decimals.
            Assert.Equal(24.228, depth, 3);
            Assert.Equal(2000, material.GetLandingEnergy(depth), 6);
        }

        [Fact]
        public void GetAllSerializableTypes_ListsOnlyPublicConcreteNonGenericCreatableTypes()
        {
            // Scans the assembly with this name. The serializable model types must be included,
            // while the three excluded types and any duplicates must not.
            List<Type> model = SerializationHelpers.GetAllSerializableTypes("Rendario.Applications.Perseus.Plugin.SEM.Model.Project").ToList();
            Assert.Contains(typeof(SemAppSettings), model);
            Assert.Contains(typeof(SemAcquisitionParameters), model);
            Assert.Contains(typeof(AZDensityCurveMaterial), model);
            Assert.Contains(typeof(SemDataContractResolver), model);
            Assert.DoesNotContain(typeof(ReducedAreaLoc.LocationChangePosition), model);
            Assert.DoesNotContain(typeof(BeamModeDescription), model);
            Assert.DoesNotContain(typeof(SerializationHelpers), model);
            Assert.Equal(model.Count, model.Distinct().Count());
        }

        [Fact]
        public void GetAllSerializableTypes_MissingAssemblyGivesEmptyList()
        {
            IEnumerable<Type> types = SerializationHelpers.GetAllSerializableTypes("No.Such.Assembly");

            // A name that matches no assembly gives an empty sequence, not null.
            Assert.NotNull(types);
            Assert.Empty(types);
        }

        [Fact]
        public void SemDataContractResolver_LoadsSettingsSavedUnderOldAutoFuncLibNamespace()
        {
            string xml = Xml.Save(new AutofunctionDefinition { Settings = new AutoContrastBrightnessSettings() })
                .Replace("AutoFunctionLibrarySem.AutoFunctions", "AutoFuncLib.Autofunctions");
            // Confirms the rewrite actually happened, so the load really has to read the
            // AutoFuncLib.Autofunctions name.
            Assert.Contains("/AutoFuncLib.Autofunctions.", xml);

            var loaded = Xml.Load<AutofunctionDefinition>(xml);

            // The resolver maps that name back, yielding the current settings type.
            Assert.IsType<AutoContrastBrightnessSettings>(loaded.Settings);
        }

        [Fact]
        public void SemDataContractResolver_LoadsBeamTypeOfUnknownNamespaceAsUnknownTypeHolder()
        {
            string saved = Xml.Save(new SemAcquisitionParameters { BeamType = BeamType.BACKSCATTER });
            // Moves BeamType's data contract into a namespace no known type uses. The NotEqual
            // check proves the text changed.
            string xml = saved.Replace("http://schemas.datacontract.org/2004/07/Rendario.Common.Metadata", "http://example.org/Gone.Metadata");
            Assert.NotEqual(saved, xml);

            var loaded = Xml.Load<SemAcquisitionParameters>(xml);

            // Saving again still writes BACKSCATTER, so the value survives in the holder for
            // unknown contracts.
            Assert.Contains(">BACKSCATTER<", Xml.Save(loaded));
        }
    }
}
