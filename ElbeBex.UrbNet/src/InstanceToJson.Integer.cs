using System.Text;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;

namespace ElbeBex.UrbNet
{
    public static partial class InstanceToJson
    {
        /// <summary>
        /// Prints an integer value followed by its Units, like the real printer: "title:\t5, V".
        /// </summary>
        public static void PrintInstance(
            this IntegerInstance inst,
            StringBuilder sb,
            string title,
            int leftpadding,
            string paddingStr)
        {
            for (int i = 0; i < leftpadding; i++)
                sb.Append(paddingStr);
            sb.AppendFormat("{0}:\t{1}, {2}", title, inst.IntegerValue, (inst.Class as iMeasurable)?.Units).AppendLine();
        }
    }
}
