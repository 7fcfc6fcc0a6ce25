/*
 * Holds the tunable parameters of a debris check and removal routine: image comparison thresholds,
 * knife move and feed-down counts, and scan settings, exposed through the IDebrisAnalysisSettings
 * interface. Every property reads and writes through Get and Set inherited from SerializableBase,
 * keyed by the property's own name, so the class declares no fields of its own. Defaults come from
 * Initialize, which both the constructor and the OnDeserializing hook call, so a new object and
 * one being deserialized start from the same values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Plugin.SEM.Infrastructure.Shared;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
    /// <summary>
    /// DataContract with IsReference set makes the serializer keep object identity, so a settings
    /// instance referenced twice in a graph is written once and restored as one shared object.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class DebrisAnalysisSettings : SerializableBase, Plugin.SEM.Interfaces.IDebrisAnalysisSettings, INotifyPropertyChanged
    {
        #region Constructor / Destructor

        public DebrisAnalysisSettings()
        {
            // Gives every one of the properties a default, so reading a value right after
            // construction does not depend on what the base store returns for a key that was never
            // set.
            Initialize();
        }

        #endregion

        #region Properties

        // Soll-Bestimmung - Thresholds
        public double ImagesAreSameThreshold { get { return Get("ImagesAreSameThreshold"); } set { Set(value, "ImagesAreSameThreshold"); } }
        /// <summary>
        /// The defaults keep Threshold1 (0.5) below Threshold2 (0.7), and both below
        /// ImagesAreSameThreshold (0.92).
        /// </summary>
        public double Threshold1 { get { return Get("Threshold1"); } set { Set(value, "Threshold1"); } }
        public double Threshold2 { get { return Get("Threshold2"); } set { Set(value, "Threshold2"); } }
        public double SignificantDebrisSizeInProcent { get { return Get("SignificantDebrisSizeInProcent"); } set { Set(value, "SignificantDebrisSizeInProcent"); } }

        // Remove-Strategie
        public int NumberOfKnifeMovesToRemoveDebris { get { return Get("NumberOfKnifeMovesToRemoveDebris"); } set { Set(value, "NumberOfKnifeMovesToRemoveDebris"); } }
        public int NumberOfTriesToGetRidOfDebris { get { return Get("NumberOfTriesToGetRidOfDebris"); } set { Set(value, "NumberOfTriesToGetRidOfDebris"); } }
        public List<double> FeedDownByNM_plusDirection { get { return Get("FeedDownByNM_plusDirection"); } set { Set(value, "FeedDownByNM_plusDirection"); } }
        public List<double> FeedDownByNM_minusDirection { get { return Get("FeedDownByNM_minusDirection"); } set { Set(value, "FeedDownByNM_minusDirection"); } }
        public double KnifeBeforeCutPlusOffsetInMM { get { return Get("KnifeBeforeCutPlusOffsetInMM"); } set { Set(value, "KnifeBeforeCutPlusOffsetInMM"); } }
        public double KnifeAfterCutMinusOffsetInMM { get { return Get("KnifeAfterCutMinusOffsetInMM"); } set { Set(value, "KnifeAfterCutMinusOffsetInMM"); } }

        public int DebrisDecisionStrategy { get { return Get("DebrisDecisionStrategy"); } set { Set(value, "DebrisDecisionStrategy"); } }
        public int LastClearImageUsableForNextNCuts { get { return Get("LastClearImageUsableForNextNCuts"); } set { Set(value, "LastClearImageUsableForNextNCuts"); } }


        // Scan-Einstellungen

        public double MinPixelSize_NMPX { get { return Get("MinPixelSize_NMPX"); } set { Set(value, "MinPixelSize_NMPX"); } }
        /// <summary>
        /// The defaults place PixelSize_NMPX inside this range: 100 ≤ 150 ≤ 230.
        /// </summary>
        public double MaxPixelSize_NMPX { get { return Get("MaxPixelSize_NMPX"); } set { Set(value, "MaxPixelSize_NMPX"); } }
        public double PixelSize_NMPX { get { return Get("PixelSize_NMPX"); } set { Set(value, "PixelSize_NMPX"); } }
        public int BitDepth { get { return Get("BitDepth"); } set { Set(value, "BitDepth"); } }
        public int FrameCount { get { return Get("FrameCount"); } set { Set(value, "FrameCount"); } }
        public int LineIntegration { get { return Get("LineIntegration"); } set { Set(value, "LineIntegration"); } }
        public int ScanInterlacing { get { return Get("ScanInterlacing"); } set { Set(value, "ScanInterlacing"); } }
        public bool DriftCorrected { get { return Get("DriftCorrected"); } set { Set(value, "DriftCorrected"); } }
        public double DwellTime { get { return Get("DwellTime"); } set { Set(value, "DwellTime"); } }


        // Special Operations Settings
        public bool CreateDebrisAreaOnCurrentScanrotation { get { return Get("CreateDebrisAreaOnCurrentScanrotation"); } set { Set(value, "CreateDebrisAreaOnCurrentScanrotation"); } }


        #endregion

        #region Methods

        /// <summary>
        /// DataContractSerializer builds objects without running the constructor, so this hook runs
        /// before any stored member is read and is where a deserialized instance gets its defaults.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Initialize();
            // Runs after Initialize, so it sees the values Initialize has just set.
            ApplyDefaultValues();
        }


        private void Initialize()
        {
            // Soll-Bestimmung - Thresholds
            ImagesAreSameThreshold = 0.92;
            Threshold1 = 0.5;
            Threshold2 = 0.7;
            SignificantDebrisSizeInProcent = 2;

            // Remove-Strategie
            DebrisDecisionStrategy = 1;

            NumberOfKnifeMovesToRemoveDebris = 2;
            NumberOfTriesToGetRidOfDebris = 3;
            // New lists are created on every call, so each instance owns its own. Both defaults
            // have three entries, the same count as the three tries in
            // NumberOfTriesToGetRidOfDebris, and they differ only in the middle entry, which is 30
            // on the minus side.
            FeedDownByNM_plusDirection = new List<double> { 0, 0, 0 };
            FeedDownByNM_minusDirection = new List<double> { 0, 30, 0 };
            KnifeBeforeCutPlusOffsetInMM = 0.5;
            KnifeAfterCutMinusOffsetInMM = 1;
            LastClearImageUsableForNextNCuts = 3;

            // Special Operations Settings
            CreateDebrisAreaOnCurrentScanrotation = true;

            // Scan-Einstellungen

            MinPixelSize_NMPX = 100;
            MaxPixelSize_NMPX = 230;
            PixelSize_NMPX = 150;
            BitDepth = 8;
            FrameCount = 3;
            LineIntegration = 1;
            ScanInterlacing = 1;
            DriftCorrected = true;
            DwellTime = 2e-06;
        }

        #endregion
    }
}
