/*
 * Holds one driver event record as public fields and renders it as a single log line. ToString
 * writes the time, direction, serial number, class and text, then printTag appends the names of
 * the tags that are set.
 */
using System;
using System.Linq;
using System.Text;
using Tormeno.Net.Driver.Infra;

namespace Tormeno.Net.Driver.EVENT{
    public class Message {
        public Int64 timestamp;	//local time
        public UInt32 device_sn;		//instance sn

        public eMessageClass msg_class;
        public Int32 id;			//message id

        public UInt32 attr;		//message attributes;  bits = flags
        public string args;	//user data

        public Int32 vid;
        public sbyte source_direction; //< 0:down >=0:up
        public Desc.BitfieldInstance tags;

        public string desc; //description text

        public string text; //formated text

        public override string ToString() {
            var buff = new StringBuilder();

            // timestamp is passed to the DateTime constructor as ticks, so it must be a tick count
            // for the printed time to make sense.
            buff.Append(new DateTime(timestamp));
            buff.Append("\t[");
            buff.Append(source_direction);
            buff.Append("] ");
            buff.Append(device_sn);
            buff.Append(' ');
            buff.Append(msg_class);
            buff.Append(' ');
            buff.Append(text);
            buff.Append(' ');
            printTag(buff);
            return buff.ToString();
        }
        void printTag(StringBuilder dest) {
            if (attr == 0)
                return;
            dest.Append('#');
            dest.Append('{');
            // Only tag items with a nonzero value are listed, each name followed by a comma.
            for (var i = 0; i < tags.ItemsCount; i++) {
                if (tags[i].IntegerValue != 0) {
                    dest.Append(tags.Type.getItem(i).Name);
                    dest.Append(',');
                }
            }
            // Drops the last character appended, so "#{x,y," ends as "#{x,y}".
            dest.Length--;
            dest.Append('}');
        }

    }
}
