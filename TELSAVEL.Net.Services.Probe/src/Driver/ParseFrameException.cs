/*
 * Wraps a failure that happened while parsing a frame and keeps it as the inner exception; the
 * catcher fills in the sender address, vid, profile handle and frame ID.
 */
using System;
using Tormeno.Net;

namespace TELSAVEL.Net.Services.Probe.Driver
{
    public class ParseFrameException : Exception
    {
        public ParseFrameException(Exception e) : base("Ошибка при разборе фрейма", e) { }
        public iNetAddress SenderAddress { get; set; }
        public int SenderVid { get; set; }
        public int ProfileHandle { get; set; }
        public int FrameID { get; set; }
    }
}
