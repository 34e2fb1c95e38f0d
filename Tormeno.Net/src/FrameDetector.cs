/*
 * Splits a byte stream read from Input into CRC-checked frames, and writes queued frames back to
 * the same Input. tick_rx pulls bytes into a FIFO and runs a three-state parser whose state and
 * partial frame survive between calls. Parsed frames go into a bounded receive queue that recv
 * drains. send fills a bounded transmit queue. tick_tx turns each queued frame into an ID byte, a
 * length byte, the payload and a two-byte CRC, and resumes a partly written frame on its next
 * call. tick advances the idle timer that clears the parser.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net
{
    using Log;
    using Libs;

    public class FrameDetector : iSyncNetObject
    {
        /// <summary>
        /// Parser position. Search drops bytes until a known frame ID is at the head of the FIFO.
        /// Length waits for the length byte that follows the ID. Wait waits until the whole frame
        /// is buffered.
        /// </summary>
        private enum State
        {
            Search,
            Length,
            Wait
        }

        /// <summary>
        /// Flow in both directions: tick_rx reads incoming bytes from it and tick_tx writes
        /// outgoing frames to it. While it is null, both methods do nothing.
        /// </summary>
        public iBufferedFlow Input { get; set; }
        public int RxCapacity { get; private set; }
        public int TxCapacity { get; private set; }
        /// <summary>
        /// Idle time, in the same units as tick's dt, after which all buffered bytes are discarded.
        /// Zero or less disables the reset; the constructor sets 300.
        /// </summary>
        public int ResetTimeout { get; set; }

        iLogger log;

        int timer;
        State state;
        /// <summary>
        /// Value of the current frame's length byte, kept across calls while the parser sits in
        /// Wait. It counts every byte after the ID: the length byte itself, the payload and the two
        /// CRC bytes.
        /// </summary>
        int frame_length;
        SerialCollection fifo;
        SerialStream rx_stream;
        SerialStream tx_stream;
        Queue<iFrame> rx_que;
        Queue<iFrame> tx_que;

        /// <summary>
        /// Returns the parser to Search and discards all buffered input, including any partly
        /// received frame.
        /// </summary>
        public void resetDetector()
        {
            state = State.Search;
            fifo.clear();
            timer = 0;
        }

        public FrameDetector(int rx_capacity, int tx_capacity, iLogger log)
        {
            RxCapacity = rx_capacity;
            TxCapacity = tx_capacity;
            this.log = log;

            fifo = new SerialCollection(1024);
            rx_stream = new SerialStream(256);
            tx_stream = new SerialStream(260);
            ResetTimeout = 300;

            rx_que = new Queue<iFrame>(RxCapacity);
            tx_que = new Queue<iFrame>(TxCapacity);

            resetDetector();
        }

        public void tick_rx()
        {
            if (Input != null)
            {
                bool received = fifo.copyFrom(Input) != 0;
                // The idle timer restarts when new bytes arrive or while the receive queue is
                // full; tick() resets the detector after ResetTimeout ms of silence.
                if (received || rx_que.Count == RxCapacity)
                {
                    timer = 0;
                }
                // Parsing runs when new bytes arrive, or on leftover bytes once recv has made room
                // in the receive queue again.
                if (received || (fifo.Length > 0 && rx_que.Count < RxCapacity))
                {
                    switch (state)
                    {
                        case State.Search:
                            {
                                // peek returns -1 on an empty FIFO, which ends the scan until more
                                // bytes come.
                                while (fifo.peek() != -1)
                                {
                                    int id = fifo.peek();
                                    if (FrameFactory.isKnownFrame((byte)id))
                                    {
                                        state = State.Length;
                                        goto case State.Length;
                                    }
                                    fifo.pop();
                                }
                                break;
                            }
                        case State.Length:
                            {
                                // Both the ID and the length byte must be buffered. Otherwise the
                                // state stays Length and the next call resumes here.
                                if (fifo.Length >= 2)
                                {
                                    frame_length = fifo[1];
                                    // A length byte of 5 or less is rejected. Only the ID byte is
                                    // dropped, and the scan restarts from the following byte on
                                    // the next call.
                                    if (frame_length <= 5)
                                    {
                                        fifo.pop();
                                        state = State.Search;
                                        break;
                                    }
                                    else
                                    {
                                        state = State.Wait;
                                    }
                                    goto case State.Wait;
                                }
                                break;
                            }
                        case State.Wait:
                            {
                                // The whole frame is the ID plus frame_length bytes. Example: a
                                // 4-byte payload is sent with length 7, so 8 buffered bytes are
                                // needed.
                                if (fifo.Length - 1 >= frame_length)
                                {
                                    state = State.Search;

                                    // After the ID is popped, index 0 holds the length byte and
                                    // the last two bytes hold the CRC, low byte first. The CRC
                                    // covers the length byte and the payload, matching what
                                    // tick_tx writes.
                                    byte frame_id = (byte)fifo.pop();
                                    ushort crc = (ushort)(fifo[frame_length - 1] << 8 | fifo[frame_length - 2]);
                                    ushort crc_calc = CRC16.calc(fifo, frame_length - 2);

                                    // On a CRC mismatch nothing beyond the ID is consumed, so the
                                    // search resynchronizes starting at the length byte.
                                    if (crc == crc_calc)
                                    {
                                        rx_stream.clear();
                                        rx_stream.copyFrom(fifo, frame_length);

                                        iFrame frame = FrameFactory.create(frame_id);
                                        try
                                        {
                                            frame.deserialize(rx_stream);
                                            // A frame that arrives while the queue is full is
                                            // still parsed, then dropped with a warning.
                                            if (rx_que.Count < RxCapacity)
                                            {
                                                rx_que.Enqueue(frame);
                                            }
                                            else
                                            {
                                                if (log.Logger != null)
                                                {
                                                    log.Logger.write(this, eLogType.Warn, "Сброс входящего фрейма из за переполнения приемной очереди.");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Rewinds the read position before the stream is
                                            // written into the error message.
                                            rx_stream.ReadPosition = 0;
                                            if (log.Logger != null)
                                            {
                                                log.Logger.write(this, eLogType.Error, "Исключение при разборе фрейма: " + ex.ToString() + " data - " + rx_stream);
                                            }
                                        }
                                    }
                                    // With the queue full, the parser stops in Search and leaves
                                    // the remaining bytes buffered for a later call. Otherwise it
                                    // goes straight on to the next frame in the same call.
                                    if (rx_que.Count == RxCapacity)
                                    {
                                        break;
                                    }
                                    goto case State.Search;
                                }
                                break;
                            }
                    }
                    
                }
            }
        }

        public void tick(int dt)
        {
            // The timer only accumulates while the reset is enabled. tick_rx zeroes it, so only
            // sustained silence reaches ResetTimeout.
            if (ResetTimeout > 0)
            {
                timer += dt;
                if (timer >= ResetTimeout)
                {
                    resetDetector();
                }
            }
        }

        public void tick_tx()
        {
            if (Input != null)
            {
                // Bytes left from a frame that Input did not fully accept are sent first. If some
                // still remain, no new frame is started, which keeps frames in order.
                if (tx_stream.Length > 0)
                {
                    Input.copyFrom(tx_stream);
                    if (tx_stream.Length > 0)
                    {
                        return;
                    }
                }
                while (tx_que.Count > 0)
                {
                    iFrame frame = tx_que.Dequeue();
                    tx_stream.clear();
                    tx_stream.push(frame.ID);
                    // The length byte is written as a placeholder and patched after serialization.
                    // frame_length here counts the length byte plus the payload: a 4-byte payload
                    // gives 5, and the stored length 7 also covers the two CRC bytes.
                    int start_pos = tx_stream.WritePosition;
                    tx_stream.push(0);
                    try
                    {
                        frame.serialize(tx_stream);
                        int frame_length = tx_stream.WritePosition - start_pos;
                        tx_stream.Host[start_pos] = (byte)(frame_length + 2);
                        // The CRC covers the length byte and the payload, and is appended low byte
                        // first.
                        ushort crc = CRC16.calc(tx_stream.Host, start_pos, frame_length);
                        tx_stream.push((byte)crc);
                        tx_stream.push((byte)(crc >> 8));
                        Input.copyFrom(tx_stream);
                    }
                    catch (Exception ex)
                    {
                        // A frame that fails to serialize is discarded, and the loop moves on to
                        // the next queued frame.
                        tx_stream.clear();
                        if (log.Logger != null)
                        {
                            log.Logger.write(this, eLogType.Error, "Исключение при упаковке фрейма:" + frame.ToString() + " - " + ex.ToString());
                        }
                    }
                    
                    // Input took only part of the frame. The rest stays in tx_stream and is
                    // flushed at the start of the next call.
                    if (tx_stream.Length > 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no parsed frame is waiting.
        /// </summary>
        public iFrame recv()
        {
            if (rx_que.Count > 0)
            {
                return rx_que.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Returns false and leaves the frame unqueued when the transmit queue already holds
        /// TxCapacity frames.
        /// </summary>
        public bool send(iFrame frm)
        {
            if (tx_que.Count < TxCapacity)
            {
                tx_que.Enqueue(frm);
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return "FrameDetector";
        }
    }
}
