using System;

using Dordetec.Dranetra.Devices.RalreRix.Protocol.Queries;


namespace Dordetec.Dranetra.Devices.RalreRix
{

    /// <summary>
    ///   The composed atomic operation of setting a variable of a focuser on the focuser and applying that update
    ///   on the controller locally.
    /// </summary>
    /// <remarks>
    ///   The operation of setting a variable conceptually should update both sides: the focuser and the controller.
    ///   The controller app should always keep track of its state,
    ///   <b>independent</b> whether the focuser is connected or not.
    ///   But when the focuser <b>is</b> connected, we are using <b>remote control</b> to do the update, ergo the
    ///   update on the controller side becomes optional (albeit recommended). Implementing it as an atomic operation
    ///   became the compromise between clean separation of responsibility and ergonomics.
    /// </remarks>
    public class ImportPack
    {
        /// <summary>
        ///   The setter query to set a variable on the focuser.
        /// </summary>
        public OkQuery Setter { get; }


        /// <summary>
        ///   The instructions to apply the update on the controller's state.
        /// </summary>
        public Action Applier { get; }


        /// <summary>
        /// Pairs the device query with its local update so an importer can send the first and apply
        /// the second as one step.
        /// </summary>
        public ImportPack(OkQuery setter, Action applier)
        {
            Setter = setter;
            Applier = applier;
        }
    }

}
