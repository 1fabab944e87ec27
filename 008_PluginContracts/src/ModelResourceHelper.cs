using HelixToolkit.Wpf;

namespace PluginContracts {
    public static class ModelResourceHelper {
        /// <summary>
        /// Turns path separators into dots, as in manifest names: "a\b/c.obj" gives "a.b.c.obj".
        /// </summary>
        private static string FormatResourceName(string resourceName) {
            return resourceName.Replace("\\", ".").Replace("/", ".");
        }
    }
}
