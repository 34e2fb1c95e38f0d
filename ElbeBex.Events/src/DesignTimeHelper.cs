/*
 * Supplies sample data for the designer. Instance builds a new helper on every read, and its
 * constructor fills Items with 100 identical Info messages, each stamped with the current time and
 * carrying one tag.
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;

namespace ElbeBex.Events
{
    public class DesignTimeHelper
    {
        public static DesignTimeHelper Instance
        {
            get { return new DesignTimeHelper(); }
        }

        public DesignTimeHelper()
        {
            Items = new BindableCollection<EventMessage>();
            for ( int i = 0; i < 100; i++ )
            {
                Items.Add( new EventMessage()
                {
                    DateTime = DateTime.Now,
                    Device = "sdasd",
                    MessageClass = MessageClassEnum.Info,
                    Tags = new[] {new EventMessageTag( "gr1", "val1" )},
                    Text = "sadasd"
                } );
            }
        }

        public BindableCollection<EventMessage> Items { get; set; }
    }
}
