/*
 * Carries one reading for AzimuthDisplay: angle, frequency, channel number and brush, plus a back
 * angle derived from the angle.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ElbeBex.Core;

namespace ElbeBex.Rdf
{
    public class AzimuthDisplayData : DependencyObject
    {
        private double _angle;

        public AzimuthDisplayData(double angle, int freq, int channel, Brush brush)
        {
            Angle = angle;
            Frequency = freq;
            ChannelNumber = channel;
            Brush = brush;
        }

        public double Angle
        {
            get => _angle;
            set 
            {
                // Setting Angle also sets BackAngle to the opposite direction, e.g. 30 gives 210
                // and 200 gives 20. The constructor goes through this setter too.
                _angle = value;
                BackAngle = _angle < 180 ? _angle + 180 : _angle - 180;
            }
        }

        public double BackAngle { get; private set; }
        public Int32 Frequency { get; set; }
        public Int32 ChannelNumber { get; set; }
        public Brush Brush { get; set; }
    }
}
