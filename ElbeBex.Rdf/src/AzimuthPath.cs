/*
 * Models one line of the azimuth trail. Its angle, colour and length are dependency properties, so
 * bindings see the changes AnimationTick makes.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ElbeBex.Rdf
{
    public class AzimuthPath : DependencyObject
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof (double), typeof (AzimuthPath), new PropertyMetadata(0.0));
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof (double), typeof (AzimuthPath), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof (Brush), typeof (AzimuthPath), new PropertyMetadata(null));

        public AzimuthPath()
        {
            Y2 = -250;
            // AzimuthDisplay compares this timestamp with its PathLifeTime to drop old paths.
            CreatedDateTime = DateTime.Now;
        }

        public double Angle
        {
            get { return (double) GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value ); }
        }

        public Brush Color
        {
            get { return (Brush) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Y2
        {
            get { return (double) GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        public DateTime CreatedDateTime { get; set; }

        public void AnimationTick()
        {
            // Y2 starts at -250 and drops by 2 per call until it reaches -1000, which takes 375
            // calls. After that it stays at -1000.
            if (Y2 > -1000) Y2 -= 2;
        }
    }
}
