/*
 * Defines what a plugin component provides: descriptive text, images and user controls keyed by
 * string, a 3D model, its Settings and a focuser controller, plus Configure, ConfigureUI and
 * Dispose from IDisposable.
 */
using Dordetec.Dranetra.Devices.RalreRix.Data;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace PluginContracts {
    public interface IComponent : IDisposable {
        string Name { get; }
        string Type { get; }
        string Description { get; }
        string Color { get; }
        int DefaultStepLimit { get; }
        Dictionary<string, ImageSource> Images { get; }
        Dictionary<string, UserControl> UserControls { get; }
        IFocuser3DModel Model3D { get; }
        Settings Settings { get; }
        ISteelDriveController Focuser { get; }

        void Configure(Settings settings);
        void ConfigureUI();
    }
}
