using System.IO;
using System.Text;

namespace InstallerUI.Properties
{
    /// <summary>
    /// The installer's texts that ship inside the assembly: the licence agreement as RTF, read
    /// from the embedded EULA.rtf.
    /// </summary>
    internal static class Resources
    {
        private static string eula;

        internal static string EULA
        {
            get
            {
                if (eula == null)
                {
                    using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("InstallerUI.EULA.rtf"))
                    using (var reader = new StreamReader(stream, Encoding.Default))
                    {
                        eula = reader.ReadToEnd();
                    }
                }
                return eula;
            }
        }
    }
}
