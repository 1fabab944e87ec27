/*
 * Describes a focuser plugin component and builds the ZeroMQ client that drives it. The
 * constructor sets default settings on port COM1 and loads two embedded images. Configure must run
 * before Focuser is usable: it stores the given settings, disposes any earlier client, and creates
 * a new client whose connection name comes from the port. ConfigureUI creates the views and the 3D
 * model once, no matter how often it is called. Dispose releases the current client through the
 * same path that Configure uses.
 */
using PluginContracts;
using Dordetec.Dranetra.Devices.RalreRix.Data;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Client;
using Dordetec.Dranetra.Devices.RalreRix.ZeroMQ.Data;
using Dordetec.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace Plugin.Driver.ZeroMQFocuser
{
    public class BaaderSteelDriveFocuser80mm : IComponent, IDisposable
    {
        public string Type { get; } = "focuser";

        public string Description { get; } = "2\" BDS-RT 80mm Baader Diamond Steeltrack";

        public string Name { get; } = "2\" BDS-RT 80mm Baader Diamond Steeltrack";

        public string Color { get; } = "#0050ef";


        public ISteelDriveController Focuser { get; private set; }

        public Settings Settings { get; private set; }

        public Dictionary<string, ImageSource> Images { get; private set; }

        public Dictionary<string, UserControl> UserControls { get; private set; }

        public IFocuser3DModel Model3D { get; private set; }

        public int DefaultStepLimit => 29000;

        /// <summary>
        /// Guards ConfigureUI so that the views and the 3D model are created only on the first
        /// call.
        /// </summary>
        private bool initialUIConfiguration = false;
        private string name = "BaaderSteelDrive80mm";

        private ILogger logger;

        public BaaderSteelDriveFocuser80mm(
            ILogger logger)
        {
            this.logger = logger;

            // These defaults apply until Configure replaces them. ConfigName comes from the
            // private name and PluginName from the display Name.
            Settings = new Settings { ConfigName = name, PluginName = Name, Port = "COM1" };
            var asm = Assembly.GetExecutingAssembly();
            var resourceNames = asm.GetManifestResourceNames();
            // Single throws unless exactly one embedded resource name ends with each suffix, so a
            // second resource ending in "icon.png" would make construction fail.
            Images = new Dictionary<string, ImageSource> {
                { "focuser", ImageUtils.ExtractImage(asm, resourceNames.Single(x => x.EndsWith("icon.png"))) },
                { "manual_homing", ImageUtils.ExtractImage(asm, resourceNames.Single(x => x.EndsWith("manual_homing.png"))) }
                };
        }


        public void Configure(Settings settings)
        {
            Settings = settings;
            logger.Info($"{name}/Configure: Creating ZeroMQFocuser on {settings.Port}. Autoconnect={settings.IsAutoconnecting}");

            // Disposes the old client before replacing it, so repeated Configure calls do not
            // leave the previous connection open.
            ClearPrevious();

            var ipConfiguration = new InterProcessConfig() { BootUpServer = true };
            // The connection name is built from the port, so Port "COM3" gives "HOST_COM3".
            var zeroMQconnection = new ZeroMQObject("HOST_" + settings.Port, logger, ipConfiguration);
            var config = new SteelDriveControllerConfig();
            Focuser = new ZeroMQFocuserClient(zeroMQconnection, config, ipConfiguration, logger);
        }

        public void ConfigureUI()
        {
            if (!initialUIConfiguration)
            {
                UserControls = new Dictionary<string, UserControl> {
                { "model3d", new Plugin.Driver.BaaderSteelDriveFocuser80mm.Views.FocuserModelView() } ,
                { "view2d", new Plugin.Driver.BaaderSteelDriveFocuser80mm.Views.FocuserDataView() }
            };

                Model3D = new FocuserModel3D();

                initialUIConfiguration = true;

            }
        }
        /// <summary>
        /// Errors thrown while disposing are logged and swallowed, so Configure and Dispose carry
        /// on. Focuser is not reset to null here.
        /// </summary>
        private void ClearPrevious()
        {
            try
            {
                Focuser?.Dispose();
            }
            catch (Exception e)
            {
                logger.Info(e.GetFlatMessage("\n"));
            }

        }
        public void Dispose()
        {
            ClearPrevious();
        }
    }
}
