/*
 * Keeps the state of one plane: its index and flags for acquired, being processed, processed,
 * deleted and bound to the next plane, all stored through the base class's keyed Get and Set.
 * Status folds these flags into one value by a fixed priority. The constructor sets the index and
 * two flags; deserialization bypasses it, so OnDeserializing sets IsBoundToNext to true and then
 * applies the base defaults before stored members are read.
 */
using System;
using System.Runtime.Serialization;

using Plugin.SEM.Infrastructure.Shared;
using Plugin.SEM.Interfaces;
using Maps.Plugins.Interfaces.Services;

namespace Plugin.SEM.Model.Project
{
  [DataContract(IsReference = true)]
  public class SemPlaneInfo : SerializableBase, ISemPlaneInfo
  {
    #region Construction
    public SemPlaneInfo(int planeIndex, bool isBoundToNext = true, bool isAcquired = true)
    {
      this.PlaneIndex = planeIndex;
      this.IsBoundToNext = isBoundToNext;
      this.IsAcquired = isAcquired;
    }

    public int PlaneIndex
    {
      get { return this.Get("PlaneIndex"); }
      set { this.Set(value, "PlaneIndex"); }
    }

    public bool IsBeingProcessed
    {
      get { return this.Get("IsBeingProcessed"); }
      set { this.Set(value, "IsBeingProcessed"); }
    }

    public bool IsProcessed
    {
      get { return this.Get("IsProcessed"); }
      set { this.Set(value, "IsProcessed"); }
    }

    public bool IsDeleted
    {
      get { return this.Get("IsDeleted"); }
      set { this.Set(value, "IsDeleted"); }
    }

    public bool IsAcquired
    {
      get { return this.Get("IsAcquired"); }
      set { this.Set(value, "IsAcquired"); }
    }

    public bool IsBoundToNext
    {
      get { return this.Get("IsBoundToNext"); }
      set { this.Set(value, "IsBoundToNext"); }
    }

    /// <summary>
    /// Flags are checked in priority order, so the later stage wins: with IsDeleted and IsProcessed
    /// both true the result is Deleted, and a plane with no flags set is None.
    /// </summary>
    public PlaneStatus Status
    {
      get
      {
        if (this.IsDeleted)
          return PlaneStatus.Deleted;
        if (this.IsProcessed)
          return PlaneStatus.Processed;
        if (this.IsBeingProcessed)
          return PlaneStatus.Processing;
        if (this.IsAcquired)
          return PlaneStatus.Acquired;

        return PlaneStatus.None;
      }
    }

    /// <summary>
    /// Data-contract deserialization does not call the constructor, so the constructor's default of
    /// true for IsBoundToNext is set again here.
    /// </summary>
    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
      this.Initialize();
      this.ApplyDefaultValues();
    }
    #endregion Construction

    private void Initialize()
    {
      this.IsBoundToNext = true;
    }

    #region Overrides of Object
    /// <summary>
    /// Plane 3 that is processed and bound to the next plane prints as "3 = Processed, bound"; when
    /// IsBoundToNext is false the last word is "reset".
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0} = {1}, {2}", this.PlaneIndex, this.Status, this.IsBoundToNext ? "bound" : "reset");
    }
    #endregion
  }
}
