/*
 * Holds one item's direction, vid, reserve, kit and optional flag, and copies them to and from an
 * Instance's Value fields or from a CPX unit profile, passing the nested kit to KitType's own
 * methods.
 */
using Tormeno;
using Tormeno.Net.Desc;
using Newtonsoft.Json;

namespace ElbeBex.UrbNet
{
  public class ComplexItem : IUrbType, IUrbDeserializable, IUrbSerializable
  {

    
  
    public ComplexItem()
    {
      // Both deserialize paths fill the existing Kit instead of assigning one, so it must exist
      // beforehand.
      Kit = new KitType();
    }

  
    public int Direction
    {
      get;
      set;
    }
  
    public int Vid
    {
      get;
      set;
    }
    
    public int Reserv
    {
      get;
      set;
    }

    public KitType Kit
    {
      get;
      set;
    }

    public bool Optional
    {
      get;
      set;
    }
    

    public void DeserializeFrom(Instance inst)
    {
      Direction = inst.Value.dir;
      Vid = inst.Value.vid;
      Reserv = inst.Value.reserv;
      Kit.DeserializeFrom(inst.Value.group);
      // Any nonzero integer, such as 2, becomes true.
      Optional = (int)inst.Value.optional != 0;
      Vid = inst.Value.vid;
    }


    /// <summary>
    /// Reserv is not read from the profile and keeps its previous value.
    /// </summary>
    public void DeserializeFromProfile(global::Tormeno.Net.Driver.CPX.Units.Item prof)
    {
      Direction = prof.Direction;
      Vid = prof.VID;
      Kit.DeserializeFromProfile(prof.Kit);
      Optional = prof.Optional;
    }


    public void SerializeTo(Instance inst)
    {
      inst.Value.dir = Direction;
      inst.Value.vid = Vid;
      inst.Value.reserv = Reserv;
      Kit.SerializeTo(inst.Value.group);

      // Stored as 1 or 0, the integer form DeserializeFrom reads.
      inst.Value.optional = Optional ? 1 : 0;
      inst.Value.vid = Vid;
    }


    public override string ToString()
    {
      // Returns the public properties, Kit included, as JSON.
      return JsonConvert.SerializeObject(this);
    }


  }
}
