/*
 * Turns a radiation pattern sample into a 3D surface model. GetPoints3D maps the grid of spherical
 * samples to scaled Cartesian points. UpdateModel joins neighbouring points into triangles, adds a
 * light and publishes the group through Model, whose change notification updates the bound view.
 * Each update also recomputes BackDirection from the value passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Caliburn.Micro;
using CommonKit;
using HelixToolkit.Wpf;
using Net.Services.Rdf.RadiationPattern;

namespace ElbeBex.Rdf.RadiationPattern
{
    public class ChartViewerViewModel : PropertyChangedBase
    {
        /// <summary>
        /// The largest absolute sample is drawn at this radius, so the surface keeps one size
        /// whatever the scale of the data.
        /// </summary>
        private const double NormCoeff = 3.75;
        private Model3D _model;
        private readonly Material _blueMaterial = MaterialHelper.CreateMaterial(Colors.DarkGray);
        private readonly Material _insideMaterial = MaterialHelper.CreateMaterial(Colors.DeepSkyBlue);
        private double? _backDirection;

        /// <summary>
        /// Each outer array is one azimuth step, spread evenly over 360°. Each inner array runs
        /// from the horizontal plane at index 0 to the vertical axis at its last index. For
        /// example, 4 rows of 3 samples give azimuths 0, 90, 180 and 270 and angles from the
        /// vertical of 90, 45 and 0. With a maximum of 2 the scale is 3.75 / 2 = 1.875.
        /// </summary>
        private Point3D[][] GetPoints3D(IReadOnlyCollection<double[]> coord)
        {
            double angle1 = 360 / (double)coord.Count;
            
            var result = new Point3D[coord.Count][];
            double maxValue = coord.Select(d=>d.Select(Math.Abs).Max()).Max();
            double coeffNorm = NormCoeff / maxValue;
            int i = 0;
            foreach (var item in coord)
            {
                int j = 0;
                var angle2 = (double)90 / (item.Length - 1);
                result[i] = new Point3D[item.Length];
                foreach (var item1 in item)
                {
                    var z = item1 * Math.Cos(((double)90 - j * angle2) * Math.PI / 180)*coeffNorm;

                    // Azimuth 0 lies along +Y and 90 along +X; when IsNegativeValues is false, a
                    // negative sample is placed at the origin.
                    result[i][j].Y = !IsNegativeValues && z < 0 ? 0 : item1 * Math.Sin(((double)90 - j * angle2) * Math.PI / 180) * Math.Cos(i * angle1 * Math.PI / 180) * coeffNorm;
                    result[i][j].X = !IsNegativeValues && z < 0 ? 0 : item1 * Math.Sin(((double)90 - j * angle2) * Math.PI / 180) * Math.Sin(i * angle1 * Math.PI / 180) * coeffNorm;
                    result[i][j].Z = !IsNegativeValues && z < 0 ? 0 : z;
                    
                    j++;
                }
                i++;
            }
            return result;
        }

        public bool IsNegativeValues { get; set; }

        public double? BackDirection
        {
            get { return _backDirection; }
            set
            {
                if (Equals(value, _backDirection)) return;
                _backDirection = value;
                NotifyOfPropertyChange(() => BackDirection);
            }
        }

        public void UpdateModel(Sample<RadiationPatternSpec> obj, double? backDirection)
        {
            if (obj.IsError || obj.Value == null)
            {
                Model = null;
            }
            const double error = 90;
            // A null backDirection gives null; 30 gives 60.
            BackDirection = error - backDirection;
            var group = new Model3DGroup();
            var builder = new MeshBuilder(false, false, false);
            if (obj.Value != null)
            {
                var coordinates = obj.Value.SphericalCoordinates;
                var points3d = GetPoints3D(coordinates);
                for (var i = 0; i < points3d.Length; i++)
                {
                    // Each quad between rows i and i+1 and steps j and j+1 becomes two triangles;
                    // the modulo joins the last row to the first, closing the surface.
                    for (var j = 0; j < points3d[i].Length - 1; j++)
                    {
                        builder.AddTriangle(points3d[i][j], points3d[(i + 1) % points3d.Length][j], points3d[i][j + 1]);
                        builder.AddTriangle(points3d[i][j + 1], points3d[(i + 1) % points3d.Length][j], points3d[(i + 1) % points3d.Length][j + 1]);
                    }
                }
            }

            var mesh = builder.ToMesh(true);
            // The outside is dark gray and the inside deep sky blue.
            group.Children.Add(new GeometryModel3D { Geometry = mesh, Material = _blueMaterial, BackMaterial = _insideMaterial });

            var light = new SunLight();
            group.Children.Add(light.Content);
            Model = group;
        }

        public Model3D Model
        {
            get { return _model; }
            set
            {
                if (Equals(value, _model)) return;
                _model = value;
                NotifyOfPropertyChange(() => Model);
            }
        }

        public ChartViewerViewModel()
        {
        }
    }
}
