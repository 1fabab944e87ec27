/*
 * Supplies the fixed list of third-party components shown on the credits screen. The constructor
 * fills the list once, in a fixed order, with a ThirdParty entry for each component. Each entry
 * carries its own command that opens its license text file from the assembly directory. MEF
 * exports the class as a non-shared part, so every import builds a fresh list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerUI
{
    /// <summary>
    /// NonShared means MEF builds a new instance, and so a new list, for each import.
    /// </summary>
    [Export, PartCreationPolicy( CreationPolicy.NonShared)]
    public class ThirdPartyControlViewModel : BindableBase
    {
        #region Bindable Properties

        /// <summary>
        /// A plain List, so items added after a view has bound to it raise no collection change
        /// notification. All entries are added in the constructor for that reason.
        /// </summary>
        private List<ThirdParty> thirdParties;
        /// <summary>
        /// Read-only property with no change notification, since the list instance is created once
        /// and never replaced.
        /// </summary>
        public List<ThirdParty> ThirdParties { get => thirdParties; }

        #endregion

        #region Constructor

        /// <summary>
        /// Stored by the constructor but not read by the rest of this class.
        /// </summary>
        private Engine engine;
        
        public ThirdPartyControlViewModel( BootstrapperApplication bootstrapper, BootstrapperApplicationData data, Engine engine)
        {
            this.engine = engine;
            // Entries appear in the order of these Add calls.
            thirdParties = new List<ThirdParty>();
            // Each licenseFile is a bare file name. ThirdParty.NavigateToLicense joins it to the
            // running assembly's directory, so every file named here must be shipped beside the
            // installer assembly.
            thirdParties.Add(new ThirdParty( name: "Ascom", author: "Ascom Initiative", version: "1.0.0.1", licenseFile: "Ascom.txt"));
            thirdParties.Add(new ThirdParty( name: "AsyncIO", author: "Alex Morgan", version: "1.0.0.1", licenseFile: "AsyncIO.txt"));
            thirdParties.Add(new ThirdParty( name: "Enterprise Library", author: "Microsoft", version: "1.0.0.1", licenseFile: "EnterpriseLibrary.txt"));
            thirdParties.Add(new ThirdParty( name: "Extended WPF Toolkit", author: "Microsoft", version: "1.0.0.1", licenseFile: "ExtendedWpfToolkit.txt"));
            thirdParties.Add(new ThirdParty( name: "HelixToolkit", author: "Helix Toolkit contributors", version: "1.0.0.1", licenseFile: "HelixToolkit.txt"));
            thirdParties.Add(new ThirdParty( name: "ModernUI", author: "First Floor Software", version: "1.0.0.1", licenseFile: "ModernUI.txt"));
            // Names may contain dots. Only licenseFile must match a shipped file name, and it is
            // written without dots before the extension.
            thirdParties.Add(new ThirdParty( name: "Microsoft.Diagnostics.Tracing.EventSource.Redist", author: "Microsoft", version: "1.0.0.1", licenseFile: "MSDiagnosticsTracingEventSourceRedist.txt"));
            thirdParties.Add(new ThirdParty( name: "Microsoft.Extensions.DependencyInjection", author: "Microsoft", version: "1.0.0.1", licenseFile: "MSExtensionsDependencyInjection.txt"));
            thirdParties.Add(new ThirdParty( name: "NetMQ", author: "ZeroMQ contributors", version: "1.0.0.1", licenseFile: "NetMQ.txt"));
            thirdParties.Add(new ThirdParty( name: "Newtonsoft.JSON", author: "Chris Taylor", version: "1.0.0.1", licenseFile: "NewtonsoftJSON.txt"));
            thirdParties.Add(new ThirdParty( name: "OxyPlot", author: "OxyPlot contributors", version: "1.0.0.1", licenseFile: "OxyPlot.txt"));
            thirdParties.Add(new ThirdParty( name: "Prism.Mvvm", author: "Microsoft", version: "1.0.0.1", licenseFile: "PrismMvvm.txt"));
            thirdParties.Add(new ThirdParty( name: "RabbitMQ Client", author: "RabbitMQ contributors", version: "1.0.0.1", licenseFile: "RabbitMQClient.txt"));
            thirdParties.Add(new ThirdParty( name: "ReactiveUI", author: "Microsoft", version: "1.0.0.1", licenseFile: "ReactiveUI.txt"));
            // Two icon entries with separate license files, so each icon's license opens on its
            // own.
            thirdParties.Add(new ThirdParty( name: "Refresh Ports Icon", author: "Sam Carter from Iconworks", version: "1.0.0.1", licenseFile: "RefreshPortsIcon.txt"));
            thirdParties.Add(new ThirdParty( name: "Scan Ports Icon", author: "Sam Carter from Iconworks", version: "1.0.0.1", licenseFile: "ScanPortsIcon.txt"));
            thirdParties.Add(new ThirdParty( name: "Splat", author: "Jordan Lee", version: "1.0.0.1", licenseFile: "Splat.txt"));
            thirdParties.Add(new ThirdParty( name: "System.Collections.Immutable", author: "Microsoft", version: "1.0.0.1", licenseFile: "SystemCollectionsImmutable.txt"));
            thirdParties.Add(new ThirdParty( name: "System.Drawing.Primitives", author: "Microsoft", version: "1.0.0.1", licenseFile: "SystemDrawingPrimitives.txt"));
            thirdParties.Add(new ThirdParty( name: "System.Reactive", author: ".NET Foundation and Contributors", version: "1.0.0.1", licenseFile: "SystemReactive.txt"));
            thirdParties.Add(new ThirdParty( name: "System.ValueTuple", author: ".NET Foundation and Contributors", version: "1.0.0.1", licenseFile: "SystemValueTuple.txt"));
            // To add a component, add one more entry here and ship its license text beside the
            // assembly. Otherwise the shell start in NavigateToLicense fails when the user clicks
            // that link.
            thirdParties.Add(new ThirdParty( name: "Wix", author: "The Outercurve Foundation", version: "1.0.0.1", licenseFile: "Wix.txt"));
        }

        #endregion
    }
}
