/*
 * Checks SemAppSettings and SemAppSettingsProxy: their constructor defaults, XML round trips
 * through Xml.Save and Xml.Load, and how edits inside sub-settings objects, preview items and the
 * template dictionary show up as one change notice on the parent. Most tests attach the list from
 * Changes.Record, make a sequence of edits, then compare the recorded property names in order.
 * WithoutEntry edits saved XML to drop one stored entry, so the load tests can see which defaults
 * fill the gap. The proxy test works on a process-wide instance and restores its backing object
 * and values in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Plugin.SEM.Datastructures.Enums;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;

namespace Plugin.SEM.Model.Project.Tests
{
    public class AppSettingsTests
    {
        /// <summary>
        /// Namespace of the DataContractSerializer collection elements. Saved settings hold their
        /// values as KeyValueOfstringanyType entries with a Key child in this namespace, and
        /// WithoutEntry matches on those.
        /// </summary>
        private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";

        // Removes the stored entry `key`, searched inside the entry `parentKey` when one is given.
        private static string WithoutEntry(string xml, string key, string parentKey = null)
        {
            var doc = XDocument.Parse(xml);
            // With no parent, the search starts at the root. It therefore reaches entries at any
            // depth and takes the first match in document order.
            IEnumerable<XElement> scope = new[] { doc.Root };
            if (parentKey != null)
            {
                // Narrowing to the parent's element stops a same-named key elsewhere, such as a
                // top-level one, from being removed. The parent key must match exactly one entry,
                // or Single throws.
                scope = doc.Descendants(Arrays + "KeyValueOfstringanyType").Where(e => (string)e.Element(Arrays + "Key") == parentKey);
            }
            // First throws when the key is absent under the scope. A misspelt key therefore fails
            // the test instead of leaving the XML unchanged.
            scope.Single().Descendants(Arrays + "KeyValueOfstringanyType").First(e => (string)e.Element(Arrays + "Key") == key).Remove();
            return doc.ToString();
        }

        /// <summary>
        /// Expects exactly one preview item per beam type, each with a 1024 by 884 scan resolution
        /// and a dwell raw value of 5e-7. The 1e-18 tolerance only absorbs floating-point noise.
        /// </summary>
        private static void AssertDefaultPreviewSettings(SemAppSettings settings)
        {
            Assert.Equal(2, settings.PreviewSettings.Count);
            foreach (var beamType in new[] { BeamType.BACKSCATTER, BeamType.SECONDARYELECTRONS })
            {
                var item = Assert.Single(settings.PreviewSettings, p => p.BeamType == beamType);
                Assert.Equal(1024, item.ScanResolution.Width);
                Assert.Equal(884, item.ScanResolution.Height);
                Assert.Equal(5e-7, item.DwellTime.RawValue, 1e-18);
            }
        }

        [Fact]
        public void Constructor_SetsDefaultsOfSubSettingsObjectsAndTopLevelValues()
        {
            // One value is sampled from each sub-settings object. A sub-object that is null, or
            // that lacks its defaults, makes this test fail.
            var s = new SemAppSettings();

            Assert.True(s.CreateHtmlReport);
            Assert.Equal(3.0, s.DefaultWhiteTailPercent);
            Assert.Equal(3.0, s.DefaultBlackTailPercent);
            Assert.True(s.PreferScanRotationForCreate);
            Assert.Equal(10, s.Instrument.ElectronBeamWakeUpTime_s);
            Assert.Equal(250.0, s.Slicer.MaxSliceThickness_nm);
            Assert.Equal(0.8, s.Stabilization.MinConfidenceThreshold);
            Assert.Equal(TimeSpan.FromMinutes(15), s.Acquisition.CriticalTileAcquisitionTime);
            Assert.Equal(new List<double> { 0, 30, 0 }, s.DebrisAnalysis.FeedDownByNM_minusDirection);
            Assert.Equal(0.125, s.ImageAnalysis.LD_threshold);
            Assert.Equal(10.0, s.AligningSettings.Stigmator_PercentualImprovementToNextRunTry);
            Assert.Equal(".tif", s.Processing.FileExtension);
            Assert.Empty(s.EmailNotification.Recipients);
            Assert.Empty(s.TemplatesSettings.DefaultTemplates);
            Assert.Equal("localhost", s.XtuiSettings.ServiceAddress);
        }

        [Fact]
        public void PreviewSettings_HoldOneBackscatterAndOneSecondaryElectronItem_AlsoAfterRoundTrips()
        {
            var s = new SemAppSettings();
            AssertDefaultPreviewSettings(s);

            // Runs two save/load cycles. If loading appended preview items instead of only filling
            // gaps, the second cycle would yield more than two items.
            var loaded = Xml.Load<SemAppSettings>(Xml.Save(Xml.Load<SemAppSettings>(Xml.Save(s))));

            AssertDefaultPreviewSettings(loaded);
        }

        [Fact]
        public void Load_AddsOnlyMissingPreviewBeamType_KeepsStoredOneAndHooksEachItemOnce()
        {
            var s = new SemAppSettings();
            // The saved file holds only the backscatter item. Its dwell is changed to 2 s so the
            // stored item can be told apart from a freshly made default.
            s.PreviewSettings.Remove(s.PreviewSettings.Single(p => p.BeamType == BeamType.SECONDARYELECTRONS));
            s.PreviewSettings[0].DwellTime = new Dwell(2, TimeUnit.Seconds);

            var loaded = Xml.Load<SemAppSettings>(Xml.Save(s));
            // Recording starts after the load, so only the two dwell edits below are counted.
            var names = Changes.Record(loaded);
            var backscatter = Assert.Single(loaded.PreviewSettings, p => p.BeamType == BeamType.BACKSCATTER);
            var added = Assert.Single(loaded.PreviewSettings, p => p.BeamType == BeamType.SECONDARYELECTRONS);
            Assert.Equal(2.0, backscatter.DwellTime.RawValue);
            backscatter.DwellTime = new Dwell(3, TimeUnit.Seconds);
            added.DwellTime = new Dwell(4, TimeUnit.Seconds);

            Assert.Equal(2, loaded.PreviewSettings.Count);
            Assert.Equal(884, added.ScanResolution.Height);
            // Expects one name per edit. An item hooked twice during loading would add extra
            // entries here.
            Assert.Equal(new[] { "PreviewSettings", "PreviewSettings" }, names);
        }

        [Fact]
        public void NestedChange_IsRaisedOnParentUnderParentPropertyName()
        {
            var s = new SemAppSettings();
            var names = Changes.Record(s);

            s.Stage.SettlingTime_ms = 2500;
            s.AligningSettings.Stigmator_DoSampling = true;
            s.PreviewSettings[0].DwellTime = new Dwell(1, TimeUnit.Seconds);
            s.TemplatesSettings.DefaultTemplates.Add(VacuumMode.High, Guid.NewGuid());
            s.XtuiSettings.ServicePort = 1;

            // Each edit deep inside a sub-object arrives once, in edit order, under the name of
            // the parent's property. This includes a dictionary Add and a change to a preview
            // item.
            Assert.Equal(new[] { "Stage", "AligningSettings", "PreviewSettings", "TemplatesSettings", "XtuiSettings" }, names);
        }

        [Fact]
        public void PreviewSettings_AddedItemsForwardChangesAndRemovedItemsStop()
        {
            var s = new SemAppSettings();
            var names = Changes.Record(s);
            var added = new SemAcquisitionParameters();
            var removed = s.PreviewSettings[0];

            s.PreviewSettings.Add(added);
            s.PreviewSettings.Remove(removed);
            // Drops whatever the Add and Remove raised themselves, so only the two dwell edits are
            // judged.
            names.Clear();
            added.DwellTime = new Dwell(1, TimeUnit.Seconds);
            removed.DwellTime = new Dwell(1, TimeUnit.Seconds);

            // Only the added item's edit is seen. The removed item is unhooked, so its dwell edit
            // raises nothing on s.
            Assert.Equal(new[] { "PreviewSettings" }, names);
        }

        [Fact]
        public void Proxy_ForwardsBothWaysWithTheFirstBackingObjectAndAnnouncesEverythingOnSwap()
        {
            // Instance is shared across the process, so every value changed here is put back in
            // the finally block.
            var proxy = SemAppSettingsProxy.Instance;
            var original = proxy.BackingObject;
            bool advanced = original.ShowAdvancedSettings;
            bool prefer = original.PreferScanRotationForCreate;
            int settling = original.Stage.SettlingTime_ms;
            var replacement = new SemAppSettings();
            var names = Changes.Record(proxy);
            try
            {
                // The proxy hands out the backing object's own sub-objects rather than copies, and
                // reads scalar values through to it.
                Assert.Same(original.Stage, proxy.Stage);
                Assert.Same(original.PreviewSettings, proxy.PreviewSettings);
                Assert.Equal(original.DefaultScanRotation_deg, proxy.DefaultScanRotation_deg);

                proxy.ShowAdvancedSettings = !advanced;
                proxy.PreferScanRotationForCreate = !prefer;
                // A nested edit made directly on the backing object still reaches listeners on the
                // proxy, under the name Stage.
                original.Stage.SettlingTime_ms = settling + 1;

                Assert.Equal(!advanced, original.ShowAdvancedSettings);
                Assert.Equal(!prefer, original.PreferScanRotationForCreate);
                Assert.Equal(new[] { "ShowAdvancedSettings", "PreferScanRotationForCreate", "Stage" }, names);

                names.Clear();
                // Swapping the backing object announces BackingObject and every forwarded
                // property, once each.
                proxy.BackingObject = replacement;

                var expected = new[]
                {
                    "BackingObject", "PreviewSettings", "ShowAdvancedSettings", "Instrument", "Stage", "Slicer",
                    "Stabilization", "Acquisition", "DebrisAnalysis", "ImageAnalysis", "AligningSettings", "Processing",
                    "EmailNotification", "TemplatesSettings", "XtuiSettings", "VersionInfo", "CreateHtmlReport",
                    "DefaultWhiteTailPercent", "DefaultBlackTailPercent", "PreferScanRotationForCreate",
                    "DefaultScanRotation_deg", "AFLib_SaveDiagnosticsImages"
                };
                // Both sides are sorted because only the set of names is fixed, not their order.
                Assert.Equal(expected.OrderBy(n => n), names.OrderBy(n => n));
                Assert.Same(replacement.Stage, proxy.Stage);

                names.Clear();
                // After the swap, the old object is detached and its edits raise nothing. Only the
                // replacement's Stage edit is seen.
                original.ShowAdvancedSettings = advanced;
                original.Stage.SettlingTime_ms = settling;
                replacement.Stage.SettlingTime_ms = 1;
                Assert.Equal(new[] { "Stage" }, names);
            }
            finally
            {
                // Reattaches the original first, then restores the three values it held at the
                // start, whether or not an assertion failed.
                proxy.BackingObject = original;
                original.ShowAdvancedSettings = advanced;
                original.PreferScanRotationForCreate = prefer;
                original.Stage.SettlingTime_ms = settling;
            }
        }

        [Fact]
        public void SaveAndLoad_KeepsChangedValuesAndForwardsChangesOnTheLoadedObject()
        {
            var id = Guid.NewGuid();
            var s = new SemAppSettings();
            // Changes are spread over nested objects, a list, top-level values and the template
            // dictionary, so the round trip covers each kind of member.
            s.Stage.SettlingTime_ms = 2500;
            s.AligningSettings.Stigmator_DoSampling = true;
            s.XtuiSettings.ServiceAddress = "scope-pc";
            s.EmailNotification.Recipients.Add("a@b.c");
            s.ShowAdvancedSettings = true;
            s.DefaultWhiteTailPercent = 1.5;
            s.TemplatesSettings.DefaultTemplates.Add(VacuumMode.High, id);

            var loaded = Xml.Load<SemAppSettings>(Xml.Save(s));

            Assert.Equal(2500, loaded.Stage.SettlingTime_ms);
            Assert.True(loaded.AligningSettings.Stigmator_DoSampling);
            Assert.Equal("scope-pc", loaded.XtuiSettings.ServiceAddress);
            Assert.Equal(new[] { "a@b.c" }, loaded.EmailNotification.Recipients);
            Assert.True(loaded.ShowAdvancedSettings);
            Assert.Equal(1.5, loaded.DefaultWhiteTailPercent);
            // DefaultScanRotation_deg was never changed, so the loaded value is the default of
            // 137.
            Assert.Equal(137.0, loaded.DefaultScanRotation_deg);
            Assert.Equal(id, Assert.Single(loaded.TemplatesSettings.DefaultTemplates, e => e.Key == VacuumMode.High).Value);
            Assert.Equal("1.0.0", loaded.VersionInfo.Version);

            // These edits include a dictionary indexer set and a change to the second preview
            // item. They show that the loaded object has hooked its sub-objects again.
            var names = Changes.Record(loaded);
            loaded.Stage.SettlingTime_ms = 3000;
            loaded.TemplatesSettings.DefaultTemplates[VacuumMode.SemHighVacuum] = id;
            loaded.PreviewSettings[1].DwellTime = new Dwell(1, TimeUnit.Seconds);
            Assert.Equal(new[] { "Stage", "TemplatesSettings", "PreviewSettings" }, names);
        }

        [Fact]
        public void Load_GivesMembersMissingFromTheFileTheirDefaults()
        {
            var s = new SemAppSettings();
            s.DefaultScanRotation_deg = 90;
            s.DefaultWhiteTailPercent = 1.5;
            s.Stage.SettlingTime_ms = 2500;
            s.Stage.RPrecision_deg = 2;
            // Removes the top-level rotation entry and Stage's settling time. Their neighbours,
            // DefaultWhiteTailPercent and RPrecision_deg, stay stored.
            string xml = WithoutEntry(Xml.Save(s), "DefaultScanRotation_deg");
            xml = WithoutEntry(xml, "SettlingTime_ms", "Stage");

            var loaded = Xml.Load<SemAppSettings>(xml);

            // The removed members get their defaults of 137 and 1000, while the neighbours keep
            // their stored 1.5 and 2.
            Assert.Equal(137.0, loaded.DefaultScanRotation_deg);
            Assert.Equal(1.5, loaded.DefaultWhiteTailPercent);
            Assert.Equal(1000, loaded.Stage.SettlingTime_ms);
            Assert.Equal(2.0, loaded.Stage.RPrecision_deg);
        }

        [Fact]
        public void TemplatesSettings_NewInstanceRaisesDefaultTemplatesOncePerEdit()
        {
            var templates = new TemplatesSettings();
            var names = Changes.Record(templates);

            templates.DefaultTemplates.Add(VacuumMode.High, Guid.NewGuid());
            templates.DefaultTemplates[VacuumMode.High] = Guid.Empty;
            templates.DefaultTemplates.Remove(VacuumMode.High);

            // Add, indexer set and Remove each raise exactly one DefaultTemplates notice. This
            // holds on a freshly constructed instance, not only on one produced by a load.
            Assert.Equal(new[] { "DefaultTemplates", "DefaultTemplates", "DefaultTemplates" }, names);
        }
    }
}
