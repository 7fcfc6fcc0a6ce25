/*
 * Xunit tests for SemAcquisitionParameters and its child parameter objects: construction defaults,
 * CopyFrom with and without options, cloning, resetting, change-notification names, vacuum-mode
 * material choice, tileset classification, XML round trips, fiducial copies and VS quad handling.
 * CreateSource builds one fully populated instance that tests use as a copy source, a copy target
 * or a save input. Each test builds its own objects, so only process-wide singletons such as
 * MaterialManager.Get are shared. Notifications are checked against the ordered names recorded by
 * Changes.Record, where a nested property change appears as "Child.Property" followed by "Child".
 */
using System;
using System.Linq;
using AutoFunctionLibrarySem.AutoFunctions.AutoContrastBrightness_GainOffsetMaxContrast.Settings;
using AutoFunctionLibrarySem.Infrastructure.Structures;
using Maps.Plugins.Interfaces;
using Plugin.SEM.Datastructures.Enums;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project.Material;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;

namespace Plugin.SEM.Model.Project.Tests
{
    public class AcquisitionParametersTests
    {
        /// <summary>
        /// Minimal ITile so a SelectedTileList can be filled with plain column/row pairs.
        /// </summary>
        private sealed class Tile : ITile
        {
            public int Column { get; set; }
            public int Row { get; set; }
        }

        /// <summary>
        /// OrderInAcquisition 3 and HfwCorrectionMultiplier 2.0 differ from the int.MaxValue and
        /// 1.0 that a new target keeps, so the copy test can show these two are not taken.
        /// </summary>
        private static SemAcquisitionParameters CreateSource()
        {
            var source = new SemAcquisitionParameters
            {
                BeamType = BeamType.BACKSCATTER,
                LineIntegration = 4,
                ScanResolution = new ScanResolution(2048, 1768),
                Hfw = new Length(1e-4),
                DwellTime = new Dwell(500, TimeUnit.NanoSeconds),
                Tile00Center = new PointD(),
                OrderInAcquisition = 3,
                HfwCorrectionMultiplier = 2.0
            };
            source.ReducedAreaParameters.IsUsed = true;
            source.ProcessingParameters.Denoising = true;
            source.VsAcquisitionParameters.AcquireEveryNthCut = 5;
            source.FocusSettings.UseFocalPlane = true;
            source.FocusSettings.FocusStackingData.NumberOfPlanes = 7;
            source.MeaSettings.NumberOfEnergyLevels = 3;
            // The definition has a ReducedAreaGuid so the copy test can show that default copying
            // drops it.
            source.AutofunctionsDefinitions.Add(new AutofunctionDefinition
            {
                Name = "ACB",
                ReducedAreaGuid = Guid.NewGuid(),
                AutofunctionDescription = new AutofunctionDescription { ClassName = "AcbClass", Name = "ACB" },
                Settings = new AutoContrastBrightnessSettings()
            });
            // Two tiles, (1,2) then (3,4), let copy and reload tests check both coordinates and
            // order.
            var tiles = new SelectedTileList(Guid.NewGuid(), "Corners");
            tiles.AddTiles(new[] { new Tile { Column = 1, Row = 2 }, new Tile { Column = 3, Row = 4 } });
            source.AutofunctionSelectedTilesLists.Add(tiles);
            return source;
        }

        [Fact]
        public void Constructor_KeepsJobTypeAndPicksMaterialForVacuumMode()
        {
            var parameters = new SemAcquisitionParameters();

            var material = MaterialManager.Get.TryGetMaterialBasedOnVacuumState(VacuumMode.SemHighVacuum);
            // The job-type constructor stores the given value as CurrentJobType.
            Assert.Equal((JobType)1, new SemAcquisitionParameters((JobType)1).CurrentJobType);
            // A new instance's material matches the one picked for SemHighVacuum, which makes that
            // the default vacuum-mode choice.
            Assert.Same(material, parameters.MeaSettings.Material);
            // MeaSettings.Clear ran after the material was set, so the energy follows it.
            Assert.Equal(material.GetLandingEnergy(material.DefaultFirstSliceDepth), parameters.MeaSettings.StartingEnergy);
            // No dwell time is set yet, which the plain interface reads as 0 s.
            Assert.Equal(0, ((ISemAcquisitionParametersNoExtDep)parameters).DwellTime);
        }

        [Fact]
        public void CopyFrom_CopiesValuesChildrenAndPosition()
        {
            var source = CreateSource();
            var target = new SemAcquisitionParameters();

            // Default options copy everything, including the tile position.
            target.CopyFrom(source, AcquisitionParameterCopyOptions.Default);

            Assert.Equal(BeamType.BACKSCATTER, target.BeamType);
            Assert.Equal(4u, target.LineIntegration);
            Assert.Equal(new ScanResolution(2048, 1768), target.ScanResolution);
            // Assert.Same shows Hfw, DwellTime and Tile00Center are copied by reference, so source
            // and target share those objects.
            Assert.Same(source.Hfw, target.Hfw);
            Assert.Same(source.DwellTime, target.DwellTime);
            Assert.Same(source.Tile00Center, target.Tile00Center);
            Assert.True(target.ReducedAreaParameters.IsUsed);
            Assert.True(target.ProcessingParameters.Denoising);
            Assert.Equal(5, target.VsAcquisitionParameters.AcquireEveryNthCut);
            Assert.True(target.FocusSettings.UseFocalPlane);
            Assert.Equal(3, target.MeaSettings.NumberOfEnergyLevels);
            // VersionInfo is a separate object on the target but still reports version "1.1.0".
            Assert.NotSame(source.VersionInfo, target.VersionInfo);
            Assert.Equal("1.1.0", target.VersionInfo.Version);
            // These two are never copied.
            Assert.Equal(int.MaxValue, target.OrderInAcquisition);
            Assert.Equal(1.0, target.HfwCorrectionMultiplier);
        }

        [Fact]
        public void CopyFrom_IgnorePositionAndMissingSourceValuesKeepCurrentOnes()
        {
            // Here the populated object is the target and an almost empty one the source, so the
            // assertions show which source values count as missing.
            var target = CreateSource();
            var center = target.Tile00Center;
            var hfw = target.Hfw;
            var dwell = target.DwellTime;
            var source = new SemAcquisitionParameters { Tile00Center = new PointD(), BeamType = BeamType.SECONDARYELECTRONS };

            // IgnorePosition keeps the target's Tile00Center; unset resolution, Hfw and dwell in
            // the source leave the target's values, while BeamType and the child
            // ReducedAreaParameters (IsUsed false) are copied over.
            target.CopyFrom(source, new AcquisitionParameterCopyOptions { IgnorePosition = true });

            Assert.Same(center, target.Tile00Center);
            Assert.Equal(new ScanResolution(2048, 1768), target.ScanResolution);
            Assert.Same(hfw, target.Hfw);
            Assert.Same(dwell, target.DwellTime);
            Assert.Equal(BeamType.SECONDARYELECTRONS, target.BeamType);
            Assert.False(target.ReducedAreaParameters.IsUsed);

            // A resolution with one dimension equal to NULL's counts as none.
            source.ScanResolution = new ScanResolution(1024, 0);
            // The overload without options copies position, so Tile00Center now becomes the
            // source's object.
            target.CopyFrom(source);
            Assert.Equal(new ScanResolution(2048, 1768), target.ScanResolution);
            Assert.Same(source.Tile00Center, target.Tile00Center);
        }

        [Fact]
        public void CopyFrom_Twice_LeavesOneCopyOfEachListAndDefinitionWithoutReducedArea()
        {
            var source = CreateSource();
            var target = new SemAcquisitionParameters();

            target.CopyFrom(source);
            // A second copy must replace the definitions and tile lists, not append to them,
            // leaving exactly one of each.
            target.CopyFrom(source);

            var copied = Assert.Single(target.AutofunctionsDefinitions);
            var original = source.AutofunctionsDefinitions[0];
            // The copied definition is a new object with its ReducedAreaGuid dropped, its
            // description shared by reference and its settings a new instance of the same type.
            Assert.NotSame(original, copied);
            Assert.Equal("ACB", copied.Name);
            Assert.Null(copied.ReducedAreaGuid);
            Assert.Same(original.AutofunctionDescription, copied.AutofunctionDescription);
            Assert.IsType<AutoContrastBrightnessSettings>(copied.Settings);
            Assert.NotSame(original.Settings, copied.Settings);

            var list = Assert.Single(target.AutofunctionSelectedTilesLists);
            // The tile list is a new object yet keeps the source's Guid and tile order.
            Assert.NotSame(source.AutofunctionSelectedTilesLists[0], list);
            Assert.Equal(source.AutofunctionSelectedTilesLists[0].Guid, list.Guid);
            Assert.Equal(new[] { (1, 2), (3, 4) }, list.SelectedTiles.Select(t => (t.Column, t.Row)));
        }

        [Fact]
        public void Clone_GivesSeparateCopy()
        {
            var source = CreateSource();

            var clone = source.Clone();

            Assert.NotSame(source, clone);
            Assert.Equal(BeamType.BACKSCATTER, clone.BeamType);
        }

        [Fact]
        public void ResetAcquisition_ClearsCorrectionsAndPlanesKeepsSettings()
        {
            var parameters = CreateSource();
            // The cast reaches the correction members of the concrete VS parameters type.
            var vs = (VsAcquisitionParameters)parameters.VsAcquisitionParameters;
            vs.LastOverviewCorrection = new BeamShiftXYCorrection(1, 2);
            var drift = new DoublePair(5, 6);
            vs.LongTermDriftCorrection = drift;
            vs.LastCorrections.Add(new Pair<int>(1, 1), new BeamShiftXYCorrection(2, 3));
            parameters.ProcessingParameters.PlaneInfos.Add(0, new SemPlaneInfo(0));
            // Recording starts before the reset so the LastCorrections notification it raises is
            // captured.
            var names = Changes.Record(vs);

            // The reset zeroes the overview correction, replaces the drift object with a zero one,
            // empties corrections and plane infos, and keeps settings such as AcquireEveryNthCut
            // 5.
            parameters.ResetAcquisition();

            Assert.Empty(vs.LastCorrections);
            Assert.Contains("LastCorrections", names);
            Assert.Equal((0.0, 0.0), (vs.LastOverviewCorrection.X, vs.LastOverviewCorrection.Y));
            Assert.NotSame(drift, vs.LongTermDriftCorrection);
            Assert.Equal((0.0, 0.0), (vs.LongTermDriftCorrection.X, vs.LongTermDriftCorrection.Y));
            Assert.Empty(parameters.ProcessingParameters.PlaneInfos);
            Assert.Equal(5, vs.AcquireEveryNthCut);
        }

        [Fact]
        public void ChildChange_IsRaisedAsDottedNameThenChildName()
        {
            var parameters = new SemAcquisitionParameters();
            var definition = new AutofunctionDefinition();
            parameters.AutofunctionsDefinitions.Add(definition);
            // Recording starts after the definition is added, so that Add produces no entry.
            var names = Changes.Record(parameters);

            parameters.ReducedAreaParameters.IsUsed = true;
            parameters.EarlyTerminationParameters.MakeRectangularTileSet = true;
            parameters.MeaSettings.ApplyAlignments = false;
            definition.Name = "AF";
            parameters.AutofunctionsDefinitions.Remove(definition);
            // Renaming after removal adds nothing, so the removed definition no longer reports to
            // the parent; the final "AutofunctionsDefinitions" comes from the Remove itself.
            definition.Name = "Removed";

            Assert.Equal(new[]
            {
                "ReducedAreaParameters.IsUsed", "ReducedAreaParameters",
                "EarlyTerminationParameters.MakeRectangularTileSet", "EarlyTerminationParameters",
                "MeaSettings.ApplyAlignments", "MeaSettings",
                "AutofunctionsDefinitions.Name", "AutofunctionsDefinitions",
                "AutofunctionsDefinitions"
            }, names);
        }

        [Fact]
        public void TemplateVacuumMode_ChangePicksMaterialForMode_SameModeKeepsChosenMaterial()
        {
            var parameters = new SemAcquisitionParameters();
            var chosen = new AZDensityCurveMaterial("own", "Own", 10, 50, 10, 10, 250, 1, 6.668, 3.5949, 1.29, 4.6, 1.67, 0.89);
            // A user-built material is set directly on MeaSettings.
            parameters.MeaSettings.Material = chosen;

            // SemHighVacuum is the mode a new instance already uses, so the chosen material stays;
            // switching to High replaces it with the manager's material for that mode.
            parameters.TemplateVacuumMode = VacuumMode.SemHighVacuum;
            Assert.Same(chosen, parameters.MeaSettings.Material);

            parameters.TemplateVacuumMode = VacuumMode.High;
            Assert.Same(MaterialManager.Get.TryGetMaterialBasedOnVacuumState(VacuumMode.High), parameters.MeaSettings.Material);
        }

        [Fact]
        public void IsMapsTileset_OnlyForFullTilesetWithAtMostOneUsedLevel()
        {
            // A new instance counts as a tileset; three used levels do not, disabling levels 0 and
            // 1 leaves one used so it counts again, and a different job type turns it off.
            var parameters = new SemAcquisitionParameters();
            Assert.True(parameters.IsMapsTileset);

            parameters.MeaSettings.NumberOfEnergyLevels = 1;
            Assert.True(parameters.IsMapsTileset);

            parameters.MeaSettings.NumberOfEnergyLevels = 3;
            Assert.False(parameters.IsMapsTileset);

            parameters.MeaSettings.SetMeaEnergyUseFlag(0, false);
            parameters.MeaSettings.SetMeaEnergyUseFlag(1, false);
            Assert.True(parameters.IsMapsTileset);

            parameters.CurrentJobType = (JobType)1;
            Assert.False(parameters.IsMapsTileset);
        }

        [Fact]
        public void SaveLoad_KeepsValuesAndForwardsChildChanges()
        {
            var saved = CreateSource();
            // Values are spread over nested objects so the round trip covers each level of the
            // graph.
            saved.TemplateVacuumMode = VacuumMode.High;
            saved.MeaSettings.StartingEnergy = 2500;
            saved.FocusSettings.FocusInterpolationData.WorkingDistance1 = 0.004;
            saved.FocusSettings.FocusStackingData.IsFocusStackEnabled = true;
            saved.VsAcquisitionParameters.BeamMode = BeamMode.None;
            var copiedDescription = new AutofunctionDescription();
            // This description is filled through CopyFrom rather than an initializer, and its
            // class name must still survive saving.
            copiedDescription.CopyFrom(new AutofunctionDescription { ClassName = "FocusClass", Name = "Focus" });
            saved.AutofunctionsDefinitions.Add(new AutofunctionDefinition { Name = "Focus", AutofunctionDescription = copiedDescription });

            var loaded = Xml.Load<SemAcquisitionParameters>(Xml.Save(saved));

            // 500 ns comes back as a raw value of 5e-7, compared to 15 decimal places.
            Assert.Equal(500e-9, loaded.DwellTime.RawValue, 15);
            Assert.Equal(new ScanResolution(2048, 1768), loaded.ScanResolution);
            Assert.Equal(BeamType.BACKSCATTER, loaded.BeamType);
            Assert.Equal(VacuumMode.High, loaded.TemplateVacuumMode);
            Assert.Equal(3, loaded.MeaSettings.NumberOfEnergyLevels);
            Assert.Equal(2500, loaded.MeaSettings.StartingEnergy);
            Assert.Equal(2, loaded.AutofunctionsDefinitions.Count);
            var definition = loaded.AutofunctionsDefinitions[0];
            Assert.Equal("ACB", definition.Name);
            Assert.Equal("AcbClass", definition.AutofunctionDescription.ClassName);
            Assert.IsType<AutoContrastBrightnessSettings>(definition.Settings);
            Assert.Equal("FocusClass", loaded.AutofunctionsDefinitions[1].AutofunctionDescription.ClassName);
            Assert.Equal(BeamMode.None, loaded.VsAcquisitionParameters.BeamMode);
            var list = Assert.Single(loaded.AutofunctionSelectedTilesLists);
            Assert.Equal(saved.AutofunctionSelectedTilesLists[0].Guid, list.Guid);
            Assert.Equal(new[] { (1, 2), (3, 4) }, list.SelectedTiles.Select(t => (t.Column, t.Row)));
            Assert.True(loaded.FocusSettings.UseFocalPlane);
            Assert.Equal(0.004, loaded.FocusSettings.FocusInterpolationData.WorkingDistance1);
            Assert.Equal(7, loaded.FocusSettings.FocusStackingData.NumberOfPlanes);
            // The parent's IsFocusStackEnabled reflects the flag set on FocusStackingData before
            // saving.
            Assert.True(loaded.IsFocusStackEnabled);

            // Checks that the loaded object forwards child changes, including a nested quad
            // change, just as a constructed one does.
            var names = Changes.Record(loaded);
            loaded.ReducedAreaParameters.IsUsed = false;
            definition.Name = "Renamed";
            loaded.VsAcquisitionParameters.Quads[1].Enabled = true;
            Assert.Contains("ReducedAreaParameters.IsUsed", names);
            Assert.Contains("AutofunctionsDefinitions.Name", names);
            Assert.Contains("VsAcquisitionParameters.Quads.Enabled", names);
        }

        [Fact]
        public void FiducialParameters_CreateCopyAndCopyFromKeepGainOffsetWhenSourceHasNone()
        {
            // GainOffset is nullable; 0.25 is the value the later copy must keep.
            var original = new SemFiducialParameters { GainOffset = 0.25 };
            original.AcquisitionParameters.BeamType = BeamType.BACKSCATTER;
            original.AcquisitionParameters.DwellTime = new Dwell(1, TimeUnit.Seconds);

            var copy = original.CreateCopy();

            Assert.NotSame(original.AcquisitionParameters, copy.AcquisitionParameters);
            Assert.Equal(0.25, copy.GainOffset);
            Assert.Equal(BeamType.BACKSCATTER, copy.AcquisitionParameters.BeamType);
            // CreateCopy makes new acquisition parameters but shares the DwellTime object.
            Assert.Same(original.AcquisitionParameters.DwellTime, copy.AcquisitionParameters.DwellTime);

            var empty = SemFiducialParameters.CreateEmpty();
            Assert.Null(empty.GainOffset);
            empty.AcquisitionParameters.BeamType = BeamType.SECONDARYELECTRONS;
            // The empty instance's null GainOffset leaves 0.25 in place while its BeamType is
            // still copied.
            copy.CopyFrom(empty);
            Assert.Equal(0.25, copy.GainOffset);
            Assert.Equal(BeamType.SECONDARYELECTRONS, copy.AcquisitionParameters.BeamType);
        }

        [Fact]
        public void VsParameters_HaveFourQuadsAndReferenceIsAlwaysEnabled()
        {
            var vs = new VsAcquisitionParameters();

            // Quads are numbered 1 to 4, only the first starts enabled, and it is the reference.
            Assert.Equal(new[] { 1, 2, 3, 4 }, vs.Quads.Select(q => q.QuadIndex));
            Assert.Equal(new[] { true, false, false, false }, vs.Quads.Select(q => q.Enabled));
            Assert.Same(vs.Quads[0], vs.ReferenceQuad);

            // Making a quad the reference enables it.
            vs.ReferenceQuad = vs.Quads[2];
            Assert.True(vs.Quads[2].Enabled);

            // Clear restores the starting enabled pattern with an enabled reference.
            vs.Clear();
            Assert.True(vs.ReferenceQuad.Enabled);
            Assert.Equal(new[] { true, false, false, false }, vs.Quads.Select(q => q.Enabled));
        }

        [Fact]
        public void VsCopyFrom_CopiesQuadsByPositionAndCorrectionsAsNewObjects()
        {
            var source = new VsAcquisitionParameters { AcquireEveryNthCut = 3 };
            var detector = new Detector();
            source.Quads[1].Enabled = true;
            source.Quads[1].Detector = detector;
            source.ReferenceQuad = source.Quads[2];
            var key = new Pair<int>(1, 2);
            var correction = new BeamShiftXYCorrection(3, 4);
            source.LastCorrections.Add(key, correction);
            var target = new VsAcquisitionParameters();
            // The target has quad 4 enabled and a stale correction so the copy can show both are
            // replaced.
            target.Quads[3].Enabled = true;
            target.LastCorrections.Add(new Pair<int>(9, 9), new BeamShiftXYCorrection(0, 0));

            target.CopyFrom(source);

            Assert.Equal(3, target.AcquireEveryNthCut);
            // Flags are copied by position: quad 1 by default, quad 2 set, quad 3 enabled as
            // reference, and the target's quad 4 turned off.
            Assert.Equal(new[] { true, true, true, false }, target.Quads.Select(q => q.Enabled));
            Assert.Same(detector, target.Quads[1].Detector);
            // The reference is mapped to the target's own quad at the same position.
            Assert.Same(target.Quads[2], target.ReferenceQuad);
            var copied = Assert.Single(target.LastCorrections);
            Assert.Equal(key, copied.Key);
            // Keys and values are new objects with equal contents.
            Assert.NotSame(key, copied.Key);
            Assert.NotSame(correction, copied.Value);
            Assert.Equal((3.0, 4.0), (copied.Value.X, copied.Value.Y));

            source.ReferenceQuad = new QuadDefinition(5);
            // A reference quad built with index 5 is not among the source's four, so CopyQuadsFrom
            // throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => target.CopyQuadsFrom(source));
        }

        [Fact]
        public void QuadChange_IsRaisedOnVsParametersAndThroughParent()
        {
            var vs = new VsAcquisitionParameters();
            var vsNames = Changes.Record(vs);
            vs.Quads[1].Enabled = true;
            // On the VS object the collection name comes first, then the dotted quad property.
            Assert.Equal(new[] { "Quads", "Quads.Enabled" }, vsNames);

            var parent = new SemAcquisitionParameters();
            var names = Changes.Record(parent);
            parent.VsAcquisitionParameters.Quads[1].Enabled = true;
            // Through the parent each of those two names is prefixed and followed by the child
            // name, giving four entries.
            Assert.Equal(new[]
            {
                "VsAcquisitionParameters.Quads", "VsAcquisitionParameters",
                "VsAcquisitionParameters.Quads.Enabled", "VsAcquisitionParameters"
            }, names);
        }
    }
}
