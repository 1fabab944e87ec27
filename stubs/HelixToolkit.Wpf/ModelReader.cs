// Stand-in for HelixToolkit.Wpf.ModelReader: the base of the model file readers; builds a Model3DGroup from a stream.
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public abstract class ModelReader
    {
        public abstract Model3DGroup Read(Stream s);

        protected static GeometryModel3D CreateModel(MeshGeometry3D mesh)
        {
            var material = new DiffuseMaterial(Brushes.Gray);
            return new GeometryModel3D(mesh, material) { BackMaterial = material };
        }
    }
}
