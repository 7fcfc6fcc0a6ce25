using System;
using System.Runtime.Serialization;
using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
	/// <summary>
	/// Rectangle in fractional image coordinates; every edge stays within 0.0 to 1.0 and left is
	/// below right, top below bottom.
	/// </summary>
	[Serializable]
	[DataContract( IsReference = true )]
	public class ReducedAreaLoc : SerializableBase, IReducedAreaLoc
	{
		public enum LocationChangePosition
		{
			Center,
			LeftTop,
			RightTop,
			LeftBottom,
			RightBottom
		}

		/// <summary>
		/// Defaults to the whole image.
		/// </summary>
		public ReducedAreaLoc()
			: this( 0.0, 0.0, 1.0, 1.0 )
		{
		}

		public ReducedAreaLoc( double left, double top, double right, double bottom )
		{
			Set( left, top, right, bottom );
		}

		public ReducedAreaLoc( ReducedAreaLoc source )
			: this( source.Left, source.Top, source.Right, source.Bottom )
		{
		}

		/// <summary>
		/// Reduced measurement for the left.
		/// </summary>
		[DataMember]
		public double Left { get; protected set; }

		/// <summary>
		/// Reduced measurement for the top.
		/// </summary>
		[DataMember]
		public double Top { get; protected set; }

		/// <summary>
		/// Reduced measurement for the right.
		/// </summary>
		[DataMember]
		public double Right { get; protected set; }

		/// <summary>
		/// Reduced measurement for the bottom.
		/// </summary>
		[DataMember]
		public double Bottom { get; protected set; }

		public double Width { get { return Right - Left; } }

		public double Height { get { return Bottom - Top; } }


		public void Set( double left, double top, double right, double bottom )
		{
			// Invalid input is ignored silently and the previous rectangle is kept; no exception
			// is raised.
			if ( !IsInRange( left ) || !IsInRange( top ) || !IsInRange( right ) || !IsInRange( bottom ) ) return;
			// Zero-width or zero-height rectangles are rejected as well as inverted ones.
			if ( left >= right || top >= bottom ) return;

			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;

			OnPropertyChanged( "Left" );
			OnPropertyChanged( "Top" );
			OnPropertyChanged( "Right" );
			OnPropertyChanged( "Bottom" );
			OnPropertyChanged( "Width" );
			OnPropertyChanged( "Height" );
		}

		/// <summary>
		/// Changes left of the location and ensures that it will not be greater than right.
		/// </summary>
		/// <param name="left">The new left.</param>
		/// <returns>True if left was changed.</returns>
		public bool SetLeft( double left )
		{
			// An equal value is rejected too, so Width stays above zero.
			if ( !IsInRange( left ) || left >= Right )
				return false;
			Left = left;
			OnPropertyChanged( "Left" );
			OnPropertyChanged( "Width" );
			return true;
		}

		/// <summary>
		/// Changes top of the location and ensures that it will not be greater than bottom.
		/// </summary>
		/// <param name="top">The new top.</param>
		/// <returns>True if top was changed.</returns>
		public bool SetTop( double top )
		{
			// An equal value is rejected too, so Height stays above zero.
			if ( !IsInRange( top ) || top >= Bottom )
				return false;
			Top = top;
			OnPropertyChanged( "Top" );
			OnPropertyChanged( "Height" );
			return true;
		}

		/// <summary>
		/// Changes right of the location and ensures that it will not be lower than left.
		/// </summary>
		/// <param name="right">The new right.</param>
		/// <returns>True if right was changed.</returns>
		public bool SetRight( double right )
		{
			// An equal value is rejected too, so Width stays above zero.
			if ( !IsInRange( right ) || Left >= right )
				return false;
			Right = right;
			OnPropertyChanged( "Right" );
			OnPropertyChanged( "Width" );
			return true;
		}

		/// <summary>
		/// Changes bottom of the location and ensures that it will not be lower than top.
		/// </summary>
		/// <param name="bottom">The new bottom.</param>
		/// <returns>True if bottom was changed.</returns>
		public bool SetBottom( double bottom )
		{
			// An equal value is rejected too, so Height stays above zero.
			if ( !IsInRange( bottom ) || Top >= bottom )
				return false;
			Bottom = bottom;
			OnPropertyChanged( "Bottom" );
			OnPropertyChanged( "Height" );
			return true;
		}

		/// <summary>
		/// Makes copy of location with offset.
		/// </summary>
		/// <param name="x">The horizontal offset.</param>
		/// <param name="y">The vertical offset.</param>
		public ReducedAreaLoc CopyWithOffset( double x, double y )
		{
			var result = new ReducedAreaLoc( this );
			// Unlike Set, an out-of-range result throws; e.g. 0.6..0.9 shifted by x = 0.2 would
			// put right at 1.1.
			if ( !IsInRange( result.Left + x ) || !IsInRange( result.Top + y ) || !IsInRange( result.Right + x ) || !IsInRange( result.Bottom + y ) )
				throw new ArgumentException( "Offsetting reduced area location would move it outside the allowed range <0.0, 1.0>" );

			// The copy is shifted through its own setters, so this instance is never changed.
			result.Left += x;
			result.Top += y;
			result.Right += x;
			result.Bottom += y;

			return result;
		}

		/// <summary>
		/// Change object position, size is unchanged
		/// </summary>
		public void ChangeLocation( LocationChangePosition locationChangePosition )
		{
			// store width/height
			var width = Width;
			var height = Height;

			// reset left/top according to position
			var left = 0.0;
			var top = 0.0;
			// LeftTop falls to the default and keeps left and top at 0.0.
			switch ( locationChangePosition )
			{
				case LocationChangePosition.Center:
					// left/top equal (1 - width/height) / 2
					left = ( 1.0 - width ) / 2.0;
					top = ( 1.0 - height ) / 2.0;
					break;
				case LocationChangePosition.RightTop:
					// right equal 1.0
					left = 1.0 - width;
					break;
				case LocationChangePosition.LeftBottom:
					// bottom equal 1.0
					top = 1.0 - height;
					break;
				case LocationChangePosition.RightBottom:
					// right, bottom equal 1.0
					left = 1.0 - width;
					top = 1.0 - height;
					break;
			}

			// Rounding in left + width can push an edge slightly over 1.0, in which case Set
			// ignores the call and the rectangle stays put.
			Set( left, top, left + width, top + height );
		}


		private bool IsInRange( double value )
		{
			return value >= 0.0 && value <= 1.0;
		}

		public override string ToString()
		{
			return Left + "," + Top + "," + Right + "," + Bottom;
		}

		#region IReducedAreaLoc Members

		public void CopyFrom( IReducedAreaLoc source )
		{
			// Goes through Set, so an invalid source leaves this rectangle unchanged.
			Set( source.Left, source.Top, source.Right, source.Bottom );
		}

		public void Clear()
		{
			Set ( 0.0, 0.0, 1.0, 1.0 );
		}

		#endregion
	}
}
