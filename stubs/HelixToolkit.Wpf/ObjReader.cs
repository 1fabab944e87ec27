// Stand-in for HelixToolkit.Wpf.ObjReader: reads the vertices ("v") and polygon faces ("f") of a Wavefront
// OBJ stream into one mesh; materials, normals and texture coordinates are skipped.
using System.Globalization;
using System.IO;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace HelixToolkit.Wpf
{
    public class ObjReader : ModelReader
    {
        public ObjReader() { }

        public ObjReader(Dispatcher dispatcher) : base(dispatcher) { }

        public override Model3DGroup Read(Stream s)
        {
            var positions = new Point3DCollection();
            var mesh = new MeshGeometry3D();
            using (var reader = new StreamReader(s))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) continue;
                    if (parts[0] == "v" && parts.Length >= 4)
                    {
                        positions.Add(new Point3D(Parse(parts[1]), Parse(parts[2]), Parse(parts[3])));
                    }
                    else if (parts[0] == "f" && parts.Length >= 4)
                    {
                        var first = AddVertex(mesh, positions, parts[1]);
                        var previous = AddVertex(mesh, positions, parts[2]);
                        for (var i = 3; i < parts.Length; i++)
                        {
                            var current = AddVertex(mesh, positions, parts[i]);
                            mesh.TriangleIndices.Add(first);
                            mesh.TriangleIndices.Add(previous);
                            mesh.TriangleIndices.Add(current);
                            previous = current;
                        }
                    }
                }
            }
            var group = new Model3DGroup();
            if (mesh.TriangleIndices.Count > 0) group.Children.Add(CreateModel(mesh));
            return group;
        }

        private static double Parse(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private static int AddVertex(MeshGeometry3D mesh, Point3DCollection positions, string face)
        {
            var index = int.Parse(face.Split('/')[0], CultureInfo.InvariantCulture);
            mesh.Positions.Add(positions[index > 0 ? index - 1 : positions.Count + index]);
            return mesh.Positions.Count - 1;
        }
    }
}
