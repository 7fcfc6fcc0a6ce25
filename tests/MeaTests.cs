/*
 * Tests MEA settings. SemMeaSettings builds a stack of energy levels from material, starting
 * energy, spacing and count; it picks and clamps a reference level, keeps edited levels across
 * rebuilds and copies deeply. SemMeaSettingsCheckable adds per-level use flags. It can follow
 * another tile layer's settings read-only through the shared project helper, switching back to its
 * own values when that layer is removed. TilesetHelpers parses and writes the comma-separated
 * frames-per-level text. Every material here is the first one MaterialManager offers.
 */
using System;
using System.Linq;
using CommonSemAPI;
using Maps.Plugins.Interfaces.Implementation;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Model.Project.Material;
using Plugin.SEM.Model.Project.TilesetSettings;
using Xunit;

namespace Plugin.SEM.Model.Project.Tests
{
    public class MeaTests
    {
        /// <summary>
        /// First available material. Most expected depths and energies below are computed from it
        /// rather than written out.
        /// </summary>
        private static IMaterial Mat => MaterialManager.Get.GetAvailableMaterials()[0];

        /// <summary>
        /// Sets start energy in volts, spacing in metres and level count, after the material has
        /// been assigned.
        /// </summary>
        private static SemMeaSettings Settings(double start, double spacing, int count)
        {
            var settings = new SemMeaSettings { Material = Mat };
            settings.StartingEnergy = start;
            settings.OpticalSpacing = spacing;
            settings.NumberOfEnergyLevels = count;
            return settings;
        }

        /// <summary>
        /// Checkable variant with a fixed start of 1000 V and 10 nm spacing, so its reference level
        /// is index 1, as in the first test.
        /// </summary>
        private static SemMeaSettingsCheckable Checkable(int count)
        {
            var settings = new SemMeaSettingsCheckable { Material = Mat };
            settings.StartingEnergy = 1000;
            settings.OpticalSpacing = 10e-9;
            settings.NumberOfEnergyLevels = count;
            return settings;
        }

        /// <summary>
        /// Frame count of every level, used or not.
        /// </summary>
        private static int[] Frames(ISemMeaSettingsNoExtDep settings)
        {
            return settings.EnergyLevels.Select(x => x.NumberOfFrames).ToArray();
        }

        [Fact]
        public void Settings_BuildsLevelsAtSpacedDepthsWithLandingEnergiesAndPicksReference()
        {
            var settings = Settings(1000, 10e-9, 3);

            var levels = settings.EnergyLevels.ToList();
            Assert.Equal(3, levels.Count);
            // GetDepth gives nanometres, and multiplying by 1e-9 gives the depth in metres that a
            // level stores. The energy check below converts back to nanometres.
            double firstDepth = Mat.GetDepth(1000) * 1e-9;
            for (int i = 0; i < 3; i++)
            {
                // For example, level 2 lies at the first depth plus 20 nm.
                double depth = firstDepth + i * 10e-9;
                Assert.Equal(depth, levels[i].Depth.RawValue, 15);
                Assert.Equal(Mat.GetLandingEnergy(depth * 1e9), levels[i].BeamHighVoltage.RawValue, 6);
                // Every level starts with a beam current of 1e-10.
                Assert.Equal(1e-10, levels[i].BeamCurrent.RawValue);
            }
            // Landing energies are 1000, about 1652 and 2163 V, so level 1 is the first at 1200 V.
            Assert.Equal(1000, levels[0].BeamHighVoltage.RawValue, 6);
            Assert.Equal(1652.4, levels[1].BeamHighVoltage.RawValue, 1);
            Assert.Equal(1, settings.ReferenceEnergyIndex);
            Assert.Same(levels[1], settings.ReferenceEnergyLevel);
        }

        [Fact]
        public void ReferenceIndex_FallsBackToDeepestAndIsClampedWhenCountShrinks()
        {
            // 1000, about 1077 and 1150 V: none reaches 1200 V.
            var shallow = Settings(1000, 1e-9, 3);
            // No level reaches 1200 V, so the deepest level, index 2, becomes the reference.
            Assert.Equal(2, shallow.ReferenceEnergyIndex);

            // Every level is above 1200 V, so a recomputed default would be 0; a kept index is clamped.
            var deep = Settings(1500, 10e-9, 4);
            Assert.Equal(0, deep.ReferenceEnergyIndex);
            // An index set by hand is kept across count changes but limited to count minus one. It
            // becomes 2 with three levels, then 0 with one.
            deep.ReferenceEnergyIndex = 3;
            deep.NumberOfEnergyLevels = 3;
            Assert.Equal(2, deep.ReferenceEnergyIndex);
            deep.NumberOfEnergyLevels = 1;
            Assert.Equal(0, deep.ReferenceEnergyIndex);
            deep.NumberOfEnergyLevels = 0;
            // With no levels there is no reference level.
            Assert.Null(deep.ReferenceEnergyLevel);

            // A new starting energy drops the kept index and picks the default again.
            deep.NumberOfEnergyLevels = 3;
            deep.ReferenceEnergyIndex = 2;
            deep.StartingEnergy = 1000;
            Assert.Equal(1, deep.ReferenceEnergyIndex);
        }

        [Fact]
        public void Settings_LevelWithFilledOpticsSurvivesRebuild()
        {
            var settings = Settings(1000, 10e-9, 3);
            var edited = settings.EnergyLevels.ElementAt(2);
            var plain = settings.EnergyLevels.ElementAt(1);
            edited.NumberOfFrames = 6;
            edited.SemMeaEnergyLevelOptics.Gain = 0.5;

            // Shrinking to two and growing back to three rebuilds the stack. The edited level at
            // index 2 returns as the same object with its frames, while the untouched level 1 is
            // replaced.
            settings.NumberOfEnergyLevels = 2;
            settings.NumberOfEnergyLevels = 3;

            Assert.Same(edited, settings.EnergyLevels.ElementAt(2));
            Assert.Equal(6, edited.NumberOfFrames);
            Assert.NotSame(plain, settings.EnergyLevels.ElementAt(1));
        }

        [Fact]
        public void Settings_CopyFromGivesSeparateLevelsWithSameValues()
        {
            var source = Settings(1000, 10e-9, 3);
            // These values differ from the defaults (reference 2 instead of 1, frames off,
            // reference frames 5). Matching them afterwards shows CopyFrom copies them rather than
            // recomputing.
            source.ReferenceEnergyIndex = 2;
            source.UseNumberOfFrames = false;
            source.ReferenceNumberOfFrames = 5;
            var first = source.EnergyLevels.First();
            first.NumberOfFrames = 3;
            first.SemMeaEnergyLevelOptics.Gain = 0.5;

            var copy = new SemMeaSettings();
            copy.CopyFrom(source);

            // The material is shared by reference, while the levels and their optics are new
            // objects with equal values.
            Assert.Same(Mat, copy.Material);
            Assert.Equal(1000, copy.StartingEnergy);
            Assert.Equal(10e-9, copy.OpticalSpacing);
            Assert.Equal(2, copy.ReferenceEnergyIndex);
            Assert.False(copy.UseNumberOfFrames);
            Assert.Equal(5, copy.ReferenceNumberOfFrames);
            var pairs = source.EnergyLevels.Zip(copy.EnergyLevels, (s, c) => (s, c)).ToList();
            Assert.Equal(3, copy.EnergyLevels.Count());
            foreach (var (s, c) in pairs)
            {
                Assert.NotSame(s, c);
                Assert.True(c.IsSameLevel(s));
                Assert.Equal(s.NumberOfFrames, c.NumberOfFrames);
                Assert.NotSame(s.SemMeaEnergyLevelOptics, c.SemMeaEnergyLevelOptics);
            }
            Assert.Equal(0.5, copy.EnergyLevels.First().SemMeaEnergyLevelOptics.Gain);
            // Editing the copy's optics leaves the source's 0.5 untouched.
            copy.EnergyLevels.First().SemMeaEnergyLevelOptics.Gain = 0.7;
            Assert.Equal(0.5, first.SemMeaEnergyLevelOptics.Gain);
        }

        [Fact]
        public void EnergyLevel_CreateFromRaisesOneNoticePerOpticsChange()
        {
            // The copy must hook its own optics exactly once, so one edit gives one notice.
            var copy = SemMeaEnergyLevel.CreateFrom(new SemMeaEnergyLevel(2e-8, 1500, 1e-10));

            var changes = Changes.Record(copy);
            copy.SemMeaEnergyLevelOptics.Offset = 1.0;
            Assert.Equal(new[] { "SemMeaEnergyLevelOptics" }, changes);

            // A null level gives null.
            Assert.Null(SemMeaEnergyLevel.CreateFrom(null));
        }

        [Fact]
        public void EnergyLevel_IsSameLevelOpticalValuesAndToString()
        {
            var level = new SemMeaEnergyLevel(2e-8, 1500, 1e-10);
            // Voltages 0.0005 apart count as the same level, and NumberOfFrames is ignored. A
            // difference of 0.01 V, 1e-12 m or 1e-11 A makes a different level.
            Assert.True(level.IsSameLevel(new SemMeaEnergyLevel(2e-8, 1500.0005, 1e-10) { NumberOfFrames = 9 }));
            Assert.False(level.IsSameLevel(new SemMeaEnergyLevel(2e-8, 1500.01, 1e-10)));
            Assert.False(level.IsSameLevel(new SemMeaEnergyLevel(2.0001e-8, 1500, 1e-10)));
            Assert.False(level.IsSameLevel(new SemMeaEnergyLevel(2e-8, 1500, 1.1e-10)));

            // Fresh optics hold no values. Setting PositionShift counts as a value even when it is
            // zero, and null optics count as none.
            Assert.False(level.OpticalSettingsHasValues());
            level.SemMeaEnergyLevelOptics.PositionShift = new DoublePair(0, 0);
            Assert.True(level.OpticalSettingsHasValues());
            level.SemMeaEnergyLevelOptics = null;
            Assert.False(level.OpticalSettingsHasValues());

            // Voltage in volts, followed by depth in metres in parentheses.
            Assert.Equal("1500 V (2E-08 m)", level.ToString());
        }

        [Fact]
        public void Checkable_UsedEnergyFlagsSelectLevelsAndResizeWithCount()
        {
            var settings = Checkable(3);
            // Every level starts out used.
            Assert.Equal(new[] { true, true, true }, settings.UsedEnergyPositions);

            var changes = Changes.Record(settings);
            settings.SetMeaEnergyUseFlag(0, false);

            // Clearing flag 0 leaves levels 1 and 2 used.
            Assert.Contains("UsedEnergyLevels", changes);
            Assert.Equal(2, settings.NumberOfUsedEnergyLevels);
            Assert.Equal(settings.EnergyLevels.Skip(1), settings.UsedEnergyLevels);
            // The reference (level 1) is the first used level.
            Assert.Equal(0, settings.UsedEnergiesReferenceEnergyIndex);
            settings.SetMeaEnergyUseFlag(1, false);
            // Once the reference level itself is unused, its index among the used levels is -1.
            Assert.Equal(-1, settings.UsedEnergiesReferenceEnergyIndex);
            // Clearing the last used flag is refused, so index 2 stays true.
            settings.SetMeaEnergyUseFlag(2, false);
            Assert.Equal(new[] { false, false, true }, settings.UsedEnergyPositions);

            // Changing the count resets every flag to true for the new size.
            settings.NumberOfEnergyLevels = 4;
            Assert.Equal(new[] { true, true, true, true }, settings.UsedEnergyPositions);

            settings.NumberOfEnergyLevels = 1;
            // With a single level, its only flag cannot be cleared.
            settings.SetMeaEnergyUseFlag(0, false);
            Assert.Equal(new[] { true }, settings.UsedEnergyPositions);
            Assert.Equal(1, settings.NumberOfUsedEnergyLevels);
        }

        [Fact]
        public void Checkable_FollowsOtherLayerReadOnlyAndSwitchesBackWhenItIsRemoved()
        {
            var other = new SemAcquisitionParameters();
            other.MeaSettings.Material = Mat;
            other.MeaSettings.StartingEnergy = 1500;
            other.MeaSettings.OpticalSpacing = 10e-9;
            other.MeaSettings.NumberOfEnergyLevels = 2;
            var otherLevels = other.MeaSettings.EnergyLevels.ToList();
            var settings = Checkable(3);
            var localLevels = settings.EnergyLevels.ToList();
            var guid = Guid.NewGuid();
            // Registers other in the shared project under a new GUID. The finally block removes it
            // so no other test sees it.
            SemProjectHelperAccess.Get().AddTileLayer(new TileLayer(guid, other));
            try
            {
                // Following another layer turns IsCustom false and takes the count, energy, levels
                // and flags from that layer.
                settings.SwitchMeaSettingsToUseOtherTileLayer(guid);

                Assert.False(settings.IsCustom);
                Assert.Equal(guid, settings.ReferencedTileLayerGuid);
                Assert.Equal(2, settings.NumberOfEnergyLevels);
                Assert.Equal(1500, settings.StartingEnergy);
                Assert.Equal(otherLevels, settings.EnergyLevels);
                Assert.Equal(new[] { true, true }, settings.UsedEnergyPositions);

                // Edits made while following change neither the other layer's values nor its
                // levels.
                settings.StartingEnergy = 2000;
                settings.NumberOfEnergyLevels = 5;
                settings.UseNumberOfFrames = false;
                settings.ReferenceNumberOfFrames = 7;
                Assert.Equal(1500, other.MeaSettings.StartingEnergy);
                Assert.Equal(2, other.MeaSettings.NumberOfEnergyLevels);
                Assert.True(other.MeaSettings.UseNumberOfFrames);
                Assert.Equal(1, other.MeaSettings.ReferenceNumberOfFrames);
                Assert.Equal(otherLevels, other.MeaSettings.EnergyLevels);
            }
            finally
            {
                SemProjectHelperAccess.Get().RemoveTileLayer(guid);
            }

            // Removing the referenced layer switches back to custom. The local count, energy and
            // levels return, with all flags true.
            Assert.Equal(new[] { true, true, true }, settings.UsedEnergyPositions);
            Assert.True(settings.IsCustom);
            Assert.Equal(3, settings.NumberOfEnergyLevels);
            Assert.Equal(1000, settings.StartingEnergy);
            Assert.Equal(localLevels, settings.EnergyLevels);
        }

        [Fact]
        public void Checkable_PropagateBeamCurrentSetsLocalLevelsOnlyWhenCustom()
        {
            var other = new SemAcquisitionParameters();
            other.MeaSettings.Material = Mat;
            other.MeaSettings.NumberOfEnergyLevels = 2;
            var settings = Checkable(3);
            var localLevels = settings.EnergyLevels.ToList();
            var changes = Changes.Record(settings);
            var guid = Guid.NewGuid();
            SemProjectHelperAccess.Get().AddTileLayer(new TileLayer(guid, other));
            try
            {
                settings.SwitchMeaSettingsToUseOtherTileLayer(guid);
                changes.Clear();
                // While following, the call changes no level, local or referenced, and raises no
                // BeamCurrent notice.
                settings.PropagateBeamCurrentToEnergyStack(5e-10);
                Assert.DoesNotContain("BeamCurrent", changes);
                Assert.All(localLevels.Concat(other.MeaSettings.EnergyLevels), x => Assert.Equal(1e-10, x.BeamCurrent.RawValue));
                // Switches back to custom while the layer still exists.
                settings.SwitchMeaSettingsToCustom();
            }
            finally
            {
                SemProjectHelperAccess.Get().RemoveTileLayer(guid);
            }

            changes.Clear();
            // Once custom, the call raises one BeamCurrent notice, and the same local level
            // objects now carry 5e-10.
            settings.PropagateBeamCurrentToEnergyStack(5e-10);
            Assert.Equal(new[] { "BeamCurrent" }, changes);
            Assert.Equal(localLevels, settings.EnergyLevels);
            Assert.All(localLevels, x => Assert.Equal(5e-10, x.BeamCurrent.RawValue));
        }

        [Fact]
        public void Checkable_CopyFromCopiesValuesAndFlagsAsSeparateArrays()
        {
            var source = Checkable(3);
            source.SetMeaEnergyUseFlag(1, false);
            var target = new SemMeaSettingsCheckable();

            // The source has level 1 unused. The copy is custom, has the same values and its own
            // levels, and gets flags true, false, true.
            target.CopyFrom(source);

            Assert.True(target.IsCustom);
            Assert.Equal(3, target.NumberOfEnergyLevels);
            Assert.Equal(1000, target.StartingEnergy);
            Assert.Same(Mat, target.Material);
            Assert.Equal(new[] { true, false, true }, target.UsedEnergyPositions);
            Assert.NotSame(source.EnergyLevels.First(), target.EnergyLevels.First());

            // Later edits to either side stay on that side, showing the flag arrays are separate.
            source.SetMeaEnergyUseFlag(0, false);
            target.SetMeaEnergyUseFlag(2, false);
            Assert.Equal(new[] { false, false, true }, source.UsedEnergyPositions);
            Assert.Equal(new[] { true, false, false }, target.UsedEnergyPositions);
        }

        [Fact]
        public void UpdateNumberOfFrames_RepeatsLastValueOverUsedLevels()
        {
            var settings = Checkable(4);
            // With level 1 unused, levels 0, 2 and 3 receive the values.
            settings.SetMeaEnergyUseFlag(1, false);

            // Spaces are trimmed, and the arguments 1 and 100 bound each value. Here 4 goes to
            // level 0, 2 goes to level 2, and the last value repeats onto level 3.
            Assert.True(TilesetHelpers.UpdateNumberOfFramesFromString(" 4, 2 ", settings, 1, 100));

            // Unused level 1 keeps its 1.
            Assert.Equal(new[] { 4, 1, 2, 2 }, Frames(settings));
            // The stored text is written back without spaces.
            Assert.Equal("4,2", settings.NumberOfFramesString);
        }

        [Fact]
        public void UpdateNumberOfFrames_RefusesBadInputAndUsesReferenceWithoutLevels()
        {
            var settings = Checkable(3);
            // Refused inputs: zero, over 100, negative, empty, null, an empty slot, letters, and a
            // valid value followed by a bad one. No level changes, even when the first value was
            // valid.
            foreach (var input in new[] { "0", "101", "-1", "", null, "1,,2", "a", "5,a", "5,200" })
            {
                Assert.False(TilesetHelpers.UpdateNumberOfFramesFromString(input, settings, 1, 100));
                Assert.Equal(new[] { 1, 1, 1 }, Frames(settings));
            }
            // The upper bound itself is accepted.
            Assert.True(TilesetHelpers.UpdateNumberOfFramesFromString("100", settings, 1, 100));
            Assert.Equal(new[] { 100, 100, 100 }, Frames(settings));

            var empty = Checkable(0);
            // With no levels, the first value is stored as ReferenceNumberOfFrames.
            Assert.True(TilesetHelpers.UpdateNumberOfFramesFromString("3,5", empty, 1, 100));
            Assert.Equal(3, empty.ReferenceNumberOfFrames);
            // Bad input leaves it at 3.
            Assert.False(TilesetHelpers.UpdateNumberOfFramesFromString("x", empty, 1, 100));
            Assert.Equal(3, empty.ReferenceNumberOfFrames);
        }

        [Fact]
        public void GenerateNumberOfFrames_CollapsesTrailingRunAndWritesZeroAsEmptySlot()
        {
            // Builds one level per given frame count and formats their counts as text.
            string Gen(params int[] frames)
            {
                return TilesetHelpers.GenerateNumberOfFramesStringFromEnergyLevels(
                    frames.Select(f => new SemMeaEnergyLevel(1000, 1e-10) { NumberOfFrames = f }).ToList());
            }

            // A run of equal values at the end is written once, since parsing repeats the last
            // value.
            Assert.Equal("4,2", Gen(4, 2, 2, 2));
            Assert.Equal("2,3", Gen(2, 3));
            Assert.Equal("3", Gen(3, 3, 3));
            Assert.Equal("7", Gen(7));
            // No levels gives 1.
            Assert.Equal("1", Gen());
            // A zero frame count is written as an empty slot between commas.
            Assert.Equal("3,,5", Gen(3, 0, 5));
        }
    }
}
