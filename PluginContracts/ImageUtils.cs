/*
 * Adds an extension that loads a bitmap from an assembly's embedded resource, where path must
 * exactly match the full manifest resource name.
 */
using System.Reflection;
using System.Windows.Media.Imaging;

namespace PluginContracts {
    public static class ImageUtils {
        public static BitmapImage ExtractImage(this Assembly assembly, string path) {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.StreamSource = assembly.GetManifestResourceStream(path);
            bmp.EndInit();
            return bmp;
        }
    }
}
