/*
 * A single bearing observation converted from one of three source record types into a frequency, a
 * direction in the 0–360 range with its reciprocal, a detection time and a channel. All three
 * constructors follow the same steps; only the one taking SPelengSliceV4 also sets Level, so the
 * other two leave it null.
 */
using System;
using System.Windows.Media;
using ElbeBex.Rdf.RdfV5;

namespace ElbeBex.Rdf
{
    public class RdfTargetFrame
    {
        public RdfTargetFrame(SPelengSliceV4 item, Brush brush)
        {
            Brush = brush;
            ID = Guid.NewGuid();
            Freq = (int) item.Freq;
            // The raw bearing is divided by 100; a result above 360 is reduced with %, so 370.5
            // becomes 10.5, and a negative one gets % and then +360, so -30 becomes 330. Values
            // from 0 to 360 pass unchanged.
            var tempDir = item.Peleng/100.0;
            if (tempDir > 360 || tempDir < 0)
            {
                if (tempDir > 360)
                {
                    Direction = tempDir % 360;
                }
                else
                {
                    Direction = tempDir % 360 + 360;
                }
            }
            else
            {
                Direction = tempDir;
            }

            // The reciprocal bearing lies 180 degrees away: 10.5 gives 190.5, and 200 gives 20.
            BackDirection = Direction < 180 ? (Direction + 180) : (Direction - 180);
            // Age is divided by 10 and taken as seconds back from the local clock, so an Age of 25
            // places the detection 2.5 seconds before construction.
            DetectedTime = DateTime.Now - TimeSpan.FromSeconds(item.Age/10.0);
            ChannelNumber = (int) item.ChannelNumber;
            Level = (int) item.InputLevel;
        }

        public RdfTargetFrame(RdfPelengV2 item, Brush brush)
        {
            Brush = brush;
            ID = Guid.NewGuid();
            Freq = item.Freq;
            var tempDir = item.Direction/100.0;
            if (tempDir > 360 || tempDir < 0)
            {
                if (tempDir > 360)
                {
                    Direction = tempDir%360;
                }
                else
                {
                    Direction = (tempDir%360) + 360;
                }
            }
            else
            {
                Direction = tempDir;
            }
            BackDirection = Direction < 180 ? (Direction + 180) : (Direction - 180);

            DetectedTime = DateTime.Now - TimeSpan.FromSeconds(item.Age/10.0);
            ChannelNumber = item.ChannelNumber;
        }

        public RdfTargetFrame(ISPelengSliceV3 item, Brush brush)
        {
            Brush = brush;
            ID = Guid.NewGuid();
            Freq = (int) item.Freq;
            var tempDir = item.Peleng/100.0;
            if (tempDir > 360 || tempDir < 0)
            {
                if (tempDir > 360)
                {
                    Direction = tempDir % 360;
                }
                else
                {
                    Direction = (tempDir % 360) + 360;
                }
            }
            else
            {
                Direction = tempDir;
            }

            BackDirection = Direction < 180 ? (Direction + 180) : (Direction - 180);

            DetectedTime = DateTime.Now - TimeSpan.FromSeconds(item.Age/10.0);
            ChannelNumber = (int) item.ChannelNumber;
        }

        public Guid ID { get; private set; }

        public int Freq { get; private set; }

        public double Direction { get; private set; }

        public double BackDirection { get; private set; }

        public DateTime DetectedTime { get; private set; }

        public int ChannelNumber { get; private set; }

        public Brush Brush { get; private set; }

        public int? Level { get; set; }

    }
}
