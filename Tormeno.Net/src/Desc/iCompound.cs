namespace Tormeno.Net.Desc
{
    /// <summary>
    /// Type made of items addressed by position (struct, bitfield, union).
    /// </summary>
    public interface iCompound : iSelector<iTypeProxy>
    {
    }

    /// <summary>
    /// Type whose instances take a value of any type.
    /// </summary>
    public interface iVariantType : iType
    {
    }

    /// <summary>
    /// The empty type.
    /// </summary>
    public interface iVoid : iType
    {
    }
}
