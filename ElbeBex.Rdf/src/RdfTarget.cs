/*
 * A tracked emitter built from its first frame and refreshed by later frames: it keeps its
 * identifier and first detection time across updates, while frequency, bearings, channel, level,
 * brush and last detection time follow the newest frame.
 */
using System;
using System.Windows.Media;

namespace ElbeBex.Rdf
{
    public class RdfTarget
    {
        public RdfTarget(Guid id, int frequency, double direction, double backDirection, DateTime firstDetectedTime, DateTime lastDetectedTime, int channelNumber)
        {
            ID = id;
            Frequency = frequency;
            Direction = direction;
            BackDirection = backDirection;
            FirstDetectedTime = firstDetectedTime;
            LastDetectedTime = lastDetectedTime;
            ChannelNumber = channelNumber;
        }

        public RdfTarget(RdfTargetFrame frame)
        {
            // Each frame-based target gets a fresh Guid, so identity belongs to the target, not to
            // the frame.
            ID = Guid.NewGuid();
            Frequency = frame.Freq;
            Direction = frame.Direction;
            BackDirection = frame.BackDirection;
            FirstDetectedTime = frame.DetectedTime;
            // Starting both times equal gives a new target an observed age of zero; Update later
            // advances only LastDetectedTime.
            LastDetectedTime = FirstDetectedTime;
            ChannelNumber = frame.ChannelNumber;
            Brush = frame.Brush;
            Level = frame.Level;
        }

        public Guid ID { get; internal set; }

        public int Frequency { get; private set; }

        public int? Level { get; private set; }

        public double Direction { get; internal set; }

        public double BackDirection { get; private set; }

        public DateTime FirstDetectedTime { get; internal set; }

        public DateTime LastDetectedTime { get; private set; }

        public int ChannelNumber { get; private set; }

        public Brush Brush { get; private set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Overwrites every frame-derived field; ID, FirstDetectedTime and IsActive keep their
        /// values.
        /// </summary>
        public void Update(RdfTargetFrame frame)
        {
            Frequency = frame.Freq;
            Direction = frame.Direction;
            BackDirection = frame.BackDirection;
            LastDetectedTime = frame.DetectedTime;
            ChannelNumber = frame.ChannelNumber;
            Level = frame.Level;
            Brush = frame.Brush;
        }
    }
}
