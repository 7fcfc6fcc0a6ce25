#nullable enable
using System;
using System.Runtime.Serialization;

using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project {

	/// <summary>
	/// Implementation of specific surface analysis parameters that
	/// describe the acquisition parameters of a surface analysis area.
	/// </summary>
	[DataContract(IsReference = true)]
	[Serializable]
	public class SurfaceAnalysisAreaParameters
		: SerializableBase
		, ISurfaceAnalysisAreaParameters {

		/// <summary>Bit depth of data acquired using this <see cref="SurfaceAnalysisAreaParameters"/>.</summary>
		public int BitDepth {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>Number of frames in a <see cref="SurfaceAnalysisAreaParameters"/>.</summary>
		public int FrameCount {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>Line integration used with this <see cref="SurfaceAnalysisAreaParameters"/>.</summary>
		public int LineIntegration {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>Scan interlacing used with this <see cref="SurfaceAnalysisAreaParameters"/>.</summary>
		public int ScanInterlacing {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>Drift correction used with this <see cref="SurfaceAnalysisAreaParameters"/>.</summary>
		public bool DriftCorrected {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>Dwell time used with this <see cref="SurfaceAnalysisAreaParameters"/>.</summary>
		public double DwellTime {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>Long-term drift corrected used with this <see cref="SurfaceAnalysisAreaParameters"/>.</summary>
		public DoublePair LongTermDriftCorrection {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>
		/// Persist voltage in <see cref="SurfaceAnalysisAreaParameters"/>.
		/// </summary>
		public double? HighVoltage {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>
		/// Defines beam current to use with a given <see cref="SurfaceAnalysisAreaParameters"/> configuration.
		/// </summary>
		public double? BeamCurrent {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>
		/// Defines energy settings for a specific <see cref="ISurfaceAnalysisAreaParameters"/>.
		/// </summary>
		public ISemMeaEnergyLevelSettingParameters? EnergySettings {
			get { return Get(); }
			set { Set(value); }
		}


		/// <summary>
		/// The Guid associated with the <see cref="SurfaceAnalysisAreaParameters"/>.
		/// </summary>
		public Guid AreaGuid {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>
		/// Pixel size expressed in nanometers for a given <see cref="SurfaceAnalysisAreaParameters"/>.
		/// </summary>
		public double PixelSize_NM {
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>
		/// Ctor for <see cref="SurfaceAnalysisAreaParameters"/>.
		/// </summary>
		public SurfaceAnalysisAreaParameters()
			: base() {

			// Every property gets its default here, so a new instance never exposes unset values.
			Clear();
		}

		/// <summary>
		/// Clears all values associated with this <see cref="SurfaceAnalysisAreaParameters"/> to default values.
		/// </summary>
		public void Clear() {

			BitDepth = 8;
			FrameCount = 3;
			LineIntegration = 1;
			ScanInterlacing = 1;
			DriftCorrected = true;
			// Dwell time is 2e-6, which is 2 microseconds if the unit is seconds.
			DwellTime = 2e-6;

			LongTermDriftCorrection = new DoublePair();

			// Voltage, beam current and energy settings default to null, meaning not set.
			HighVoltage = default;
			BeamCurrent = default;
			EnergySettings = default;

			PixelSize_NM = 200;
			// Guid.Empty marks that no area is assigned yet.
			AreaGuid = Guid.Empty;
		}

		/// <summary>
		/// Called before deserialization.
		/// </summary>
		/// <param name="context">The context associated with deserialization.</param>
		[OnDeserializing]
		private void OnDeserializing(StreamingContext context) {

			// Clear runs before ApplyDefaultValues, so any member absent from the serialized data
			// keeps the value Clear sets rather than the type default, for example FrameCount
			// stays 3 instead of 0.
			Clear();
			ApplyDefaultValues();
		}


		/// <summary>
		/// Copy state from another <see cref="SurfaceAnalysisAreaParameters"/> to this <see cref="SurfaceAnalysisAreaParameters"/>.
		/// </summary>
		/// <param name="other">The parameters to copy from.</param>
		public void CopyFrom(ISurfaceAnalysisAreaParameters? other) {

			// A null source leaves every value unchanged, with no reset to defaults.
			if (other is not null) {
				BitDepth = other.BitDepth;
				FrameCount = other.FrameCount;
				LineIntegration = other.LineIntegration;
				ScanInterlacing = other.ScanInterlacing;
				DriftCorrected = other.DriftCorrected;
				DwellTime = other.DwellTime;
				// A new pair is built from X and Y so this object holds its own pair and does not
				// share other's; a null source pair stays null here.
				LongTermDriftCorrection = other.LongTermDriftCorrection is null ?
					default : new(	other.LongTermDriftCorrection.X, other.LongTermDriftCorrection.Y);
				HighVoltage = other.HighVoltage;
				BeamCurrent = other.BeamCurrent;

				// When other has no energy settings, this one has none either.
				if (other.EnergySettings is not null) {
					// A new instance is filled from other, so the two objects never share the same
					// energy settings and later edits to one do not reach the other.
					EnergySettings = new SemMeaEnergyLevelSettingParameters();
					EnergySettings.CopyFrom(other.EnergySettings);
				}
				else {
					EnergySettings = default;
				}
				PixelSize_NM = other.PixelSize_NM;
				AreaGuid = other.AreaGuid;
			}
		}
	}
}
