/*
 * Loads an embedded 3DS focuser model and splits its tube meshes into their own group, which is
 * re-added as the last child. The cog is the first child left after the split. SetPosition moves
 * the tube group along Z and turns the cog in step with it, and both changes run through the
 * dispatcher.
 */
using HelixToolkit.Wpf;
using PluginContracts;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Plugin.Driver.ZeroMQFocuser
{
    public class FocuserModel3D : IFocuser3DModel
    {
        public FocuserModel3D()
        {
            new ObjReader(Application.Current.Dispatcher);

            Model = ModelResourceHelper.GetEmbeddedResource<StudioReader>("BaaderFocuser80mm.3ds");


            // Get Tubus Children
            Tubus = new Model3DGroup();
            // 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 
            // 32, 33
            for (int i = 13; i >= 0; i--)
            {
                // Removing from the highest index down keeps the lower indices valid while
                // children are removed.
                Tubus.Children.Add(Model.Children[i].Clone());
                Model.Children.RemoveAt(i);

            }
            // This runs after 14 children were removed, so indices 32 and 33 refer to the
            // shortened list.
            for (var i = 33; i >= 32; i--)
            {
                Tubus.Children.Add(Model.Children[i].Clone());
                Model.Children.RemoveAt(i);

            }


            // Add Rotating Cog
            YellowCog = Model.Children[0];

            // Rotates about the Y axis through the centre of the cog's bounding box, starting at 0
            // degrees.
            YellowCog.Transform = new RotateTransform3D(new AxisAngleRotation3D(new Vector3D(0, 1, 0), 0), YellowCog.Bounds.Location.X + YellowCog.Bounds.SizeX / 2, YellowCog.Bounds.Location.Y + YellowCog.Bounds.SizeY / 2, YellowCog.Bounds.Location.Z + YellowCog.Bounds.SizeZ / 2);

            // Reinsert Tubus
            Model.Children.Add(Tubus);
            // SetPosition casts this transform, so it must be a TranslateTransform3D before that
            // call.
            Tubus.Transform = new TranslateTransform3D(0, 0, 0);
            SetPosition(0);
        }

        public void SetPosition(double position)
        {
            // Updates are queued on each object's dispatcher. Position 10 gives a tube OffsetZ of
            // -10 and a cog angle of 20 degrees.
            Tubus.Dispatcher.BeginInvoke(new System.Action(() => (Tubus.Transform as TranslateTransform3D).OffsetZ = -position));
            YellowCog.Dispatcher.BeginInvoke(new System.Action(() => ((YellowCog.Transform as RotateTransform3D).Rotation as AxisAngleRotation3D).Angle = 2 * position));
        }

        private Model3D YellowCog { get; set; }

        private Model3DGroup Tubus { get; set; }
        public Model3DGroup Model { get; private set; }
    }
}
