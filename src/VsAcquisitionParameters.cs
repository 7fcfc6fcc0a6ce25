/*
 * Holds volume acquisition settings: beam current and beam mode options, drift and overview
 * corrections, a per-key correction dictionary and four quad definitions, one of which is the
 * reference. Every quad's PropertyChanged is relayed as this object's own notifications.
 * Construction and deserialization both start from Clear. After deserialization, the default quads
 * are built if none were stored; otherwise handlers are attached to the stored quads. CopyFrom
 * copies scalar settings, then corrections, then quads matched by position.
 */
using Plugin.SEM.Interfaces;
using Plugin.SEM.Interfaces.DataStructures;
using Plugin.SEM.Interfaces.Enums;
using Plugin.SEM.Infrastructure.Shared;
using Rendario.Applications.SAL;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Plugin.SEM.Model.Project
{
  [DataContract(IsReference = true)]
  public class VsAcquisitionParameters : SerializableBase, IVsAcquisitionParameters
  {
    public VsAcquisitionParameters()
    {
      // Quads is still null here, so Clear skips its quad loop, and PopulateQuads then builds the
      // quads.
      Clear();

      PopulateQuads();
    }

    [OnDeserializing]
    internal void OnDeserializing( StreamingContext context )
    {
      // The constructor is not run during deserialization, so Clear supplies defaults and creates
      // LastCorrections before stored members are filled in.
      Clear();
      this.ApplyDefaultValues();
    }

    [OnDeserialized]
    internal void OnDeserialized( StreamingContext context )
    {
      // Stored quads come back without this object's handler attached, so each one is subscribed
      // here. If no quads were stored, the default four are built.
      if( this.Quads == null )
      {
        PopulateQuads();
        return;
      }

      foreach( var quad in this.Quads )
      {
        ( ( INotifyPropertyChanged )quad ).PropertyChanged += this.Quad_PropertyChanged;
      }
    }

    private void PopulateQuads()
    {
      // Detaching the old quads first stops quads that are being replaced from still raising Quads
      // notifications on this object.
      if( this.Quads != null )
      {
        foreach( var quad in this.Quads )
        {
          ( ( INotifyPropertyChanged )quad ).PropertyChanged -= this.Quad_PropertyChanged;
        }
      }
      var quads = new List<IQuadDefinition>();
      // Builds quads 1 to 4; quad 1 becomes the reference and is enabled.
      for( int i = 1; i <= 4; i++ )
      {
        var quad = new QuadDefinition( i );
        quad.PropertyChanged += this.Quad_PropertyChanged;
        quads.Add( quad );
      }

      this.ReferenceQuad = quads.First();
      this.ReferenceQuad.Enabled = true;

      this.Quads = new ReadOnlyCollection<IQuadDefinition>( quads );
    }

    private void Quad_PropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      // Raises two notifications: a change to Enabled on any quad raises "Quads" and then
      // "Quads.Enabled".
      this.OnPropertyChanged( "Quads" );
      this.OnPropertyChanged( "Quads." + e.PropertyName );
    }

    [Obsolete( "Moved to TileLayer for shared use between TEM/SEM/Core." )]
    public AcquisitionOrder AcquisitionOrder
    {
      get { return this.Get( "AcquisitionOrder" ); }
      set { this.Set( value, "AcquisitionOrder" ); }
    }

    public bool AcquisitionOrderIsUpgraded
    {
      get { return this.Get( "AcquisitionOrderIsUpgraded" ); }
      set { this.Set( value, "AcquisitionOrderIsUpgraded" ); }
    }

    public bool UseCustomBeamCurrent
    {
      get { return this.Get( "UseCustomBeamCurrent" ); }
      set { this.Set( value, "UseCustomBeamCurrent" ); }
    }

    public BeamMode? BeamMode
    {
      get { return this.Get( "BeamMode" ); }
      set { this.Set( value, "BeamMode" ); }
    }

    public bool UseBeamMode
    {
      get { return this.Get( "UseBeamMode" ); }
      set { this.Set( value, "UseBeamMode" ); }
    }

    public bool DriftCorrected
    {
      get { return this.Get( "DriftCorrected" ); }
      set { this.Set( value, "DriftCorrected" ); }
    }

    public DoublePair LongTermDriftCorrection
    {
      get { return this.Get( "LongTermDriftCorrection" ); }
      set { this.Set( value, "LongTermDriftCorrection" ); }
    }

    public BeamShiftXYCorrection LastOverviewCorrection
    {
      get { return this.Get( "LastOverviewCorrection" ); }
      set { this.Set( value, "LastOverviewCorrection" ); }
    }

    public int AcquireEveryNthCut
    {
      get { return this.Get( "AcquireEveryNthCut" ); }
      set { this.Set( value, "AcquireEveryNthCut" ); }
    }

    public IQuadDefinition ReferenceQuad
    {
      get { return this.Get( "ReferenceQuad" ); }
      set
      {
        this.Set( value, "ReferenceQuad" );
        // Choosing a quad as the reference always enables it, even if it was disabled.
        value.Enabled = true;
      }
    }

    [DataMember]
    public ReadOnlyCollection<IQuadDefinition> Quads { get; private set; }

    [DataMember]
    public Dictionary<Pair<int>, BeamShiftXYCorrection> LastCorrections { get; private set; }

    public void Clear()
    {
      this.UseCustomBeamCurrent = false;
      this.BeamMode = null;
      this.DriftCorrected = true;
      this.LongTermDriftCorrection = new DoublePair();
      // A new empty dictionary replaces the old one.
      this.LastCorrections = new Dictionary<Pair<int>, BeamShiftXYCorrection>();
      this.AcquireEveryNthCut = 1;
      this.LastOverviewCorrection = new BeamShiftXYCorrection( 0, 0 );
      this.AcquisitionOrderIsUpgraded = true;

      // Quads is null during construction and deserializing, so quads are reset only on a later
      // Clear.
      if( this.Quads != null )
      {
        foreach( var quad in this.Quads )
        {
          ( ( QuadDefinition )quad ).Clear();
        }

        // The first quad is the reference again, and the setter keeps it enabled.
        if( this.Quads.Count > 0 )
          this.ReferenceQuad = this.Quads.First();
      }
    }

    public void CopyFrom( IVsAcquisitionParameters other )
    {
      if( other == null )
        return;

      this.UseCustomBeamCurrent = other.UseCustomBeamCurrent;
      this.BeamMode = other.BeamMode;
      this.AcquireEveryNthCut = other.AcquireEveryNthCut;

      CopyCorrectionsFrom( other );
      CopyQuadsFrom( other );
    }

    public void CopyQuadsFrom( IVsAcquisitionParameters other )
    {
      if( other == null )
        return;

      // Every quad is cleared first, so quads beyond the other object's count stay cleared.
      foreach( var quad in this.Quads )
      {
        ( ( QuadDefinition )quad ).Clear();
      }

      // Quads are copied pairwise up to the shorter of the two counts.
      for( int i = 0; i < other.Quads.Count && i < this.Quads.Count; i++ )
      {
        this.Quads[ i ].CopyFrom( other.Quads[ i ] );
      }

      // The reference is matched by position: if the other object's reference is its third quad,
      // this object's third quad becomes the reference and is enabled.
      this.ReferenceQuad = this.Quads[ other.Quads.IndexOf( other.ReferenceQuad ) ];
    }

    private void CopyCorrectionsFrom( IVsAcquisitionParameters other )
    {
      this.DriftCorrected = other.DriftCorrected;
      this.LongTermDriftCorrection = other.LongTermDriftCorrection;
      this.LastOverviewCorrection = other.LastOverviewCorrection;
      // Entries are replaced rather than merged, and a new key and value are built from each
      // source entry.
      this.LastCorrections.Clear();
      foreach( var kv in other.LastCorrections )
      {
        this.LastCorrections.Add( new Pair<int>( kv.Key ), new BeamShiftXYCorrection( kv.Value ) );
      }
    }

    /// <summary>
    /// Only correction state is reset; the beam settings and quads stay as they are.
    /// </summary>
    public void ResetAcquisition()
    {
      this.LastCorrections.Clear();

      // Clearing in place does not go through Set, so the change is announced here.
      this.OnPropertyChanged( "LastCorrections" );

      this.LastOverviewCorrection = new BeamShiftXYCorrection( 0, 0 );

      this.LongTermDriftCorrection = new DoublePair();
    }
  }
}
