/*
 * Exposes a 3D model group that SetPosition moves to a given position.
 */
using System.Windows.Media.Media3D;

namespace PluginContracts {
    public interface IFocuser3DModel {
        Model3DGroup Model { get; }

        void SetPosition(double position);
    }
}
