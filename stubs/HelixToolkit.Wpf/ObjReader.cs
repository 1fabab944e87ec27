// Stand-in for HelixToolkit.Wpf.ObjReader: the plugin only constructs it with the UI dispatcher and drops it;
// nothing reads a Wavefront OBJ file through it, so it holds no reader.
using System.Windows.Threading;

namespace HelixToolkit.Wpf
{
    public class ObjReader
    {
        public ObjReader(Dispatcher dispatcher)
        {
        }
    }
}
