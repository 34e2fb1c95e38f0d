/*
 * Chooses and builds the editor view model for a value from its type's meta type, and looks up
 * stored definitions for a type. The array editor calls back into this factory for each of its
 * items, with the nesting level lowered by one.
 */
using System;
using System.Collections.Generic;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;

namespace ElbeBex.View
{
    public static class InstanceWidgetFactory
    {
        /// <summary>
        /// The editor of a whole value: its texts come from the value's type, and a constant value is read-only.
        /// </summary>
        public static IInstanceViewModel CreateInstancaAdapter(Instance instance, IEventable parent, bool isConst = false, int nestingLevel = 0)
        {
            // Passes no unit, and uses the nesting level as the title-override level.
            return CreateInstancaAdapter(instance, parent, instance.Name, instance.Class.Title, instance.Class.Text, null, isConst, nestingLevel);
        }

        public static  IInstanceViewModel CreateInstancaAdapter(Instance instance, IEventable parent, string name, string title, string description, string unit, bool readOnly = false, int overideTitleByNameNestingLevel = 0)
        {
            // While the level is above zero, a title that only repeats the type name is swapped
            // for the instance name. With title "Point", class Name "Point" and level 1, the title
            // becomes instance.Name.
            if(overideTitleByNameNestingLevel > 0 && instance.Class.Name != null && instance.Class.Name.Equals(title))
                title = instance.Name;
            switch (instance.Class.MetaType)
            {
                // Void instances get no editor, so callers must accept null entries.
                case eMetaType.Void:
                    return null;
                case eMetaType.Integer:
                {
                    // A bitfield item with an associated enum gets a combobox, and any other
                    // bitfield item gets a text box typed by that item. A plain integer gets a
                    // text box whose class must be an IntegerType, or the cast throws.
                    BitfieldTypeItem type = instance.Class as BitfieldTypeItem;
                    if (type?.AssocEnum != null)
                        return new ComboboxBitfieldInstanceViewModel(parent, title, description, (IntegerInstance)instance, type, unit) { ReadOnly = readOnly };
                    if (type !=null)
                        return new TextBoxInstanceViewModel(parent, title, description, (IntegerInstance) instance, type, unit){ ReadOnly = readOnly };
                    return new TextBoxInstanceViewModel(parent, title, description, (IntegerInstance)instance, (IntegerType)instance.Class, unit) { ReadOnly = readOnly };
                }
                case eMetaType.Real:
                    return new TextBoxInstanceViewModel(parent, title, description, (RealInstance)instance, (RealType)instance.Class, unit) { ReadOnly = readOnly };
                case eMetaType.String:
                    return new TextBoxInstanceViewModel(parent, title, description, (StringInstance)instance, (StringType)instance.Class, unit) { ReadOnly = readOnly };
                case eMetaType.Enum:
                    return new ComboboxInstanceViewModel(parent, title, description, (EnumInstance)instance, (EnumType)instance.Class, unit) { ReadOnly = readOnly };
                case eMetaType.Bitfield:
                    return new StructInstanceViewModel(parent, title, description, (BitfieldInstance)instance, (BitfieldType)instance.Class, unit, overideTitleByNameNestingLevel) { ReadOnly = readOnly };
                case eMetaType.Array:
                    // ReadOnly is set by the initializer after the constructor has run, so an
                    // array editor builds its first children with ReadOnly false and then passes
                    // the flag down through its ReadOnly setter.
                    return new ArrayInstanceViewModel(parent, title, description, (ArrayInstance)instance, (ArrayType)instance.Class, overideTitleByNameNestingLevel) { ReadOnly = readOnly };
                case eMetaType.Struct:
                    return new StructInstanceViewModel(parent, title, description, instance, (StructType)instance.Class, unit, overideTitleByNameNestingLevel) { ReadOnly = readOnly };
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Builds a new CommonProfile from the device library on each call and returns what tryFind
        /// gives for the instance's type.
        /// </summary>
        public static IEnumerable<iDefine> GetInstanceDefine(Instance instance)
        {
            CommonProfile profile = new CommonProfile(NetManager.Instance.DeviceLibrary);
            return profile.tryFind(instance.Class);
        }
    }
}
