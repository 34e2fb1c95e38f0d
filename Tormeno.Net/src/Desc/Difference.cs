/*
 * Compares two Instance trees recursively and collects a Difference for each leaf that changed,
 * appeared or vanished, or whose class names differ. InstanceDiff keeps a path stack of container
 * names, and pushContext/popContext bracket every bitfield, struct or array visit so that addDiff
 * can build a dotted full name. result stays null until the first addDiff creates it. difference
 * clears neither result nor path, so a second call on the same object appends to the first call's
 * list.
 */
using System.Collections.Generic;
using System.Text;
namespace Tormeno.Net.Desc
{
// ------------------------------------------------------------------

public class Difference
{
    /// <summary>
    /// Separator that getFullName places between path segments.
    /// </summary>
    public const string cCharDivider = ".";

    /// <summary>
    /// WrongType marks a pair where both sides exist but their class names differ.
    /// </summary>
    public enum eKind {Modified, Added, Removed, WrongType };

    public Difference (string name, string full_name)
    {
        this.Name = name;
        this.FullName = full_name;
    }


    public string Name { get;  }

    public string FullName { get; }

    public eKind DiffKind { get; set; }

    public Instance  OldInstance { get; set; }
    public Instance  NewInstance { get; set; }

    public override string ToString()
    {
        // A missing side prints as "null", so an Added entry reads "Added name: null -> ...".
        return string.Format("{0} {1}: {2} -> {3}", DiffKind.ToString(), FullName, OldInstance?.render() ?? "null", NewInstance?.render() ?? "null");
    }
}

// ------------------------------------------------------------------
    
public class InstanceDiff
{
    public List<string> path = new List<string>();
    public List<Difference> result;

    /// <summary>
    /// Returns true when at least one difference was recorded. name labels the root, and a null
    /// root adds no path segment because getFullName skips null entries.
    /// </summary>
    public bool difference(Instance old_value, Instance new_value, out List<Difference>  difference, string name = null)
    {
        diff( name, old_value, new_value);
        difference = result;
        return result != null;
    }
        
    private void diff( string name,Instance old_value, Instance new_value)
    {
        // The type comes from whichever side exists, so at least one side must be non-null.
        var  type_instance = old_value ?? new_value;

        // A class mismatch is reported once, and the children of that pair are not compared.
        if ( old_value != null && new_value != null && old_value.Class.Name != new_value.Class.Name)
        {
            addDiff( name, old_value, new_value, Difference.eKind.WrongType);
            return;
        }

        switch ( type_instance.Class.MetaType)
        {
        // Void and Union values are never reported, not even as Added or Removed.
        case eMetaType.Void:
        case eMetaType.Union:
            break;
            
        // ------
            
        case eMetaType.Integer:
            if ( isAddedOrRemovedCase( name, old_value, new_value)) break;
            if ( (old_value as IntegerInstance).IntegerValue !=  (new_value as IntegerInstance).IntegerValue)
                addDiff( name, old_value, new_value, Difference.eKind.Modified);
            break;
            
        // ------
            
        case eMetaType.Real:
            if ( isAddedOrRemovedCase( name, old_value, new_value)) break;
            if ( (old_value as RealInstance).RealValue !=  (new_value as RealInstance).RealValue)
                addDiff( name, old_value, new_value, Difference.eKind.Modified);
            break;
            
        // ------
            
        case eMetaType.String:
            if ( isAddedOrRemovedCase( name, old_value, new_value)) break;
            if ( (old_value as StringInstance).StringValue !=  (new_value as StringInstance).StringValue)
                addDiff( name, old_value, new_value, Difference.eKind.Modified);
            break;
            
        // ------

        case eMetaType.Enum:
            if ( isAddedOrRemovedCase( name, old_value, new_value)) break;
            if ( (old_value as EnumInstance).EnumIndex !=  (new_value as EnumInstance).EnumIndex)
                addDiff( name, old_value, new_value, Difference.eKind.Modified);
            break;
                
        // ------
                
        case eMetaType.Variant:
            // Variants are compared as a whole through VariantInstance.Equals, not field by field.
            if ( isAddedOrRemovedCase( name, old_value, new_value)) break;
            
            var  old_var = old_value as VariantInstance;
            var  new_var = new_value as VariantInstance;
            if ( !old_var.Equals( new_var)) addDiff( name, old_value, new_value, Difference.eKind.Modified);
            
            break;
            
        // ------
                
        case eMetaType.Bitfield:
            // When one side is null, the items are still walked using the type of the present
            // side. Each leaf under an added bitfield is therefore reported as Added on its own,
            // and the container itself gets no entry.
            pushContext( name);
            var  old_field = old_value as BitfieldInstance;
            var  new_field = new_value as BitfieldInstance;
            
            for ( int i = 0, cnt = type_instance.ItemsCount; i < cnt; i++ )
            {
                var  old_item = old_field == null ? null : old_field.getItem(i);
                var  new_item = new_field == null ? null : new_field.getItem(i);
                var  name_item = ( type_instance.Class as BitfieldType ). getItem( i ). Name ;
                    
                diff( name_item, old_item, new_item);
            }
                
            popContext();
            break;
                
        // ------
                
        case eMetaType.Struct:
            {
            // Works like the bitfield case: the item count and names come from the type of the old
            // instance when it exists, otherwise from the new one.
            pushContext( name);
            var  old_struct = old_value as StructInstance;
            var  new_struct = new_value as StructInstance;
            
            for ( int i = 0, cnt = type_instance.ItemsCount; i < cnt; i++ )
            {
                var  old_item = old_struct == null ? null : old_struct.getItem(i);
                var  new_item = new_struct == null ? null : new_struct.getItem(i);
                var  name_item = ( type_instance.Class as StructType ). getItem( i ). Name ;
                    
                diff( name_item, old_item, new_item);
            }
                
            popContext();
            }
            break;
                
        // ------
                
        case eMetaType.Array:
            {
            pushContext( name);
            var  old_array = old_value as ArrayInstance;
            var  new_array = new_value as ArrayInstance;
            
            // Walks up to the longer length. With 2 old items and 3 new, indices 0 and 1 are
            // compared and "[2]" is reported as Added.
            for ( int i = 0, cnt = System.Math.Max( old_array == null ? 0 : old_array.ItemsCount, new_array == null ? 0 : new_array.ItemsCount); i < cnt; i++ )
            {
                Instance  old_item = null;
                Instance  new_item = null;
                
                if ( old_array != null && i < old_array.ItemsCount)
                    old_item = old_array.getItem( i);
                    
                if ( new_array != null && i < new_array.ItemsCount)
                    new_item = new_array.getItem( i);
                
                var  name_item = string.Format("[{0}]", i);
                    
                diff( name_item, old_item, new_item);
            }
                
            popContext();
            }
            break;
                
        // ------
                
        default:
            // Any other meta type aborts the whole comparison.
            throw new System.ArgumentOutOfRangeException();
        }

    }

    private void addDiff( string name, Instance old_value,  Instance new_value, Difference.eKind kind = Difference.eKind.Modified)
    {
        if ( result == null)
        {
            result = new List<Difference>();
        }

        result.Add( new Difference( name, getFullName( name)){ DiffKind = kind, NewInstance = new_value, OldInstance = old_value});
    }


    /// <summary>
    /// Returns true after recording the Added or Removed entry, so callers skip the value
    /// comparison.
    /// </summary>
    private bool isAddedOrRemovedCase( string name, Instance old_value, Instance new_value)
    {
        if ( old_value == null)
        {
            addDiff( name, old_value, new_value, Difference.eKind.Added);
            return true;
        }

        if ( new_value == null)
        {
            addDiff( name, old_value, new_value, Difference.eKind.Removed);
            return true;
        }

        return false;
    }

    private void pushContext(string name)
    {
        path.Add( name);
    }

    private  void popContext()
    {
        // Every pushContext in diff is paired with a popContext, so the path is never empty here.
        path. RemoveAt( path. Count - 1);
    }

    /// <summary>
    /// For example, path [null, "cfg", "[1]"] with name "freq" gives "cfg.[1].freq".
    /// </summary>
    private string getFullName( string name)
    {
        StringBuilder  sb = new StringBuilder();

        foreach ( var p in path) if ( p != null) sb. Append( p). Append( Difference.cCharDivider);

        sb.Append( name);

        return sb. ToString();
    }

}

// ------------------------------------------------------------------
}
