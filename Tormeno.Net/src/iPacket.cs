/*
 * A packet is itself a frame and holds further frames reached by eFrameID through the indexer. It
 * also has tags, cloning, equality, serialization to and from a SerialStream, and rendering to a
 * PacketView.
 */
using Tormeno.Net.Libs;
using System;

namespace Tormeno.Net
{
    public interface iPacket : IEquatable<iPacket>, iFrame
    {
        iPacket clone();

        Tags<ePacketTags, int> Tags { get; }
        

        iFrame this[eFrameID frame] { get; }
        bool serializePacket(SerialStream dest);
        bool deserializePacket(SerialStream dest);
        PacketView render();
    }
}
