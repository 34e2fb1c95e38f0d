/*
 * Maps a direction-finder connection setup and its channel settings to and from Instance objects
 * through dynamic fields on Value. RdfConfig handles the finder number and the chanConf array,
 * passing each array element to an RdfConfigChannel to read or write.
 */
using System.Collections.Generic;

using Tormeno.Net.Desc;

using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Конфигурация канала пеленга КВ
    /// </summary>
    public class RdfConfigChannel : IUrbDeserializable, IUrbSerializable
    {
        public int Frequency { get; set; }

        public int Bound { get; set; }

        public int ChannelNumber { get; set; }

        public double CorrectionToTheNorth { get; set; }

        /// <summary>
        /// Neither DeserializeFrom nor SerializeTo reads or writes this property.
        /// </summary>
        public string ChannelBrushKey { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            Frequency = (int)inst.Value.Frequency;
            Bound = (int)inst.Value.Bound;
            CorrectionToTheNorth = (double)inst.Value.CorrectionToTheNorth;
            EnumInstance cn = (EnumInstance)inst.Value.numChan;
            // The numChan enumeration is zero-based while ChannelNumber is one-based, so an
            // EnumValue of 0 gives channel 1.
            ChannelNumber = (int)(cn.EnumValue + 1);
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.Frequency = Frequency;
            inst.Value.Bound = Bound;
            inst.Value.CorrectionToTheNorth = CorrectionToTheNorth;
            EnumInstance cn = (EnumInstance)inst.Value.numChan;
            // Reverses the offset from DeserializeFrom, so channel 1 is stored as enumeration
            // value 0.
            cn.EnumValue = ChannelNumber - 1;
        }
    }

    /// <summary>
    /// Конфигурация соединения с радиопеленгатором
    /// </summary>
    public class RdfConfig : IUrbDeserializable, IUrbSerializable
    {
        public RdfConfig()
        {
            Channels = new List<RdfConfigChannel>();
        }

        public int PelengatorNumber { get; set; }

        public List<RdfConfigChannel> Channels { get; private set; }

        public void DeserializeFrom(Instance inst)
        {
            PelengatorNumber = (int)inst.Value.pelengatorNumber;
            ArrayInstance ai = (ArrayInstance)inst.getItem("chanConf");
            // Clearing first replaces, rather than appends to, the channels from an earlier read.
            Channels.Clear();
            for (int i = 0; i < ai.ItemsCount; i++)
            {
                RdfConfigChannel rc = new RdfConfigChannel();
                Channels.Add(rc);
                rc.DeserializeFrom(ai.getItem(i));
            }
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.pelengatorNumber = PelengatorNumber;

            ArrayInstance ai = (ArrayInstance)inst.getItem("chanConf");
            // Sizes the array to the channel count so the loop below has one element per channel.
            ai.Length = Channels.Count;

            for (int i = 0; i < Channels.Count; i++)
                Channels[i].SerializeTo(ai.getItem(i));
        }
    }
}
