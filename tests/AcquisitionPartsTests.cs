/*
 * Xunit tests for the smaller acquisition parts: the fractional ReducedAreaLoc rectangle,
 * ReducedAreaParameters, ProcessingParameters with SemPlaneInfo state, autofunction definitions
 * and descriptions, SelectedTileList, and FocusSettings with its interpolation and stacking data.
 * Small local stubs stand in for settings, tiles and the focal reference plane service. Rectangles
 * are fractions in the range 0 to 1 with left below right and top below bottom. One test registers
 * a service in the shared registry and always resets it to null, so other tests see no service.
 */
using System;
using System.Linq;
using AutoFunctionLibrarySem.Interfaces.Settings;
using Maps.Common.Services;
using Maps.Plugins.Interfaces;
using Maps.Plugins.Interfaces.Services;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Model.Project.TilesetSettings;
using Rendario.Applications.Perseus.Base.Types;
using Xunit;
using Loc = Plugin.SEM.Model.Project.ReducedAreaLoc;

namespace Plugin.SEM.Model.Project.Tests
{
    public class AcquisitionPartsTests
    {
        private class TestSettings : ISettings
        {
            public int Value { get; set; }

            /// <summary>
            /// The cast throws InvalidCastException for any other ISettings type; copying the value
            /// lets tests tell a reused settings object from a new one.
            /// </summary>
            public void CopyFrom(ISettings other) => Value = ((TestSettings)other).Value;
        }

        /// <summary>
        /// A record gives a tile whose Column and Row come from the constructor.
        /// </summary>
        private record TestTile(int Column, int Row) : ITile;

        private class TestReferencePlaneService : IFocalReferencePlaneService
        {
            public bool IsReferencePlaneSet { get; set; }
            public event EventHandler IsReferencePlaneSetChanged;

            /// <summary>
            /// Raise fires the change event on demand, independent of setting IsReferencePlaneSet.
            /// </summary>
            public void Raise() => IsReferencePlaneSetChanged?.Invoke(this, EventArgs.Empty);
        }

        private static void AssertRect(IReducedAreaLoc loc, double left, double top, double right, double bottom)
        {
            // One tuple comparison checks all four edges exactly; the test values are binary
            // fractions such as 0.25 and 0.125, so exact equality holds.
            Assert.Equal((left, top, right, bottom), (loc.Left, loc.Top, loc.Right, loc.Bottom));
        }

        [Fact]
        public void ReducedAreaLoc_SetKeepsPreviousRectangleForOutOfRangeInvertedOrEmptyInput()
        {
            var loc = new Loc(0.25, 0.25, 0.5, 0.5);
            // Each call breaks one rule: negative left, negative top, right above 1, bottom above
            // 1, left past right, zero width, zero height; all are ignored.
            loc.Set(-0.1, 0.25, 0.5, 0.5);
            loc.Set(0.25, -0.1, 0.5, 0.5);
            loc.Set(0.25, 0.25, 1.1, 0.5);
            loc.Set(0.25, 0.25, 0.5, 1.1);
            loc.Set(0.5, 0.25, 0.25, 0.5);
            loc.Set(0.5, 0.25, 0.5, 0.5);
            loc.Set(0.25, 0.5, 0.5, 0.5);
            AssertRect(loc, 0.25, 0.25, 0.5, 0.5);
            // Edges exactly at 0 and 1 are accepted.
            loc.Set(0.0, 0.5, 1.0, 0.75);
            AssertRect(loc, 0.0, 0.5, 1.0, 0.75);
        }

        [Fact]
        public void ReducedAreaLoc_EdgeSettersRefuseOutOfRangeEqualOrCrossingValues()
        {
            var loc = new Loc(0.25, 0.25, 0.5, 0.5);
            // All setters return false, so || never short-circuits and every call runs; 0.5 equals
            // the opposite edge and 0.75 crosses it.
            Assert.False(loc.SetLeft(-0.1) || loc.SetLeft(0.5) || loc.SetLeft(0.75));
            Assert.False(loc.SetTop(-0.1) || loc.SetTop(0.5) || loc.SetTop(0.75));
            Assert.False(loc.SetRight(1.1) || loc.SetRight(0.25) || loc.SetRight(0.1));
            Assert.False(loc.SetBottom(1.1) || loc.SetBottom(0.25) || loc.SetBottom(0.1));
            AssertRect(loc, 0.25, 0.25, 0.5, 0.5);
            // Order matters: each edge is valid against the edges already set, and && stops at the
            // first refusal.
            Assert.True(loc.SetLeft(0.0) && loc.SetTop(0.125) && loc.SetRight(1.0) && loc.SetBottom(0.75));
            AssertRect(loc, 0.0, 0.125, 1.0, 0.75);
        }

        [Fact]
        public void ReducedAreaLoc_CopyWithOffsetMovesOnlyTheCopyAndThrowsOutsideRange()
        {
            var loc = new Loc(0.25, 0.25, 0.5, 0.5);
            // Offset (0.25, 0.5) gives left 0.5, top 0.75, right 0.75, bottom 1.0; a bottom of
            // exactly 1 is allowed and the original stays unchanged.
            AssertRect(loc.CopyWithOffset(0.25, 0.5), 0.5, 0.75, 0.75, 1.0);
            AssertRect(loc, 0.25, 0.25, 0.5, 0.5);
            // 0.75 would push right to 1.25 and -0.5 would push top to -0.25, so both throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => loc.CopyWithOffset(0.75, 0));
            Assert.Throws<ArgumentException>(() => loc.CopyWithOffset(0, -0.5));
        }

        [Theory]
        [InlineData(Loc.LocationChangePosition.Center, 0.25, 0.375)]
        [InlineData(Loc.LocationChangePosition.LeftTop, 0.0, 0.0)]
        [InlineData(Loc.LocationChangePosition.RightTop, 0.5, 0.0)]
        [InlineData(Loc.LocationChangePosition.LeftBottom, 0.0, 0.75)]
        [InlineData(Loc.LocationChangePosition.RightBottom, 0.5, 0.75)]
        public void ReducedAreaLoc_ChangeLocationMovesButKeepsSize(Loc.LocationChangePosition position, double left, double top)
        {
            // The rectangle is 0.5 wide and 0.25 high: centering gives left 0.25 and top 0.375,
            // right alignment gives left 0.5, bottom alignment gives top 0.75.
            var loc = new Loc(0.125, 0.5, 0.625, 0.75);
            loc.ChangeLocation(position);
            AssertRect(loc, left, top, left + 0.5, top + 0.25);
        }

        [Fact]
        public void ReducedAreaParameters_CopyFromResetsGuidAndCopiesIntoOwnLocation()
        {
            var source = new ReducedAreaParameters { IsUsed = true, ResizeOnHFWChange = false, MoveOnHFWChange = false, ReducedAreaGuid = Guid.NewGuid() };
            source.Location.Set(0.25, 0.25, 0.5, 0.75);
            var target = new ReducedAreaParameters { ReducedAreaGuid = Guid.NewGuid() };
            IReducedAreaLoc ownLocation = target.Location;
            target.CopyFrom(source);
            // CopyFrom clears the guid rather than copying either one.
            Assert.Null(target.ReducedAreaGuid);
            Assert.True(target.IsUsed);
            Assert.False(target.ResizeOnHFWChange || target.MoveOnHFWChange);
            // The target keeps its own Location object and copies the edges into it.
            Assert.Same(ownLocation, target.Location);
            AssertRect(target.Location, 0.25, 0.25, 0.5, 0.75);

            var changes = Changes.Record(target);
            target.Location.SetLeft(0.125);
            // A single SetLeft yields two "Location" entries.
            Assert.Equal(new[] { "Location", "Location" }, changes);
            target.Clear();
            changes.Clear();
            ownLocation.SetLeft(0.0);
            // After Clear, changes to the previous Location object no longer reach the target's
            // listeners.
            Assert.Empty(changes);
        }

        [Fact]
        public void ProcessingParameters_ProcessingStateFollowsPlanes()
        {
            var parameters = new ProcessingParameters();
            Assert.False(parameters.IsProcessed);
            // The indexer adds plane 0; IsProcessed needs every plane processed, so plane 1, which
            // is only being processed, keeps it false.
            parameters.PlaneInfos[0] = new SemPlaneInfo(0) { IsProcessed = true };
            parameters.PlaneInfos.Add(1, new SemPlaneInfo(1) { IsBeingProcessed = true });
            Assert.False(parameters.IsProcessed);
            Assert.True(parameters.HasProcessedPlanes && parameters.IsBeingProcessed);

            parameters.PlaneInfos[1].IsProcessed = true;
            Assert.True(parameters.IsProcessed);
            // ConsolidateProcessing clears the being-processed state and keeps processed planes
            // processed.
            parameters.ConsolidateProcessing();
            Assert.False(parameters.IsBeingProcessed);
            Assert.True(parameters.IsProcessed);

            parameters.PlaneInfos[0].IsBeingProcessed = true;
            parameters.AmiraPrecomputeSuspended = true;
            // ResetProcessing(false) keeps both planes but clears processed, being-processed and
            // suspension flags.
            parameters.ResetProcessing(false);
            Assert.Equal(2, parameters.PlaneInfos.Count);
            Assert.False(parameters.HasProcessedPlanes || parameters.IsBeingProcessed || parameters.AmiraPrecomputeSuspended);
        }

        [Fact]
        public void ProcessingParameters_ResetsDropPlanesAndTheirNotifications()
        {
            var parameters = new ProcessingParameters();
            var changes = Changes.Record(parameters);
            var dropped = new SemPlaneInfo(0);
            parameters.PlaneInfos[0] = dropped;
            dropped.IsProcessed = true;
            // Adding the plane and then changing its flag each record one "PlaneInfos".
            Assert.Equal(new[] { "PlaneInfos", "PlaneInfos" }, changes);

            var replacement = new SemPlaneInfo(0);
            parameters.PlaneInfos[0] = replacement;
            changes.Clear();
            dropped.IsDeleted = true;
            // Replacing the plane at key 0 detaches the old one, so only the replacement still
            // reports.
            Assert.Empty(changes);
            replacement.IsProcessed = true;
            Assert.Equal(new[] { "PlaneInfos" }, changes);

            var oldPlanes = parameters.PlaneInfos;
            parameters.ResetProcessing(true);
            Assert.Empty(parameters.PlaneInfos);
            changes.Clear();
            replacement.IsDeleted = true;
            oldPlanes.Add(5, new SemPlaneInfo(5));
            // After ResetProcessing(true) neither the old planes nor the collection reference
            // taken earlier report to the parameters.
            Assert.Empty(changes);

            var acquired = new SemPlaneInfo(2);
            parameters.PlaneInfos[2] = acquired;
            Assert.Equal(new[] { "PlaneInfos" }, changes);
            // ResetAcquisition also empties the planes and detaches the one just added.
            parameters.ResetAcquisition();
            Assert.Empty(parameters.PlaneInfos);
            changes.Clear();
            acquired.IsProcessed = true;
            Assert.Empty(changes);
        }

        [Fact]
        public void SemPlaneInfo_StatusFollowsPriorityOrder()
        {
            // Status follows the priority Deleted, Processed, Processing, Acquired, None; a new
            // plane already counts as acquired.
            var plane = new SemPlaneInfo(3) { IsDeleted = true, IsProcessed = true, IsBeingProcessed = true };
            Assert.Equal(PlaneStatus.Deleted, plane.Status);
            plane.IsDeleted = false;
            Assert.Equal(PlaneStatus.Processed, plane.Status);
            plane.IsProcessed = false;
            Assert.Equal(PlaneStatus.Processing, plane.Status);
            plane.IsBeingProcessed = false;
            Assert.Equal(PlaneStatus.Acquired, plane.Status);
            plane.IsAcquired = false;
            Assert.Equal(PlaneStatus.None, plane.Status);
        }

        [Fact]
        public void ProcessingParameters_CopyFromCopiesSettings()
        {
            // Every setting gets a distinct value so one tuple comparison checks that each is
            // copied.
            var source = new ProcessingParameters
            {
                ProcessAfterAcquisition = false, KeepIntermediateFolders = false, Deconvolution = false,
                PerformImageNormalization = false, ImageNormalizationClipping = 0.2, Blending = true,
                PreferLessExposedPixels = false, Registration = false, Denoising = true,
                DenoisingMedianStrength = 3.0, DenoisingGaussianBlurStDev = 0.5
            };
            var target = new ProcessingParameters();
            target.CopyFrom(source);
            Assert.Equal(
                (false, false, false, false, 0.2, true, false, false, true, 3.0, 0.5),
                (target.ProcessAfterAcquisition, target.KeepIntermediateFolders, target.Deconvolution,
                 target.PerformImageNormalization, target.ImageNormalizationClipping, target.Blending,
                 target.PreferLessExposedPixels, target.Registration, target.Denoising,
                 target.DenoisingMedianStrength, target.DenoisingGaussianBlurStDev));
        }

        [Fact]
        public void AutofunctionDefinition_CopyFromTakesFlagsAndNewSettingsAndReducedAreaOnlyWhenAsked()
        {
            var description = new AutofunctionDescription();
            var source = new AutofunctionDefinition
            {
                AlignSelected = true, BriefSelected = true, LocalSelected = true, OnceSelected = true, Name = "focus",
                ReducedAreaGuid = Guid.NewGuid(), SelectedTilesListGuid = Guid.NewGuid(),
                AutofunctionDescription = description, Settings = new TestSettings { Value = 7 }
            };
            var target = new AutofunctionDefinition();
            // With false the reduced area guid is not taken, while flags, name and tile list guid
            // are.
            target.CopyFrom(source, false);
            Assert.True(target.AlignSelected && target.BriefSelected && target.LocalSelected && target.OnceSelected);
            Assert.Equal(("focus", source.SelectedTilesListGuid), (target.Name, target.SelectedTilesListGuid));
            Assert.Null(target.ReducedAreaGuid);
            Assert.Same(description, target.AutofunctionDescription);
            // Settings become a new object of the same type holding the copied value.
            var settings = Assert.IsType<TestSettings>(target.Settings);
            Assert.NotSame(source.Settings, settings);
            Assert.Equal(7, settings.Value);

            var other = new AutofunctionDefinition { ReducedAreaGuid = Guid.NewGuid(), Settings = new TestSettings { Value = 9 } };
            other.AutofunctionDescription = new AutofunctionDescription();
            target.CopyFrom(other, true);
            Assert.Equal(other.ReducedAreaGuid, target.ReducedAreaGuid);
            // A target that already has a description keeps it, and its existing settings object
            // is filled in place with value 9.
            Assert.Same(description, target.AutofunctionDescription);
            Assert.Same(settings, target.Settings);
            Assert.Equal(9, settings.Value);
        }

        [Fact]
        public void AutofunctionDefinition_IsTheSameComparesClassNameNameAndTypeOnly()
        {
            // The definition Name is set from owner, so names and owners that differ on their own
            // do not affect IsTheSame.
            AutofunctionDefinition Make(string className, string name, int type, string owner) => new AutofunctionDefinition
            {
                Name = owner,
                AutofunctionDescription = new AutofunctionDescription { ClassName = className, Name = name, Type = (AutofunctionType)type, Owner = owner }
            };
            var definition = Make("C", "N", 0, "a");
            Assert.True(definition.IsTheSame(Make("C", "N", 0, "b")));
            Assert.False(definition.IsTheSame(Make("X", "N", 0, "a")));
            Assert.False(definition.IsTheSame(Make("C", "X", 0, "a")));
            Assert.False(definition.IsTheSame(Make("C", "N", 1, "a")));
        }

        [Fact]
        public void AutofunctionDescription_CopyFromCopiesAllFieldsAndIgnoresNull()
        {
            var target = new AutofunctionDescription();
            target.CopyFrom(new AutofunctionDescription { ClassName = "C", Description = "D", Name = "N", Owner = "O", Type = (AutofunctionType)2 });
            // A null source is ignored without throwing.
            target.CopyFrom(null);
            Assert.Equal(("C", "D", "N", "O", (AutofunctionType)2), (target.ClassName, target.Description, target.Name, target.Owner, target.Type));
        }

        /// <summary>
        /// Flattens tiles to ordered (column, row) pairs for comparison.
        /// </summary>
        private static (int, int)[] Coords(SelectedTileList list) => list.SelectedTiles.Select(t => (t.Column, t.Row)).ToArray();

        [Fact]
        public void SelectedTileList_AddCopyAndClearTilesLeaveSnapshotsAlone()
        {
            var list = new SelectedTileList(Guid.NewGuid(), "list");
            var changes = Changes.Record(list);
            list.AddTile(new TestTile(1, 2));
            var snapshot = list.SelectedTiles;
            list.AddTiles(new[] { new TestTile(3, 4), new TestTile(5, 6) });
            // SelectedTiles returns a separate snapshot that later additions leave at one tile.
            Assert.Single(snapshot);
            Assert.Equal(new[] { (1, 2), (3, 4), (5, 6) }, Coords(list));

            var copy = new SelectedTileList();
            copy.AddTile(new TestTile(7, 8));
            var copyChanges = Changes.Record(copy);
            // CopyFrom replaces the copy's earlier tile (7,8) and ends with a "SelectedTiles"
            // notification.
            copy.CopyFrom(list);
            Assert.Equal((list.Guid, "list"), (copy.Guid, copy.Name));
            Assert.Equal(new[] { (1, 2), (3, 4), (5, 6) }, Coords(copy));
            Assert.Equal("SelectedTiles", copyChanges.Last());

            list.ClearTiles();
            Assert.Empty(list.SelectedTiles);
            // AddTile, AddTiles with two tiles and ClearTiles each raise exactly one notification.
            Assert.Equal(new[] { "SelectedTiles", "SelectedTiles", "SelectedTiles" }, changes);
        }

        [Fact]
        public void FocusSettings_CopyFromFillsOwnDataAndClearRestoresDefaults()
        {
            var source = new FocusSettings { UseFocalPlane = true, FixedFocusPosition = new Position(1, 2), FixedFocusValue = new Length(5, Length.LengthUnit.MICRON) };
            source.FocusInterpolationData.StageLocation2 = new Position(3, 4);
            source.FocusInterpolationData.WorkingDistance2 = 6;
            source.FocusStackingData.NumberOfPlanes = 5;
            source.FocusStackingData.IsFocusStackEnabled = true;
            var target = new FocusSettings();
            var interpolation = target.FocusInterpolationData;
            var stacking = target.FocusStackingData;
            target.CopyFrom(source);
            // The nested data objects are kept and filled, not replaced.
            Assert.Same(interpolation, target.FocusInterpolationData);
            Assert.Same(stacking, target.FocusStackingData);
            Assert.True(target.UseFocalPlane && stacking.IsFocusStackEnabled);
            // A 5 micron length reports Value 5.0 in its own unit.
            Assert.Equal((new Position(1, 2), 5.0), (target.FixedFocusPosition, target.FixedFocusValue.Value));
            Assert.Equal((new Position(3, 4), 6.0, 5), (interpolation.StageLocation2, interpolation.WorkingDistance2, stacking.NumberOfPlanes));

            var changes = Changes.Record(target);
            stacking.NumberOfPlanes = 9;
            Assert.Equal(new[] { "FocusStackingData.NumberOfPlanes", "FocusStackingData" }, changes);

            target.Clear();
            Assert.False(target.UseFocalPlane);
            Assert.Equal((new Position(), Length.Empty), (target.FixedFocusPosition, target.FixedFocusValue));
            Assert.NotSame(stacking, target.FocusStackingData);
            // Clear creates new stacking data with its defaults of 2 planes and a 100 depth value.
            Assert.Equal((2, 100.0), (target.FocusStackingData.NumberOfPlanes, target.FocusStackingData.TotalStackDepth.Value));
            changes.Clear();
            target.FocusInterpolationData.WorkingDistance1 = 3;
            // The new interpolation data is wired to the parent as well.
            Assert.Equal(new[] { "FocusInterpolationData.WorkingDistance1", "FocusInterpolationData" }, changes);
        }

        [Fact]
        public void FocusInterpolationData_AreValidNeedsThreeDistinctPoints()
        {
            var data = new FocusInterpolationData { StageLocation1 = new Position(0, 0), StageLocation2 = new Position(1, 0) };
            Assert.False(data.AreValid);
            data.StageLocation3 = new Position(0, 0);
            // A third point equal to the first does not count; all three must differ.
            Assert.False(data.AreValid);
            data.StageLocation3 = new Position(0, 1);
            Assert.True(data.AreValid);
        }

        [Fact]
        public void FocusStackingData_TotalStackDepthSurvivesSaveLoad()
        {
            var data = new FocusStackingData { TotalStackDepth = new Length(250, Length.LengthUnit.MICRON) };
            // The micron depth is compared to 9 decimal places after the round trip.
            Assert.Equal(250.0, Xml.Load<FocusStackingData>(Xml.Save(data)).TotalStackDepth.Value, 9);
        }

        [Fact]
        public void FocusSettings_FocalPlaneAvailableFollowsRegisteredService()
        {
            // With no service registered the focal plane is not available.
            Assert.False(new FocusSettings().FocalPlaneAvailable);
            var service = new TestReferencePlaneService();
            MapsServices.RegisterService<IFocalReferencePlaneService>(service);
            try
            {
                var settings = new FocusSettings();
                var changes = Changes.Record(settings);
                Assert.False(settings.FocalPlaneAvailable);
                service.IsReferencePlaneSet = true;
                service.Raise();
                Assert.True(settings.FocalPlaneAvailable);
                // The value follows the service only after its event, and one notification is
                // raised.
                Assert.Equal(new[] { "FocalPlaneAvailable" }, changes);

                // A loaded instance also listens to the service.
                var loadedChanges = Changes.Record(Xml.Load<FocusSettings>(Xml.Save(settings)));
                service.Raise();
                Assert.Equal(new[] { "FocalPlaneAvailable" }, loadedChanges);
            }
            finally
            {
                // Clearing the registration keeps the service from reaching other tests.
                MapsServices.RegisterService<IFocalReferencePlaneService>(null);
            }
        }

        [Fact]
        public void FocusInterpolationData_LoadsLegacyPairsAsPositionsAndDropsThemOnResave()
        {
            // Data contract namespace of the shared infrastructure types used for the X/Y
            // elements.
            const string pair = "http://schemas.datacontract.org/2004/07/Plugin.SEM.Infrastructure.Shared";
            string xml = Xml.Save(new FocusInterpolationData { StageLocation1 = new Position(9, 9) });
            // Appends X/Y-pair elements after Values; loading turns them into Position values that
            // replace the written (9,9), and saving again writes no StageLocation elements.
            xml = xml.Replace("</Values>", "</Values>"
                + $"<StageLocation1><X xmlns=\"{pair}\">1</X><Y xmlns=\"{pair}\">2</Y></StageLocation1>"
                + $"<StageLocation3><X xmlns=\"{pair}\">5</X><Y xmlns=\"{pair}\">6</Y></StageLocation3>");
            var loaded = Xml.Load<FocusInterpolationData>(xml);
            Assert.Equal(new Position(1, 2), loaded.StageLocation1);
            Assert.Equal(new Position(5, 6), loaded.StageLocation3);
            Assert.DoesNotContain("<StageLocation", Xml.Save(loaded));
        }
    }
}
