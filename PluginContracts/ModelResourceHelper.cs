/*
 * Loads 3D models embedded in the calling assembly, with the generic HelixToolkit reader type
 * choosing the file format.
 */
using HelixToolkit.Wpf;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Media.Media3D;

namespace PluginContracts {
    public static class ModelResourceHelper {
        /// <summary>
        /// Reads a model embedded in the calling assembly, found by the end of its manifest name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Model3DGroup GetEmbeddedResource<TReader>(string resourceName) where TReader : ModelReader, new() {
            // NoInlining on this method keeps GetCallingAssembly reporting the plugin that called
            // it, not a frame the call was inlined into.
            var assembly = Assembly.GetCallingAssembly();
            var name = FormatResourceName(resourceName);
            // Single throws if no resource name, or more than one, ends with the dotted form; for
            // example "Models/Focuser.obj" becomes "Models.Focuser.obj".
            var fullName = assembly.GetManifestResourceNames().Single(x => x.EndsWith(name));
            using (Stream stream = assembly.GetManifestResourceStream(fullName)) {
                return new TReader().Read(stream);
            }
        }

        private static string FormatResourceName(string resourceName) {
            return resourceName.Replace("\\", ".").Replace("/", ".");
        }
    }
}
