/*
 * Renders an Instance tree as indented plain text into a StringBuilder. Each line is paddingStr
 * repeated leftpadding times, followed by 'title:\tvalue' for scalars or by the bare title for
 * composites, whose children follow one level deeper. Print picks a PrintInstance overload by meta
 * type, and the struct, array and bitfield overloads call Print back for each child, so the
 * recursion is as deep as the nesting. Example: a struct titled S with a real field x = 1.234,
 * precision 2 and units V, printed at padding 0 with two spaces as paddingStr, gives 'S' and then
 * '  x:\t1.23, V'.
 */
using System;
using System.Linq;
using System.Text;
using Tormeno.Net.Desc;


namespace ElbeBex.UrbNet
{
    public static partial class InstanceToJson
    {
        public static void PrintInstance(
            this RealInstance inst, 
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr)
        {
            // Precision goes to Math.Round(double, int), which throws ArgumentOutOfRangeException
            // outside 0 to 15. The number is formatted with the current culture, so 1.23 may print
            // as 1,23.
            var iRealType = (iRealType)inst.Class;
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            sb.AppendFormat("{0}:\t{1}, {2}", title, Math.Round(inst.RealValue, iRealType.Precision), iRealType.Units).AppendLine() ;
        }
        
        public static void PrintInstance(
            this StringInstance inst, 
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr)
        {
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            // The value is wrapped in single quotes without escaping, so any quote inside it
            // appears as is.
            sb.AppendFormat("{0}:\t'{1}'", title, inst.StringValue).AppendLine();
        }

        public static void PrintInstance(
            this EnumInstance inst,
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr)
        {
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            // Prints the enum item's Title, not its numeric value.
            sb.AppendFormat("{0}:\t{1}", title, inst.EnumItem.Title).AppendLine();
        }


        public static void PrintInstance(
            this StructInstance inst,
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr
            )
        {
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            var retClass = (StructType)inst.Class;
            // The title gets its own line with no colon; the fields follow one padding level
            // deeper, each titled by its type item.
            sb.AppendLine(title);
            for (int i = 0; i < inst.ItemsCount; i++)
            {
                string tmp_title = retClass.getItem(i).Title;
                Print(inst.getItem(i), sb, tmp_title, leftpadding + 1, paddingStr);
            }
        }


        public static void PrintInstance(
            this ArrayInstance inst,
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr
            )
        {
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            sb.AppendLine(title);
            ArrayType typ = (ArrayType)inst.Class;
            for (int i = 0; i < inst.ItemsCount; i++)
            {
                // Element titles come from the array type by index, not from the elements.
                string tmp_title = typ.getItemsTitle(i);
                Print(inst.getItem(i), sb, tmp_title, leftpadding + 1, paddingStr);
            }
        }

        /// <summary>
        /// Reads the bitfield item as an integer, finds the element with that value in the
        /// associated enum, and prints that element's Title instead of the number.
        /// </summary>
        public static void PrintBifieldItemWithAssocEnum(
            this Instance inst,
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr
            )
        {
            var intVal = ((IntegerInstance)inst).IntegerValue;
            var type = inst.Class;
            var bitassocType = (type as BitfieldTypeItem).AssocEnum;
            var bitAssocTypeVal = bitassocType.getElementByValue(intVal);
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            sb.AppendFormat("{0}:\t{1}", title, bitAssocTypeVal.Title).AppendLine();
        }

        public static void PrintInstance(
            this BitfieldInstance inst,
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr
            )
        {
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            sb.AppendLine(title);
            var bfType = (BitfieldType)inst.Class;
            for (int i = 0; i < inst.ItemsCount; i++)
            {
                string tmp_title = bfType.getItem(i).Title;
                var it = (BitfieldTypeItem)bfType.getItem(i);
                // Items without an associated enum print through Print according to their own
                // kind. Items with one print their enum title.
                if (it.AssocEnum == null)
                    Print(inst.getItem(i), sb, tmp_title, leftpadding + 1, paddingStr);
                else
                    PrintBifieldItemWithAssocEnum(inst.getItem(i), sb, tmp_title, leftpadding + 1, paddingStr);
            }
        }

        /// <summary>
        /// Dispatches on the meta type to the matching printer. Void, Union and Model values print
        /// nothing, not even a title, and an unknown kind throws.
        /// </summary>
        public static void Print(this Instance src, StringBuilder sb, string title, int leftpadding, string paddingSt)
        {
            switch (src.Class.MetaType)
            {
                case eMetaType.Integer:
                    PrintInstance((IntegerInstance)src, sb, title, leftpadding, paddingSt);
                    break;
                case eMetaType.Real:
                    PrintInstance((RealInstance)src, sb, title, leftpadding, paddingSt);
                    break;
                case eMetaType.String:
                    PrintInstance((StringInstance)src, sb, title, leftpadding, paddingSt);
                    break;
                case eMetaType.Enum:
                    PrintInstance((EnumInstance)src, sb, title, leftpadding, paddingSt);
                    break;
                case eMetaType.Bitfield:
                    PrintInstance((BitfieldInstance)src, sb, title, leftpadding, paddingSt);
                    break;
                case eMetaType.Array:
                    PrintInstance((ArrayInstance)src, sb, title, leftpadding, paddingSt);
                    break;
                case eMetaType.Struct:
                    PrintInstance((StructInstance)src, sb, title, leftpadding, paddingSt);
                    break;
                case eMetaType.Void:
                case eMetaType.Union:
                case eMetaType.Model:
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
