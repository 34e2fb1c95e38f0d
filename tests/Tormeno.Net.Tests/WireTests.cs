/*
 * Checks the byte layer without a net. It covers SerialStream value and segment round trips, the
 * binary forms of struct, array and variant instances, packet serialize and deserialize with a
 * damaged byte rejected, frame detection across two receive ticks, and the channel layer dropping
 * a repeated packet. Line and Edge replace the serial line and the graph edge with queues. request
 * builds the single URB call packet that the last three tests share.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Xunit;

namespace Tormeno.Net.Tests
{
    /// <summary>
    /// The byte layer: SerialStreamStuff push/pop round trips, instances' binary forms and the packet's CRC16.
    /// </summary>
    [Collection("net")]
    public class WireTests
    {
        [Fact]
        public void SerialStream_values_and_segments_read_back_as_written()
        {
            // Values are read back from the same stream in the order they were written, starting
            // from the beginning of what was written.
            var st = new SerialStream(64);
            // The matching pops show the second argument is the size in bytes and the third a
            // signed flag: -2 uses one signed byte, 0xBEEF two unsigned, and -70000 four signed.
            st.push_integer(-2, 1, true);
            st.push_integer(0xBEEF, 2, false);
            st.push_integer(-70000, 4, true);
            st.push_fixedpoint(-1.5, 2, 1);
            st.push_uinteger(300);
            // The segment wraps the pushed data. Its read length of 4 shows that push_data wrote
            // "ab" in 4 bytes.
            var seg = st.begin_write_segment();
            st.push_data("ab", 4);
            st.end_write_segment(seg);
            st.push_byte(0x7E);

            Assert.Equal(-2, st.pop_integer(1, true));
            Assert.Equal(0xBEEF, st.pop_integer(2, false));
            Assert.Equal(-70000, st.pop_integer(4, true));
            Assert.Equal(-1.5, st.pop_fixedpoint(2, 1));
            Assert.Equal(300ul, st.pop_uinteger());
            var rseg = st.begin_read_segment();
            Assert.Equal(4, rseg.Length);
            st.skip_read_segment(rseg);
            Assert.Equal(0x7E, st.pop_byte());
            // Once everything written has been consumed, one more read throws the overflow
            // exception.
            Assert.Throws<SerialStreamOverflowException>(() => st.pop_byte());
        }

        [Fact]
        public void Instances_read_back_as_written()
        {
            // A polymorphic struct: size byte, then its fields.
            var poly = new StructType { Name = "P", Polymorphous = true };
            poly.addItem(new StructTypeItem("a", Types.u16));
            var s = poly.instantiate();
            s.getItem(0).Value = 0x1234;
            var st = new SerialStream(16);
            s.save(st);
            var back = poly.instantiate();
            // The instance is loaded from the same stream it was saved to and must give back
            // 0x1234.
            back.load(st);
            Assert.Equal(0x1234, ((IntegerInstance)back.getItem(0)).IntegerValue);

            // A fixed array given a shorter array keeps its slots.
            var fixed3 = new ArrayType { ItemType = Types.u8, Length = 3, FixedLength = true }.instantiate();
            var one = (ArrayInstance)new ArrayType { ItemType = Types.u8 }.instantiate();
            one.add().Value = 7;
            // Assigning a one-element array to the fixed array of 3 keeps all three slots, so the
            // save writes 3 bytes.
            fixed3.Value = one;
            st = new SerialStream(16);
            fixed3.save(st);
            Assert.Equal(3, st.Length);

            // A variable array longer than its one-byte prefix can count keeps the stream aligned.
            var many = (ArrayInstance)new ArrayType { ItemType = Types.u8 }.instantiate();
            // 300 items is more than a one-byte count can hold. Loading gives 255 items, and the
            // next byte read is the 0x7E written after them, so the count and the items written
            // agree.
            many.Length = 300;
            st = new SerialStream(400);
            many.save(st);
            st.push_byte(0x7E);
            one.load(st);
            Assert.Equal(255, one.Length);
            Assert.Equal(0x7E, st.pop_byte());

            // Appending 1 and then 2 to a variant converts to the two bytes 1, 2.
            Assert.Equal(new byte[] { 1, 2 }, (byte[])(dynamic)new VariantInstance().append(1).append(2));
        }

        /// <summary>
        /// Builds a URB Call packet with a fresh PID, mailed to path 21 for device 13, interface 0,
        /// element 1, carrying the payload 0xA5A5A5A5.
        /// </summary>
        static Packet request()
        {
            var pkt = new Packet();
            pkt.generatePID();
            pkt.TRN.createMail(new NetPath("21"));
            pkt.URB.Empty = false;
            pkt.URB.Cmd = eURBCommand.Call;
            pkt.URB.InterfaceID = 0;
            pkt.URB.ElementID = 1;
            pkt.URB.DeviceID = 13;
            pkt.URB.Data.push_uint(0xA5A5A5A5);
            return pkt;
        }

        [Fact]
        public void Packet_survives_the_wire_and_a_damaged_byte_fails_its_crc()
        {
            var sent = request();
            var wire = new SerialStream(256);
            Assert.True(sent.serializePacket(wire));
            // The range slice copies just the written bytes out of the host buffer.
            var bytes = wire.Host[..wire.WritePosition];

            var got = new Packet();
            Assert.True(got.deserializePacket(new SerialStream(bytes, 0, bytes.Length)));
            Assert.Equal(sent.getPID(), got.getPID());
            Assert.Equal(13, got.URB.DeviceID);
            // Rewinds the payload so the value is read from its start.
            got.URB.Data.ReadPosition = 0;
            Assert.Equal(0xA5A5A5A5u, got.URB.Data.pop_uint());

            // Flips one bit near the end of the frame. The damaged copy must then fail to
            // deserialize.
            bytes[bytes.Length - 3] ^= 0x10;
            Assert.False(new Packet().deserializePacket(new SerialStream(bytes, 0, bytes.Length)));
        }

        /// <summary>A byte pipe standing for a serial line.</summary>
        class Line : iBufferedFlow
        {
            /// <summary>
            /// Written bytes are queued and read back in order. A read returns fewer bytes than
            /// asked when the queue runs short.
            /// </summary>
            readonly System.Collections.Generic.Queue<byte> q = new();
            public int BytesToRead => q.Count;
            public int BytesToWrite => 0;
            public bool WriteComplete => true;
            /// <summary>
            /// A negative cnt reads up to 1024 bytes from src in one go.
            /// </summary>
            public int copyFrom(iFlow src, int cnt = -1) { var b = new byte[cnt < 0 ? 1024 : cnt]; return write(b, 0, src.read(b, 0, b.Length)); }
            public int read(byte[] dest, int off, int count) { int n = 0; for (; n < count && q.Count > 0; n++) dest[off + n] = q.Dequeue(); return n; }
            public int write(byte[] src, int off, int count) { for (int n = 0; n < count; n++) q.Enqueue(src[off + n]); return count; }
        }

        [Fact]
        public void Frames_beyond_the_receive_queue_in_one_chunk_come_out_on_the_next_tick()
        {
            var line = new Line();
            // The sender queues 20 frames, and a single tick_tx writes them all to the line.
            var tx = new FrameDetector(20, 20, null) { Input = line };
            for (int i = 0; i < 20; i++)
                Assert.True(tx.send(request()));
            tx.tick_tx();

            // The ports' framer holds 15 frames; the port drains it after each tick_rx.
            var rx = new FrameDetector(15, 5, null) { Input = line };
            int got = 0;
            // Two receive ticks, each drained fully: the first can take at most 15 frames, and the
            // rest must come on the second, for 20 in total.
            for (int t = 0; t < 2; t++)
            {
                rx.tick_rx();
                while (rx.recv() != null) got++;
            }
            Assert.Equal(20, got);
        }

        /// <summary>An edge that hands the socket the frames queued in In and takes all it sends.</summary>
        class Edge : Graph.iEdge
        {
            /// <summary>
            /// Packets that recv hands out in queue order. send accepts and discards every packet.
            /// </summary>
            public readonly System.Collections.Generic.Queue<iPacket> In = new();
            public void die() { }
            public bool bind(Graph.iSocket sock) => true;
            public bool unbind(Graph.iSocket sock) => true;
            public Graph.iSocket getOppositeSide(Graph.iSocket self) => null;
            public bool Connected => true;
            public bool Local => false;
            public bool Ok => true;
            public iPacket recv(Graph.iSocket side) => In.Count > 0 ? In.Dequeue() : null;
            public bool send(Graph.iSocket side, iPacket pkt) => true;
        }

        [Fact]
        public void A_repeat_of_the_first_packet_received_is_not_delivered_again()
        {
            var pipe = new Pipeline.Pipeline();
            // The pipeline gets a channel layer, and the edge below feeds it the received packets.
            pipe.factory(new Pipeline.ChannelLayer(10));
            var edge = new Edge();
            pipe.Socket.Edge = edge;

            // The peer's packet arrives, its ack is lost, and the peer sends it again as Repeate.
            var sent = request();
            // A copy of the packet with its channel command set to Repeate, queued right after the
            // original.
            var again = new Packet(sent);
            again.CHN.Cmd = ChannelFrame.eCommand.Repeate;
            edge.In.Enqueue(sent);
            edge.In.Enqueue(again);
            pipe.tick_rx();

            // One tick_rx takes both packets: the original is delivered, and the repeat yields
            // nothing.
            Assert.NotNull(pipe.recv());
            Assert.Null(pipe.recv());
        }
    }
}
