/*
 * Copies channel, both directions, frequency and detection time from a frame into plain properties
 * for display. Later assignments to these properties raise no change notification.
 */
using Caliburn.Micro;
using System;

namespace ElbeBex.Rdf
{
    public class FrameViewModel : PropertyChangedBase
    {
        public FrameViewModel(RdfTargetFrame frame)
        {
            Channel = frame.ChannelNumber;
            Direction = frame.Direction;
            BackDirection = frame.BackDirection;
            Freq = frame.Freq;
            DetectedTime = frame.DetectedTime;
        }

        public int Channel { get; set; }

        public double Direction { get; set; }

        public double BackDirection { get; set; }

        public int Freq { get; set; }

        public DateTime DetectedTime { get; set; }
    }
}
