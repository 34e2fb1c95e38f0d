/*
 * Wraps a described instance as a typed argument object and exposes its channel number item as a
 * long. Equality, hashing and cloning all pass through to the wrapped instance.
 */
using Tormeno.Net.Desc;
using Net.Services;
using System;
using System.ComponentModel;
using Tormeno.Net;

namespace ElbeBex.Rdf.RdfV5
{
  public class MRadiationPatternSpecArgs : UrbType, IEquatable<MRadiationPatternSpecArgs>
  {
    public MRadiationPatternSpecArgs(Instance instance) : base(instance) { }

    public MRadiationPatternSpecArgs() { }

    public MRadiationPatternSpecArgs Clone()
    {
      return new MRadiationPatternSpecArgs(_instance.clone());
    }

    public override int GetHashCode()
    {
      return _instance.GetHashCode();
    }
    
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // The runtime types must match exactly, so an instance of a derived type never equals a base
      // one.
      if (obj.GetType() != GetType()) return false;
      
      return Equals((MRadiationPatternSpecArgs)obj);
    }

    public bool Equals(MRadiationPatternSpecArgs other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      return _instance.Equals(other._instance);
    }

    /// <summary>
    /// object.Equals treats two nulls as equal and a single null as unequal, then calls the
    /// overridden Equals.
    /// </summary>
    public static bool operator ==(MRadiationPatternSpecArgs left, MRadiationPatternSpecArgs right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(MRadiationPatternSpecArgs left, MRadiationPatternSpecArgs right)
    {
      return !Equals(left, right);
    }


    [Localizable(false)]
    public long ChannelNumber
    {
      get
      {
        // The wrapped instance's "channelNumber" item must be an IntegerInstance, or the cast
        // throws.
        return ((IntegerInstance)_instance.getItem("channelNumber")).IntegerValue;
      }
      set
      {
        ((IntegerInstance)_instance.getItem("channelNumber")).IntegerValue = value;
      }
    }
  }
}
