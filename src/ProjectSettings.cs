/*
 * Holds a SEM project's job settings, job timing, stage-to-mechanical transform, sample tilt and
 * an undo-style stack of stage settings, all kept in a serializable form. SemProjectSettings
 * stores its values through the base class's Get/Set and forwards change notifications from its
 * nested VsJobSettings as its own. Clear builds a fresh default state and is called both on
 * construction and before deserialization fills in values. SemStageSettingsHistory is a locked
 * last-in-first-out list of StageSettingsRecord snapshots that raises a change event on Clear,
 * Push and Pop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media.Media3D;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.Enums;

namespace Plugin.SEM.Model.Project
{
    [Serializable]
    [DataContract(IsReference = true)]
    [KnownType(nameof(GetKnownTypes))]
    public class SemProjectSettings : SerializableBase, ISemProjectSettings
    {
        public IVersionInfo VersionInfo { get => Get(); private set => Set(value); }
        public IVsJobSettings VsJobSettings { get => Get(); private set => Set(value); }
        public ISemStageSettingsHistory StageSettingsHistory { get => Get(); private set => Set(value); }

        public JobType JobType { get => Get(); set => Set(value); }
        public TimeSpan? JobTime { get => Get(); private set => Set(value); }
        public DateTime? JobStartTime { get => Get(); private set => Set(value); }
        public Matrix3D StageToMechanicalMatrix { get => Get(); set => Set(value); }
        public double SampleTiltDegrees { get => Get(); set => Set(value); }

        /// <summary>
        /// Clear fills every property with a default and already hooks VsJobSettings, so the extra
        /// AttachEvents call only removes and re-adds the same handler.
        /// </summary>
        public SemProjectSettings()
        {
            Clear();
            AttachEvents();
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Clear();
            ApplyDefaultValues();
        }

        /// <summary>
        /// Re-hooks the handler on whatever VsJobSettings instance the property holds once
        /// deserialization has finished.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            AttachEvents();
        }

        private void AttachEvents()
        {
            // Clear may have hooked this instance already, so it is unhooked first.
            ((INotifyPropertyChanged)VsJobSettings).PropertyChanged -= VsJobSettings_PropertyChanged;
            ((INotifyPropertyChanged)VsJobSettings).PropertyChanged += VsJobSettings_PropertyChanged;
        }

        /// <summary>
        /// Raises the inner property's name and also VsJobSettings itself, so listeners watching
        /// either name see the change.
        /// </summary>
        private void VsJobSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            OnPropertyChanged(nameof(VsJobSettings));
        }

        public void Clear()
        {
            JobStartTime = null;
            JobTime = TimeSpan.Zero;
            JobType = default(JobType);
            VersionInfo = new VersionInfo(1, 0, 0); // start the version at 1.0.0
            // Unhooks the instance being replaced so it stops forwarding its changes into these
            // settings.
            if (VsJobSettings != null)
            {
                ((INotifyPropertyChanged)VsJobSettings).PropertyChanged -= VsJobSettings_PropertyChanged;
            }
            VsJobSettings = new VsJobSettings();
            AttachEvents();
            StageToMechanicalMatrix = Matrix3D.Identity;
            SampleTiltDegrees = 0.0;
            StageSettingsHistory = new SemStageSettingsHistory();
        }

        /// <summary>
        /// Starts a new timing run from zero, so any time added by an earlier JobEnded is dropped.
        /// </summary>
        public void JobStarted()
        {
            JobStartTime = DateTime.Now;
            JobTime = TimeSpan.Zero;
        }

        public void JobEnded()
        {
            // The time is taken before the null check so the elapsed span is measured at the
            // moment of the call.
            DateTime now = DateTime.Now;
            if (JobStartTime == null)
            {
                return;
            }
            try
            {
                // if we're continuing a job, update the jobTime with how long it's taken so far.
                // If we aren't strictly continuing the job, these values still capture the amount of time
                // between when the job was submitted/setup, and when it has finished
                JobTime = JobTime + (now - JobStartTime);
            }
            catch (OverflowException)
            {
                // If we overflow, we already hit the cap on job life
                JobTime = null;
            }
        }

        /// <summary>
        /// Named by the KnownType attribute so the data contract serializer can resolve these
        /// concrete types where members are declared as interfaces.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
            => new List<Type>() {
                typeof(JobType),
                typeof(PolishingParameters),
                typeof(Matrix3D),
                typeof(VersionInfo),
                typeof(VsJobSettings),
                typeof(SurfaceAnalysisAreaParameters),
                typeof(DoublePair),
                typeof(System.Guid),
                typeof(SemMeaEnergyLevelSettingParameters),
                typeof(SemStageSettingsHistory)
            };

        /// <summary>
        /// Copies values into the existing VsJobSettings and StageSettingsHistory instead of
        /// replacing them, so the property-changed hook and any history subscribers stay attached.
        /// JobStartTime is not copied.
        /// </summary>
        public void CopyFrom(ISemProjectSettings other)
        {
            JobTime = other.JobTime;
            JobType = other.JobType;
            VersionInfo = new VersionInfo(other.VersionInfo.Major, other.VersionInfo.Minor, other.VersionInfo.Revision);
            VsJobSettings.CopyFrom(other.VsJobSettings);

            // Stage matrix and tilt are copied only when the source also implements
            // ISemStageSettings; otherwise the current values are kept.
            if (other is ISemStageSettings stageSettings)
            {
                StageToMechanicalMatrix = stageSettings.StageToMechanicalMatrix;
                SampleTiltDegrees = stageSettings.SampleTiltDegrees;
            }
            StageSettingsHistory.CopyFrom(other.StageSettingsHistory);
        }
    }

    /// <summary>
    /// An immutable-by-construction snapshot of one stage setting; the fields, not the properties,
    /// are the data members that are serialized.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class StageSettingsRecord : ISemStageSettings
    {
        [DataMember]
        private Matrix3D stageToMechanicalMatrix;
        [DataMember]
        private double sampleTiltDegrees;

        public StageSettingsRecord(ISemStageSettings stageSettings)
        {
            this.stageToMechanicalMatrix = stageSettings.StageToMechanicalMatrix;
            this.sampleTiltDegrees = stageSettings.SampleTiltDegrees;
        }

        public Matrix3D StageToMechanicalMatrix { get => stageToMechanicalMatrix; set => stageToMechanicalMatrix = value; }
        public double SampleTiltDegrees { get => sampleTiltDegrees; set => sampleTiltDegrees = value; }
    }

    /// <summary>
    /// Behaves as a stack whose top is the last list entry; every access happens under a lock on
    /// the list itself.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class SemStageSettingsHistory : ISemStageSettingsHistory
    {
        [DataMember]
        private List<StageSettingsRecord> stageSettingsHistory = new List<StageSettingsRecord>();

        public void Clear()
        {
            lock (stageSettingsHistory)
            {
                stageSettingsHistory.Clear();
                OnStageSettingsHistoryChanged();
            }
        }

        public event EventHandler StageSettingsHistoryChanged;

        private void OnStageSettingsHistoryChanged()
        {
            StageSettingsHistoryChanged?.Invoke(this, EventArgs.Empty);
        }

        public void CopyFrom(ISemStageSettingsHistory other)
        {
            // Does nothing for other implementations of the interface. Each record is copied, so
            // the two histories never share record objects.
            if (other is SemStageSettingsHistory otherHistory)
            {
                lock (stageSettingsHistory)
                {
                    stageSettingsHistory.Clear();
                    lock (otherHistory.stageSettingsHistory)
                    {
                        foreach (var setting in otherHistory.stageSettingsHistory)
                        {
                            stageSettingsHistory.Add(new StageSettingsRecord(setting));
                            // no need to fire stageSettingsHistoryChanged here. 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The values are snapshotted into a new record, so later changes to the passed settings do
        /// not alter the history.
        /// </summary>
        public void PushStageSettings(ISemStageSettings stageSettings)
        {
            lock (stageSettingsHistory)
            {
                stageSettingsHistory.Add(new StageSettingsRecord(stageSettings));
                OnStageSettingsHistoryChanged();
            }
        }

        /// <summary>
        /// Returns null on an empty stack rather than throwing; otherwise it removes the most
        /// recently pushed record and returns it.
        /// </summary>
        public ISemStageSettings PopStageSettings()
        {
            lock (stageSettingsHistory)
            {
                if (stageSettingsHistory.Count == 0)
                {
                    return null;
                }
                var result = stageSettingsHistory.Last();
                stageSettingsHistory.RemoveAt(stageSettingsHistory.Count - 1);
                OnStageSettingsHistoryChanged();
                return result;
            }
        }

        /// <summary>
        /// Like PopStageSettings but leaves the record in place and raises no event.
        /// </summary>
        public ISemStageSettings PeekStageSettings()
        {
            lock (stageSettingsHistory)
            {
                if (stageSettingsHistory.Count == 0)
                {
                    return null;
                }
                return stageSettingsHistory.Last();
            }
        }
    }

}
