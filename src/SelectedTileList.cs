using Maps.Plugins.Interfaces;
using Plugin.SEM.Infrastructure.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
	/// <summary>
	/// This class represents a list of selected tiles.
	/// </summary>
	[Serializable]
	[DataContract(IsReference = true, Namespace = "http://schemas.datacontract.org/2004/07/Plugin.SEM.Autofunctions")]
	public class SelectedTileList : SerializableBase, ISelectedTileList
	{
		private object lockObject;

		public SelectedTileList()
			: this(Guid.Empty)
		{ }

		public SelectedTileList(Guid guid, string name = "")
		{
			Guid = guid;
			Name = name;
			SelectedTilesList = new List<TileCoord>();
		}

		private object LockObject
		{
			get
			{
				// The lock object is created lazily because deserialization skips the constructor
				// and the field initializers, which would otherwise leave it null.
				if (lockObject == null)
				{
					lockObject = new object();
				}
				return lockObject;
			}
		}

		private List<TileCoord> SelectedTilesList
		{
			get { return Get(); }
			set { Set(value); }
		}

		public IEnumerable<TileCoord> SelectedTiles
		{
			get
			{
				lock (LockObject)
				{
					// A snapshot copy is returned so that callers can enumerate it while other
					// threads change the list.
					return SelectedTilesList.ToList();
				}
			}
		}

		/// <summary>
		/// Gets or sets the selected tile list guid.
		/// </summary>
		/// <value>
		/// The selected tile list guid.
		/// </value>
		public Guid Guid
		{
			get { return Get(); }
			set { Set(value); }
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get { return Get(); }
			set { Set(value); }
		}

		public void CopyFrom(ISelectedTileList other)
		{
			Guid = other.Guid;
			Name = other.Name;
			// The current tiles are replaced by the source's.
			lock (LockObject)
			{
				SelectedTilesList.Clear();
			}
			foreach (TileCoord coord in other.SelectedTiles)
			{
				Add(coord.Column, coord.Row);
			}
			// Notification is raised once after the batch, outside the lock, instead of once for
			// each tile.
			OnPropertyChanged("SelectedTiles");
		}

		public void ClearTiles()
		{
			lock (LockObject)
			{
				SelectedTilesList.Clear();
			}
			OnPropertyChanged("SelectedTiles");
		}

		public void AddTile(ITile tile)
		{
			Add(tile.Column, tile.Row);
			OnPropertyChanged("SelectedTiles");
		}

		public void AddTiles(IEnumerable<ITile> tiles)
		{
			foreach (ITile tile in tiles)
			{
				Add(tile.Column, tile.Row);
			}
			OnPropertyChanged("SelectedTiles");
		}

		private void Add(int column, int row)
		{
			lock (LockObject)
			{
				// A new coordinate is built from the column and row, so the list never holds the
				// caller's tile objects.
				TileCoord coord = new TileCoord() { Column = column, Row = row };
				SelectedTilesList.Add(coord);
			}
		}
	}
}
