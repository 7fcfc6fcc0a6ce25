/*
 * Tests the project settings model: resetting with Clear, job timing, copying with CopyFrom,
 * change notification from nested settings, XML save and load, and the stage settings history
 * stack. Most tests start from a project whose values all differ from the defaults, so any value a
 * reset or copy misses shows up. CopyFrom is checked for keeping the target's own sub-objects and
 * history while copying values into them. Change tests check the order in which property names are
 * raised, and that handlers move to replaced or cleared sub-objects.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Media.Media3D;
using Plugin.SEM.Interfaces;
using Xunit;

namespace Plugin.SEM.Model.Project.Tests
{
    public class ProjectSettingsTests
    {
        /// <summary>
        /// A non-identity matrix with an off-diagonal term and a translation, so a copied or loaded
        /// matrix is never mistaken for Matrix3D.Identity, which Clear restores.
        /// </summary>
        private static readonly Matrix3D Skewed = new Matrix3D(2, 0.5, 0, 0, 0, 3, 0, 0, 0, 0, 4, 0, 10, 20, 30, 1);

        private static SemProjectSettings Stage(double tilt) => new SemProjectSettings { SampleTiltDegrees = tilt, StageToMechanicalMatrix = Skewed };

        /// <summary>
        /// Builds a project whose tilt, job time, MSlices, polishing slice count and history all
        /// differ from defaults (MSlices defaults to 30 per the Clear test).
        /// </summary>
        private static SemProjectSettings UsedProject()
        {
            var project = Stage(12.5);
            project.JobStarted();
            // The 20 ms pause makes JobTime nonzero after JobEnded, so comparing it against a
            // reset value is meaningful.
            Thread.Sleep(20);
            project.JobEnded();
            project.VsJobSettings.MSlices = 7;
            project.VsJobSettings.PolishingParameters.NumberOfSlices = 9;
            // Pushes a snapshot of the project itself, so the history holds one entry with tilt
            // 12.5 and the skewed matrix.
            project.StageSettingsHistory.PushStageSettings(project);
            return project;
        }

        [Fact]
        public void ProjectClear_RestoresDefaults()
        {
            var project = UsedProject();

            project.Clear();

            Assert.Equal("1.0.0", project.VersionInfo.Version);
            Assert.Equal(Matrix3D.Identity, project.StageToMechanicalMatrix);
            Assert.Equal(0.0, project.SampleTiltDegrees);
            Assert.Equal(TimeSpan.Zero, project.JobTime);
            Assert.Null(project.JobStartTime);
            Assert.Equal(30, project.VsJobSettings.MSlices);
            Assert.Null(project.StageSettingsHistory.PeekStageSettings());
        }

        [Fact]
        public void JobEnded_AddsElapsedTimeOnlyAfterJobStarted()
        {
            var project = new SemProjectSettings();
            // JobEnded without a prior JobStarted must leave JobTime at zero rather than adding
            // anything.
            project.JobEnded();
            Assert.Equal(TimeSpan.Zero, project.JobTime);

            project.JobStarted();
            Thread.Sleep(20);
            project.JobEnded();
            Assert.True(project.JobTime >= TimeSpan.FromMilliseconds(20));

            // Starting a new job resets the accumulated time to zero.
            project.JobStarted();
            Assert.Equal(TimeSpan.Zero, project.JobTime);
        }

        [Fact]
        public void ProjectCopyFrom_CopiesValuesIntoItsOwnInstances()
        {
            var source = UsedProject();
            var target = new SemProjectSettings();
            // The target's existing job settings and history are captured to prove CopyFrom keeps
            // these instances rather than replacing them.
            var jobSettings = target.VsJobSettings;
            var history = target.StageSettingsHistory;
            // A prior entry in the target's history; the final null pop shows CopyFrom replaces
            // the history contents instead of appending to them.
            history.PushStageSettings(Stage(9));

            target.CopyFrom(source);

            Assert.Equal(source.JobTime, target.JobTime);
            Assert.Equal(Skewed, target.StageToMechanicalMatrix);
            Assert.Equal(12.5, target.SampleTiltDegrees);
            Assert.Same(jobSettings, target.VsJobSettings);
            Assert.Same(history, target.StageSettingsHistory);
            Assert.Equal(7, target.VsJobSettings.MSlices);
            // Changing and then clearing the source's history must leave the target's copied entry
            // at 12.5, showing the entries were copied rather than shared.
            source.StageSettingsHistory.PeekStageSettings().SampleTiltDegrees = 99;
            source.StageSettingsHistory.Clear();
            Assert.Equal(12.5, history.PopStageSettings().SampleTiltDegrees);
            Assert.Null(history.PopStageSettings());
        }

        [Fact]
        public void NestedVsJobSettingsChange_IsRaisedUnderInnerNameThenVsJobSettings()
        {
            var project = new SemProjectSettings();
            var changes = Changes.Record(project);

            project.VsJobSettings.MSlices = 31;
            project.VsJobSettings.PolishingParameters.TakeImage = false;

            // Each nested change raises the inner property name first and then VsJobSettings; a
            // change inside PolishingParameters is reported as PolishingParameters, not TakeImage.
            Assert.Equal(new[] { "MSlices", "VsJobSettings", "PolishingParameters", "VsJobSettings" }, changes);
        }

        [Fact]
        public void SaveAndLoad_KeepsStageValuesJobValuesAndHistory()
        {
            var project = UsedProject();

            // Round-trips the project through XML and checks stage values, job values and the
            // single history entry.
            var loaded = Xml.Load<SemProjectSettings>(Xml.Save(project));

            Assert.Equal(Skewed, loaded.StageToMechanicalMatrix);
            Assert.Equal(12.5, loaded.SampleTiltDegrees);
            Assert.Equal(project.JobTime, loaded.JobTime);
            Assert.Equal(7, loaded.VsJobSettings.MSlices);
            Assert.Equal(9, loaded.VsJobSettings.PolishingParameters.NumberOfSlices);
            var record = loaded.StageSettingsHistory.PopStageSettings();
            Assert.Equal(Skewed, record.StageToMechanicalMatrix);
            Assert.Equal(12.5, record.SampleTiltDegrees);
            Assert.Null(loaded.StageSettingsHistory.PopStageSettings());
            // Handlers are attached again after loading.
            var changes = Changes.Record(loaded);
            // A change on the loaded project must still reach its handlers, with the same
            // inner-then-outer order as a fresh project.
            loaded.VsJobSettings.MSlices = 8;
            Assert.Equal(new[] { "MSlices", "VsJobSettings" }, changes);
        }

        [Fact]
        public void History_PushPeekPopInStackOrderAndRaisesOnPushPopClear()
        {
            var history = new SemStageSettingsHistory();
            int raised = 0;
            history.StageSettingsHistoryChanged += (sender, e) => raised++;
            Assert.Null(history.PeekStageSettings());
            Assert.Null(history.PopStageSettings());
            // Peek and pop on an empty history return null and raise no event.
            Assert.Equal(0, raised);

            var first = Stage(1);
            history.PushStageSettings(first);
            history.PushStageSettings(Stage(2));
            // Changing the original after it was pushed does not affect the stored entry, which
            // still pops with tilt 1.
            first.SampleTiltDegrees = 5;
            Assert.Equal(2, raised);
            Assert.Equal(2, history.PeekStageSettings().SampleTiltDegrees);
            Assert.Equal(2, history.PopStageSettings().SampleTiltDegrees);
            Assert.Equal(1, history.PopStageSettings().SampleTiltDegrees);
            Assert.Null(history.PopStageSettings());
            // Two pushes plus two successful pops give 4; the final pop on the empty stack raises
            // nothing.
            Assert.Equal(4, raised);

            history.PushStageSettings(Stage(3));
            history.Clear();
            Assert.Null(history.PeekStageSettings());
            // One push and one Clear add two more events, giving 6.
            Assert.Equal(6, raised);
        }

        [Fact]
        public void JobSettingsClear_GivesFreshSubObjects()
        {
            var settings = new VsJobSettings();
            var polishing = settings.PolishingParameters;
            var area = settings.SurfaceAnalysisAreaParameters;

            settings.Clear();

            Assert.NotSame(polishing, settings.PolishingParameters);
            Assert.NotSame(area, settings.SurfaceAnalysisAreaParameters);
        }

        [Fact]
        public void JobSettingsCopyFrom_CopiesIntoTheExistingSubObjects()
        {
            var source = new VsJobSettings { AlignAfterMSlices = true, AlignAfterNMinutes = true, MSlices = 1, NMinutes = 2, SliceThickness = 3, TotalDepthOfCuts = 4, UserDepthOfCuts = 5, CurrentSliceInSBFIJob = 6, NumberOfSlicesToPerform = 7, TotalNumberOfSlicesPerformed = 8, UserNumberOfSlicesPerformed = 9, CuttingVelocity = 10, FeedLastCuttingPosition = 11, KnifeBeforeSlice = 12, KnifeAfterSlice = 13, KnifeCameraCenter = 14, KnifeParkPosition = 15, CheckDebrisAfterCut = true, IsProcessingSuspended = true };
            source.PolishingParameters.TakeImageEveryNSlices = 2;
            source.SurfaceAnalysisAreaParameters.HighVoltage = 15000;
            source.SurfaceAnalysisAreaParameters.EnergySettings = new SemMeaEnergyLevelSettingParameters { Gain = 1.5 };
            var target = new VsJobSettings();
            var polishing = target.PolishingParameters;
            var area = target.SurfaceAnalysisAreaParameters;

            target.CopyFrom(source);

            // Reflection compares every value-type property on IVsJobSettings, so a scalar setting
            // that CopyFrom misses fails here; sub-objects are checked separately below.
            foreach (var property in typeof(IVsJobSettings).GetProperties().Where(p => p.PropertyType.IsValueType))
            {
                Assert.Equal(property.GetValue(source), property.GetValue(target));
            }
            Assert.Same(polishing, target.PolishingParameters);
            Assert.Same(area, target.SurfaceAnalysisAreaParameters);
            Assert.Equal(2, polishing.TakeImageEveryNSlices);
            Assert.Equal(15000, area.HighVoltage);
            // EnergySettings is copied into a new instance with the same Gain rather than being
            // shared with the source.
            Assert.NotSame(source.SurfaceAnalysisAreaParameters.EnergySettings, area.EnergySettings);
            Assert.Equal(1.5, area.EnergySettings.Gain);

            // Copying from defaults sets EnergySettings back to null, so a null source value is
            // copied as null.
            target.CopyFrom(new VsJobSettings());
            Assert.Null(area.EnergySettings);
        }

        [Fact]
        public void SubObjectChanges_AreRaisedOnceAndOnlyFromTheCurrentObjects()
        {
            var settings = new VsJobSettings();
            var old = settings.SurfaceAnalysisAreaParameters;
            var changes = Changes.Record(settings);
            settings.PolishingParameters.NumberOfSlices = 4;
            old.BitDepth = 16;
            // A change in each sub-object is raised once under that sub-object's property name.
            Assert.Equal(new[] { "PolishingParameters", "SurfaceAnalysisAreaParameters" }, changes);

            var replacement = new SurfaceAnalysisAreaParameters();
            // After replacement, changes on the old object must no longer be reported and changes
            // on the new one must be.
            settings.SurfaceAnalysisAreaParameters = replacement;
            changes.Clear();
            old.BitDepth = 8;
            Assert.Empty(changes);
            replacement.BitDepth = 16;
            Assert.Equal(new[] { "SurfaceAnalysisAreaParameters" }, changes);

            var oldPolishing = settings.PolishingParameters;
            // Clear swaps in fresh sub-objects, so handlers must leave the old polishing object
            // and attach to the new one.
            settings.Clear();
            changes.Clear();
            oldPolishing.NumberOfSlices = 5;
            Assert.Empty(changes);
            settings.PolishingParameters.NumberOfSlices = 6;
            Assert.Equal(new[] { "PolishingParameters" }, changes);
        }
    }
}
