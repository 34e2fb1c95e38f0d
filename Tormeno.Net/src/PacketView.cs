/*
 * Holds the display fields of one packet and formats them as a single tab-separated line. Sections
 * whose fields are empty are left out.
 */
using System.Linq;
using System.Text;

namespace Tormeno.Net
{
    public class PacketView
    {
        public enum eType
        {
            System,
            Error,
            Command
        };

        public eType type = eType.Command;
        public bool reply = false;
        public string pid = string.Empty;
        public string sender = string.Empty;
        public string recipient = string.Empty;
        public int vid = 0;
        public string inter_face = string.Empty;
        public string element = string.Empty;
        public string args = string.Empty;
        public int size = 0;
        public string chn_field;
        public string trn_field;
        public string urb_field;

        public PacketView()
        { }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(1024);
            // A two-character prefix shows the kind: blank for Command, "X" for Error, "#" for
            // System.
            sb.Append(type == eType.Command ? "  " : type == eType.Error ? "X " : "# ");
            // "A" marks a reply and "Q" a request. For example, a Command request with pid "12",
            // sender "a" and recipient "b" gives "  Q 12\ta->b".
            sb.Append(reply ? "A " : "Q ");
            sb.Append(pid);
            // The route is printed only when both ends are known; a single missing side drops the
            // whole section.
            if (!string.IsNullOrEmpty(sender) && !string.IsNullOrEmpty(recipient))
            {
                sb.Append('\t');
                sb.Append(sender);
                sb.Append("->");
                sb.Append(recipient);
            }
            if (!string.IsNullOrEmpty(inter_face) && !string.IsNullOrEmpty(element))
            {
                sb.Append('\t');
                sb.Append(inter_face);
                sb.Append('.');
                sb.Append(element);
            }
            if (!string.IsNullOrEmpty(args))
            {
                sb.Append('\t');
                sb.Append(args);
            }
            return sb.ToString();
        }
    }

}
