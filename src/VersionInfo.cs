/*
 * Holds a major, minor and revision number, fixed once constructed and serialized as data members.
 * Version joins the three numbers with dots.
 */
using System;
using System.Runtime.Serialization;

using Plugin.SEM.Interfaces;

namespace Plugin.SEM.Model.Project
{
  [Serializable]
  [DataContract( IsReference = true )]
  public class VersionInfo : IVersionInfo
  {
    [DataMember]
    public int Major { get; private set; }

    [DataMember]
    public int Minor { get; private set; }

    [DataMember]
    public int Revision { get; private set; }

    public string Version
    {
      // new VersionInfo(2, 5) takes revision 0 from the two-argument constructor, so this gives
      // "2.5.0".
      get { return string.Format( "{0}.{1}.{2}", this.Major, this.Minor, this.Revision ); }
    }

    public VersionInfo( int major, int minor )
        : this( major, minor, 0 )
    {
    }

    public VersionInfo( int major, int minor, int revision )
    {
      this.Major = major;
      this.Minor = minor;
      this.Revision = revision;
    }
  }
}
