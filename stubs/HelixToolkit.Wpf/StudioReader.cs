// Stand-in for HelixToolkit.Wpf.StudioReader: reads the named triangle-mesh objects of a 3D Studio (.3ds)
// stream, one GeometryModel3D per object in file order; materials, lights and key frames are skipped.
using System.IO;
using System.Text;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class StudioReader : ModelReader
    {
        private const ushort Main = 0x4D4D, Editor = 0x3D3D, NamedObject = 0x4000, TriMesh = 0x4100, Vertices = 0x4110, Faces = 0x4120;

        public override Model3DGroup Read(Stream s)
        {
            var group = new Model3DGroup();
            using (var reader = new BinaryReader(s))
            {
                ReadChunks(reader, reader.BaseStream.Length, group, null);
            }
            return group;
        }

        private static void ReadChunks(BinaryReader reader, long end, Model3DGroup group, MeshGeometry3D mesh)
        {
            while (reader.BaseStream.Position + 6 <= end)
            {
                var start = reader.BaseStream.Position;
                var id = reader.ReadUInt16();
                var chunkEnd = start + reader.ReadUInt32();
                switch (id)
                {
                    case Main:
                    case Editor:
                        ReadChunks(reader, chunkEnd, group, mesh);
                        break;
                    case NamedObject:
                        ReadName(reader);
                        ReadChunks(reader, chunkEnd, group, mesh);
                        break;
                    case TriMesh:
                        var objectMesh = new MeshGeometry3D();
                        ReadChunks(reader, chunkEnd, group, objectMesh);
                        // Every mesh gets the gray material that ModelReader.CreateModel sets,
                        // whatever material the file assigns. Helix's StudioReader applies the
                        // file's materials instead.
                        group.Children.Add(CreateModel(objectMesh));
                        break;
                    case Vertices:
                        for (int i = 0, n = reader.ReadUInt16(); i < n; i++)
                            mesh.Positions.Add(new Point3D(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()));
                        break;
                    case Faces:
                        for (int i = 0, n = reader.ReadUInt16(); i < n; i++)
                        {
                            mesh.TriangleIndices.Add(reader.ReadUInt16());
                            mesh.TriangleIndices.Add(reader.ReadUInt16());
                            mesh.TriangleIndices.Add(reader.ReadUInt16());
                            reader.ReadUInt16();
                        }
                        break;
                }
                reader.BaseStream.Position = chunkEnd;
            }
        }

        private static string ReadName(BinaryReader reader)
        {
            var name = new StringBuilder();
            byte b;
            while ((b = reader.ReadByte()) != 0) name.Append((char)b);
            return name.ToString();
        }
    }
}
