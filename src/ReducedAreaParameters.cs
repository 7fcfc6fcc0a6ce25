/*
 * Holds the reduced-area settings (use flag, location, guid, and whether the area resizes or moves
 * on HFW change) through the property storage of SerializableBase, and raises a "Location"
 * property change whenever the location object changes. The constructor and Clear set defaults and
 * attach the handler to a new location, and deserialization reattaches it.
 */
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using System;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
	/// <summary>
	/// This class represents all reduced area parameters.
	/// </summary>
	[Serializable]
	[DataContract(IsReference = true)]
	public class ReducedAreaParameters : SerializableBase, IReducedAreaParameters
	{
		public ReducedAreaParameters()
		{
			Clear();
		}


		public bool IsUsed
		{
			get { return Get(); }
			set { Set(value); }
		}

		public IReducedAreaLoc Location
		{
			get { return Get(); }
			set { Set(value); }
		}

		public Guid? ReducedAreaGuid
		{
			get { return Get(); }
			set { Set(value); }
		}

		public bool ResizeOnHFWChange
		{
			get { return Get(); }
			set { Set(value); }
		}

		public bool MoveOnHFWChange
		{
			get { return Get(); }
			set { Set(value); }
		}

		public void CopyFrom(IReducedAreaParameters other)
		{
			if (other != null)
			{
				// The guid is reset rather than copied, and the location's values go into the
				// existing Location object, so its attached handler keeps working.
				ReducedAreaGuid = null;
				IsUsed = other.IsUsed;
				ResizeOnHFWChange = other.ResizeOnHFWChange;
				MoveOnHFWChange = other.MoveOnHFWChange;
				Location.CopyFrom(other.Location);
			}
		}

		[OnDeserialized]
		internal void OnDeserialized(StreamingContext context)
		{
			AttachEvents();
		}

		private void AttachEvents()
		{
			Location.PropertyChanged += Location_PropertyChanged;
		}

		public void Clear()
		{
			IsUsed = false;
			if (Location != null)
			{
				// Detaching first stops the replaced location from still raising changes on this
				// object.
				Location.PropertyChanged -= Location_PropertyChanged;
			}
			Location = new ReducedAreaLoc();
			AttachEvents();
			ResizeOnHFWChange = true;
			MoveOnHFWChange = true;
			ReducedAreaGuid = null;
		}

		private void Location_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			OnPropertyChanged("Location");
		}
	}
}
