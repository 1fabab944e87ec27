using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace InstallerUI
{
    /// <summary>
    /// The bundle's data that Burn writes as BootstrapperApplicationData.xml beside the
    /// bootstrapper application: the chained packages with their ids and display names.
    /// Manufacturer and Version are not in that file; the shell fills them from the engine.
    /// </summary>
    public class BootstrapperApplicationData
    {
        public const string FileName = "BootstrapperApplicationData.xml";
        private static readonly XNamespace ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public BootstrapperApplicationData()
        {
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), FileName);
            this.Data = new BundleData();
            var packages = new List<PackageData>();
            if (File.Exists(path))
            {
                var root = XDocument.Load(path).Root;
                foreach (var package in root.Elements(ns + "WixPackageProperties"))
                {
                    packages.Add(new PackageData
                    {
                        Id = (string)package.Attribute("Package"),
                        DisplayName = (string)package.Attribute("DisplayName"),
                    });
                }
            }
            this.Data.Packages = packages.ToArray();
        }

        public BundleData Data { get; private set; }

        public class BundleData
        {
            public string Manufacturer { get; set; }
            public string Version { get; set; }
            public PackageData[] Packages { get; set; }
        }

        public class PackageData
        {
            public string Id { get; set; }
            public string DisplayName { get; set; }
        }
    }
}
