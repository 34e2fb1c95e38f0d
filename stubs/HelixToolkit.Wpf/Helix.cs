// Stand-in for HelixToolkit.Wpf (not served): MeshBuilder, MaterialHelper and SunLight as ElbeBex
// calls them, built on plain WPF Media3D.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
  /// <summary>
  /// Collects triangles into one mesh; each triangle gets its own three positions.
  /// </summary>
  public class MeshBuilder
  {
    private readonly bool _generateNormals;
    private readonly Point3DCollection _positions = new Point3DCollection();
    private readonly Vector3DCollection _normals = new Vector3DCollection();
    private readonly Int32Collection _indices = new Int32Collection();

    public MeshBuilder(bool generateNormals, bool generateTextureCoordinates, bool generateTangents)
    {
      _generateNormals = generateNormals;
    }

    public void AddTriangle(Point3D p0, Point3D p1, Point3D p2)
    {
      var i = _positions.Count;
      _positions.Add(p0);
      _positions.Add(p1);
      _positions.Add(p2);
      if (_generateNormals)
      {
        var n = Vector3D.CrossProduct(p1 - p0, p2 - p0);
        if (n.LengthSquared > 0)
          n.Normalize();
        _normals.Add(n);
        _normals.Add(n);
        _normals.Add(n);
      }
      _indices.Add(i);
      _indices.Add(i + 1);
      _indices.Add(i + 2);
    }

    public MeshGeometry3D ToMesh(bool freeze)
    {
      var mesh = new MeshGeometry3D { Positions = _positions.Clone(), TriangleIndices = _indices.Clone() };
      if (_generateNormals)
        mesh.Normals = _normals.Clone();
      if (freeze)
        mesh.Freeze();
      return mesh;
    }
  }

  public static class MaterialHelper
  {
    /// <summary>
    /// A diffuse material of the colour.
    /// </summary>
    public static Material CreateMaterial(Color color)
    {
      return new DiffuseMaterial(new SolidColorBrush(color));
    }
  }

  /// <summary>
  /// One white directional light from above and in front, with a dim ambient light.
  /// </summary>
  public class SunLight : ModelVisual3D
  {
    public SunLight()
    {
      var group = new Model3DGroup();
      group.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
      group.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -2)));
      Content = group;
    }
  }
}
