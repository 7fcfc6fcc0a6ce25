/*
 * Holds the processing settings of a project and the per-plane processing state, keyed by integer
 * in PlaneInfos. Scalar settings are read and written through the base class's Get and Set, and
 * Clear puts them back to their defaults. The class subscribes to PlaneInfos and to each plane's
 * PropertyChanged, so that any added, removed or edited plane raises a change notification for
 * "PlaneInfos". Any code that replaces the dictionary (reset, deserialization, CopyFrom) must move
 * these handlers to the new dictionary and its items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Plugin.SEM.Datastructures;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
	[Serializable]
	[DataContract( IsReference = true )]
	public class ProcessingParameters : SerializableBase, IProcessingParameters
	{
		public ProcessingParameters()
		{
			// Clear also builds PlaneInfos, so the dictionary exists before any plane query runs.
			Clear();
		}

		public bool ProcessAfterAcquisition
		{
			get { return Get( "ProcessAfterAcquisition" );}
			set { Set( value ); }
		}

		public bool Deconvolution
		{
			get { return Get( "Deconvolution" );}
			set { Set( value ); }
		}

		public bool KeepIntermediateFolders
		{
			get { return Get( "KeepIntermediateFolders" );}
			set { Set( value ); }
		}


		public bool PerformImageNormalization
		{
			get { return Get( "PerformImageNormalization" );}
			set { Set( value ); }
		}

		public double ImageNormalizationClipping
		{
			get { return Get( "ImageNormalizationClipping" );}
			set { Set( value, "ImageNormalizationClipping" ); }
		}

		public RegistrationTransformations RegistrationTransformType
		{
			get { return Get( "RegistrationTransformType" );}
			set { Set( value ); }
		}

		public bool Blending
		{
			get { return Get( "Blending" );}
			set { Set( value ); }
		}

		public bool PreferLessExposedPixels
		{
			get { return Get( "PreferLessExposedPixels" );}
			set { Set( value ); }
		}

		public bool AmiraPrecomputeSuspended
		{
			get { return Get( "AmiraPrecomputeSuspended" );}
			set { Set( value ); }
		}

		[DataMember]
		public ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo> PlaneInfos { get; private set; }

		public bool Registration
		{
			get { return Get( "Registration" );}
			set { Set( value ); }
		}

		public bool Denoising
		{
			get { return Get( "Denoising" );}
			set { Set( value ); }
		}

		public double DenoisingMedianStrength
		{
			get { return Get( "DenoisingMedianStrength" );}
			set { Set( value ); }
		}

		public double DenoisingGaussianBlurStDev
		{
			get { return Get( "DenoisingGaussianBlurStDev" );}
			set { Set( value ); }
		}

		public bool IsProcessed
		{
			get
			{
				// Without the Count check, an empty dictionary would report processed, because All
				// returns true when there are no items.
				if ( PlaneInfos.Count > 0 ) return PlaneInfos.Values.All( x => x.IsProcessed );
				return false;
			}
		}

		public bool HasProcessedPlanes
		{
			get
			{
				return PlaneInfos.Values.Any( x => x.IsProcessed );
			}
		}

		public bool IsBeingProcessed
		{
			get
			{
				return PlaneInfos.Values.Any( x => x.IsBeingProcessed );
			}
		}

		/// <summary>
		/// With alsoDeleted true, the planes are dropped and a fresh dictionary is created. With
		/// false, the planes are kept and only their flags are reset. The false branch needs
		/// PlaneInfos to be non-null.
		/// </summary>
		public void ResetProcessing( bool alsoDeleted )
		{
			if ( alsoDeleted )
			{
				// PlaneInfos is null when Clear runs from the constructor, so there is nothing to
				// unsubscribe then.
				if ( PlaneInfos != null )
				{
					PlaneInfos.CollectionChanged -= PlaneInfos_CollectionChanged;
					foreach ( ISemPlaneInfo v in PlaneInfos.Values )
						v.PropertyChanged -= Item_PropertyChanged;
				}
				PlaneInfos = new ValueNotifyingConcurrentDictionary<int, ISemPlaneInfo>();
				PlaneInfos.CollectionChanged += PlaneInfos_CollectionChanged;
			}
			else
			{
				foreach ( ISemPlaneInfo info in PlaneInfos.Values )
				{
					info.IsBeingProcessed = false;
					info.IsProcessed = false;
				}
			}
			AmiraPrecomputeSuspended = false;
		}

		/// <summary>
		/// Ends any in-progress state for the planes but keeps their IsProcessed results.
		/// </summary>
		public void ConsolidateProcessing()
		{
			foreach ( ISemPlaneInfo data in PlaneInfos.Values )
			{
				if ( data.IsBeingProcessed ) data.IsBeingProcessed = false;
			}
		}

		private void PlaneInfos_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			// Only Add and Remove change item subscriptions. Other actions still raise the
			// notification below but attach or detach no handlers.
			if ( e.Action == NotifyCollectionChangedAction.Remove )
			{
				Unregister( e.OldItems );
			}
			else if ( e.Action == NotifyCollectionChangedAction.Add )
			{
				Register( e.NewItems );
			}
			OnPropertyChanged( "PlaneInfos" );
		}

		public void ResetAcquisition()
		{
			AmiraPrecomputeSuspended = false;
			// The handlers are detached from a snapshot list before Clear, so no plane keeps a
			// handler pointing at this object.
			Unregister( PlaneInfos.Values.ToList() );
			PlaneInfos.Clear();
		}

		/// <summary>
		/// Each item must implement INotifyPropertyChanged, or the cast throws
		/// InvalidCastException.
		/// </summary>
		void Register( IEnumerable items )
		{
			foreach ( object item in items )
			{
				( (INotifyPropertyChanged)item ).PropertyChanged += Item_PropertyChanged;
			}
		}

		void Unregister( IEnumerable items )
		{
			foreach ( object item in items )
			{
				( (INotifyPropertyChanged)item ).PropertyChanged -= Item_PropertyChanged;
			}
		}

		[OnDeserializing]
		void OnDeserializing( StreamingContext context )
		{
			// Runs before the serialized members are assigned, so settings missing from the data
			// keep their defaults.
			Clear();
			ApplyDefaultValues();
		}

		[OnDeserialized]
		void OnDeserialized( StreamingContext context )
		{
			// The deserializer assigns a new PlaneInfos after OnDeserializing. The handlers are
			// attached here to that final dictionary and its items.
			PlaneInfos.CollectionChanged += PlaneInfos_CollectionChanged;
			foreach ( ISemPlaneInfo v in PlaneInfos.Values )
				v.PropertyChanged += Item_PropertyChanged;
		}

		/// <summary>
		/// Forwards any change to a single plane as a change of PlaneInfos, so listeners re-read
		/// aggregates such as IsProcessed.
		/// </summary>
		void Item_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			OnPropertyChanged( "PlaneInfos" );
		}

		#region IProcessingParameters Members

		public void Clear()
		{
			ProcessAfterAcquisition = true;
			KeepIntermediateFolders = true;
			Deconvolution = true;
			PerformImageNormalization = true;
			ImageNormalizationClipping = 0.05;
			RegistrationTransformType = RegistrationTransformations.Basic;
			Blending = false;
			PreferLessExposedPixels = true;
			AmiraPrecomputeSuspended = false;
			Registration = true;
			Denoising = false;
			DenoisingMedianStrength = 1.0;
			DenoisingGaussianBlurStDev = 1.2;
			// Comes last so the planes are dropped and their handlers moved to the fresh
			// dictionary.
			ResetProcessing( true );
		}

		/// <summary>
		/// A null argument leaves this object unchanged. Every setting except
		/// AmiraPrecomputeSuspended is copied.
		/// </summary>
		public void CopyFrom( IProcessingParameters other )
		{
			if ( other != null )
			{
				RegistrationTransformType = other.RegistrationTransformType;
				ProcessAfterAcquisition = other.ProcessAfterAcquisition;
				KeepIntermediateFolders = other.KeepIntermediateFolders;
				Deconvolution = other.Deconvolution;
				PerformImageNormalization = other.PerformImageNormalization;
				ImageNormalizationClipping = other.ImageNormalizationClipping;
				Blending = other.Blending;
				PreferLessExposedPixels = other.PreferLessExposedPixels;
				// The dictionary is shared by reference with the other object; the handlers move
				// from the dropped dictionary to it.
				PlaneInfos.CollectionChanged -= PlaneInfos_CollectionChanged;
				// ToList takes a snapshot of the values to iterate over while the handlers are
				// detached.
				Unregister( PlaneInfos.Values.ToList() );
 				PlaneInfos = other.PlaneInfos;
				PlaneInfos.CollectionChanged += PlaneInfos_CollectionChanged;
				Register( PlaneInfos.Values.ToList() );
				Registration = other.Registration;
				Denoising = other.Denoising;
				DenoisingMedianStrength = other.DenoisingMedianStrength;
				DenoisingGaussianBlurStDev = other.DenoisingGaussianBlurStDev;
			}
		}

		#endregion
	}
}
